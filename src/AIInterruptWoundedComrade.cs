using UnityEngine;
using Bridaro.Common;

/// <summary>
/// Reacts to the most wounded unit of the agent's own side within the distance by healing it.
/// </summary>
public class AIInterruptWoundedComrade : AIInterrupt
{
	public AIInterruptWoundedComrade(int distance) : base(AIInterruptType.WoundedComrade, distance)
	{
	}

	public override bool Condition(AIAgent agent)
	{
		return FindTarget(agent) != null;
	}

	public override AIGoal GenerateGoal(AIAgent agent)
	{
		return new AIGoalHeal(FindTarget(agent));
	}

	/// <summary>
	/// The share of hitpoints the comrade has lost, in percent, at least 1.
	/// </summary>
	public override int Weight(AIAgent agent)
	{
		Actor target = FindTarget(agent);
		if (target == null)
			return 0;
		return Mathf.Max(1, Mathf.RoundToInt(100f * (1f - target.Hitpoints / target.MaxHitpoints)));
	}

	/// <summary>
	/// The active unit of the agent's faction, other than the agent, with the lowest share of its
	/// hitpoints left, within the distance; on a tie the nearer one.
	/// </summary>
	private Actor FindTarget(AIAgent agent)
	{
		Faction faction = MapManager.instance.GetFaction(agent.Actor.FactionType);
		if (faction == null)
			return null;

		Actor best = null;
		float bestHealth = 1f;
		int bestDistance = int.MaxValue;

		foreach (Actor actor in faction.Actors) {
			if (actor == agent.Actor || !actor.IsActive || actor.Hitpoints >= actor.MaxHitpoints)
				continue;
			if (!IsWithinDistance(agent, actor))
				continue;

			float health = actor.Hitpoints / actor.MaxHitpoints;
			int distance = DistanceTo(agent, actor);
			if (health < bestHealth || (health == bestHealth && distance < bestDistance)) {
				best = actor;
				bestHealth = health;
				bestDistance = distance;
			}
		}
		return best;
	}
}
