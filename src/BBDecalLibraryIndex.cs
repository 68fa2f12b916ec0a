using System;
using System.Collections.Generic;
using UnityEngine;

public class BBDecalLibraryIndex : ScriptableObject {
    #region Static Variables

    private static BBDecalLibraryIndex instance;
    
    #endregion
    #region Public Variables

    public List<BBDecalLibrary> libraries;
    
    #endregion
    #region Properties
    
    /// <summary>
    /// Fetches the default library reference from the resources folder.  This instance 
    /// is pre-populated with libraries.
    /// </summary>
    public static BBDecalLibraryIndex Instance {
        // Loaded once from Resources under the name "bbDecalIndex". Destroyed entries are pruned
        // on every access, and this throws if libraries is null.
        get {
            if(instance == null) {
                instance = Resources.Load("bbDecalIndex") as BBDecalLibraryIndex;
            }
            if(instance != null) {
                instance.libraries.RemoveAll(s=>s==null);
            }
            return instance;
        }
    }
    #endregion
    #region Methods

    /// <summary>
    /// Adds a library to the index.
    /// </summary>
    /// <param name="addLibrary">
    /// A reference to the library to add to the index.
    /// </param>
    public void Add(BBDecalLibrary addLibrary) {
        if(libraries == null) {
            libraries = new List<BBDecalLibrary>();
        }

        // Null entries and duplicates are removed before adding. The inner loop runs backwards so
        // that RemoveAt does not shift indices it has yet to visit.
        libraries.RemoveAll(s=>s == null);

        for(int i = 0; i < libraries.Count; i++) {
            for(int n = libraries.Count - 1; n > i; n--) {
                if(libraries[n] == libraries[i] && i != n) {
                    libraries.RemoveAt(n);
                }   
            }
        }

        if(!libraries.Contains(addLibrary)) {
            libraries.Add(addLibrary);
        }
    }

    /// <summary>
    /// Retrieves a library by its index in the libraries List.
    /// </summary>
    /// <param name="index">
    ///  zero <= <param>index</param> <= Instance.libraries.Count
    /// </param>
    /// <returns>
    /// A reference to the library.
    /// </returns>
    public BBDecalLibrary GetByIndex(int index) {
        // The valid range is 0 to Count - 1. Count itself throws.
        return libraries[index];
    }

    /// <summary>
    /// Finds the index of a library in the Instance.
    /// </summary>
    /// <param name="library">
    /// </param>
    /// <returns>
    /// zero <= return <= Instance.libraries.Count
    /// </returns>
    public int IndexOf(BBDecalLibrary library) {
        // A null library maps to index 0 whenever the list has entries, which looks like a
        // fallback to the first library. Otherwise the result is -1 when the library is not found.
        if(library == null && libraries != null && libraries.Count > 0) {
            return 0;
        }

        return libraries.FindIndex(s=>s == library);
    }

    /// <summary>
    /// Gets an array of library names.  This is used for editor-time GUI functions.
    /// </summary>
    /// <returns>
    /// The library names.
    /// </returns>
    public string[] LibraryNames() {
        var result = new string[libraries.Count];
        
        for(int i = 0; i < result.Length; i++) {
            result[i] = libraries[i].name;
        }

        return result;
    }
    #endregion
}
