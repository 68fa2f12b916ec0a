/*
 * Registers an empty behaviour in the component menu; it defines no members.
 */
using UnityEngine;

[AddComponentMenu("BoundinBox Toolkit/Object Factory/Handlers/Cloth Handler")]
public class ClothHandler : MonoBehaviour {
}
