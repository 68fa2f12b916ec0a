/// <summary>
/// Holds the enums for decal settings. Most count up from zero, but None sits at -1 in
/// AreaOperation and Locked at -1 in BBDecalFindTargetMeshes. BBDecalUpdateInterval puts OnSpawn
/// apart at 0xFF, and BBDecalAlphaOperation is a set of bit flags.
/// </summary>
public enum AreaChannel
{
	Face,
	AlternateColor,
	AlternateColor2
}

public enum AreaOperation
{
	None = -1,
	Add,
	Subtract,
	Multiply,
	Divide,
}

public enum BBDecalUpdateInterval
{
	OnStart	= 0,
	OnUpdate,
	OnSpawn = 0xFF,
}

public enum BBDecalFindTargetMeshes
{
	Locked			= -1,
	Off				= 0,
	FindOnStartAdditive,
	FindOnStartReplace,
}

public enum BBDecalUVOperation
{
	Generated = 0,
	UseReceiverUV1,
	UseReceiverUV2
}

public enum BBDecalColourOperation
{
	UserColour,
	ReceiverColour,
	UserColourXReceiverColour,
	MeshOverwrite,
}

public enum BBDecalAlphaOperation
{
	None			= 0,
	UseDepth		= 1 << 0,
	UseNormal		= 1 << 1,
	UseDepthAndNormal	= UseDepth | UseNormal,
}
