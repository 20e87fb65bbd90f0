/// <summary>
/// Dragon hero strike: a blast of fire deals 50 magical damage to the entity in the target cell,
/// then the dragon attacks it.
/// </summary>
internal class FieryBreath : CombatSpell
{
    /// <summary>
    /// The damage type is Magical, and it is passed along with Damage on every hit made in Invoke
    /// below.
    /// </summary>
    public const Constants.DamageType DamageType = Constants.DamageType.Magical;

    public FieryBreath()
    {
        // Invoke deals this as a flat 50 to the entity in the target cell, 10 more than the
        // paladin's DivineLight.
        Damage = 50;
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.FIERY_BREATH");
        Description = StringTable.GetString("SPELL.DESCRIPTION.FIERY_BREATH");
        Type = SpellType.FieryBreath;

        CooldownTime = 3;
        CooldownTimeRemaining = 0;
        SoundFile = "spell/fierybreath/spell_fieryBreath_01";

        EffectName = Constants.ParticleEffectsPath + "fieryBreathBase";
        HeroIconImages = new System.Collections.Generic.List<string>(3)
        {
            "UI_Monty_Breath_01",
            "UI_Monty_Breath_02",
            "UI_Monty_Breath_03",
        };

        // The spell starts with the first of the three hero icons.
        IconImage = HeroIconImages[0];

        Owner = Constants.UnitType.Dragon;
        IntendedTarget = TargetType.Enemy;
    }

    protected override void Invoke(MapEntity caster, Map.Cell cell)
    {
        // The base invocation runs first, then the fire's own damage follows.
        base.Invoke(caster, cell);

        // An actor is burned directly. A structure passes the 50 to its Defenders. Anything else,
        // or a null Entity, matches neither test, so no damage is dealt.
        var target = cell.Entity;
        if (target is Actor)
        {
            (target as Actor).TakeDamage(Damage, DamageType, true);
        }
        else if (target is Structure)
        {
            (target as Structure).Defenders.TakeDamage(Damage, DamageType, true);
        }
    }
}
