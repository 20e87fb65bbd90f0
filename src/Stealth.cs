/*
 * A hero self-target spell for the Rogue that hides its caster for a Duration of 1. Invoke sets
 * the Stealth flag in the caster's VisibleState and shows floating text. RemoveEffects clears that
 * flag through the Caster property, so the caster passed to Invoke and Caster need to be the same
 * entity.
 */
using UnityEngine;

internal class Stealth : InstantSpell
{
    public Stealth()
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.STEALTH");
        Description = StringTable.GetString("SPELL.DESCRIPTION.STEALTH");
        Type = SpellType.Stealth;

        CooldownTime = 2;
        CooldownTimeRemaining = 0;

        CastDuration = 3.5f;
        Duration = 1;

        IconImage = "Spell_Sneakiness";

        HeroIconImages = new System.Collections.Generic.List<string>(3)
        {
            "UI_Trill_Stealth_01",
            "UI_Trill_Stealth_02",
            "UI_Trill_Stealth_03",
        };

        SoundFile = "spell/stealth/spell_stealth_01";

        Owner = Constants.UnitType.Rogue;
        EffectName = Constants.ParticleEffectsPath + "stealthBase";
        IntendedTarget = TargetType.Self;
        TooltipText = "Hidden!";
    }

    protected override void Invoke(MapEntity caster, Map.Cell target)
    {
        base.Invoke(caster, target);
        var actor = caster as Actor;
        // OR adds the Stealth flag while keeping any other visibility flags already set.
        caster.VisibleState |= Constants.VisibleStates.Stealth;
        actor.Controller.CombatText.DisplayDamageText(
                    "Hidden!\n",
                    Constants.HudSpellTextColorStateChange,
                    Constants.HudSpellTextFloatySize);
    }

    protected override void RemoveEffects()
    {
        base.RemoveEffects();
        // AND with the complement clears only the Stealth flag and leaves the rest of VisibleState
        // as it was.
        Caster.VisibleState &= ~Constants.VisibleStates.Stealth;
    }
}
