/// <summary>
/// Told by its ObjectFactoryInstance when the object is handed out by the factory and when it
/// goes back into the pool.
/// </summary>
public interface ISpawnable
{
	void OnSpawn();
	void OnRecycle();
}
