/// <summary>
/// A behaviour other objects can depend on, such as a camera trigger that only works while the
/// platform it watches is still standing.
/// </summary>
public interface IDependable
{
	bool IsDependable();
}
