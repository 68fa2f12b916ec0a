/*
 * Lists context actions in blocks of 1000, with pairs adjacent, such as Plank 7000 and Unplank
 * 7001.
 */
using UnityEngine;

public enum ContextType
{
	None = 0,
	Collect	= 1000,
	ToggleLight	= 2000,
	SpitSeed	= 3000,
	Inhale		= 4000,
	Exhale		= 5000,
	Tongue      = 6000,
	Plank = 7000,
	Unplank = 7001,
	EnterWatermelon = 8000,
	ExitWatermelon = 8001,
	EnterShell = 9000,
	ExitShell = 9001,
	ReleaseVine = 10000,
	ExitLevel = 100000
}
