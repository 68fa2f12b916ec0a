/*
 * Stores typed key/value parameters for tiles and moves them between a scene component and the
 * serialized tile cell. Each parameter fixes its value type at construction, and its setters write
 * only when that type matches, logging a warning otherwise. The component copies cell values into
 * its own parameters on Deserialize and writes its parameters into the cell on Serialize, and both
 * end in the overridable Validate hook. SetParameter creates a missing key through
 * ValidateParameter before setting it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BBTileInstanceParameter
{
    [SerializeField]
    protected string key;

    /// <summary>
    /// Set by the constructor and not changed by this class afterwards; it picks the value field
    /// that the setters and Set(parameter) read and write.
    /// </summary>
    [SerializeField]
    protected TileInstanceValueType type;

    [SerializeField]
    protected int integerValue;

    [SerializeField]
    protected bool booleanValue;

    [SerializeField]
    protected float floatValue;

    [SerializeField]
    protected string stringValue;

    [SerializeField]
    protected Vector3 vectorValue;

    [SerializeField]
    protected BBGridReference gridReferenceValue;

    public BBTileInstanceParameter(string key, float value)
    {
        this.key = key;
        type = TileInstanceValueType.Float;
        floatValue = value;
    }

    public BBTileInstanceParameter(string key, string value)
    {
        this.key = key;
        type = TileInstanceValueType.String;
        stringValue = value;
    }

    public string Key
    {
        get
        {
            return key;
        }
    }

    public void Set(float value)
    {
        if (type == TileInstanceValueType.Float)
        {
            floatValue = value;
        }
        else
        {
            Debug.LogWarning((string.Format("{0} is a {1}, attempt to set to Float", key, type)));
        }
    }

    public void Set(string value)
    {
        if (type == TileInstanceValueType.String)
        {
            stringValue = value;
        }
        else
        {
            Debug.LogWarning((string.Format("{0} is a {1}, attempt to set to String", key, type)));
        }
    }

    /// <summary>
    /// A type mismatch is only logged. The copy still runs, and this parameter's own type decides
    /// which field is taken from the source.
    /// </summary>
    public void Set(BBTileInstanceParameter parameter)
    {
        if (type != parameter.type)
        {
            Debug.LogWarning((string.Format("Parameter error: Setting as {0} is {1}", parameter.type, type)));
        }
        switch (type)
        {
            case TileInstanceValueType.Integer:
                integerValue = parameter.integerValue;
                break;
            case TileInstanceValueType.Boolean:
                booleanValue = parameter.booleanValue;
                break;
            case TileInstanceValueType.Float:
                floatValue = parameter.floatValue;
                break;
            case TileInstanceValueType.String:
                stringValue = parameter.stringValue;
                break;
            case TileInstanceValueType.Vector:
                vectorValue = parameter.vectorValue;
                break;
            case TileInstanceValueType.GridReference:
                gridReferenceValue = parameter.gridReferenceValue;
                break;
        }
    }

    public float AsFloat()
    {
        return floatValue;
    }

    public string AsString()
    {
        return stringValue;
    }
}

public class BBTileInstance : MonoBehaviour
{
    public List<BBTileInstanceParameter> parameters;

    /// <summary>
    /// For each component parameter, the cell parameter with the same key is copied in. Keys found
    /// only on the cell are ignored, and a null cell list leaves every value unchanged.
    /// </summary>
    public virtual void Deserialize(BBTileCell cell)
    {
        parameters.ForEach(delegate (BBTileInstanceParameter p)
        {
            BBTileInstanceParameter cellparameter = cell.parameters == null ? null : cell.parameters.Find((BBTileInstanceParameter cp) => cp.Key == p.Key);
            if (cellparameter != null)
            {
                p.Set(cellparameter);
            }
        });
        Validate();
    }

    /// <summary>
    /// A null cell list is replaced by a list holding the same parameter objects, not copies, so
    /// later edits to the component parameters also show in the cell. Otherwise matching keys are
    /// copied by value and missing keys are appended, again by reference.
    /// </summary>
    public virtual void Serialize(BBTileCell cell)
    {
        if (cell.parameters == null)
        {
            cell.parameters = new List<BBTileInstanceParameter>(parameters.ToArray());
        }
        else
        {
            foreach (BBTileInstanceParameter p in parameters)
            {
                BBTileInstanceParameter cellparameter = cell.parameters.Find((BBTileInstanceParameter cp) => cp.Key == p.Key);
                if (cellparameter == null)
                {
                    cell.parameters.Add(p);
                }
                else
                {
                    cellparameter.Set(p);
                }
            }
        }
        Validate();
    }

    /// <summary>
    /// Empty hook for subclasses, called at the end of both Deserialize and Serialize.
    /// </summary>
    public virtual void Validate()
    {
    }

    /// <summary>
    /// Returns null when no parameter has the key.
    /// </summary>
    public BBTileInstanceParameter GetParameter(string key)
    {
        return parameters.Find((BBTileInstanceParameter p) => p.Key == key);
    }

    public void SetParameter(string key, float value)
    {
        // Must run before the Find below so that an entry exists. If the key already exists with
        // another type, Set only logs a warning.
        ValidateParameter(key, value);
        parameters.Find((BBTileInstanceParameter p) => p.Key == key).Set(value);
    }

    public void SetParameter(string key, string value)
    {
        ValidateParameter(key, value);
        parameters.Find((BBTileInstanceParameter p) => p.Key == key).Set(value);
    }

    /// <summary>
    /// Creates the list if it is null and adds a Float parameter for a new key; an existing key is
    /// left as it is, whatever its type.
    /// </summary>
    public void ValidateParameter(string key, float value)
    {
        if (parameters == null)
        {
            parameters = new List<BBTileInstanceParameter>();
        }
        if (parameters.Find((BBTileInstanceParameter p) => p.Key == key) == null)
        {
            parameters.Add(new BBTileInstanceParameter(key, value));
        }
    }

    /// <summary>
    /// String counterpart of the Float overload above, with the same rules.
    /// </summary>
    public void ValidateParameter(string key, string value)
    {
        if (parameters == null)
        {
            parameters = new List<BBTileInstanceParameter>();
        }
        if (parameters.Find((BBTileInstanceParameter p) => p.Key == key) == null)
        {
            parameters.Add(new BBTileInstanceParameter(key, value));
        }
    }
}
