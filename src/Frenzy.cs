/*
 * Raises the caster's minimum and maximum damage while the spell holds it. The base spell picks
 * the affected cells through CellIsAffected, which admits only the caster, then calls AffectEntity
 * to add the damage modifiers and UnaffectEntity to remove them when the effect ends.
 */
using System.Collections.Generic;

/// <summary>
/// Werewolf hero spell cast on the caster alone: its min and max damage rise by half until the
/// effect ends.
/// </summary>
internal class Frenzy : AOESpell
{
    /// <summary>
    /// A multiplicative modifier of 0.5, which the HUD text shows as 0.5 * 100 = "+50% Damage".
    /// </summary>
    private const float buffAmount = 0.5f;

    public Frenzy() : base(true)
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.FRENZY");
        Description = StringTable.GetString("SPELL.DESCRIPTION.FRENZY");
        Type = SpellType.Frenzy;

        CastDuration = 3.5f;
        CooldownTime = 3;
        CooldownTimeRemaining = 0;
        // Frenzy does not count in half turns, so this counts down only when a turn of the
        // caster's side begins, and the buff lasts through the other side's turn.
        Duration = 1;
        Range = 0;
        Radius = 0;

        HeroIconImages = new List<string>(3)
        {
            "UI_Cabus_Frenzy_01",
            "UI_Cabus_Frenzy_02",
            "UI_Cabus_Frenzy_03",
        };

        IconImage = HeroIconImages[0];
        SoundFile = "spell/frenzy/spell_frenzy_01";

        Owner = Constants.UnitType.Werewolf;
        EffectName = Constants.ParticleEffectsPath + "frenzyBase";
        IntendedTarget = TargetType.Self;

        BuffImage = "buff_spell_frenzy";
        HudDisplayText = string.Format("+{0}% Damage\n", buffAmount * 100);
        TooltipText = string.Format("+{0}% Damage", buffAmount * 100);
    }

    protected override void AffectEntity(MapEntity entity, float impact)
    {
        base.AffectEntity(entity, impact);
        var actor = entity as Actor;
        // Membership in SpellEffects marks the buff as already applied, so a repeated hit does not
        // stack the modifiers.
        if (!actor.SpellEffects.Contains(this))
        {
            actor.MinDamageAccessor.AddMultiplicativeModifier(Name, buffAmount);
            actor.MaxDamageAccessor.AddMultiplicativeModifier(Name, buffAmount);
            actor.SpellEffects.Add(this);
        }
    }

    protected override void UnaffectEntity(MapEntity entity)
    {
        base.UnaffectEntity(entity);
        var actor = entity as Actor;
        // Both modifiers are keyed by Name, so removing by that name undoes exactly what
        // AffectEntity added.
        actor.MinDamageAccessor.RemoveModifier(Name);
        actor.MaxDamageAccessor.RemoveModifier(Name);
        actor.SpellEffects.Remove(this);
    }

    /// <summary>
    /// Only the caster itself is affected.
    /// </summary>
    protected override bool CellIsAffected(Map.Cell cell)
    {
        return (cell != null && cell.Actor != null && Caster != null && cell.Actor == Caster);
    }
}
