using System.Collections.Generic;

/// <summary>
/// Paladin hero spell, cast where he stands: allies within radius 2 are blessed and take a
/// quarter less physical and magical damage until the effect ends.
/// </summary>
internal class DivineBlessing : AOESpell
{
    private const float wardAmount = 0.25f;

    public DivineBlessing() : base(true)
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.DIVINE_BLESSING");
        Description = StringTable.GetString("SPELL.DESCRIPTION.DIVINE_BLESSING");
        Type = SpellType.DivineBlessing;

        CastDuration = 4f;
        CooldownTime = 3;
        CooldownTimeRemaining = 0;
        Duration = 1;
        // The blessing centres on the caster, so the AI's placement search only looks at his cell.
        Range = 0;
        Radius = 2;

        HeroIconImages = new List<string>(3)
        {
            "UI_Archie_Blessing_01",
            "UI_Archie_Blessing_02",
            "UI_Archie_Blessing_03",
        };

        IconImage = HeroIconImages[0];
        SoundFile = "spell/divineblessing/spell_divineBlessing_01";

        Owner = Constants.UnitType.Paladin;
        EffectName = Constants.ParticleEffectsPath + "divineBlessingBase";
        IntendedTarget = TargetType.Friendly;

        BuffImage = "buff_spell_divineblessing";
        HudDisplayText = string.Format("-{0}% Damage Taken\n", wardAmount * 100);
        TooltipText = string.Format("-{0}% Damage Taken", wardAmount * 100);
    }

    /// <summary>
    /// Defense values multiply the damage taken, so lowering both by wardAmount of their base
    /// lowers the damage by the same share. Both modifiers are keyed by Name.
    /// </summary>
    protected override void AffectEntity(MapEntity entity, float impact)
    {
        base.AffectEntity(entity, impact);
        var actor = entity as Actor;
        if (!actor.SpellEffects.Contains(this))
        {
            actor.PhysicalDefenseAccessor.AddMultiplicativeModifier(Name, -wardAmount);
            actor.MagicalDefenseAccessor.AddMultiplicativeModifier(Name, -wardAmount);
            actor.SpellEffects.Add(this);
        }
    }

    protected override void UnaffectEntity(MapEntity entity)
    {
        base.UnaffectEntity(entity);
        var actor = entity as Actor;
        actor.PhysicalDefenseAccessor.RemoveModifier(Name);
        actor.MagicalDefenseAccessor.RemoveModifier(Name);
        actor.SpellEffects.Remove(this);
    }

    /// <summary>
    /// Only actors of the caster's faction are affected; with no caster none are.
    /// </summary>
    protected override bool CellIsAffected(Map.Cell cell)
    {
        return (
            (cell != null) &&
            (cell.Actor != null) &&
            (Caster != null) &&
            (cell.Actor.FactionType == Caster.FactionType));
    }
}
