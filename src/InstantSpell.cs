using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A spell cast on the caster's own cell with no targeting step: the HUD casts it at once on the
/// selected unit. It has no range, so the AI's target search also lands on the caster. The Chaos
/// Spawn's Random spell and the dire wolf summon carry no effect of their own; it is applied here.
/// </summary>
public abstract class InstantSpell : Spell
{
    private const float randomBoostAmount = 0.5f;
    private const float randomHealPercentage = 0.25f;

    protected InstantSpell()
    {
        Range = 0;
        IntendedTarget = TargetType.Self;
    }

    protected override void Invoke(MapEntity caster, Map.Cell target)
    {
        base.Invoke(caster, target);

        switch (Type)
        {
            case SpellType.Random:
                ApplyRandomEffect(caster as Actor);
                break;
            case SpellType.SummonDireWolf:
                SummonWolves(caster);
                break;
        }
    }

    /// <summary>
    /// Removes the modifiers a random effect put on its actors under the spell's Name. A heal has
    /// nothing to undo.
    /// </summary>
    protected override void RemoveEffects()
    {
        base.RemoveEffects();
        if (_affectedEntities == null)
        {
            return;
        }

        foreach (MapEntity entity in _affectedEntities)
        {
            var actor = entity as Actor;
            if (actor != null)
            {
                actor.MinDamageAccessor.RemoveModifier(Name);
                actor.MaxDamageAccessor.RemoveModifier(Name);
                actor.PhysicalDefenseAccessor.RemoveModifier(Name);
                actor.MagicalDefenseAccessor.RemoveModifier(Name);
                actor.SpellEffects.Remove(this);
            }
        }
        _affectedEntities.Clear();
    }

    /// <summary>
    /// One of three, drawn at random: +50% damage, half the damage taken, or a heal of a quarter
    /// of the caster's hitpoints.
    /// </summary>
    private void ApplyRandomEffect(Actor actor)
    {
        if (actor == null)
        {
            return;
        }

        string text;
        switch (UnityEngine.Random.Range(0, 3))
        {
            case 0:
                actor.MinDamageAccessor.AddMultiplicativeModifier(Name, randomBoostAmount);
                actor.MaxDamageAccessor.AddMultiplicativeModifier(Name, randomBoostAmount);
                text = string.Format("+{0}% Damage\n", randomBoostAmount * 100);
                break;
            case 1:
                actor.PhysicalDefenseAccessor.AddMultiplicativeModifier(Name, -randomBoostAmount);
                actor.MagicalDefenseAccessor.AddMultiplicativeModifier(Name, -randomBoostAmount);
                text = "2x Defense\n";
                break;
            default:
                text = string.Format("+{0}\n", Mathf.RoundToInt(actor.HealPercentage(randomHealPercentage)));
                break;
        }

        _affectedEntities = new List<MapEntity> { actor };
        if (!actor.SpellEffects.Contains(this))
        {
            actor.SpellEffects.Add(this);
        }
        actor.Controller.CombatText.DisplayDamageText(
            text,
            Constants.HudSpellTextColorBuff,
            Constants.HudSpellTextFloatySize);
    }

    /// <summary>
    /// A squad of dire wolves joins the caster's side on the nearest open cell. Its tag marks it
    /// as an associated actor, so a saved game rebuilds it.
    /// </summary>
    private void SummonWolves(MapEntity caster)
    {
        Actor wolves = Actor.CreateInstance(Constants.UnitType.DireWolf);
        Map.Cell cell = caster.CellPosition;
        MapManager.instance.Scene.AddActor(wolves, caster.FactionType, cell.x, cell.y);
        wolves.Tag = caster.Tag + "_AssociatedActor_" + wolves.Tag;
        _affectedEntities = new List<MapEntity> { wolves };
    }
}
