/*
 * Defines five named signal ids through EventSignal.Define, held in static fields that are
 * initialised once when the class is first used.
 */
using Signal = ZalmeLio.Hsm.Signal;
using ZalmeLioInternals;

/// <summary>
/// Signals for CrumblingPlatformSignal
/// </summary>
public class CrumblingPlatformSignal : Signal
{
	public static int Active = EventSignal.Define("active", 1);
	public static int Crumble = EventSignal.Define("crumble", 1);
	public static int Crumbling = EventSignal.Define("crumbling", 1);
	public static int Inactive = EventSignal.Define("inactive", 1);
	public static int Recover = EventSignal.Define("recover", 1);
}
