/// <summary>
/// A non-hero single-target spell with a 4-second cast that deals 50 physical damage to the chosen
/// cell's occupant after the base Invoke.
/// </summary>
internal class MeteorStrike : CombatSpell
{
    /// <summary>
    /// This is the same value Invoke passes literally to TakeDamage.
    /// </summary>
    public const Constants.DamageType DamageType = Constants.DamageType.Physical;

    public MeteorStrike()
    {
        Damage = 50;
        CastDuration = 4f;
        IsHeroSpell = false;
        Name = StringTable.GetString("SPELL.NAME.METEOR_STRIKE");
        Description = StringTable.GetString("SPELL.DESCRIPTION.METEOR_STRIKE");
        Type = SpellType.MeteorStrike;
        

        CooldownTime = 2;
        CooldownTimeRemaining = 0;
        IconImage = "Spell_Life_meteor";
        SoundFile = "spell/meteorstorm/spell_meteorstorm_01";

        EffectName = Constants.ParticleEffectsPath + "meteorStormBase";
        IntendedTarget = TargetType.Enemy;
    }

    protected override void Invoke(MapEntity caster, Map.Cell cell)
    {
        base.Invoke(caster, cell);

        var target = cell.Entity;

        // Actors take the damage themselves and a structure forwards it to its Defenders. Other
        // entities and empty cells are ignored.
        if(target is Actor)
        {
            (target as Actor).TakeDamage(Damage, Constants.DamageType.Physical, true);
        }
        else if (target is Structure)
        {
            (target as Structure).Defenders.TakeDamage(Damage, Constants.DamageType.Physical, true);
        }
    }
}
