using System.Collections.Generic;
using UnityEngine;

//! This is the base class for all targeted spells.
/*!
	Many of the spells in the game are targeted.
	A few examples of targeted spells are lightning and ice storm.
	Targeted Spells are defined as spells that must be cast
	on a specific square (the square with the mouse hovering over it)
	within a specified range.
*/
public class TargetedSpell : Spell
{
	/// <summary>
	/// Range markers are cleared before the cast starts. hudView must implement IMapModeHudView, or
	/// this line throws.
	/// </summary>
	protected override void EnterCharge( CastState previousState )
	{
		( MapManager.instance.hudView as IMapModeHudView ).ClearRangeSprites();
		base.EnterCharge( previousState );
	}

  //! Used by FloodOutwards as a callback function for each node.
  bool CanPassThrough( Map.Cell cell ) { return true; }

  //! Used by FloodOutwards as a callback function for finding the cost of a node.
  int NodeCost( Map.Cell cell ) { return 1; }

  //! Get Cell as a potential target of the spell.
  /*!
   For potential targets of the spell, look for cells that have an actor on them.
  */
  virtual protected bool CellCanBeTargeted( Map.Cell cell ) { return cell.Actor != null; }

  //! Returns a list of cells that are the potential targests for this spell.
  /*!
   Gets the list of cells to target. Specifically, the cells within range, due to the fact that it uses "Map.instance.pathfinder.FloodOutwards",
   and also finds the ones that can be targeted.
   @see CellCanBeTargeted
  */
  public virtual List<Map.Cell> GetPotentialTargets( Faction caster, Map.Cell cell )
  {
    // The flood starts at the given cell with range 0..Range and a cost of 1 per cell, so range is
    // counted in steps. The caster argument is not used.
    return Map.instance.pathfinder.FloodOutwards(
      cell,
      0,
      Range,
      this.CanPassThrough,
      this.CellCanBeTargeted,
      this.NodeCost
    );
  }
  
  /// <summary>
  /// The handler unsubscribes itself, so it charges one action point per subscription. Caster must
  /// be an Actor.
  /// </summary>
  protected virtual void CombatEnded() {
    MapManager.instance.combatManager.CombatEnded -= this.CombatEnded;
    (Caster as Actor).ActionPointsRemaining -= 1;
  }
}
