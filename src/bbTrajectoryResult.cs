/// <summary>
/// Outcome of a firing-vector solve: the target is reachable, or too close or too far for the
/// speed.
/// </summary>
public enum bbTrajectoryResult
{
	Hit,
	TooClose,
	TooFar
}
