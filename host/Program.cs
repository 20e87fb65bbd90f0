using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Console host: does what the engine's player does. It loads the first level, runs frames and
/// passes on a player's input read from standard input, one command a line.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		try
		{
			Start(args.Length > 0 ? args[0] : "Intro");
		}
		catch (ArgumentException e)
		{
			Console.WriteLine("[host] " + e.Message);
			return 1;
		}

		string line;
		while (!EnginePlayer.QuitRequested && (line = Console.ReadLine()) != null)
		{
			RunCommand(line);
		}
		return 0;
	}

	/// <summary>
	/// Loads the first level and runs one frame, even with no input, so Awake, Start and the first
	/// Update have run.
	/// </summary>
	public static void Start(string firstLevel)
	{
		EnginePlayer.LevelBuilder = name =>
		{
			Console.WriteLine("[host] level " + name);
			Levels.Build(name);
		};

		// The pointer starts in the middle of the screen, away from the borders that scroll the map.
		Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);

		EnginePlayer.LoadLevelNow(firstLevel);
		RunFrames(1);
	}

	/// <summary>
	/// Runs one input line; blank lines and # comments do nothing, a bad line prints why.
	/// </summary>
	public static void RunCommand(string line)
	{
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#"))
		{
			return;
		}

		try
		{
			Execute(line);
		}
		catch (Exception e)
		{
			Console.WriteLine("[host] " + line + ": " + e.Message);
		}
	}

	private static void Execute(string line)
	{
		int space = line.IndexOf(' ');
		string command = space < 0 ? line : line.Substring(0, space);
		string argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();

		switch (command)
		{
			case "frames":
				int frames;
				if (!int.TryParse(argument, out frames) || frames < 0)
				{
					Error(line, "expects a frame count");
					return;
				}
				RunFrames(frames);
				break;

			case "key":
				KeyCode key;
				if (!Enum.TryParse(argument, true, out key) || !Enum.IsDefined(typeof(KeyCode), key) || char.IsDigit(argument[0]))
				{
					Error(line, "no such key");
					return;
				}
				Input.PressKey(key);
				RunFrames(2);
				break;

			case "button":
				if (argument.Length == 0)
				{
					Error(line, "expects a button name");
					return;
				}
				Input.PressButton(argument);
				RunFrames(2);
				break;

			case "hold":
			case "release":
				if (argument.Length == 0)
				{
					Error(line, "expects a button name");
					return;
				}
				Input.HoldButton(argument, command == "hold");
				break;

			case "axis":
				// The axis name may hold a space ("Mouse X"), so the value is the last word.
				int lastSpace = argument.LastIndexOf(' ');
				float value;
				if (lastSpace < 0 || !float.TryParse(argument.Substring(lastSpace + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					Error(line, "expects an axis name and a value");
					return;
				}
				Input.HoldAxis(argument.Substring(0, lastSpace).Trim(), value);
				RunFrames(1);
				break;

			case "click":
				GameObject target = argument.Length == 0 ? null : GameObject.Find(argument);
				if (target == null)
				{
					Error(line, "no active object of that name");
					return;
				}
				UICamera.Click(target);
				RunFrames(1);
				break;

			case "cell":
			case "rightcell":
				ClickCell(line, argument, command == "cell" ? 0 : 1);
				break;

			case "screen":
				foreach (string widget in UICamera.ScreenLines())
				{
					Console.WriteLine(widget);
				}
				break;

			default:
				Error(line, "unknown command");
				break;
		}
	}

	/// <summary>
	/// Moves the pointer onto the cell as the main camera shows it, then presses and releases a mouse
	/// button there.
	/// </summary>
	private static void ClickCell(string line, string argument, int button)
	{
		string[] parts = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		int x, y;
		if (parts.Length != 2 || !int.TryParse(parts[0], out x) || !int.TryParse(parts[1], out y))
		{
			Error(line, "expects the cell's x and y");
			return;
		}
		if (Map.instance == null || Camera.main == null)
		{
			Error(line, "this level has no map");
			return;
		}
		if (x < 0 || y < 0 || x >= Map.instance.width || y >= Map.instance.height)
		{
			Error(line, "no such cell on this map");
			return;
		}

		Vector3 point = Camera.main.WorldToScreenPoint(Map.instance.GetCell(x, y)._worldPosition);
		if (point.z <= 0f || point.x < 0f || point.y < 0f || point.x > Screen.width || point.y > Screen.height)
		{
			Error(line, "the cell is off screen");
			return;
		}

		Input.mousePosition = new Vector3(point.x, point.y, 0f);
		Input.PressMouseButton(button);
		RunFrames(2);
	}

	private static void RunFrames(int count)
	{
		for (int i = 0; i < count && !EnginePlayer.QuitRequested; i++)
		{
			EnginePlayer.RunFrame();
		}
	}

	private static void Error(string line, string message)
	{
		Console.WriteLine("[host] " + line + ": " + message);
	}
}
