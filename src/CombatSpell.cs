/*
 * Targeted spell used as an ordinary attack. Its range is the caster's attack range, and casting
 * needs an actor with action points left that is not a Monk. Its follow-up starts combat against
 * the target cell's living actor or its structure, or ends at once when there is nothing to fight.
 */
using System;

public class CombatSpell : TargetedSpell
{
  private SpellFinishedCallback _combatFinishedCallback;

  public CombatSpell() {
  }

  public override int GetRange(MapEntity potentialCaster)
  {
    Actor actor = potentialCaster as Actor;
    if (actor != null)
    {
      // Actors use their MaxAttackRange; any other caster falls back to the spell's own Range.
      return (actor as Actor).MaxAttackRange;
    }

    return Range;
  }

  public override bool CanCast(MapEntity potentialCaster)
  {
    Actor actor = potentialCaster as Actor;

    return actor != null && actor.ActionPointsRemaining > 0 && !(actor.Type == Constants.UnitType.Monk);
  }

  public override bool CanAICastOn(Map.Cell targetCell)
  {
    MapEntity entity = targetCell.Entity;
    // The AI never picks ruins, monoliths or monasteries; every other cell passes, including cells
    // with no entity.
    if (entity is Structure) {
      Structure structure = entity as Structure;
      switch (structure.Type) {
        case Constants.PoiType.Ruin:
        case Constants.PoiType.Monolith:
        case Constants.PoiType.Monastery:
          return false;
      }
    }

    return true;
  }

  override protected void FollowUp()
  {
    // Subscribed before combat starts, so an end raised during InitiateCombat is still received.
    MapManager.instance.combatManager.CombatEnded += CombatEnded;

    if (Cell.Entity != null && Cell.Entity.IsActive) {
      // An actor at zero displayed health is skipped, and the cell's POI is tried instead.
      if (Cell.Actor != null && Cell.Entity.DisplayHealth > 0) {
        MapManager.instance.InitiateCombat(Caster as Actor, Cell.Actor);
      }
      else if (Cell.POI != null) {
        MapManager.instance.InitiateCombat(Caster as Actor, Cell.POI as Structure);
      }
      else {
        // Nothing to combat..?
        CombatEnded();
      }
    }
    else {
      CombatEnded();
    }
  }
}
