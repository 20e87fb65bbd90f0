using System.Collections.Generic;
using UnityEngine;
using Bridaro.Common;

/// <summary>
/// Something an AI agent reacts to instead of its primary goal. On each Think the agent asks
/// every interrupt whether its Condition holds; if so it takes the generated goal when the
/// interrupt's Weight beats its InterruptResist. Interrupts only look within their distance.
/// </summary>
public abstract class AIInterrupt
{
	/// <summary>
	/// How many cells away this interrupt looks. 0 disables it.
	/// </summary>
	protected int _distance;

	public AIInterruptType Type { get; protected set; }

	protected AIInterrupt(AIInterruptType type, int distance)
	{
		Type = type;
		_distance = distance;
	}

	public static AIInterrupt CreateInstance(AIInterruptType type, int distance)
	{
		AIInterrupt interrupt = null;
		switch (type) {
			case AIInterruptType.NearbyEnemy:
				interrupt = new AIInterruptNearbyEnemy(distance);
				break;
			case AIInterruptType.NearbyStructure:
				interrupt = new AIInterruptNearbyStructure(distance);
				break;
			case AIInterruptType.WoundedComrade:
				interrupt = new AIInterruptWoundedComrade(distance);
				break;
		}
		return interrupt;
	}

	/// <summary>
	/// True if there is something for the agent to react to.
	/// </summary>
	public abstract bool Condition(AIAgent agent);

	/// <summary>
	/// The goal that reacts to it. Only called when Condition holds.
	/// </summary>
	public abstract AIGoal GenerateGoal(AIAgent agent);

	/// <summary>
	/// How urgent the reaction is, from 1 to 100. Only called when Condition holds.
	/// </summary>
	public abstract int Weight(AIAgent agent);

	/// <summary>
	/// Cells between the agent and the entity, or -1 when either is off the map.
	/// </summary>
	protected int DistanceTo(AIAgent agent, MapEntity entity)
	{
		if (agent.Actor.CellPosition == null || entity.CellPosition == null)
			return -1;
		return Map.instance.Distance(agent.Actor.CellPosition, entity.CellPosition);
	}

	/// <summary>
	/// True if the entity is on the map within this interrupt's distance of the agent.
	/// </summary>
	protected bool IsWithinDistance(AIAgent agent, MapEntity entity)
	{
		int distance = DistanceTo(agent, entity);
		return distance >= 0 && distance <= _distance;
	}

	/// <summary>
	/// Closer is more urgent: 100 next to the agent, falling towards 1 at the edge of the
	/// distance. For example, with distance 3 a target 1 cell away weighs 75, one 3 cells away 25.
	/// </summary>
	protected int WeighDistance(int distance)
	{
		return Mathf.Max(1, Mathf.RoundToInt(100f * (_distance + 1 - distance) / (_distance + 1)));
	}

	/// <summary>
	/// The type is written as its name, which AIAgent.Deserialize parses back.
	/// </summary>
	public virtual Dictionary<string, object> Serialize()
	{
		var dict = new Dictionary<string, object>();
		dict.Add("Type", Type.ToString());
		dict.Add("_distance", _distance);
		return dict;
	}
}
