/// <summary>
/// This enum helps abstract serialization away from Steam, cloud, or wherever
/// we might want to save to. These are anticipated save locations.
/// </summary>
public enum SerializationTypes
{
    /// <summary>
    /// Returned by ISerializationEngine.GetSerializationType to name an engine's backend.
    /// </summary>
    File,
    Cloud,
    Steam,
}
