/*
 * Plays an intro movie and its soundtrack full screen, then loads the main menu when the movie
 * stops playing, or at once if the movie resource can't be loaded.
 */
using UnityEngine;

public class IntroSceneScript : MonoBehaviour
{
    private MovieTexture _movieTexture;
    private AudioSource _audioSource;

    void Awake()
    {
        AltTabHack.CreateIfNeeded();

        _movieTexture = Resources.Load("UI/jsg-reencode", typeof(MovieTexture)) as MovieTexture;

        if (_movieTexture == null)
        {
            Application.LoadLevel("MainMenu");
            return;
        }

        // The movie's sound plays through an AudioSource added here, started alongside the texture
        // in Start.
        _audioSource = gameObject.AddComponent<AudioSource>();
        _audioSource.clip = _movieTexture.audioClip;
    }

    void Start()
    {
        _movieTexture.Play();
        _audioSource.Play();
    }

	void Update ()
    {
        if (_movieTexture != null && !_movieTexture.isPlaying)
        {
            Application.LoadLevel("MainMenu");
        }	
	}

    void OnGUI()
    {
        if (_movieTexture != null && _movieTexture.isReadyToPlay && _movieTexture.isPlaying)
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), _movieTexture, ScaleMode.ScaleToFit, false);
    }
}
