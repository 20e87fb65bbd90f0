/// <summary>
/// A non-hero single-target spell that deals 50 magical damage to the chosen cell's occupant once
/// the base Invoke has run.
/// </summary>
internal class Lightning : CombatSpell
{
    /// <summary>
    /// This matches the damage type that Invoke passes literally to TakeDamage.
    /// </summary>
    public const Constants.DamageType DamageType = Constants.DamageType.Magical;

    public Lightning()
    {
        Damage = 50;
        IsHeroSpell = false;
        Name = StringTable.GetString("SPELL.NAME.LIGHTNING");
        Description = StringTable.GetString("SPELL.DESCRIPTION.LIGHTNING");
        Type = SpellType.Lightning;

        CooldownTime = 2;
        CooldownTimeRemaining = 0;
        IconImage = "Icon_Spell_Lightning";
        SoundFile = "spell/lightning/spell_lightning_02";

        EffectName = Constants.ParticleEffectsPath + "lightningBoltBase";
        IntendedTarget = TargetType.Enemy;
    }

    protected override void Invoke(MapEntity caster, Map.Cell cell)
    {
        base.Invoke(caster, cell);

        var target = cell.Entity;
        // An actor is hit directly and a structure passes the damage to its Defenders. Anything
        // else, including an empty cell, is left untouched.
        if (target is Actor)
        {
            (target as Actor).TakeDamage(Damage, Constants.DamageType.Magical, true);
        }
        else if (target is Structure)
        {
            (target as Structure).Defenders.TakeDamage(Damage, Constants.DamageType.Magical, true);
        }
    }
}
