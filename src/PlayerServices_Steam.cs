/*
 * Routes achievements, stats and saves through Steamworks.SteamInterface instead of local files.
 * Awake creates a persistent Steamworks object, and until SteamInterface exists Ready is false and
 * the other members return false or null or do nothing.
 */
using UnityEngine;

public class PlayerServices_Steam : PlayerServices {
	
	
	public override void Awake () {
		GameObject steamWorks = new GameObject("Steamworks");
		steamWorks.AddComponent<Steamworks>();
		DontDestroyOnLoad(steamWorks);
	}
	
	public override bool Ready {
		get{
			if(Steamworks.SteamInterface != null)
			{
				return true;
			}
			return false;
		}
	}
	
	public override bool UnlockAchievment(string achievmentID)
	{
		// Logs through the base class first, so the message appears even when the interface is
		// missing.
		base.UnlockAchievment(achievmentID);
		if(Steamworks.SteamInterface == null)
		{
			return false;
		}
		Steamworks.SteamInterface.Stats.SetAchievement(achievmentID);
		// The result is whether StoreStats succeeded.
		return Steamworks.SteamInterface.Stats.StoreStats();
	}
	
	public override byte[] ReadSave(string fileName)
	{
		if (Steamworks.SteamInterface == null) {
			return null;
		}
		// Uses the protected field, so the buffer has SaveReadSize bytes whatever the cloud file's
		// length.
		byte[] fileBuffer = new byte[saveReadSize];
		Steamworks.SteamInterface.Cloud.Read(fileName,fileBuffer);
		return fileBuffer;
	}
	
	public override bool WriteSave(string fileName, byte[] saveData)
	{
		if (Steamworks.SteamInterface == null) {
			return false;
		}
		return Steamworks.SteamInterface.Cloud.Write(fileName, saveData);
	}
	
	public override void ResetAllStats ()
	{
		if (Steamworks.SteamInterface != null) {
			Steamworks.SteamInterface.Stats.ResetAllStats(true);
		} 
	}
	
}
