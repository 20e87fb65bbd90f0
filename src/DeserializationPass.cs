/// <summary>
/// Used to signal that two different deserialization functions are to be called,
/// in case of dependency issues for example.
/// </summary>
public enum DeserializationPass
{
    /// <summary>
    /// The first pass runs before Second, so later dependencies can resolve.
    /// </summary>
    First,
    Second
}
