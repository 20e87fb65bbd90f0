/*
 * Runs the loading screen shown between scenes. It reads the target level from the PersistentData
 * object, falling back to MainMenu, and shows a random background with its matching fill colour, a
 * random tip and the level's title image. Once a four-second countdown in Update runs out, it
 * loads the level asynchronously. PersistentData remembers the last background and tip so the next
 * screen avoids repeating them, and a play button that would load on click is wired but hidden
 * because _usingPlayButton is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LoadingScene : MonoBehaviour
{
    // delay before the next level is loaded
    private float _delayInterval = 4.0f;
    /// <summary>
    /// When true, Update skips the countdown and the visible play button loads the level instead;
    /// Start sets it to false.
    /// </summary>
    private bool _usingPlayButton;
    
    private float _delayTimer;
    private string _levelToLoad;
    /// <summary>
    /// One fill colour per background picture, in picture order, so picture n uses entry n - 1.
    /// </summary>
    private List<Color> _fillColors;


    // Use this for initialization
    void Start ()
	{		
        _usingPlayButton = false;
        _fillColors = new List<Color>();
        _fillColors.Add(new Color((float)(33.0/256.0), (float)(36.0/256.0), (float)(93.0/256.0)));
        _fillColors.Add(new Color((float)(12.0/256.0), (float)(7.0/256.0), (float)(20.0/256.0)));
        _fillColors.Add(new Color((float)(163.0/256.0), (float)(115.0/256.0), (float)(88.0/256.0)));
        _fillColors.Add(new Color((float)(52.0/256.0), (float)(18.0/256.0), (float)(10.0/256.0)));
        _fillColors.Add(new Color((float)(37.0/256.0), (float)(44.0/256.0), (float)(61.0/256.0)));

        PersistentData data = null;
        GameObject pData = GameObject.Find("PersistentData");
        
		if (pData != null)
        {
            data = pData.GetComponent<PersistentData>();
            _levelToLoad = data.LevelToLoad;
        }
        else
        {
            _levelToLoad = "MainMenu";
        }

        _delayTimer = _delayInterval;

        // The color panel is used to hide the FoW.
        UISlicedSprite fillSprite = this.gameObject.GetComponentsInChildren<UISlicedSprite>().FirstOrDefault(sprite => sprite.name == "ColorPanel");
        // Each element is found by name among the children; if one is missing, its variable is
        // null and its first use below throws.
        UITexture backgroundTexture = this.gameObject.GetComponentsInChildren<UITexture>().FirstOrDefault(texture => texture.name == "Background");
        UITexture levelFlair = this.gameObject.GetComponentsInChildren<UITexture>().FirstOrDefault(texture => texture.name == "LevelPanel");
        UITexture tipTexture = this.gameObject.GetComponentsInChildren<UITexture>().FirstOrDefault(texture => texture.name == "Tip");

        int randomPic;
        if (data != null)
        {
            // Pick a background different from the last one
            randomPic = UnityEngine.Random.Range(1, 6);
            // Integer Random.Range excludes the upper bound, so pictures run from 1 to 5, and the
            // reroll has four other values to land on.
            while (randomPic == data.LastBackground)
            {
                randomPic = UnityEngine.Random.Range(1, 6);
            }

            // Save the new last background so we do not repeat it
            data.LastBackground = randomPic;
        }
        else
        {
            randomPic = UnityEngine.Random.Range(1, 6);
        }
        
        //load background
		backgroundTexture.mainTexture = Resources.Load("LoadingScene/loading_screen_0" + randomPic) as Texture2D;

        // Picture 3, for example, loads "loading_screen_03" and uses the third colour.
        fillSprite.color = _fillColors[randomPic - 1];

        
        int loadingTipIndex;
        if (data != null)
        {
            // Tips are numbered 1 to 37, again with the upper bound excluded.
            loadingTipIndex = UnityEngine.Random.Range(1, 38);
            while (loadingTipIndex == data.LastTip)
            {
                loadingTipIndex = UnityEngine.Random.Range(1, 38);
            }

            // Save the new last tip so we do not repeat it
            data.LastTip = loadingTipIndex;
        }
        else
        {
            loadingTipIndex = UnityEngine.Random.Range(1, 38);
        }

        // Tip 3 is not shown on the first level.
        if (_levelToLoad == "C01M01" && loadingTipIndex == 3)
        {
            // Rerolls within 4 to 37 only, so tip 3 never shows before the first level.
            loadingTipIndex = UnityEngine.Random.Range(4, 38);
        }

        //load tips
        tipTexture.mainTexture = Resources.Load("LoadingScene/tip_random_" + loadingTipIndex) as Texture2D;

        string playButtonName = "PlayButton";
        UIButton uiButton = this.gameObject.GetComponentsInChildren<UIButton>().FirstOrDefault(btn => btn.name == playButtonName);
        UITexture playTexture = uiButton.GetComponentsInChildren<UITexture>().FirstOrDefault(texture => texture.name == "Background");

        playTexture.mainTexture = Resources.Load("LoadingScene/play_button_static") as Texture2D;
        JSUIEventProxy uiProxy = uiButton.gameObject.AddComponent<JSUIEventProxy>();
        uiProxy.Click += (GameObject gameObj) =>
        {
            Application.LoadLevel(_levelToLoad);

        };


        // The click handler stays attached, but the button is hidden while _usingPlayButton is
        // false.
        uiButton.gameObject.SetActiveRecursively(_usingPlayButton);

        
        if (_levelToLoad != "MainMenu")
        {
            // Level "C01M01" loads "LoadingScene/loading_C01M01_title"; MainMenu has no title
            // image, so its panel is hidden.
            levelFlair.mainTexture = Resources.Load("LoadingScene/loading_" + _levelToLoad + "_title") as Texture2D;
        }
        else
        {
            levelFlair.gameObject.SetActiveRecursively(false);
        }
	}


    private void Update()
    {
        if(!_usingPlayButton)
       {      
            
            _delayTimer -= Time.deltaTime;
            if (_delayTimer <= 0.0f)
            {
                // Pushing the timer far ahead keeps the following frames from requesting the same
                // async load again.
                _delayTimer = 1000.0f;
                Application.LoadLevelAsync(_levelToLoad);
            }
        }
      
    }
    
}
