/*
 * Supplies one persistent service object for achievements, save files and stats, choosing a
 * market-specific subclass from BuildConfig.CurrentMarket the first time Instance is read. The
 * base class only logs achievements and reads and writes plain files under
 * BuildConfig.UserSavePath, and Ready always returns true here; subclasses override these virtual
 * members.
 */
using UnityEngine;
using System.IO;
using Bridaro.Common;

public class PlayerServices : MonoBehaviour {
	
	protected static PlayerServices _instance;
	
	protected int saveReadSize = 2048;
	
	public static PlayerServices Instance {
		get{
			// Created on first access; the component added here decides which overrides every
			// later call reaches.
			if(_instance == null)
			{
				GameObject go = new GameObject("PlayerServices");
				if(BuildConfig.CurrentMarket == BuildConfig.Markets.Steam)
				{
					_instance = go.AddComponent<PlayerServices_Steam>();
				}
				else if(BuildConfig.CurrentMarket == BuildConfig.Markets.MacAppstore)
				{
					_instance = go.AddComponent<PlayerServices_MacAppstore>();
				}
				else if(BuildConfig.CurrentMarket == BuildConfig.Markets.MetroAppstore)
				{
					_instance = go.AddComponent<PlayerServices_MetroAppstore>();
				}
				else
				{
					_instance = go.AddComponent<PlayerServices>();
				}
				DontDestroyOnLoad(go);
			}
			return _instance;
		}
	}
	
	public virtual void Start () {
	}
	
	public virtual void Awake () {
		
	}
	// Update is called once per frame
	public virtual void Update () {
	
	}
	
	
	public virtual bool UnlockAchievment(string achievmentID)
	{
		Logger.LogMessage("Achievement " + achievmentID + " unlocked", Logger.LogType.Achievements);
		return true;
	}
	
	
	public virtual byte[] ReadSave(string fileName)
	{
		string path = BuildConfig.UserSavePath + fileName;
		FileStream readFile = new FileStream(path,FileMode.Open,FileAccess.Read);
		// The result is always SaveReadSize bytes: with the default 2048, a 1500-byte file leaves
		// 548 trailing zeros and a 3000-byte file is cut to its first 2048 bytes.
		byte[] returnValue = new byte[SaveReadSize];
		readFile.Read( returnValue, 0, SaveReadSize );
		readFile.Close();
		return returnValue; 
	}
	
	public virtual bool WriteSave(string fileName, byte[] saveData)
	{
		// Creates the save folder if needed; FileMode.Create then replaces any file of the same
		// name.
		Directory.CreateDirectory(BuildConfig.UserSavePath);
		string path = BuildConfig.UserSavePath + fileName;
		FileStream writeFile = new FileStream(path,FileMode.Create,FileAccess.Write);
		writeFile.Write( saveData, 0, saveData.Length );
		writeFile.Close();
		return true;
	}
	
	public virtual bool Ready {
		get{
			return true;
		}
	}
	
	public int SaveReadSize {
		get { return saveReadSize; }
		set { saveReadSize = value; }
	}
	
	public virtual void ResetAllStats()
	{
	}
}
