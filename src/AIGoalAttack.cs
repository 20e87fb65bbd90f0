/*
 * Drives an AI agent toward an enemy actor or structure and attacks it. Begin asks the agent for
 * an attack cell and moves there, or skips straight to OnMoveFinished when none is found.
 * OnMoveFinished then captures a Monolith, casts a spell or starts combat. Tick is polled by the
 * agent and reports done only when both the move and the attack have finished. The attack can
 * finish at once, or later on a CombatEnded event or a spell callback. Targets are saved by tag
 * and looked up again on load.
 */
using System.Collections.Generic;
using UnityEngine;
using Bridaro.Common;

public class AIGoalAttack : AIGoal
{
	/// <summary>
	/// This agent is going to try to best way to attack this target.
	/// </summary>
	private Actor _targetActor;

	/// <summary>
	/// This agent is going to try to find the best way to attack this structure.
	/// </summary>
	private Structure _targetStructure;

	/// <summary>
	/// True if the agent has finished attacking its target.
	/// </summary>
	private bool _finishedAttacking;

	public AIGoalAttack() : base(AIGoalType.Attack)
	{
	}

	public AIGoalAttack(Actor target) : base(AIGoalType.Attack)
	{
		_targetActor = target;
		_targetStructure = null;
	}

	public AIGoalAttack(Structure structure) : base(AIGoalType.Attack)
	{
		_targetStructure = structure;
		_targetActor = null;
	}

	public override string ToString()
	{
		return "Attack " + (_targetActor != null ? _targetActor.Name : (_targetStructure != null ? _targetStructure.Name : string.Empty));
	}

	public override bool CanBeAccomplished()
	{
		// The actor target takes priority; the structure is only used when no actor is set.
		MapEntity entity = _targetActor;
		if (entity == null)
			entity = _targetStructure;
		// A structure already owned by the agent's faction is not worth attacking, so the goal is
		// refused.
		if (entity is Structure && _targetStructure.FactionType == Agent.Actor.FactionType)
			return false;

		if (entity == null || !entity.IsVisible)
			return false;

		var faction = MapManager.instance.GetFaction(Agent.Actor.FactionType);
		// Being visible is not enough: the agent's faction must see the entity, with VisibilityOf
		// returning exactly Visible.
		if (faction.VisibilityOf(entity) != Constants.VisibleStates.Visible)
			return false;

		Map.Cell attackPos;
		if (_targetActor != null)
			attackPos = Agent.FindBestAttackPosition(_targetActor, false);
		else
			attackPos = Agent.FindBestAttackPosition(_targetStructure, false);

		// Feasibility rests on FindBestAttackPosition finding a cell; Begin repeats the same
		// lookup to choose where to move.
		return attackPos != null;
	}

	public override void Begin()
	{
		Logger.LogMessage("Beginning attack goal", Logger.LogType.AI);

		// Flags are reset so a reused goal object does not report done from an earlier run.
		_finishedMoving = false;
		_finishedAttacking = false;

		Map.Cell attackPos;
		if (_targetActor != null)
			attackPos = Agent.FindBestAttackPosition(_targetActor, false);
		else
			attackPos = Agent.FindBestAttackPosition(_targetStructure, false);
	
		if (attackPos != null) {
			Agent.Move(Agent.FindPath(attackPos), OnMoveFinished);
		}
		else {
			OnMoveFinished();
		}
	}

	public override bool Tick()
	{
		return _finishedMoving && _finishedAttacking;
	}

	public override void OnMoveFinished()
	{
		_finishedMoving = true;

		// Cast any spells we may have
		Spell spell = Agent.ConsiderSpells();

		if ((_targetActor != null && MapManager.instance.CanInitiateCombat(Agent.Actor, _targetActor)) ||
			(_targetStructure != null && MapManager.instance.CanInitiateCombat(Agent.Actor, _targetStructure))) {

			Map.Cell targetCell = _targetActor != null ? _targetActor.CellPosition : _targetStructure.CellPosition;
		
			// A Monolith is captured instead of fought and finishes at once, before any
			// CombatEnded handler is subscribed.
			if (_targetStructure is Monolith) {
				_targetStructure.Capture(Agent.Actor.FactionType);
				_finishedAttacking = true;
				return;
			}

			// Subscribed before the attack starts so that the end of the fight marks the attack
			// finished.
			CombatManager.Instance.CombatEnded += OnCombatEnded;

			// Attacking from a forest reveals the Agent.
			if ((Agent.Actor.VisibleState & Constants.VisibleStates.Forest) == Constants.VisibleStates.Forest) {
				Agent.Actor.VisibleState &= ~Constants.VisibleStates.Hide;
				Agent.Actor.VisibleState |= Constants.VisibleStates.Visible;
			}

			// Attack the target. If this agent has a spell in range of the target and it seems beneficial,
			// cast it instead of attacking.
			if (spell != null && spell.CanAICastOn(targetCell))
				spell.Cast(Agent.Actor, targetCell, OnCombatEnded);
			else {
				// InitiateCombat returning false means no combat began, so the attack counts as
				// finished right away.
				if (_targetActor != null)
					_finishedAttacking = !MapManager.instance.InitiateCombat(Agent.Actor, _targetActor);
				else
					_finishedAttacking = !MapManager.instance.InitiateCombat(Agent.Actor, _targetStructure);
			}

			// One action point is spent whether a spell was cast or combat was started.
			Agent.Actor.ActionPointsRemaining--;
		}
		else {
			_finishedAttacking = true;
		}

		// Finishing immediately still goes through OnCombatEnded so the CombatEnded subscription
		// is removed.
		if (_finishedAttacking)
			OnCombatEnded();
	}

	/// <summary>
	/// Called when combat or spell animations are done.
	/// </summary>
	void OnCombatEnded()
	{
		// This serves both as the CombatEnded handler and as the spell completion callback, so it
		// unsubscribes itself in either case.
		CombatManager.Instance.CombatEnded -= OnCombatEnded;
		_finishedAttacking = true;
	}

	public override bool Deserialize(Dictionary<string, object> dict) 
	{
		base.Deserialize(dict);

		try {
			string targetTag = dict["_targetActor"] as string;
			if (targetTag != null)
				_targetActor = MapManager.instance.FindActorByTag(targetTag);
			else
				_targetActor = null;
			
			targetTag = dict["_targetStructure"] as string;
			if (targetTag != null)
				_targetStructure = (Structure)MapManager.instance.FindPoiByTag(targetTag);
			else
				_targetStructure = null;
		}
		catch (System.Exception e) {
			Logger.LogMessage("An error occurred deserializing AIGoalAttack: " + e.Message, Logger.LogType.Warning);
			return false;
		}

		return true;
	}

	public override Dictionary<string, object> Serialize()
	{
		var dict = base.Serialize();
		// Only the tag of the set target is written, and the other key is stored as null so
		// Deserialize finds both keys.
		if (_targetActor != null) {
			dict.Add("_targetActor", _targetActor.Tag);
			dict.Add("_targetStructure", null);
		}
		else if (_targetStructure != null) {
			dict.Add("_targetStructure", _targetStructure.Tag);
			dict.Add("_targetActor", null);
		}

		return dict;
	}
}
