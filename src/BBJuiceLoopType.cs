/// <summary>
/// Lists loop modes, with RunOnce at zero as the default value.
/// </summary>
public enum BBJuiceLoopType
{
	RunOnce = 0,
	Loop,
	PingPong
}
