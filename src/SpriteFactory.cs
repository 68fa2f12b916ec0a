using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registry of sprites from every enabled SpriteFactory, looked up by name through GetSprite.
/// </summary>
public class SpriteFactory : MonoBehaviour
{
    private                     static  List<SpriteFactory>     factories = new List<SpriteFactory>();
    public                              List<Sprite>            sprites;

    /// <summary>
    /// The first sprite of that name in the factories, in the order they were enabled; null, with
    /// a warning, when none has it.
    /// </summary>
    public static  Sprite      GetSprite(string name)
    {
        factories.RemoveAll(f => (f == null));
        for (int i = 0; i < factories.Count; i++)
        {
            if (factories[i].sprites == null)
            {
                continue;
            }

            Sprite  sprite  = factories[i].sprites.Find(s => (s != null && s.name == name));
            if (sprite != null)
            {
                return sprite;
            }
        }

        Debug.LogWarning(string.Format("'{0}' not found in any SpriteFactories", name));
        return null;
    }

    void OnEnable()
    {
        if (!factories.Contains(this))
        {
            factories.Add(this);
        }
    }

    void OnDisable()
    {
        factories.Remove(this);
    }
}
