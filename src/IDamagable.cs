/// <summary>
/// Something a Hazard can hurt. The hazard passed in may be null, as when a character is killed
/// outright.
/// </summary>
public interface IDamagable
{
	void OnDamage(Hazard hazard);
}
