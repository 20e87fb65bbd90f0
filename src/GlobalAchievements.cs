/*
 * Holds the game-wide achievements under fixed string keys and saves or restores their state as
 * nested dictionaries, one per key. Each achievement subscribes to a map or combat event in its
 * constructor and unlocks a platform achievement through PlayerServices when that event matches
 * its condition. MapManager.instance and its combat manager must therefore exist before
 * GlobalAchievements is constructed.
 */
using System;
using System.Collections.Generic;
using Bridaro.Common;

public class GlobalAchievements : IJSSerializable {
	/// <summary>
	/// These keys are also the keys of the serialized dictionary, so saved data is matched to
	/// achievements by them.
	/// </summary>
	private Dictionary<string, Achievement> _globalAchievements;

	public GlobalAchievements() {
		_globalAchievements = new Dictionary<string, Achievement>();
		_globalAchievements["IShootLeaves"] = new GlobalAchievement_IShootLeaves();
		_globalAchievements["PitchforkParty"] = new GlobalAchievement_PitchforkParty();
		_globalAchievements["LotsOfSpells"] = new GlobalAchievement_LotsOfSpells();
		_globalAchievements["Foresight"] = new GlobalAchievement_Foresight();
	}

	public bool Deserialize(Dictionary<string, object> dict) {
		foreach(KeyValuePair<string, object> pair in dict) {
			// Every saved key must be one created in the constructor, or the indexer throws; keys
			// absent from dict keep their current state.
			_globalAchievements[pair.Key].Deserialize((Dictionary<string, object>)pair.Value);
		}
		return true;
	}

	public Dictionary<string, object> Serialize() {
		Dictionary<string, object> dict = new Dictionary<string, object>();
		foreach(var pair in _globalAchievements) {
			dict[pair.Key] = pair.Value.Serialize();
		}
		return dict;
	}
}

public class GlobalAchievement_IShootLeaves : Achievement {
	public GlobalAchievement_IShootLeaves() {
		MapManager.instance.combatManager.StructuredDefeated += OnStructureDefeated;
	}

	private void OnStructureDefeated(Structure structure, Actor captor) {
		// Both day and night towers count; the captor's unit type decides the unlock.
		if (structure.Type == Constants.PoiType.Tower || structure.Type == Constants.PoiType.Tower_night) {
			if (captor.Type == Constants.UnitType.Wizard) {
				PlayerServices.Instance.UnlockAchievment("CHEEVO_I_SHOOT_LEAVES");
			}
		}
	}
}

public class GlobalAchievement_PitchforkParty : Achievement {
	public GlobalAchievement_PitchforkParty() {
		MapManager.instance.combatManager.StructuredDefeated += OnStructureDefeated;
	}

	private void OnStructureDefeated(Structure structure, Actor captor) {
		if (structure.Type == Constants.PoiType.Keep || structure.Type == Constants.PoiType.Keep_night) {
			if (captor.Type == Constants.UnitType.Militia) {
				PlayerServices.Instance.UnlockAchievment("CHEEVO_PITCHFORK_PARTY");
			}
		}
	}
}

public class GlobalAchievement_LotsOfSpells : Achievement {
	public GlobalAchievement_LotsOfSpells() {
		MapManager.instance.SpellCast += OnSpellCast;
	}

	private void OnSpellCast(Spell spellCast, Constants.FactionType factionType) {
		if (factionType != Constants.FactionType.Highborn) {
			return;
		}

		// Only Highborn casts are checked, and combat support spells never count.
		if (spellCast is CombatSupportSpell) {
			return;
		}

		Faction faction = MapManager.instance.GetFaction(factionType);

		int numSpellsOnCooldown = 0;
		foreach (var spell in faction.Spells) {
			if (!spell.IsReady) {
				numSpellsOnCooldown++;
			}
		}

		Logger.LogMessage("LOTS_OF_SPELLS - Number of spells cooling down: " + numSpellsOnCooldown, Logger.LogType.Achievements);
		// Counts all of the Highborn faction's spells that are not ready; five or more unlock,
		// e.g. four of six cooling down does not.
		if (numSpellsOnCooldown >= 5) {
			PlayerServices.Instance.UnlockAchievment("CHEEVO_LOTS_OF_SPELLS");
		}
	}
}

public class GlobalAchievement_Foresight : Achievement {
	public GlobalAchievement_Foresight() {
		MapManager.instance.UnitRevealed += OnUnitRevealed;
	}

	private void OnUnitRevealed(Actor revealed, Actor revealer) {
		// Only the revealing unit's type matters, not the revealed unit's.
		if (revealer.Type == Constants.UnitType.Monk) {
			PlayerServices.Instance.UnlockAchievment("CHEEVO_FORESIGHT");
		}
	}
}
