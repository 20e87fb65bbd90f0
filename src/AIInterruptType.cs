/// <summary>
/// Three interrupt values, numbered implicitly from zero in declaration order.
/// </summary>
public enum AIInterruptType
{
    WoundedComrade,
    NearbyStructure,
    NearbyEnemy
}
