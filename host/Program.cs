// The start: does the engine's part. It registers the scenes, loads MainMenu, runs frames and reads the
// player's devices as typed commands, one a line:
//   key <KeyCode> down|up      button <name> down|up      axis <name> <value>
//   touch <finger> <x> <y> began|moved|ended             mouse <x> <y> [<button> down|up]
//   click <object name>        frames <n>                 quit
// End of input quits.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Program
{
	public static void Main()
	{
		Engine.LogToConsole = true;
		Scenes.Register();
		Application.LoadLevel("MainMenu");
		Engine.RunFrames(1);
		string line;
		while ((line = System.Console.ReadLine()) != null)
		{
			string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) continue;
			if (w[0] == "quit") break;
			try { Run(w); }
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
			{
				System.Console.WriteLine("? " + line);
			}
		}
	}

	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static void Run(string[] w)
	{
		switch (w[0])
		{
			case "key": Input.SetKey(w[1], w[2] == "down"); break;
			case "button": Input.SetButton(w[1], w[2] == "down"); break;
			case "axis": Input.SetAxis(w[1], Number(w[2])); break;
			case "touch": Input.SetTouch(int.Parse(w[1]), new Vector2(Number(w[2]), Number(w[3])), (TouchPhase)Enum.Parse(typeof(TouchPhase), w[4], true)); break;
			case "mouse":
				if (w.Length > 4) Input.SetMouse(new Vector3(Number(w[1]), Number(w[2])), int.Parse(w[3]), w[4] == "down");
				else Input.SetMouse(new Vector3(Number(w[1]), Number(w[2])));
				break;
			case "click":
				GameObject target = GameObject.Find(string.Join(" ", w, 1, w.Length - 1));
				if (!EventSystem.Click(target)) System.Console.WriteLine("nothing to click: " + string.Join(" ", w, 1, w.Length - 1));
				break;
			case "frames":
				// Each frame takes its 1/60 s, as the engine's do, so what runs beside the game keeps pace.
				Stopwatch clock = Stopwatch.StartNew();
				for (int i = 1, n = int.Parse(w[1]); i <= n; i++)
				{
					Engine.RunFrames(1);
					Thread.Sleep(Math.Max(0, (int)(i * 1000 / 60 - clock.ElapsedMilliseconds)));
				}
				break;
			default: throw new ArgumentException(w[0]);
		}
	}
}
