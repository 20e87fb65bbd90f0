using UnityEngine;

/// <summary>
/// Per-run data handed from the menus to the loading scene. It lives on an object that survives
/// scene changes.
/// </summary>
public class PersistentData : MonoBehaviour
{
    public bool Continuing = false;
    public string LevelToLoad = string.Empty;
    /// <summary>
    /// A value of -1 means no background or tip has been shown yet.
    /// </summary>
    public int LastBackground = -1;
    public int LastTip = -1;

    /// <summary>
    /// When the script is loaded into memory keep it in memory between levels.
    /// </summary>
    public void Start()
    {
        DontDestroyOnLoad(gameObject);
    }
}
