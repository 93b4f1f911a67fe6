// The host example: starts the engine stand-in with the first scene and runs frames until the game quits or the frame limit.
using System;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 3000;
		Host.Start(Host.ServerFromSetting());
		// The player presses Play on the main menu once it shows.
		EngineHost.RunUntil(() => GameObject.Find("btn_playMission") != null, frames);
		if (GameObject.Find("btn_playMission") != null)
			EngineHost.Click(GameObject.Find("btn_playMission"));
		// At the frame limit the player quits the game, as Unity ends it.
		if (!EngineHost.RunUntil(() => EngineHost.QuitRequested, frames))
			Application.Quit();
		Debug.Log("Player: stopped in scene " + Application.loadedLevelName + " after " + Time.frameCount + " frames");
		return 0;
	}
}
