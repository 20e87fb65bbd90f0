using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine and the game keep their state in statics: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game the way the host does: a fresh run (as a new process would start), then host
/// commands; what the host prints is kept for the test to read.
/// </summary>
public static class Play
{
	static StringWriter _output;

	/// <summary>
	/// Everything printed since the run started (log, host lines, screen prints).
	/// </summary>
	public static string Output { get { return _output.ToString(); } }

	/// <summary>
	/// Starts a fresh run at the level, with an empty save folder unless one is given.
	/// </summary>
	public static void Start(string level, string saveFolder = null, int seed = 1)
	{
		Restart(saveFolder ?? NewFolder(), seed);
		Bridaro.Common.Logger.LogMessage("test run at " + level);
		Program.Start(level);
	}

	/// <summary>
	/// What a new process would begin with: no objects, no loaded options, no pending save.
	/// </summary>
	public static void Restart(string saveFolder, int seed = 1)
	{
		EnginePlayer.Reset(seed);
		_output = new StringWriter();
		Console.SetOut(_output);
		Constants.WriteablePath = saveFolder;
		typeof(HighbornGameOptions).GetField("_currentOptions", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		LoadSave.PendingItem = string.Empty;
		JSUIEventProxy.ForceInterationAllowance();
	}

	public static string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// Runs host commands, one a line.
	/// </summary>
	public static void Do(params string[] commands)
	{
		foreach (string command in commands)
			Program.RunCommand(command);
	}

	public static void Frames(int n) { Do("frames " + n); }

	/// <summary>
	/// The host's screen print, as lines.
	/// </summary>
	public static List<string> Screen()
	{
		return UICamera.ScreenLines().ToList();
	}

	public static bool Shows(string text)
	{
		return Screen().Any(line => line.Contains(text));
	}

	public static Map.Cell Cell(int x, int y) { return Map.instance.GetCell(x, y); }

	public static MapManager Manager { get { return MapManager.instance; } }

	public static Actor UnitAt(int x, int y) { return Cell(x, y).Actor; }

	/// <summary>
	/// Clicks through every dialog line that comes up, as a player reads it.
	/// </summary>
	public static void ReadDialog()
	{
		Frames(60);
		for (int i = 0; i < 30 && Shows("DialogPanel/DialogText: "); i++)
			Do("click BackgroundShade", "frames 60");
	}

	/// <summary>
	/// Ends the player's turn and plays the Decay turn out, moving its dialogs on.
	/// </summary>
	public static void EndTurn()
	{
		Do("click EndTurnButton");
		for (int i = 0; i < 400 && Manager.CurrentFaction != Manager.PlayerFaction; i++)
		{
			Frames(50);
			if (GameObject.Find("BackgroundShade") != null)
				Do("click BackgroundShade");
		}
	}
}
