/// <summary>
/// A single-target hero spell for the Mage that deals 30 magical damage to whatever occupies the
/// chosen cell. Invoke runs the base casting logic first. It then sends the damage to an actor
/// directly or, for a structure, to that structure's Defenders. Any other entity, or an empty cell,
/// takes nothing.
/// </summary>
internal class IceStorm : CombatSpell
{
    public const Constants.DamageType DamageType = Constants.DamageType.Magical;

    public IceStorm()
    {
        Damage = 30;
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.ICE_STORM");
        Description = StringTable.GetString("SPELL.DESCRIPTION.ICE_STORM");
        Type = SpellType.IceStorm;

        CooldownTime = 3;
        CooldownTimeRemaining = 0;
        SoundFile = "spell/ice/storm/spell_ice_storm_02";

        EffectName = Constants.ParticleEffectsPath + "iceStormBase";
        // The list holds three icon variants, and the first one also serves as the default
        // IconImage.
        HeroIconImages = new System.Collections.Generic.List<string>(3)
        {
            "UI_Enzo_Freeze_01",
            "UI_Enzo_Freeze_02",
            "UI_Enzo_Freeze_03",
        };

        IconImage = HeroIconImages[0];

        Owner = Constants.UnitType.Mage;
        IntendedTarget = TargetType.Enemy;
    }

    protected override void Invoke(MapEntity caster, Map.Cell cell)
    {
        base.Invoke(caster, cell);

        var target = cell.Entity;
        if(target is Actor)
        {
            (target as Actor).TakeDamage(Damage, Constants.DamageType.Magical, true);
        }
        else if(target is Structure)
        {
            (target as Structure).Defenders.TakeDamage(Damage, Constants.DamageType.Magical, true);
        }
    }
}
