using UnityEngine;
using Bridaro.Common;

/// <summary>
/// Reacts to the nearest enemy unit the agent's side can see within the distance by attacking it.
/// </summary>
public class AIInterruptNearbyEnemy : AIInterrupt
{
	public AIInterruptNearbyEnemy(int distance) : base(AIInterruptType.NearbyEnemy, distance)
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
		Actor target = FindTarget(agent);
		if (target == null)
			return 0;
		return WeighDistance(DistanceTo(agent, target));
	}

	/// <summary>
	/// The nearest active, visible unit of any other faction within the distance; on a tie the
	/// first one found.
	/// </summary>
	private Actor FindTarget(AIAgent agent)
	{
		Faction ownFaction = MapManager.instance.GetFaction(agent.Actor.FactionType);
		Actor best = null;
		int bestDistance = int.MaxValue;

		foreach (Faction faction in MapManager.instance.Factions) {
			if (faction.FactionType == agent.Actor.FactionType)
				continue;

			foreach (Actor actor in faction.Actors) {
				if (!actor.IsActive || !IsWithinDistance(agent, actor))
					continue;
				if (ownFaction != null && ownFaction.VisibilityOf(actor) != Constants.VisibleStates.Visible)
					continue;

				int distance = DistanceTo(agent, actor);
				if (distance < bestDistance) {
					best = actor;
					bestDistance = distance;
				}
			}
		}
		return best;
	}
}
