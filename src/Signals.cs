/*
 * Declares the menu state machine's event signal ids as static integers, each created once by
 * EventSignal.Define from a name and the argument 1 when the class is first used.
 */
using ZalmeLioInternals;

public class Signals : ZalmeLio.Hsm.Signal
{

    /// <summary>
    /// Being static readonly, the ids are fixed after type initialisation and shared by every user.
    /// </summary>
    public static readonly int SelectProfile   = EventSignal.Define("SelectProfile", 1);
    public static readonly int ManageProfiles  = EventSignal.Define("ManageProfiles", 1);

    public static readonly int MainMenu        = EventSignal.Define("MainMenu", 1);
    public static readonly int LevelSelect     = EventSignal.Define("LevelSelect", 1);
    public static readonly int Options         = EventSignal.Define("Options", 1);
    public static readonly int HowToPlay       = EventSignal.Define("HowToPlay", 1);
    public static readonly int Achievements    = EventSignal.Define("Achievements", 1);
    public static readonly int Next            = EventSignal.Define("Next", 1);
    public static readonly int Back            = EventSignal.Define("Back", 1);

}
