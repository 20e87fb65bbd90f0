/// <summary>
/// This enumeration defines the types of audio loops and one-shots that can be played in the game.
/// </summary>
public enum HBAudioType
{
    /// <summary>
    /// The master volume. Modify this to alter the volume of all audio types together.
    /// </summary>
    Master,

    /// <summary>
    /// Volume for audio one-shots, such as those played for attack and magic effects.
    /// </summary>
    SFX,

    /// <summary>
    /// Volume for looping audio, such as background music or ambient audio.
    /// </summary>
    Music,
} // end HBAudioType
