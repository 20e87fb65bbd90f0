using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds each level's root objects in code when the engine loads a level by name, as the engine's
/// player would load an authored scene: menu levels get their script and the objects it looks up,
/// gameplay levels a camera, a grid map, the map manager and the level's own script.
/// </summary>
public static class Levels
{
	/// <summary>
	/// A gameplay level's map and the few scene objects its script finds by name.
	/// </summary>
	private class MapSpec
	{
		public int Width;
		public int Height;
		/// <summary>Forest id, then the x and y of its middle cell; a forest is that cell and its left and right cells.</summary>
		public int[][] Forests = new int[0][];
		/// <summary>ironGate1..N, each with a MeshRenderer the script shows and hides.</summary>
		public int IronGates;
		/// <summary>GhostCastle1..N, which the script deactivates.</summary>
		public int GhostCastles;
	}

	/// <summary>
	/// Each map holds every cell its script places, looks up or tests, also where that cell lies in
	/// one of the offset rows, which are a cell shorter. Which rows are offset follows the height
	/// (Map.IsOffset): C01M02 needs row 8 offset, so that (8, 7) and (9, 7) lie in front of the gate
	/// at (8, 8). Forests lie on the units that their entry triggers wake, or by the place the
	/// trigger concerns (C01M03's forest 4 by ruin3, where units respawn until it is entered).
	/// </summary>
	private static readonly Dictionary<string, MapSpec> MissionMaps = new Dictionary<string, MapSpec>
	{
		{ "C01M01", new MapSpec { Width = 14, Height = 14, Forests = new[] { new[] { 0, 6, 6 }, new[] { 1, 10, 9 } } } },
		{ "C01M01Challenge", new MapSpec { Width = 14, Height = 14 } },
		{ "C01M01FENMENIX", new MapSpec { Width = 14, Height = 14 } },
		{ "C01M02", new MapSpec { Width = 25, Height = 12, IronGates = 1 } },
		{ "C01M02Challenge", new MapSpec { Width = 25, Height = 12 } },
		{ "C01M03", new MapSpec { Width = 25, Height = 12, Forests = new[] { new[] { 1, 9, 2 }, new[] { 3, 12, 9 }, new[] { 4, 21, 9 } } } },
		{ "C01M03Challenge", new MapSpec { Width = 25, Height = 12, Forests = new[] { new[] { 0, 1, 5 }, new[] { 1, 7, 2 }, new[] { 3, 12, 9 } } } },
		{ "C01M04", new MapSpec { Width = 25, Height = 25, IronGates = 1 } },
		{ "C01M04Challenge", new MapSpec { Width = 25, Height = 25 } },
		{ "C01M05", new MapSpec { Width = 25, Height = 25, IronGates = 4, Forests = C01M05Forests() } },
		{ "C01M05Challenge", new MapSpec { Width = 26, Height = 25, Forests = C01M05Forests() } },
		{ "C01M06", new MapSpec { Width = 25, Height = 25, IronGates = 1 } },
		{ "C01M06Challenge", new MapSpec { Width = 25, Height = 25 } },
		{ "C01M07", new MapSpec { Width = 25, Height = 25, GhostCastles = 3 } },
		{ "C01M07Challenge", new MapSpec { Width = 25, Height = 25 } },
		{ "C01M08", new MapSpec { Width = 25, Height = 25, IronGates = 4 } },
		{ "C01M08Challenge", new MapSpec { Width = 25, Height = 25 } },
		{ "TestMap", new MapSpec { Width = 25, Height = 25 } },
		{ "TestMapUnitsOnly", new MapSpec { Width = 25, Height = 25 } },
		{ "CombatTest", new MapSpec { Width = 31, Height = 6 } },
	};

	/// <summary>
	/// Forest 2 holds the wild worm, 3 lies by the dragon, 10 by the hidden flyers and 11 and 12 hold
	/// the two archers.
	/// </summary>
	private static int[][] C01M05Forests()
	{
		return new[] { new[] { 2, 7, 18 }, new[] { 3, 4, 19 }, new[] { 10, 19, 21 }, new[] { 11, 23, 8 }, new[] { 12, 21, 6 } };
	}

	/// <summary>
	/// Builds the named level's root objects. Throws ArgumentException for a name no level has.
	/// </summary>
	public static void Build(string name)
	{
		switch (name)
		{
			case "Intro":
				new GameObject("IntroScene").AddComponent<IntroSceneScript>();
				return;
			case "LaunchSplash":
				new GameObject("LaunchSplash").AddComponent<LaunchSplashScript>();
				return;
			case "MainMenu":
				// The script loads UI/MainMenuHUD itself, with the "Camera" its windows open under.
				new GameObject("MainMenu").AddComponent<MainMenuSceneScript>();
				return;
			case "LoadingScene":
				Instantiate("LoadingScene", LoadingSceneView);
				return;
			case "MapPicker":
				Instantiate("MapPicker", MapPickerView);
				return;
			case "OptionMenuDevScene":
				// OptionsPanelDev adds the InputManager, which puts a UICamera on the main camera.
				AddMainCamera();
				AddHudCamera();
				new GameObject("OptionsPanelDev").AddComponent<OptionsPanelDev>();
				return;
			case "HudDevelopmentScene":
				BuildHudDevelopment();
				return;
		}

		MapSpec spec;
		if (name == null || !MissionMaps.TryGetValue(name, out spec))
		{
			throw new ArgumentException("No level is named " + name);
		}
		BuildMission(name, spec);
	}

	/// <summary>
	/// Camera, map, map manager, then the level script: MapManager.Awake needs Map.instance and
	/// Camera.main, and the script's Start needs MapManager.instance and the named scene objects.
	/// </summary>
	private static void BuildMission(string name, MapSpec spec)
	{
		AddMainCamera().AddComponent<MapCamera>();
		AddMap(spec);
		new GameObject("MapManager").AddComponent<MapManager>();

		for (int i = 1; i <= spec.IronGates; i++)
		{
			new GameObject("ironGate" + i).AddComponent<MeshRenderer>();
		}
		for (int i = 1; i <= spec.GhostCastles; i++)
		{
			new GameObject("GhostCastle" + i);
		}
		// BaseScene starts the chapter music once it finds the ambient sounds (art, so none here).
		new GameObject("AmbientSounds");

		Type script = typeof(BaseScene).Assembly.GetType(name);
		new GameObject(name).AddComponent(script);
	}

	/// <summary>
	/// The map object is built inactive so that its grid is set before Map.Awake reads it.
	/// </summary>
	private static void AddMap(MapSpec spec)
	{
		GameObject mapObject = new GameObject("Map");
		mapObject.SetActive(false);
		Map map = mapObject.AddComponent<Map>();

		int count = spec.Width * spec.Height;
		map._width = spec.Width;
		map._height = spec.Height;
		map._terrainTypes = new Map.TerrainType[count];
		for (int i = 0; i < count; i++)
		{
			map._terrainTypes[i] = Map.TerrainType.Plains;
		}
		map._continents = new int[0];
		map._forests = new int[0];

		if (spec.Forests.Length > 0)
		{
			map._forests = new int[count];
			for (int i = 0; i < count; i++)
			{
				map._forests[i] = -1;
			}
			foreach (int[] forest in spec.Forests)
			{
				for (int x = Math.Max(forest[1] - 1, 0); x <= Math.Min(forest[1] + 1, spec.Width - 1); x++)
				{
					int index = map.GetCellIndex(x, forest[2]);
					map._forests[index] = forest[0];
					map._terrainTypes[index] = Map.TerrainType.Forest;
				}
			}
		}

		mapObject.SetActive(true);
	}

	/// <summary>
	/// Placed over the map's middle at the map camera's starting height, looking down toward -z.
	/// </summary>
	private static GameObject AddMainCamera()
	{
		GameObject cameraObject = new GameObject("Main Camera");
		cameraObject.tag = "MainCamera";
		cameraObject.AddComponent<Camera>();
		cameraObject.transform.position = new Vector3(0f, 15f, 15f);
		cameraObject.transform.rotation = Quaternion.Euler(45f, 180f, 0f);
		return cameraObject;
	}

	private static GameObject AddHudCamera()
	{
		GameObject hudCamera = new GameObject("HudCamera");
		hudCamera.AddComponent<Camera>();
		hudCamera.AddComponent<UICamera>();
		return hudCamera;
	}

	/// <summary>
	/// The dev scene's script is both the HUD's model and its faction model and passes false to
	/// MapModeHudView, so the HUD objects are placed in the level: the same UI/HUD view the map
	/// manager loads for missions. The view also needs MapManager.instance, so the level has a
	/// camera, a map and a map manager too.
	/// </summary>
	private static void BuildHudDevelopment()
	{
		AddMainCamera().AddComponent<MapCamera>();
		AddMap(new MapSpec { Width = 10, Height = 10 });
		UnityEngine.Object.Instantiate(Resources.Load("UI/HUD"));
		new GameObject("MapManager").AddComponent<MapManager>();
		new GameObject("HudDevelopmentScene").AddComponent<HudDevelopmentSceneScript>();
	}

	private static void Instantiate(string name, string[] view)
	{
		UnityEngine.Object.Instantiate(Resources.ParseView(name, string.Join("\n", view)));
	}

	/// <summary>
	/// The LoadingScene script sits on the UI root and finds its widgets by name among its children;
	/// the screen's Background comes before the play button's, which has the same name.
	/// </summary>
	private static readonly string[] LoadingSceneView =
	{
		"LoadingScene: LoadingScene",
		"  ColorPanel: UISlicedSprite",
		"  Background: UITexture",
		"  LevelPanel: UITexture",
		"  Tip: UITexture",
		"  PlayButton: UIButton, BoxCollider",
		"    Background: UITexture",
	};

	/// <summary>
	/// The map picker: its buttons, labels and routes are found by name and revealed one mission at a
	/// time, each click on BackgroundMap showing one more; ProgressBar shows a mission's load.
	/// </summary>
	private static readonly string[] MapPickerView = MapPickerLines();

	private static string[] MapPickerLines()
	{
		List<string> lines = new List<string>
		{
			"MapPicker: MapPickerScript",
			"  BackgroundMap: UITexture, BoxCollider",
			"  Button_T01: UIButton, BoxCollider",
			"  ProgressBar: UISlider",
		};
		for (int i = 1; i <= 8; i++)
		{
			lines.Add(string.Format("  Button_C01M0{0}: UIButton, BoxCollider", i));
			lines.Add(string.Format("  Label_C01M0{0}: UILabel(text=Mission {0})", i));
			lines.Add(string.Format("  Route_0{0}: UISprite", i));
		}
		return lines.ToArray();
	}
}
