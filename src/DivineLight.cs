/// <summary>
/// Paladin hero strike: holy light deals 40 magical damage to the entity in the target cell, then
/// the paladin attacks it.
/// </summary>
internal class DivineLight : CombatSpell
{
    /// <summary>
    /// The damage type is Magical, and it is passed along with Damage on every hit made in Invoke
    /// below.
    /// </summary>
    public const Constants.DamageType DamageType = Constants.DamageType.Magical;

    public DivineLight()
    {
        // Invoke deals this as a flat 40 to whichever entity stands in the target cell.
        Damage = 40;
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.DIVINE_LIGHT");
        Description = StringTable.GetString("SPELL.DESCRIPTION.DIVINE_LIGHT");
        Type = SpellType.DivineLight;

        CooldownTime = 3;
        CooldownTimeRemaining = 0;
        SoundFile = "spell/divinelight/spell_divineLight_01";

        EffectName = Constants.ParticleEffectsPath + "divineLightBase";
        HeroIconImages = new System.Collections.Generic.List<string>(3)
        {
            "UI_Archie_Light_01",
            "UI_Archie_Light_02",
            "UI_Archie_Light_03",
        };

        // The spell starts with the first of the three hero icons.
        IconImage = HeroIconImages[0];

        Owner = Constants.UnitType.Paladin;
        IntendedTarget = TargetType.Enemy;
    }

    protected override void Invoke(MapEntity caster, Map.Cell cell)
    {
        // The base invocation runs before the light deals its own damage.
        base.Invoke(caster, cell);

        // An actor takes the 40 directly. A structure passes it to its Defenders. Any other
        // entity, or an empty cell where Entity is null, fails both type tests, so nothing is
        // damaged.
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
