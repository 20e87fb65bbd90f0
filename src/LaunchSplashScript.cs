using UnityEngine;

public class LaunchSplashScript : MonoBehaviour
{
    // Use this for initialization
	void Start () 
    {
	}
	
    // Update is called once per frame
	void Update () 
    {
        // Goes to the main menu three seconds after this scene loads.
        if (Time.timeSinceLevelLoad >= 3)
        {
            Application.LoadLevel("MainMenu");
        }
	}
}
