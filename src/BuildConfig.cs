using UnityEngine;

/// <summary>
/// A static class for identifying platform-specific values used to resolve platform-specific issues.
/// Certain values may need to be compiled with a release, and this class does that
/// </summary>

public class BuildConfig
{
    public static string CompanyName = "Example Studio";
    public static string ProductName = "Highborn";
    public static string BundleIdentifier = "net.examplestudio.Highborn";

    public static bool _debug = false;
    public static Markets CurrentMarket = Markets.Steam;

    /// <summary>
    /// SYSTEM WHICH THIS GAME INSTANCE IS EXECUTING ON
    /// </summary>
    public static Systems CurrentSystem = BuildConfig.Systems.PC;

    /// <summary>
    /// Return the appropriate path to the user directory on all platforms
    /// </summary>
    public static string UserPath
    {
        get
        {
            // Personal maps to the user's home or documents folder, depending on the platform.
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        }
    }

    /// <summary>
    /// On Mac, saves go under Library/Application Support, keyed by the bundle identifier.
    /// Everywhere else they go under LocalApplicationData/CompanyName/ProductName. Both paths end
    /// with a slash.
    /// </summary>
    public static string UserSavePath
    {
        get
        {
            if(CurrentSystem == BuildConfig.Systems.Mac)
            {
                return UserPath + "/Library/Application Support/" + BundleIdentifier + "/Save_Games/";
            }
            else
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/" + CompanyName + "/" + ProductName + "/Save_Games/";
            }
        }
    }

    /// <summary>
    /// Returns the version string associated with this game
    /// </summary>
    public static string VersionString
    {
        get
        {
            // If the version asset is missing, the error is logged and an empty string is
            // returned.
            string tVersion = string.Empty;

            TextAsset tAsset = Resources.Load("BuildData/appversion", typeof(TextAsset)) as TextAsset;
            
            if (tAsset != null)
            {
                tVersion = tAsset.text;

                // The text has already been copied out, so the asset can be unloaded. Each read of
                // the property loads the file again.
                Resources.UnloadAsset(tAsset);
            }
            else
            {
                Debug.LogError("GetVersionNumber - Failed to open appversion.txt!");
            }

            return tVersion;
        }
    }

    public enum Markets
    {
        None,
        Steam,
        MacAppstore,
        MetroAppstore
    }

    public enum Systems
    {
        PC,
        Mac
    }
}
