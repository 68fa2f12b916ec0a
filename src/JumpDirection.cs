/// <summary>
/// Index of the arc a swipe fell in, in the order of the "SwipeMotion" arc set: clockwise from
/// up, as BBGesture measures swipe angles. A swipe in no arc gives -1, which has no name.
/// </summary>
public enum JumpDirection
{
	Top,
	TopRight,
	Right,
	BottomRight,
	Bottom,
	BottomLeft,
	Left,
	TopLeft
}
