/// <summary>
/// A hero instant spell for the Hunter with a CooldownTime of 5 and zero Duration that plays the
/// Poof effect. Invoke only calls the base, so InstantSpell supplies all of its behavior.
/// </summary>
internal class SummonDireWolf : InstantSpell
{
    public SummonDireWolf()
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.SUMMON_WOLF");
        Description = StringTable.GetString("SPELL.DESCRIPTION.SUMMON_WOLF");
        Type = SpellType.SummonDireWolf;

        CooldownTime = 5;
        CooldownTimeRemaining = 0;
        Duration = 0;

        IconImage = "Spell_Summon_Wolves";
        SoundFile = "spell/cabus/summonwolf/spell_cabus_summonWolf_01";
        EffectName = Constants.ParticleEffectsPath + "Poof";
        Owner = Constants.UnitType.Hunter;
    }

    /// <summary>
    /// This adds nothing beyond the base call.
    /// </summary>
    protected override void Invoke(MapEntity caster, Map.Cell target)
    {
        base.Invoke(caster, target);
    }
}
