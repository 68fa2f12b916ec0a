/// <summary>
/// Where an ObjectFactoryInstance is in its factory life. Instantiated (0) is an object made
/// outside the factory pool; recycling only hides it.
/// </summary>
public enum ObjectFactoryInstanceState
{
	Instantiated,
	Pooled,
	Fetched,
	Spawned
}
