/// <summary>
/// Five goal values, numbered implicitly from zero in declaration order.
/// </summary>
public enum AIGoalType
{
    Attack,
    Guard,
    Heal,
    MoveTo,
    Patrol,
}
