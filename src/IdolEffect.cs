using System;
using System.Collections.Generic;

using UnityEngine;

using Bridaro.Common;

/// <summary>
/// The lasting blessing of an idol found in a ruin. The faction that finds it keeps it, and each of
/// its units gets the bonus: more damage, better defences or more movement. Effects of the same
/// kind stack.
/// </summary>
public class IdolEffect
{
	/// <summary>
	/// Attack: share of the base damage added to a unit's damage.
	/// </summary>
	private const float DamageIncrease = 0.25f;
	/// <summary>
	/// Defense: share of the damage a unit takes that is turned away, for both damage types.
	/// </summary>
	private const float DefenseIncrease = 0.25f;
	/// <summary>
	/// Movement: extra movement points per turn.
	/// </summary>
	private const int MovementIncrease = 1;

	#region Constructors
	/// <summary>
	/// A Random idol becomes one of the three kinds here, once.
	/// </summary>
	/// <param name="type">The kind of idol</param>
	public IdolEffect(Constants.IdolType type)
	{
		if (type == Constants.IdolType.Random)
		{
			type = (Constants.IdolType)UnityEngine.Random.Range((int)Constants.IdolType.Attack, (int)Constants.IdolType.Movement + 1);
		}
		Type = type;

		Name = StringTable.GetString("IDOL.NAME." + Type.ToString().ToUpper());
		BuffImage = "buff_idol_" + Type.ToString().ToLower();
		switch (Type)
		{
			case Constants.IdolType.Attack:
				HudDisplayText = string.Format("+{0}% Damage", DamageIncrease * 100);
				break;
			case Constants.IdolType.Defense:
				HudDisplayText = string.Format("-{0}% Damage Taken", DefenseIncrease * 100);
				break;
			case Constants.IdolType.Movement:
				HudDisplayText = string.Format("+{0} Movement", MovementIncrease);
				break;
		}
	}
	#endregion

	#region Properties
	/// <summary>
	/// Attack, Defense or Movement; never Random.
	/// </summary>
	public Constants.IdolType Type { get; private set; }
	public string Name { get; private set; }
	/// <summary>
	/// The bonus as shown in the unit's buff tooltip
	/// </summary>
	public string HudDisplayText { get; private set; }
	/// <summary>
	/// The buff icon sprite
	/// </summary>
	public string BuffImage { get; private set; }
	#endregion

	#region Methods
	/// <summary>
	/// Gives the unit the bonus and lists the effect on it. Applying the same effect to a unit
	/// twice does nothing. The modifier is named after the kind and how many effects of that kind
	/// the unit already has, so effects stack and a loaded game gets the same names back.
	/// </summary>
	public void Apply(Actor actor)
	{
		if (actor.IdolEffects.Contains(this))
		{
			return;
		}

		int sameKind = 0;
		foreach (IdolEffect effect in actor.IdolEffects)
		{
			if (effect.Type == Type)
			{
				sameKind++;
			}
		}
		string modifierId = "IDOL." + Type + "." + sameKind;

		switch (Type)
		{
			case Constants.IdolType.Attack:
				actor.MinDamageAccessor.AddMultiplicativeModifier(modifierId, DamageIncrease);
				actor.MaxDamageAccessor.AddMultiplicativeModifier(modifierId, DamageIncrease);
				break;
			case Constants.IdolType.Defense:
				// Defences are damage multipliers, so a lower value is better.
				actor.PhysicalDefenseAccessor.AddMultiplicativeModifier(modifierId, -DefenseIncrease);
				actor.MagicalDefenseAccessor.AddMultiplicativeModifier(modifierId, -DefenseIncrease);
				break;
			case Constants.IdolType.Movement:
				actor.MovementRateAccessor.AddAdditiveModifier(modifierId, MovementIncrease);
				break;
		}

		actor.IdolEffects.Add(this);
		Logger.LogMessage(actor + " gains idol effect " + Type + ".", Logger.LogType.Verbose);
	}

	/// <summary>
	/// Only the kind is saved; the rest follows from it.
	/// </summary>
	public Dictionary<string, object> Serialize()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("Type", Type.ToString());
		return dict;
	}
	#endregion
}
