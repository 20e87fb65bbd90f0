/*
 * Moves an AI agent into range of a target actor and interacts with it to heal it.
 * CanBeAccomplished and Begin both use the agent's attack-position search to decide where to
 * stand. OnMoveFinished interacts and marks the heal done at once, so Tick becomes true as soon as
 * the move completes.
 */
using System.Collections.Generic;

using Bridaro.Common;

public class AIGoalHeal : AIGoal
{
	public AIGoalHeal() : base(AIGoalType.Heal)
	{
	}

	Actor _targetActor;
	bool _finishedHealing;

	public AIGoalHeal(Actor target) : base(AIGoalType.Heal)
	{
		_targetActor = target;
		Type = AIGoalType.Heal;
	}

	public override string ToString()
	{
		return "Heal " + (_targetActor != null ? _targetActor.Name.ToString() : string.Empty);
	}

	public override bool CanBeAccomplished()
	{
		MapEntity entity = _targetActor;
		if (entity == null || !entity.IsVisible)
			return false;

		var faction = MapManager.instance.GetFaction(Agent.Actor.FactionType);
		if (faction.VisibilityOf(entity) != Constants.VisibleStates.Visible)
			return false;

		Map.Cell attackPos = Agent.FindBestAttackPosition(_targetActor, false);

		return attackPos != null;
	}

	public override void Begin()
	{
		Logger.LogMessage("Beginning heal goal", Logger.LogType.AI);

		_finishedMoving = false;
		_finishedHealing = false;

		Map.Cell healPos = Agent.FindBestAttackPosition(_targetActor, false);
	
		if (healPos != null) {
			Agent.Move(Agent.FindPath(healPos), OnMoveFinished);
		}
		else {
			// With no position found, the interaction is still attempted from where the agent
			// stands.
			OnMoveFinished();
		}
	}

	public override bool Tick()
	{
		return _finishedMoving && _finishedHealing;
	}

	public override void OnMoveFinished()
	{
		_finishedMoving = true;

		// Unlike the base version, this does not consider spells before finishing.
		Agent.Actor.Interact(_targetActor);
		_finishedHealing = true;
	}

	public override bool Deserialize(Dictionary<string, object> dict) 
	{
		base.Deserialize(dict);
		
		try {
			// A missing key throws and fails the load; the stored tag is looked up among the map's
			// actors.
			_targetActor = MapManager.instance.FindActorByTag(dict["_targetActor"] as string);
		}
		catch {
			Logger.LogMessage("An error occurred deserializing AIGoalHeal.", Logger.LogType.Warning);
			return false;
		}
		return true;
	}

	public override Dictionary<string, object> Serialize()
	{
		var dict = base.Serialize();
		dict.Add("_targetActor", _targetActor.Tag);
		return dict;
	}
}
