/// <summary>
/// Lists easing curve kinds; Linear is zero and the default, and reordering members would change
/// the numeric values of later ones.
/// </summary>
public enum BBTweenType
{
	Linear = 0,
	Quad,
	Cubic,
	Quart,
	SmoothStep,
	BackIn,
	BackOut,
	BackInOut,
	BounceOut,
	BounceIn,
	BounceInOut,
	CircIn,
	CircOut,
	CircInOut,
	CubicIn,
	CubicOut,
	CubicInOut,
	ElasticIn,
	ElasticOut,
	ElasticInOut,
	ExpoIn,
	ExpoOut,
	ExpoInOut,
	QuadIn,
	QuadOut,
	QuadInOut,
	QuartIn,
	QuartOut,
	QuartInOut,
	QuintIn,
	QuintOut,
	QuintInOut,
	SineIn,
	SineOut,
	SineInOut
}
