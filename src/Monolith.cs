using System;
using System.Collections.Generic;

using UnityEngine;

using Bridaro.Common;

/// <summary>
/// A structure that holds one spell. Whoever owns it may cast that spell as a faction spell; a
/// unit standing next to it takes it outright, with no combat and no defenders.
/// </summary>
public class Monolith : Structure
{
	private bool _canUseSpell;

	#region Events
	/// <summary>
	/// Raised when a faction captures the monolith and wins its spell: the monolith, the spell, the
	/// new faction and the old faction.
	/// </summary>
	public event Action<Monolith, Spell, Constants.FactionType, Constants.FactionType> AwardSpell;
	#endregion

	#region Constructors
	/// <summary>
	/// Use CreateInstance to create a monolith.
	/// </summary>
	/// <param name="spellType">The spell the monolith grants</param>
	protected Monolith(SpellType spellType)
		: base(Constants.PoiType.Monolith)
	{
		_canUseSpell = true;
		Spell = Spell.CreateInstance(spellType);
	}
	#endregion

	#region Properties
	/// <summary>
	/// The spell its owner may cast
	/// </summary>
	public Spell Spell { get; private set; }

	/// <summary>
	/// False keeps the spell out of every faction's spells, whoever owns the monolith.
	/// </summary>
	public bool CanUseSpell
	{
		get { return _canUseSpell; }
		set
		{
			_canUseSpell = value;
			UpdateFactionSpells();
		}
	}
	#endregion

	#region Methods
	/// <summary>
	/// Raised after a capture that hands the spell to a new owner.
	/// </summary>
	protected virtual void OnAwardSpell(Constants.FactionType newFaction, Constants.FactionType oldFaction)
	{
		if (AwardSpell != null)
		{
			AwardSpell(this, Spell, newFaction, oldFaction);
		}
	}

	/// <summary>
	/// The base capture changes the owner, which moves the spell over, and raises Captured; the
	/// award follows when the spell may be used.
	/// </summary>
	public override void Capture(Constants.FactionType newFaction)
	{
		Constants.FactionType oldFaction = FactionType;
		base.Capture(newFaction);

		if (newFaction != oldFaction && CanUseSpell && Spell != null)
		{
			Logger.LogMessage(this.ToString() + " awarded " + Spell.Name + " to " + newFaction + ".", Logger.LogType.Spells);
			OnAwardSpell(newFaction, oldFaction);
		}
	}

	/// <summary>
	/// Every change of owner, including the first one when the monolith is placed and the one a
	/// loaded game restores, moves the spell to the owner's spells.
	/// </summary>
	protected override void ChangeFaction()
	{
		base.ChangeFaction();
		UpdateFactionSpells();
	}

	/// <summary>
	/// Puts the spell in the owning faction's spells and takes it out of every other faction's.
	/// </summary>
	private void UpdateFactionSpells()
	{
		if (MapManager.instance == null || Spell == null)
		{
			return;
		}

		foreach (Faction faction in MapManager.instance.Factions)
		{
			if (CanUseSpell && faction.FactionType == FactionType)
			{
				faction.POISpells[this] = Spell;
			}
			else
			{
				faction.POISpells.Remove(this);
			}
		}
	}

	/// <summary>
	/// Returns a monolith that grants the given spell.
	/// </summary>
	/// <param name="spellType">The spell the monolith holds</param>
	public static Monolith CreateInstance(SpellType spellType)
	{
		Monolith monolith = new Monolith(spellType)
		{
			ActionType = Constants.PoiActionType.Capturable,
			Name = StringTable.GetString("POI.NAME.MONOLITH"),
			CombatSupport = null,
			Defenders = null,
			SpawnUnitType = Constants.UnitType.None,
			DialoguePortraitSpriteName = "MONOLITH",
			DISPortraitSpriteName = "dis_pc_monolith_x300",
			NormalTokenSpriteName = "POI_MONOLITH_NORMAL",
			SelectedTokenSpriteName = "POI_MONOLITH_SELECTED",
			NeutralMaterialName = "Materials/Monolith_Neutral",
			HighbornMaterialName = "Materials/Monolith_Blue",
			DecayMaterialName = "Materials/Monolith_Red",
			SupportRange = 0
		};
		return monolith;
	}
	#endregion
}
