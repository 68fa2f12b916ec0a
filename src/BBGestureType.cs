/// <summary>
/// Lists gesture kinds; None is zero, so a default-valued field means no gesture.
/// </summary>
public enum BBGestureType
{
	None = 0,
	Down,
	Up,
	Swipe,
	DragStart,
	DragUpdate,
	DragHold,
	DragEnd,
	Hold,
	Move,
	Tap
}
