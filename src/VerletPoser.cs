/*
 * Extends the static Verlet rope with fields for a skinned mesh and a list of bones.
 */
using UnityEngine;

public class VerletPoser : VerletStaticRope {

    public SkinnedMeshRenderer skin;
    public Transform[] bones;
    
    private void Validate()
    {
    }
}
