/// <summary>
/// How prespawned copies start: None leaves them inactive, Initialize turns them on once so they
/// wake, then recycles them.
/// </summary>
public enum ObjectFactoryPrespawnType
{
	None,
	Initialize
}
