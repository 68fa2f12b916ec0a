/// <summary>
/// Whether SpinMotion sets the rotation from the elapsed time or adds to it each frame.
/// </summary>
public enum SpinType
{
	Absolute,
	Accumulative
}
