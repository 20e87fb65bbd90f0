/*
 * Area spell that, while charging, floods outward from the target cell to Radius, collects the
 * entities found there and spawns one effect object at each one's cell. On Invoke it collects the
 * entities again and runs AffectEntity on each, passing an impact of 1 or an equal share of 1.
 * RemoveEffects runs UnaffectEntity on the last stored list and empties it. _affectedEntities is
 * shared state that every GetAffectedEntities call overwrites, so RemoveEffects undoes the set
 * found by the latest call. Subclasses pick targets through CellIsAffected and apply or remove
 * effects through AffectEntity and UnaffectEntity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AOESpell : Spell
{
  public AOESpell(bool isInstant) : this()
  {
    IsInstant = isInstant;
  }

  public AOESpell()
  {
    IsInstant = false;
    // Durations are charge, release, travel and hit, the order ExitRelease passes them elsewhere:
    // a one-second charge and a one-second hit, with no release or travel time.
    SetCastingDurations(1.0f, 0.0f, 0.0f, 1.0f);
    Duration = 1;
  }

  public int Radius { get; set; }
  public bool SpreadImpact { get; set; }
  public bool IsInstant { get; private set; }

  protected override void EnterCharge(CastState previousState)
  {
    AudioManager.Instance.playSound(SoundFile, HBAudioType.SFX);
    CastStateEvents[Convert.ToInt32(CastState.Charge)].Invoke(this, Caster.FactionType);

    // With no EffectName set, the generic spell effect under the particle effects path is used.
    if (EffectName == string.Empty) {
      EffectName = string.Format("{0}GenericSpellEffect", Constants.ParticleEffectsPath);
    }

    GameObject effectPrefab = Resources.Load(EffectName) as GameObject;
    _vfxGameObject = new GameObject(Name + "VFX");

    // This set only places the visuals; Invoke collects the set again, so an entity that moves in
    // or out of range during the charge is hit or spared by where it stands at invoke time.
    _affectedEntities = this.GetAffectedEntities();

    foreach (MapEntity entity in _affectedEntities) {
      GameObject vfxSpawn = (GameObject)GameObject.Instantiate(effectPrefab);
      vfxSpawn.transform.parent = _vfxGameObject.transform;
      vfxSpawn.transform.position = entity.CellPosition._worldPosition;
    }

    _castStartTime = _delayTime = Time.time;
  }

  public List<MapEntity> GetAffectedEntities()
  {
    // No cell blocks and each step costs 1, so the flood reaches cells within Radius steps of
    // Cell; CellIsAffected decides which of them are returned, and only cells holding an entity
    // add to the list.
    List<Map.Cell> affectedCells = Map.instance.pathfinder.FloodOutwards(Cell, 0, Radius, CanPassThrough, CellIsAffected, NodeCost);

    _affectedEntities = new List<MapEntity>();
    foreach (Map.Cell cell in affectedCells) {
      if (cell.Entity != null) {
        _affectedEntities.Add(cell.Entity);
      }
    }

    return _affectedEntities;
  }

  sealed protected override void Invoke(MapEntity caster, Map.Cell cell)
  {
    base.Invoke(caster, cell);
    _affectedEntities = GetAffectedEntities();

    float impact = 1.0f;
    // Example: four entities each get an impact of 0.25. With none found, the loop below does not
    // run, so the division result goes unused.
    if (SpreadImpact) {
      impact = 1.0f / _affectedEntities.Count;
    }

    foreach (MapEntity entity in _affectedEntities) {
      this.AffectEntity(entity, impact);
    }
  }

  sealed protected override void RemoveEffects()
  {
    // Null until GetAffectedEntities has run, for example when effects are removed before the
    // spell charged or was invoked.
    if (null == _affectedEntities) {
      return;
    }

    foreach (MapEntity entity in _affectedEntities) {
      this.UnaffectEntity(entity);
    }

    _affectedEntities.Clear();
  }

  protected virtual void AffectEntity(MapEntity entity, float impact)
  {
    Actor actor = entity as Actor;

    if (this.Duration > 0) {
      Color textColor = Color.green;
      if (this.IntendedTarget == Spell.TargetType.Enemy)
      {
        textColor = Color.yellow;
      }

      // A structure is not an Actor, so its Defenders stand in for the floating text. Because
      // actor is reassigned here, they also receive the paralysis below, but only when Duration is
      // above zero.
      if (null == actor) {
        Structure structure = entity as Structure;
        if (null != structure) {
          if (structure.Defenders != null) {
            actor = structure.Defenders;
          }
        }
      }
      if (null != actor && null != actor.Controller.CombatText && HudDisplayText != string.Empty) {
        actor.Controller.CombatText.DisplayDamageText(HudDisplayText, textColor,
                                                      Constants.HudSpellTextFloatySize);
      }
    }

    if (this is IParalyzingSpell && null != actor) {
      actor.Controller.Paralyze(Shader.Find(((IParalyzingSpell)this).ParalyzedShaderName));
    }
  }

  protected virtual void UnaffectEntity(MapEntity entity)
  {
    Actor actor = entity as Actor;

    // No structure-to-Defenders lookup is made here, so only entities that are Actors themselves
    // are unparalyzed.
    if (this is IParalyzingSpell && null != actor) {
      actor.Controller.Unparalyze();
    }
  }

  protected virtual bool CellIsAffected(Map.Cell cell)
  {
    // Default targeting: only cells whose actor shares the caster's faction; a null cell, actor or
    // caster gives false.
    return (cell != null && cell.Actor != null && Caster != null && cell.Actor.FactionType == Caster.FactionType);
  }

  private bool CanPassThrough(Map.Cell cell)
  {
    return true;
  }

  private int NodeCost(Map.Cell cell)
  {
    return 1;
  }
}
