/// <summary>
/// An object that asks for a tutorial through MessageShowTutorial and is told once it is shown.
/// </summary>
public interface ITutoriable
{
	void OnShown();
}
