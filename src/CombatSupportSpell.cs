/*
 * Base for combat support spells: on Invoke it deals its Damage of DamageType once to whoever
 * holds the target cell. Subclasses only set the numbers and assets.
 */
using UnityEngine;
using Bridaro.Common;

public class CombatSupportSpell : Spell
{
  public CombatSupportSpell() {
  }

  public Constants.DamageType DamageType { get; set; }
  public Map.Cell CasterPosition { get; set; }

  sealed protected override void Invoke(MapEntity caster, Map.Cell cell)
  {
    base.Invoke(caster, cell);

    // A cell with a POI damages only a Structure's Defenders. If the POI is not a Structure or has
    // no defenders, nothing is hit, even if the cell also holds an actor.
    if (cell.POI != null) {
      if (cell.POI as Structure != null) {
        if ((cell.POI as Structure).Defenders != null) {
          this.HitActor((cell.POI as Structure).Defenders);
        }
      }
    }
    else {
      this.HitActor(cell.Actor);
    }
  }

  protected virtual void HitActor(Actor actor)
  {
    if (null != actor) {
      // The logged amount is what TakeDamage returns, not the raw Damage value.
      float damage = actor.TakeDamage(this.Damage, DamageType);
      Logger.LogMessage("Combat support did " + damage + " damage to " + actor + ".", Logger.LogType.Combat);
    }
  }
}
