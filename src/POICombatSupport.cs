using System;
using System.Collections.Generic;

using UnityEngine;

using Bridaro.Common;

/// <summary>
/// The support fire a structure lends to combats within its SupportRange: keeps and castles shoot
/// a volley of arrows, towers and nests a fire storm. Each volley is carried out by the matching
/// combat support spell, cast by the structure onto the enemy's cell.
/// </summary>
public class POICombatSupport
{
	private CombatSupportSpell _spell;

	#region Constructors
	/// <summary>
	/// Each structure gets its own spell, so two structures can support the same combat.
	/// </summary>
	private POICombatSupport(CombatSupportSpell spell)
	{
		_spell = spell;
	}
	#endregion

	#region Methods
	/// <summary>
	/// Fires one volley from the structure at the given cell: at the unit on it, or at the
	/// defenders of the structure on it. The volley goes through the spell queue like any cast;
	/// onFinished runs when it is over. A structure fires one volley at a time.
	/// </summary>
	/// <returns>The spell that carries out the volley</returns>
	public Spell Fire(Structure source, Map.Cell target, Spell.SpellFinishedCallback onFinished)
	{
		Logger.LogMessage(source + " fires " + _spell.Name + " at " + target + ".", Logger.LogType.Combat);
		_spell.CasterPosition = source.CellPosition;
		_spell.Cast(source, target, onFinished);
		return _spell;
	}

	/// <summary>
	/// Returns the support of the given kind.
	/// </summary>
	public static POICombatSupport CreateInstance(Constants.PoiCombatSupportType type)
	{
		switch (type)
		{
			case Constants.PoiCombatSupportType.Archers:
				return new POICombatSupport(new SupportArrows());
			case Constants.PoiCombatSupportType.Firestorm:
				return new POICombatSupport(new SupportFireStorm());
			default:
				return null;
		}
	}
	#endregion
}
