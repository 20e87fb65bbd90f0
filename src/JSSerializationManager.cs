using System;
using System.Collections.Generic;
using System.IO;
using Bridaro.Common;

/// <summary>
/// Shared entry point for saved games and options: paths go to the serialization engine, which
/// stores each dictionary as JSON. Saved games are the files with Constants.SaveGameFileExtension
/// directly under Constants.WriteablePath.
/// </summary>
public class JSSerializationManager
{
	private static JSSerializationManager _instance = null;

	private JSSerializationManager()
	{
		Engine = new FileSerializationEngine();
	}

	public static JSSerializationManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new JSSerializationManager();
			}
			return _instance;
		}
	}

	private ISerializationEngine Engine { get; set; }

	/// <summary>
	/// Writes the dictionary to path, replacing any file there; the folder is created if needed.
	/// </summary>
	public void Save(string path, Dictionary<string, object> dict)
	{
		Logger.LogMessage("Saving " + path, Logger.LogType.Serialization);
		Engine.Save(path, dict);
	}

	/// <summary>
	/// Returns null when there is no file at path.
	/// </summary>
	public Dictionary<string, object> Load(string path)
	{
		if (!Engine.FileExists(path))
		{
			Logger.LogMessage("Nothing to load at " + path, Logger.LogType.Serialization);
			return null;
		}
		Logger.LogMessage("Loading " + path, Logger.LogType.Serialization);
		return Engine.Load(path);
	}

	public void Delete(string path)
	{
		Logger.LogMessage("Deleting " + path, Logger.LogType.Serialization);
		Engine.Delete(path);
	}

	/// <summary>
	/// Each saved game's bare file name ("C01M02.634000000000000000.My Save.sav"), relative to
	/// Constants.WriteablePath, with the time the file was last written.
	/// </summary>
	public Dictionary<string, DateTime> SaveGameFiles
	{
		get
		{
			var files = new Dictionary<string, DateTime>();
			if (!Directory.Exists(Constants.WriteablePath))
			{
				return files;
			}

			foreach (string file in Directory.GetFiles(Constants.WriteablePath))
			{
				if (file.EndsWith(Constants.SaveGameFileExtension, StringComparison.OrdinalIgnoreCase))
				{
					files[Path.GetFileName(file)] = File.GetLastWriteTime(file);
				}
			}
			return files;
		}
	}
}
