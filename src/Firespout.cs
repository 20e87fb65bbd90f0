using System;
using System.Collections.Generic;

using UnityEngine;

using Bridaro.Common;

/// <summary>
/// A vent in the ground that bursts into flame. Units moving next to it arm it; the level then
/// ignites armed spouts, which burns every unit on the ring of cells around it.
/// </summary>
public class Firespout : PointOfInterest
{
	/// <summary>
	/// Fire damage dealt to each unit around the spout; defences apply.
	/// </summary>
	private const float FireDamage = 25.0f;
	private const Constants.DamageType FireDamageType = Constants.DamageType.Magical;
	/// <summary>
	/// Seconds the flames stay on screen.
	/// </summary>
	private const float FlameDuration = 2.0f;

	#region Constructors
	/// <summary>
	/// Use CreateInstance to create a firespout.
	/// </summary>
	protected Firespout(Constants.PoiType type)
		: base(type)
	{
	}
	#endregion

	#region Properties
	/// <summary>
	/// True once a unit has come near; only armed spouts ignite.
	/// </summary>
	public bool Armed { get; set; }
	#endregion

	#region Methods
	/// <summary>
	/// Bursts into flame, damaging every active unit on the adjacent ring that takes environmental
	/// damage. The spout stays armed.
	/// </summary>
	/// <returns>True if any unit lost hitpoints.</returns>
	public bool Ignite()
	{
		if (CellPosition == null)
		{
			return false;
		}

		Logger.LogMessage(Name + " at " + CellPosition + " ignites.", Logger.LogType.Verbose);
		ShowFlames();

		bool hurtSomeone = false;
		foreach (Map.Cell cell in Map.instance.pathfinder.FloodOutwards(CellPosition, 1, 1))
		{
			Actor actor = cell.Actor;
			if (actor == null || !actor.IsActive || !actor.TakesEnvironmentalDamage)
			{
				continue;
			}

			float damage = actor.TakeDamage(FireDamage, FireDamageType, true);
			Logger.LogMessage(Name + " did " + damage + " damage to " + actor + ".", Logger.LogType.Combat);
			if (damage > 0f)
			{
				hurtSomeone = true;
			}
		}
		return hurtSomeone;
	}

	/// <summary>
	/// Shows the flame effect on the spout for a short while.
	/// </summary>
	private void ShowFlames()
	{
		GameObject prefab = Resources.Load(Constants.ParticleEffectsPath + "fireStormBase") as GameObject;
		if (prefab == null)
		{
			return;
		}
		GameObject flames = UnityEngine.Object.Instantiate(prefab) as GameObject;
		flames.transform.position = CellPosition._worldPosition;
		DelayedTrigger.Execute(FlameDuration, () => UnityEngine.Object.Destroy(flames));
	}

	public override bool Deserialize(Dictionary<string, object> dict)
	{
		if (!base.Deserialize(dict))
		{
			return false;
		}
		try
		{
			Armed = Convert.ToBoolean(dict["Armed"]);
		}
		catch
		{
			Logger.LogMessage("An error occurred deserializing Firespout.", Logger.LogType.Warning);
			return false;
		}
		return true;
	}

	public override Dictionary<string, object> Serialize()
	{
		Dictionary<string, object> dict = base.Serialize();
		dict.Add("Armed", Armed);
		return dict;
	}

	/// <summary>
	/// Returns a firespout, or null for any other type.
	/// </summary>
	public static Firespout CreateInstance(Constants.PoiType type)
	{
		switch (type)
		{
			case Constants.PoiType.Firespout:
				return new Firespout(type)
				{
					Name = StringTable.GetString("POI.NAME.FIRESPOUT"),
					DialoguePortraitSpriteName = "FIRESPOUT",
					NormalTokenSpriteName = "POI_FIRESPOUT_NORMAL",
					SelectedTokenSpriteName = "POI_FIRESPOUT_SELECTED"
				};
			default:
				return null;
		}
	}
	#endregion
}
