/*
 * Hero spell that gives every actor within radius 2, of any faction, randomly rolled
 * multiplicative modifiers on minimum and maximum damage. The modifiers are keyed by the spell's
 * Name and taken off again by UnaffectEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

class Chaos : AOESpell
{
  public Chaos()
  {
    IsHeroSpell = true;
    Name = StringTable.GetString("SPELL.NAME.CHAOS");
    Type = SpellType.Chaos;
    MinDamageIncrease = 0.0f;
    MaxDamageIncrease = 2.0f;
    CooldownTime = 4;
    CooldownTimeRemaining = 0;
    CastDuration = 4.5f;
    Duration = 1;
    IconImage = "Spell_Chaos";
    SoundFile = "spell/chaos/spell_chaos_01";
    Radius = 2;
    Description = StringTable.GetString("SPELL.DESCRIPTION.CHAOS");
    Owner = Constants.UnitType.ChaosSpawn;
    EffectName = Constants.ParticleEffectsPath + "chaosBase";
    BuffImage = "buff_spell_chaos";
  }

  public float MinDamageIncrease { get; set; }
  public float MaxDamageIncrease { get; set; }

  protected override void AffectEntity(MapEntity entity, float impact)
  {
    base.AffectEntity(entity, impact);
    Actor actor = entity as Actor;
    // An actor already listing this spell keeps its first rolls and is not re-rolled.
    if (!actor.SpellEffects.Contains(this))
    {
      // Each affected actor rolls its own values. With MinDamageIncrease at 0.0 this range is (0,
      // 0) and yields 0, while the maximum roll below falls between 0 and 2.0.
      float multiplier = UnityEngine.Random.Range(0.0f, MinDamageIncrease);
      actor.MinDamageAccessor.AddMultiplicativeModifier(this.Name, multiplier);

      multiplier = UnityEngine.Random.Range(0.0f, MaxDamageIncrease);
      actor.MaxDamageAccessor.AddMultiplicativeModifier(this.Name, multiplier);

      actor.SpellEffects.Add(this);
    }
  }

  protected override void UnaffectEntity(MapEntity entity)
  {
    base.UnaffectEntity(entity);
    Actor actor = entity as Actor;
    actor.MaxDamageAccessor.RemoveModifier(Name);
    actor.MinDamageAccessor.RemoveModifier(this.Name);
    actor.SpellEffects.Remove(this);

  }

  /// <summary>
  /// Replaces the same-faction rule: any cell with an actor counts, so allies and enemies alike are
  /// affected.
  /// </summary>
  protected override bool CellIsAffected(Map.Cell cell) {
    return cell.Actor != null;
  }
}
