// The host's part of Unity: the inspector values that point the client at the server, and the first scene's one object.
using System;
using UnityEngine;

public static class Host
{
	public const string SERVER_SETTING = "LOSTGIRL_SERVER";

	public static string ServerFromSetting()
	{
		return Environment.GetEnvironmentVariable(SERVER_SETTING) ?? "http://127.0.0.1:5080";
	}

	// Sets the serialized fields as the scene would, then loads the first scene: a GameObject carrying Bootloader.
	public static GameObject Start(string serverURL)
	{
		server = serverURL.TrimEnd('/');
		EngineHost.ComponentAdded -= SetInspectorValues;
		EngineHost.ComponentAdded += SetInspectorValues;
		EngineHost.SceneLoaded -= BuildScene;
		EngineHost.SceneLoaded += BuildScene;
		GameObject boot = new GameObject("Bootloader");
		boot.AddComponent<Bootloader>();
		return boot;
	}

	static string server;

	static void SetInspectorValues(Component c)
	{
		if (c is WebRequestManager)
			((WebRequestManager)c).baseURL = server + "/";
		else if (c is WebMessenger)
			((WebMessenger)c).serverURL = server + "/cometd";
		else if (c is VELTAVIK.UnityVeltavikPlugin)
			((VELTAVIK.UnityVeltavikPlugin)c).host = server;
	}

	// The objects of the boot scenes that the scripts look up, as the scene files would hold them.
	static void BuildScene(string scene)
	{
		if (scene != "SplashScreen" && scene != "MainMenu")
			return;
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>().orthographic = true;
		cam.AddComponent<CameraZoomer>();
		GameObject root = new GameObject(scene);
		if (scene == "SplashScreen")
		{
			root.AddComponent<Animation>();
			root.AddComponent<SplashScreen>().prodigySplash = Child(root, "prodigySplash");
			return;
		}
		MainMenu menu = root.AddComponent<MainMenu>();
		menu.slideShowRoot = Child(root, "slideShowRoot");
		menu.conceptsRoot = Child(root, "conceptsRoot");
		menu.mainMenuRoot = Child(root, "mainMenuRoot");
		GameObject play = Child(menu.mainMenuRoot, "btn_playMission");
		play.AddComponent<BoxCollider>();
		play.AddComponent<GUIButton>();
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}
}
