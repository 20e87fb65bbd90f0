/// <summary>
/// This is a list of states the local faction can be in.
/// </summary>
public enum LocalFactionState
{
    /// <summary>
    /// Mirrors the per-state input events declared in IFactionView.
    /// </summary>
    EnemyTurn,
    OurTurn,
    ShowingMoveRange,
    SpellAOESelection,
    WaitingForAction,
}
