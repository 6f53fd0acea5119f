using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Does the engine's part of starting the game: registers the builders of the scenes that are built here, loads
/// scene 0 as the engine does, and steps the player loop. The game's log goes to the console.
/// Usage: dotnet run --project host [-- --frames N]   (N frames at most; default 1200, 20 s of game time)
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		int frames = 1200;
		for (int i = 0; i < args.Length - 1; i++)
			if (args[i] == "--frames")
				frames = int.Parse(args[i + 1]);

		Scenes.Register();
		SceneManager.LoadSceneAsync(0);
		for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++)
			EngineLoop.Step();
		return 0;
	}
}
