/*
 * On start, spawns a random variant of the named registry entry and gives it this object's
 * position, rotation and scale. It then optionally parents the spawn under or beside this object,
 * copies this object's layer to it and all its descendants, and finally removes this component or
 * its whole object as configured.
 */
using UnityEngine;

[AddComponentMenu("Kestrel Toolkit/Object Registry/Registered Object Spawner")]
public class RegisterObjectSpawner : MonoBehaviour
{
    public enum Action
    {
        Add,
        AddAsSibling,
        AddAsChild,
    }

    public enum PostAction
    {
        Nothing,
        RemoveObject,
        RemoveComponent,
    }

    public string objectName = string.Empty;
    public Action action = Action.Add;
    public PostAction postAction = PostAction.Nothing;
    public bool propigateLayers = false;

    private void Start()
    {
        //Spawn our object
        if (objectName != string.Empty)
        {
            GameObject go = ObjectRegistry.Spawn(objectName);
            
            if (go != null)
            {
                go.transform.position = transform.position;
                go.transform.rotation = transform.rotation;
                go.transform.localScale = transform.localScale;

                if (action == Action.AddAsChild)
                {
                    // Assigning parent keeps the world pose copied above; with RemoveObject, a
                    // child spawned here is destroyed along with this object.
                    go.transform.parent = transform;
                }
				
                else if (action == Action.AddAsSibling)
                {
                    go.transform.parent = transform.parent;
                }
                
				if(propigateLayers)
                {
					// The true argument includes inactive descendants.
					foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) 
					{
						t.gameObject.layer = gameObject.layer;
					}
                }
            }
        }

        //Clean up
        if (postAction == PostAction.RemoveComponent)
        {
            Destroy(this);
        }
        else if (postAction == PostAction.RemoveObject)
        {
            Destroy(gameObject);
        }
    }
}
