/// <summary>
/// Gestures SwipeGesture reports.
/// </summary>
public enum SwipeGestureType
{
	Tap,
	SwipeUp,
	SwipeDown,
	SwipeLeft,
	SwipeRight,
	TouchUp,
	TouchDown
}
