/*
 * Lists character kinds with fixed explicit numbers, and Unknown at zero as default.
 */
using UnityEngine;

public enum CharacterType
{
	Unknown = 0,
	Ant = 1,
	Bee = 2,
	Chameleon = 3,
	Elephant = 4,
	Firefly = 5,
	Frog = 6,
	Giraffe = 7,
	Hedgehog = 8,
	Monkey = 9,
	Ostrich = 10,
	BabyOstrich = 11,
	Tortoise = 12,
	Warthog = 13
}
