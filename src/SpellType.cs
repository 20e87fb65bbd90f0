/// <summary>
/// Spell kinds are numbered implicitly from zero. The final Count member equals the number of
/// members before it, thirty-five, which makes it usable as a size or loop bound. A value inserted
/// before Count shifts Count and every later value.
/// </summary>
public enum SpellType
{
    Augmentation,
    DivineBlessing,
    ExploitDefense,
    FieryBreath,
    Freeze,
    Frenzy,
    NoMercy,
    PetrifyingGaze,
    RootsOfEvil,
    Trample,
    IceStorm,
    Lightning,
    MagicalBoost,
    MagicalWard,
    PhysicalBoost,
    PhysicalWard,
    ChillOut,
    DivineLight,
    DragonFear,
    Stealth,
    MeteorStrike,
    CombatSupportArrows,
    CombatSupportFireballs,
    CutSpellsBelow,
    MindControl,
    Sacrifice,
    Random,
    VictoryBalloons,
    SummonDireWolf,
    Enfeeble,
    Placeholder,
    CombatSupportLightning,
    CombatSupportSiegeTower,
    Chaos,
    LifeTap,
    Count
}
