using System.Collections.Generic;
using UnityEngine;

namespace Bridaro.Common
{
	/// <summary>
	/// The game's log. Every message carries a LogType; messages of a muted type are dropped, the
	/// others go to the engine's console as a log line, a warning or an error.
	/// </summary>
	public static class Logger
	{
		public enum LogType
		{
			Info,
			Verbose,
			Warning,
			Error,
			AI,
			Combat,
			Spells,
			Input,
			Serialization,
			Achievements
		}

		/// <summary>
		/// Types that are not printed: they fire every frame.
		/// </summary>
		public static readonly HashSet<LogType> MutedTypes = new HashSet<LogType> { LogType.Input, LogType.Verbose };

		public static void LogMessage(string message)
		{
			LogMessage(message, LogType.Info);
		}

		public static void LogMessage(string message, LogType type)
		{
			if (MutedTypes.Contains(type))
			{
				return;
			}

			switch (type)
			{
				case LogType.Error:
					Debug.LogError(message);
					break;
				case LogType.Warning:
					Debug.LogWarning(message);
					break;
				case LogType.Info:
					Debug.Log(message);
					break;
				default:
					Debug.Log("[" + type + "] " + message);
					break;
			}
		}

		/// <summary>
		/// Formats the message with string.Format; without arguments the format is logged as it is.
		/// </summary>
		public static void LogFormattedMessage(LogType type, string format, params object[] args)
		{
			if (MutedTypes.Contains(type))
			{
				return;
			}
			LogMessage(args == null || args.Length == 0 ? format : string.Format(format, args), type);
		}

		/// <summary>
		/// Per-frame chatter, logged at Verbose level.
		/// </summary>
		public static void Spam(string format, params object[] args)
		{
			LogFormattedMessage(LogType.Verbose, format, args);
		}
	}
}
