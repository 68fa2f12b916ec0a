/// <summary>
/// What a Pickup gives. The four BEAT letters are 500 to 503 in word order, because a profile
/// stores them as the bits 1 << (value - 500) of one mask per level.
/// </summary>
public enum PickupItem
{
	Banana = 0,
	WatermelonSeed = 1,
	BeatBlock_B = 500,
	BeatBlock_E = 501,
	BeatBlock_A = 502,
	BeatBlock_T = 503
}
