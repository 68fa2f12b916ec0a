// The scenes of the game, built as the engine would load them: GameObjects with the game's own
// components, wired as the scripts' fields require. Art and sound are blank placeholders.
using UnityEngine;

public static partial class Scenes
{
	public static void Register()
	{
		Engine.RegisterScene("MainMenu", BuildMainMenu);
		Engine.RegisterScene("LevelLoader", BuildLevelLoader);
		Engine.RegisterScene(LevelName, BuildLevel);
	}
}
