using UnityEngine;
using Bridaro.Common;

/// <summary>
/// Reacts to the nearest capturable structure within the distance that the agent's side does not
/// own by attacking, or capturing, it.
/// </summary>
public class AIInterruptNearbyStructure : AIInterrupt
{
	public AIInterruptNearbyStructure(int distance) : base(AIInterruptType.NearbyStructure, distance)
	{
	}

	public override bool Condition(AIAgent agent)
	{
		return FindTarget(agent) != null;
	}

	public override AIGoal GenerateGoal(AIAgent agent)
	{
		return new AIGoalAttack(FindTarget(agent));
	}

	public override int Weight(AIAgent agent)
	{
		Structure target = FindTarget(agent);
		if (target == null)
			return 0;
		return WeighDistance(DistanceTo(agent, target));
	}

	/// <summary>
	/// The nearest active capturable structure of another faction within the distance; on a tie
	/// the first one found. Ruins are searched, not captured, so they never count.
	/// </summary>
	private Structure FindTarget(AIAgent agent)
	{
		Structure best = null;
		int bestDistance = int.MaxValue;

		foreach (PointOfInterest poi in MapManager.instance.POIs) {
			Structure structure = poi as Structure;
			if (structure == null || structure.ActionType != Constants.PoiActionType.Capturable)
				continue;
			if (structure.FactionType == agent.Actor.FactionType || !structure.IsActive || !IsWithinDistance(agent, structure))
				continue;

			int distance = DistanceTo(agent, structure);
			if (distance < bestDistance) {
				best = structure;
				bestDistance = distance;
			}
		}
		return best;
	}
}
