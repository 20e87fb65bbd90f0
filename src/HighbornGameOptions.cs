/*
 * Holds the player's video, audio, text-scrolling and mission-progress settings as one lazily
 * loaded instance, read from and written to GameOptions.json under the writable path. The first
 * read of CurrentOptions builds defaults and overlays whatever keys the file holds. Apply pushes
 * the current values into Unity's quality, screen, lighting and audio settings and then saves the
 * file. Callers change properties on CurrentOptions, set the static change flags when resolution
 * or display mode differ from disk, and then call Apply. The mission unlock and win maps are keyed
 * by every name in the Missions enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bridaro.Common;
using UnityEngine;
using Light = UnityEngine.Light;
using Logger = Bridaro.Common.Logger;
using Resolution = UnityEngine.Resolution;
using Utility = Bridaro.Common.Utility;

public class HighbornGameOptions
{
    public enum Changes {ApplyNeeded, ApplyNotNeeded, None};

    private HighbornGameOptions()
    {
    }

    /// <summary>
    /// Null until the first CurrentOptions read, and only LoadOptions fills it; nothing in this
    /// class sets it back to null, so the file is read at most once per run.
    /// </summary>
    private static HighbornGameOptions _currentOptions = null;

    public bool IsFullScreen { get; set; }
    public bool IsVsyncEnabled {get;set;}
    public int AntiAliasing { get; set; }
    public Resolution ScreenResolution { get; set; }
    // Since the resolution can have the same dimensions as either the windowed mode, or fullscreen mode, we need to track whether
    // things changed relative to what's on disk
    public static bool DidScreenResolutionChange { get; set; }
    /// <summary>
    /// Static, so it is kept apart from the options instance; Apply checks it together with
    /// DidScreenResolutionChange to decide whether Screen.SetResolution runs at all.
    /// </summary>
    public static bool DidDisplayModeChange { get; set;}
    public bool AreShadowsEnabled {get;set;}
    public int TextureQuality { get; set;}
    public float MasterVolumeLevel { get; set; }
    public float MusicVolumeLevel { get; set; }
    public float SfxVolumeLevel { get; set; }
    public int SoundQualityLevel { get; set; }
    /// <summary>
    /// Keyed by Missions enum name; SaveOptions indexes it for every enum name, so it must hold an
    /// entry for each one, which GetDefaultOptions provides.
    /// </summary>
    public Dictionary<string, bool> MissionUnlocks { get; set; }
    public Dictionary<string, bool> MissionWins { get; set; }
    public bool IsScrollingTextEnabled { get; set; }

    /// <summary>
    /// Lazy accessor that every static method here goes through, so the first call from any of them
    /// triggers the disk read.
    /// </summary>
    public static HighbornGameOptions CurrentOptions {
        get {
            if (_currentOptions == null) {
                _currentOptions = LoadOptions();
            }
            return _currentOptions;
        }
    }

    private static HighbornGameOptions GetDefaultOptions()
    {
        Dictionary<string, bool> missionUnlocks = new Dictionary<string, bool>();
        Dictionary<string, bool> missionWins = new Dictionary<string, bool>();
        // The rule, traced: a name ending in "1" is unlocked whatever its first letter; any other
        // name is unlocked unless it starts with "C". So a name starting with "C" and ending in
        // "2" is locked.
        foreach (string missionName in Enum.GetNames(typeof(Missions))) {
            if (missionName.EndsWith("1")) {
                missionUnlocks.Add(missionName, true);      // since the first mission in a story starts unlocked
            }
            else {
                if (!missionName.StartsWith("C")) {
                    missionUnlocks.Add(missionName, true);  // similar to the first mission in a story, but it's also a sidequest
                }
                else {
                    missionUnlocks.Add(missionName, false); // lock the story missions
                }
            }
            // Every mission starts unwon, so both maps share the same key set.
            missionWins.Add(missionName, false);
        }
        
        // Screen.currentResolution is the display's mode at the time of the call; LoadOptions may
        // replace it with a stored match.
        var options = new HighbornGameOptions
                          {
                              IsFullScreen = true,
                              IsVsyncEnabled = true,
                              AntiAliasing = 0,
                              ScreenResolution = Screen.currentResolution,
                              AreShadowsEnabled = true,
                              TextureQuality = 0,
                              MasterVolumeLevel = 1.0f,
                              MusicVolumeLevel = 1.0f,
                              SfxVolumeLevel = 1.0f,
                              MissionUnlocks = missionUnlocks,
                              MissionWins = missionWins,
                              IsScrollingTextEnabled = true,
                          };
        
        return options;
    }

    /// <summary>
    /// Cached reference to the scene's main light; Unity reports a destroyed component as equal to
    /// null, so after a scene change the next Apply or ApplyTrickySettings searches again.
    /// </summary>
    private static Light MainLight { get; set; }

    /// <summary>
    /// Maps each ambient AudioSource to its volume with the master and SFX levels divided out, so
    /// its base loudness can be recovered even after a zero level silenced it.
    /// </summary>
    private static Dictionary<AudioSource, float> AmbientNormalizedVolumes = new Dictionary<AudioSource, float>();

    /// <summary>
    /// Order matters: the old master and SFX levels are read before the new ones are written so
    /// ambient volumes can be rescaled, and SaveOptions runs last so the file matches what was
    /// applied. includeDangerousOptions gates only the anti-aliasing change.
    /// </summary>
    public static void Apply(bool includeDangerousOptions)
    {
        // A vSyncCount of 1 waits for each vertical blank; 0 turns syncing off.
        QualitySettings.vSyncCount = CurrentOptions.IsVsyncEnabled ? 1 : 0;

        if (includeDangerousOptions)
            QualitySettings.antiAliasing = CurrentOptions.AntiAliasing; // seems to work now (not in 4.0)

        // SetResolution runs only when one of the flags is set, so an Apply that changes only
        // audio or shadows leaves the display mode alone.
        if (DidScreenResolutionChange || DidDisplayModeChange) {
            Logger.Spam("Setting screen resolution to {0} x {1}", CurrentOptions.ScreenResolution.width, CurrentOptions.ScreenResolution.height);
            Screen.SetResolution(CurrentOptions.ScreenResolution.width, CurrentOptions.ScreenResolution.height,
                                 CurrentOptions.IsFullScreen);
        }

        if (MainLight == null) {  // only find this once
            // Walks Lights, then Lightmapping, then MainLight; if any level is missing, MainLight
            // stays null and shadows are left unchanged for this call.
            var lights = GameObject.Find("Lights");
            if (lights != null) {
                var lightMapping = Utility.FindChildObject(lights, "Lightmapping");
                if (    lightMapping    != null) {
                    var mainLightObject = Utility.FindChildObject(lightMapping,"MainLight");
                    if (mainLightObject != null) {
                        MainLight = mainLightObject.GetComponent<Light>();
                    }
                }
            }
        }
        if (MainLight != null) {
            // Enabled shadows are always hard shadows.
            MainLight.shadows = CurrentOptions.AreShadowsEnabled ? LightShadows.Hard : LightShadows.None;
        }
        Logger.Spam("HighbornGameOptions.Apply() shadows enabled? {0}", CurrentOptions.AreShadowsEnabled);
        // In Unity a masterTextureLimit of 0 is full resolution and each step up halves texture
        // size, so a TextureQuality of 0 is the sharpest.
        QualitySettings.masterTextureLimit = CurrentOptions.TextureQuality;

        // Captured before the writes below so the ambient loop can divide out the old mix.
        float masterVolume = AudioManager.Instance.AudioLevels[HBAudioType.Master];
        float sfxVolume = AudioManager.Instance.AudioLevels[HBAudioType.SFX];

        AudioManager.Instance.AudioLevels[HBAudioType.Master] = CurrentOptions.MasterVolumeLevel;
        AudioManager.Instance.AudioLevels[HBAudioType.SFX] = CurrentOptions.SfxVolumeLevel;
        AudioManager.Instance.AudioLevels[HBAudioType.Music] = CurrentOptions.MusicVolumeLevel;

        var ambientSounds = GameObject.Find("AmbientSounds");
        if (ambientSounds != null) {
            var audioSources = ambientSounds.GetComponentsInChildren<AudioSource>();
            // Worked example: old master 0.5 and SFX 0.8 give an oldLevel of 0.4. A source at 0.2
            // normalizes to 0.5, and with a new master of 1.0 and SFX of 0.6 it becomes
            // 0.5*1.0*0.6 = 0.3. The music level plays no part.
            var oldLevel = masterVolume*sfxVolume;
            var normalizedVolumes = new Dictionary<AudioSource, float>();
            foreach (var source in audioSources) {
                float normalizedValue;
                if (oldLevel > 0f) {
                    normalizedValue = source.volume/oldLevel;
                } else if (!AmbientNormalizedVolumes.TryGetValue(source, out normalizedValue)) {
                    normalizedValue = source.volume;
                }
                normalizedVolumes[source] = normalizedValue;
                source.volume = normalizedValue*AudioManager.Instance.AudioLevels[HBAudioType.Master]*
                                AudioManager.Instance.AudioLevels[HBAudioType.SFX];
            }
            // Replaced, not merged, so sources no longer under AmbientSounds drop out of the
            // cache.
            AmbientNormalizedVolumes = normalizedVolumes;
        }

        SaveOptions();
        // Cleared after saving, since the file now records the applied resolution.
        DidScreenResolutionChange = false;
    }

    // If you only want to update the tricky settings, call this method
    public static void ApplyTrickySettings()
    {
        // Applies only the shadow setting, with the same light lookup and cache as Apply; it
        // changes no other setting and does not write the file.
        if (MainLight == null) // only find this once
        {
            var lights = GameObject.Find("Lights");
            if (lights != null)
            {
                var lightMapping = Utility.FindChildObject(lights, "Lightmapping");
                if (lightMapping != null)
                {
                    var mainLightObject = Utility.FindChildObject(lightMapping, "MainLight");
                    if (mainLightObject != null)
                    {
                        MainLight = mainLightObject.GetComponent<Light>();
                    }
                }
            }
        }
        if (MainLight != null)
        {
            MainLight.shadows = CurrentOptions.AreShadowsEnabled ? LightShadows.Hard : LightShadows.None;
        }
    }

    /// <summary>
    /// Starts from defaults so any key absent from the file keeps its default, then overlays each
    /// stored value. When Load returns null the result is pure defaults with the display's current
    /// resolution.
    /// </summary>
    private static HighbornGameOptions LoadOptions()
    {
        var options = GetDefaultOptions();

        var path = string.Format("{0}/GameOptions.json", Constants.WriteablePath);
        Logger.Spam("HighbornGameOptions.LoadOptions() Loading options from path {0}", path);

        var dictionary = JSSerializationManager.Instance.Load(path);
        if (dictionary == null) {
            Logger.Spam("HighbornGameOptions.LoadOptions() cached options not found");
            options.ScreenResolution = Screen.currentResolution;
            return options;
        }

        if (dictionary.ContainsKey("Video_DisplayResolution_width") && dictionary.ContainsKey("Video_DisplayResolution_height")) {

            // These are unboxing casts, so the stored values must be boxed ints here and bools for
            // the flags below; the volumes use Convert.ToSingle instead, which accepts any numeric
            // type.
            var resolutionWidth = (int)dictionary["Video_DisplayResolution_width"];
            var resolutionHeight = (int)dictionary["Video_DisplayResolution_height"];

            Logger.Spam("HighbornGameOptions.LoadOptions() screen resolution dimensions found, {0}x{1}", resolutionWidth, resolutionHeight);

            //
            // set a default resolution in case we can't find the one that is in the options file
            //
            var resolutions = Screen.resolutions;
            // The fallback is the last entry of Screen.resolutions. It is kept when no listed mode
            // both meets the minimum size and matches the stored width and height.
            options.ScreenResolution = resolutions.Last();  // gotta pick something
            Logger.Spam("HighbornGameOptions.LoadOptions() defaulting to screen dimentions {0}x{1}", options.ScreenResolution.width, options.ScreenResolution.height);

            foreach (var aResolution in resolutions) {
                // Example: a stored 1024x768 never matches because 1024 is under 1280, so the
                // fallback stays. A stored 1920x1080 matches a listed mode, and the loop stops at
                // the first such entry, taking that entry's refresh rate too.
                if (aResolution.width < 1280 || aResolution.height < 768) {
                    continue;   // skip resolutions we can't support
                }
                
                Logger.Spam("HighbornGameOptions.LoadOptions() trying screen dimensions {0}x{1}", aResolution.width, aResolution.height);
                if (aResolution.width == resolutionWidth && aResolution.height == resolutionHeight) {
                    Logger.Spam("HighbornGameOptions.LoadOptions() matching screen resolution dimensions found, {0}x{1}", resolutionWidth, resolutionHeight);
                    options.ScreenResolution = aResolution;
                    break;
                }
            }

        } else {
            Logger.Spam("HighbornGameOptions.LoadOptions() No valid screen resolution found in the dictionary @ {0}", path);
            options.ScreenResolution = Screen.currentResolution;
        }

        if (dictionary.ContainsKey("Video_DisplayMode")) {
            options.IsFullScreen = (bool)dictionary["Video_DisplayMode"];
        }
        if (dictionary.ContainsKey("Video_TextureQuality")) {
            options.TextureQuality = (int)dictionary["Video_TextureQuality"];
        }
        if (dictionary.ContainsKey("Video_AreShadowsEnabled")) {
            options.AreShadowsEnabled = (bool)dictionary["Video_AreShadowsEnabled"];
        }
        if (dictionary.ContainsKey("Video_AntiAliasing")) {
            options.AntiAliasing = (int)dictionary["Video_AntiAliasing"];
        }
        if (dictionary.ContainsKey("Video_VSync")) {
            options.IsVsyncEnabled = (bool)dictionary["Video_VSync"];
        }
        if (dictionary.ContainsKey("Audio_MasterVolume")) {
            options.MasterVolumeLevel = Convert.ToSingle(dictionary["Audio_MasterVolume"]);
        }
        if (dictionary.ContainsKey("Audio_MusicVolume")) {
            options.MusicVolumeLevel = Convert.ToSingle(dictionary["Audio_MusicVolume"]);
        }
        if (dictionary.ContainsKey("Audio_SfxVolume")) {
            options.SfxVolumeLevel = Convert.ToSingle(dictionary["Audio_SfxVolume"]);
        }
        if (dictionary.ContainsKey("IsScrollingTextEnabled")) {
            options.IsScrollingTextEnabled = (bool) dictionary["IsScrollingTextEnabled"];
        }

        // mission unlocks and wins
        foreach (string missionName in Enum.GetNames(typeof(Missions))) {
            // Keys use the same "Unlocked_" and "Won_" prefixes that SaveOptions writes. An enum
            // name with no stored key keeps its default values, and stored keys for names not in
            // the enum are ignored.
            string unlockKey = string.Format("Unlocked_{0}", missionName);
            if (dictionary.ContainsKey(unlockKey)) {
                bool unlocked = (bool)dictionary[unlockKey];
                options.MissionUnlocks[missionName] = unlocked;
            }

            var winKey = string.Format("Won_{0}", missionName);
            if (dictionary.ContainsKey(winKey)) {
                bool wasWon = (bool)dictionary[winKey];
                options.MissionWins[missionName] = wasWon;
            }
        }

        return options;
    }

    /// <summary>
    /// Rebuilds the whole file from CurrentOptions on each call, using the key names LoadOptions
    /// reads; a key left out here would revert to its default on the next load.
    /// </summary>
    private static void SaveOptions()
    {
        var path = string.Format("{0}/GameOptions.json", Constants.WriteablePath);

        var dictionary = new Dictionary<string, object>();
        dictionary.Add("Video_DisplayResolution_width", CurrentOptions.ScreenResolution.width);
        dictionary.Add("Video_DisplayResolution_height", CurrentOptions.ScreenResolution.height);
        dictionary.Add("Video_DisplayMode", CurrentOptions.IsFullScreen);
        dictionary.Add("Video_TextureQuality", CurrentOptions.TextureQuality);
        dictionary.Add("Video_AreShadowsEnabled", CurrentOptions.AreShadowsEnabled);
        dictionary.Add("Video_AntiAliasing", CurrentOptions.AntiAliasing);
        dictionary.Add("Video_VSync", CurrentOptions.IsVsyncEnabled);
        dictionary.Add("Audio_MasterVolume", CurrentOptions.MasterVolumeLevel);
        dictionary.Add("Audio_MusicVolume", CurrentOptions.MusicVolumeLevel);
        dictionary.Add("Audio_SfxVolume", CurrentOptions.SfxVolumeLevel);
        dictionary.Add("IsScrollingTextEnabled", CurrentOptions.IsScrollingTextEnabled);

        foreach (string missionName in Enum.GetNames(typeof(Missions))) {
            // The indexer throws KeyNotFoundException for a Missions name with no entry; the
            // defaults from GetDefaultOptions fill every name.
            dictionary.Add(string.Format("Unlocked_{0}", missionName), CurrentOptions.MissionUnlocks[missionName]);
            dictionary.Add(string.Format("Won_{0}", missionName), CurrentOptions.MissionWins[missionName]);
        }

        JSSerializationManager.Instance.Save(path, dictionary);
    }
}
