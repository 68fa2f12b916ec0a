/// <summary>
/// What bbGameObjectUtility.Destruct removes: nothing, the component, or its whole GameObject.
/// </summary>
public enum bbDestructMode
{
	None,
	DestroyComponent,
	DestroyGameObject
}
