// Stand-in for the Steam client library: no Steam client runs here, so SteamInterface stays null.
using UnityEngine;

/// <summary>
/// The component that would connect to a running Steam client. With none running, SteamInterface
/// stays null and the Steam services report that they are not ready.
/// </summary>
public class Steamworks : MonoBehaviour
{
	/// <summary>The connected client; null while no Steam client runs.</summary>
	public static Client SteamInterface { get; private set; }

	/// <summary>
	/// What a connected client offers. Only a running Steam client supplies one.
	/// </summary>
	public abstract class Client
	{
		public abstract StatsApi Stats { get; }
		public abstract CloudApi Cloud { get; }
	}

	/// <summary>Achievements and stats of the signed-in player.</summary>
	public abstract class StatsApi
	{
		/// <summary>Marks the achievement as reached; StoreStats sends it.</summary>
		public abstract bool SetAchievement(string achievementId);
		public abstract bool StoreStats();
		public abstract bool ResetAllStats(bool achievementsToo);
	}

	/// <summary>Files kept in the player's cloud storage.</summary>
	public abstract class CloudApi
	{
		/// <summary>Reads the file into buffer; returns the bytes read.</summary>
		public abstract int Read(string fileName, byte[] buffer);
		public abstract bool Write(string fileName, byte[] data);
	}
}
