/*
 * An area buff for allies. Each covered actor (Radius 2) that shares the caster's faction may get
 * a magical defense adjustment and, if it deals magical damage, a multiplicative modifier on both
 * damage bounds, all keyed by the spell's Name. AffectEntity applies these once per actor, uses
 * SpellEffects as the guard, and shows floating text. UnaffectEntity removes the damage modifiers
 * by Name and drops the spell from SpellEffects.
 */
using System.Collections.Generic;
using UnityEngine;

internal class MagicalBoost : AOESpell
{
    /// <summary>
    /// This value only drives the displayed percentage; the damage change actually applied comes
    /// from MagicalDamageIncrease.
    /// </summary>
    private const float buffAmount = 0.5f;  // Buff to damage

    public MagicalBoost()
    {
        IsHeroSpell = false;
        Name = StringTable.GetString("SPELL.NAME.MAGICAL_BOOST");
        Description = StringTable.GetString("SPELL.DESCRIPTION.MAGICAL_BOOST");
        Type = SpellType.MagicalBoost;

        CastDuration = 5f;

        MagicalDamageIncrease = 0.5f;
        MagicalDefenseIncrease = 0f;

        CooldownTime = 3;
        CooldownTimeRemaining = 0;
        IconImage = "Spell_Magical_Boost";
        SoundFile = "spell/magicalboost/spell_magicalBoost_01";

        Radius = 2;
        EffectName = Constants.ParticleEffectsPath + "magicBoostBase";
        IntendedTarget = TargetType.Friendly;

        BuffImage = "buff_spell_magicalboost";
        TooltipText = string.Format("+{0}% Magical Damage", buffAmount * 100);
    }

    public float MagicalDamageIncrease { get; set; }
    public float MagicalDefenseIncrease { get; set; }

    protected override void AffectEntity(MapEntity entity, float impact)
    {
        base.AffectEntity(entity, impact);
        var actor = entity as Actor;
        if (!actor.SpellEffects.Contains(this))
        {
            // The defense modifier is added only when current magical defense exceeds
            // MagicalDefenseIncrease. With the default of 0, an actor at 0 defense gets no
            // modifier and every other actor gets an additive 0.
            if (actor.MagicalDefense > MagicalDefenseIncrease)
            {
                actor.MagicalDefenseAccessor.AddAdditiveModifier(Name, -MagicalDefenseIncrease);
            }

            // Actors dealing physical damage keep their damage unchanged, but they are still
            // recorded in SpellEffects and still see the floating text.
            if (actor.DamageType == Constants.DamageType.Magical)
            {
                actor.MinDamageAccessor.AddMultiplicativeModifier(Name, MagicalDamageIncrease);
                actor.MaxDamageAccessor.AddMultiplicativeModifier(Name, MagicalDamageIncrease);
            }

            actor.SpellEffects.Add(this);

            // Spawn colored text indicating damage bonus
            actor.Controller.CombatText.DisplayDamageText(
                string.Format("+{0}% Magical Damage\n", buffAmount * 100),
                Constants.HudSpellTextColorBuff,
                Constants.HudSpellTextFloatySize);
        }
    }

    protected override void UnaffectEntity(MapEntity entity)
    {
        base.UnaffectEntity(entity);
        var actor = entity as Actor;
        actor.MinDamageAccessor.RemoveModifier(Name);
        actor.MaxDamageAccessor.RemoveModifier(Name);
        actor.SpellEffects.Remove(this);
    }

    protected override bool CellIsAffected(Map.Cell cell)
    {
        return (
            (cell != null) &&
            (cell.Actor != null) &&
            (Caster != null) &&
            (cell.Actor.FactionType == Caster.FactionType));
    }
}
