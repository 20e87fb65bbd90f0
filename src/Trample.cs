/// <summary>
/// Minotaur hero strike: a charge deals 40 physical damage to the entity in the target cell, then
/// the minotaur attacks it.
/// </summary>
internal class Trample : CombatSpell
{
    /// <summary>
    /// Public and const, so Invoke deals this one damage type both to an actor and to a structure's
    /// defenders.
    /// </summary>
    public const Constants.DamageType DamageType = Constants.DamageType.Physical;

    public Trample()
    {
        Damage = 40;
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.TRAMPLE");
        Description = StringTable.GetString("SPELL.DESCRIPTION.TRAMPLE");
        Type = SpellType.Trample;

        CooldownTime = 3;
        // The spell starts with no cooldown left, although a full cooldown is 3.
        CooldownTimeRemaining = 0;
        SoundFile = "spell/trample/spell_trample_01";

        EffectName = Constants.ParticleEffectsPath + "trampleBase";
        HeroIconImages = new System.Collections.Generic.List<string>(3)
        {
            "UI_Minotaur_Trample_01",
            "UI_Minotaur_Trample_02",
            "UI_Minotaur_Trample_03",
        };

        IconImage = HeroIconImages[0];

        Owner = Constants.UnitType.MinotaurChampion;
        IntendedTarget = TargetType.Enemy;
    }

    protected override void Invoke(MapEntity caster, Map.Cell cell)
    {
        // The base spell's Invoke runs before any damage is dealt below.
        base.Invoke(caster, cell);

        // An entity that is neither an Actor nor a Structure, or an empty cell, takes no damage
        // here. For a Structure, the 40 damage goes to its Defenders and not to the structure
        // itself.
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
