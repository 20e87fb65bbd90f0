using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Game-wide enumerations and values shared by the map, the units, the spells and the HUD.
/// </summary>
public static class Constants
{
	#region Enumerations
	/// <summary>
	/// The sides of a level. Highborne and Human are other names for the player's side (Highborn),
	/// AI another name for the computer's side (Decay). Saved as a number and as a name.
	/// </summary>
	public enum FactionType
	{
		None,
		Highborn,
		Decay,
		Neutral,
		Highborne = Highborn,
		Human = Highborn,
		AI = Decay
	}

	/// <summary>
	/// Why an entity is (not) seen. Visible is no flag at all; the others are ORed onto it.
	/// Hide and FromForest are other names for the Forest bit.
	/// </summary>
	[Flags]
	public enum VisibleStates
	{
		Visible = 0,
		Stealth = 1,
		Inactive = 2,
		Forest = 4,
		Hide = Forest,
		FromForest = Forest,
		Hidden = 8,
		Ghosted = 16,
		RidingBoat = 32
	}

	/// <summary>
	/// Kinds of places on the map. The name is the model's resource name.
	/// </summary>
	public enum PoiType
	{
		None,
		Castle,
		EvilCastle,
		Keep,
		Keep_night,
		Monastery,
		Monastery_night,
		Tower,
		Tower_night,
		Town,
		Town_night,
		Nest,
		Factory,
		Monolith,
		Ruin,
		Port,
		Ship,
		Blocker,
		Drawbridge,
		Firespout
	}

	/// <summary>
	/// What a unit interacting with a place does to it.
	/// </summary>
	public enum PoiActionType
	{
		Capturable,
		Searchable,
		Travel
	}

	/// <summary>
	/// The support a structure lends to a nearby combat.
	/// </summary>
	public enum PoiCombatSupportType
	{
		Archers,
		Firestorm
	}

	/// <summary>
	/// Unit kinds. The name is the model's resource name ("Actors/" + type) and, lowered, its
	/// sound folder.
	/// </summary>
	public enum UnitType
	{
		None,
		Alchemist,
		Archer,
		BogBeast,
		Catapult,
		ChaosSpawn,
		DireWolf,
		Dragon,
		DragonDrake,
		DragonMonty,
		Dwarf,
		EliteGuardianKnight,
		FireHorror,
		FleshHorror,
		Flyer,
		Foozle,
		Gorgon,
		GorgonElderJessica,
		GorgonElderScorpia,
		GuardianKnight,
		Hunter,
		Imp,
		Jessica,
		Knight,
		Lich,
		Lycan,
		Mage,
		Militia,
		MinotaurChampion,
		Minowife,
		Monk,
		Paladin,
		PoiDefender,
		Rogue,
		SiegeTower,
		SkeletalMage,
		Skeleton,
		SkeletonGuardian,
		Sorceress,
		Tesla,
		WarMachine,
		Werewolf,
		WildWorm,
		Wizard,
		Worgon,
		Wraith,
		WraithLord
	}

	/// <summary>
	/// Idols found in ruins. Attack, Defense and Movement keep this order: missions cast them to
	/// their own capture states by number.
	/// </summary>
	public enum IdolType
	{
		Attack = 0,
		Defense = 1,
		Movement = 2,
		Random
	}

	public enum DamageType
	{
		Physical,
		Magical
	}

	public enum MovementType
	{
		Ground,
		Flying
	}
	#endregion

	#region Paths
	/// <summary>
	/// The folder that saves and options are written to, without a trailing separator:
	/// LocalApplicationData/CompanyName/ProductName.
	/// </summary>
	public static string WriteablePath = Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
		BuildConfig.CompanyName, BuildConfig.ProductName);

	public const string SaveGameFileExtension = ".sav";

	/// <summary>
	/// Resource folder of the particle effects, with its trailing separator.
	/// </summary>
	public const string ParticleEffectsPath = "Effects/";
	#endregion

	#region AI
	/// <summary>
	/// How many cells away an AI unit notices enemies and structures worth interrupting its goal for.
	/// </summary>
	public const int DefaultAIReactionRadius = 3;
	#endregion

	#region HUD
	public static readonly Color EnemyHealthBarColor = new Color(0.85f, 0.15f, 0.15f);
	public static readonly Color FriendlyHealthBarColor = new Color(0.2f, 0.8f, 0.2f);
	public static readonly Color NeutralHealthBarColor = new Color(0.75f, 0.75f, 0.75f);

	public static readonly Color HudSpellTextColorBuff = new Color(1f, 0.85f, 0.2f);
	public static readonly Color HudSpellTextColorHealing = new Color(0.3f, 1f, 0.3f);
	public static readonly Color HudSpellTextColorStateChange = new Color(0.6f, 0.8f, 1f);

	/// <summary>
	/// Scale of the floating text that spells show over a unit (damage numbers use 1).
	/// </summary>
	public const float HudSpellTextFloatySize = 0.75f;
	#endregion
}
