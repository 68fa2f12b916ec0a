/// <summary>
/// How UIGradient maps positions outside 0..1 into the gradient.
/// </summary>
public enum GradientRangeType
{
	Clamp,
	Repeat,
	PingPong
}
