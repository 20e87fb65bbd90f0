/*
 * Hero spell that gives allied actors within radius 25 a 0.4 multiplicative modifier on both
 * minimum and maximum damage. The modifier is registered under the spell's Name, so UnaffectEntity
 * can remove it by the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

class Augmentation : AOESpell
{
  public Augmentation()
  {
    const float buffAmount = 0.4f;
    IsHeroSpell = true;
    Name = StringTable.GetString("SPELL.NAME.AUGMENTATION");
    Type = SpellType.Augmentation;
    PhysicalDamageIncrease = buffAmount;
    CooldownTime = 2;
    CooldownTimeRemaining = 0;
    CastDuration = 4.0f;
    Duration = 1;
    IconImage = "Spell_Augmentation";
    SoundFile = "spell/augmentation/spell_augmentation_01";
    Radius = 25;
    Description = StringTable.GetString("SPELL.DESCRIPTION.AUGMENTATION");
    Owner = Constants.UnitType.Alchemist;
    EffectName = Constants.ParticleEffectsPath + "augmentationBase";
    IntendedTarget = Spell.TargetType.Friendly;
    BuffImage = "buff_spell_augmentation";
    // (int)(0.4 * 100) yields the 40 that the tooltip shows as "+40% Damage".
    TooltipText = string.Format("+{0}% Damage", (int)(buffAmount*100));
  }

  public float PhysicalDamageIncrease { get; set; }
  protected override void AffectEntity(MapEntity entity, float impact)
  {
    base.AffectEntity(entity, impact);
    Actor actor = entity as Actor;
    // The SpellEffects check keeps the modifier from stacking when the same spell instance reaches
    // an actor twice.
    if (!actor.SpellEffects.Contains(this))
    {
        // The 40 here is a literal; it does not follow PhysicalDamageIncrease or buffAmount if
        // they change.
        actor.Controller.CombatText.DisplayDamageText(string.Format("+{0}% Damage\n", 40), Constants.HudSpellTextColorBuff, Constants.HudSpellTextFloatySize);
      actor.MinDamageAccessor.AddMultiplicativeModifier(this.Name, PhysicalDamageIncrease);
      actor.MaxDamageAccessor.AddMultiplicativeModifier(this.Name, PhysicalDamageIncrease);
      actor.SpellEffects.Add(this);
    }
  }

  protected override void UnaffectEntity(MapEntity entity)
  {
    base.UnaffectEntity(entity);
    Actor actor = entity as Actor;
    // Removal is keyed by Name only, so it runs whether or not this spell had added a modifier to
    // the actor.
    actor.MinDamageAccessor.RemoveModifier(this.Name);
    actor.MaxDamageAccessor.RemoveModifier(this.Name);
    actor.SpellEffects.Remove(this);
  }

  protected override bool CellIsAffected(Map.Cell cell)
  {
    // Same rule as the AOESpell default: only actors of the caster's own faction count.
    return (cell != null && cell.Actor != null && Caster != null && cell.Actor.FactionType == Caster.FactionType);
  }
}
