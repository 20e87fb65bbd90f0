/// <summary>
/// Holds no state; only a parameterless constructor is defined.
/// </summary>
internal class EmptyType
{
    // Parameterless constructor
    public EmptyType()
    {
    }
}
