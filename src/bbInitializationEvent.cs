/// <summary>
/// The start-up message an InitializationMessage posts in.
/// </summary>
public enum bbInitializationEvent
{
	Awake,
	OnEnable,
	Start
}
