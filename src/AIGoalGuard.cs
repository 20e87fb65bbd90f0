/*
 * Keeps an AI agent close to an actor or structure it guards. The guard area is the set of cells
 * flooded out from the guarded entity's cell between range 1 and _guardRange. CanBeAccomplished
 * succeeds when the agent has a path to any of them, and Begin moves to the highest weighted one.
 * The goal is done once the move and the spell consideration in the base OnMoveFinished have both
 * finished.
 */
using System.Collections.Generic;
using UnityEngine;
using Bridaro.Common;

public class AIGoalGuard : AIGoal
{
	private Actor _actor;
	private Structure _structure;
	private int _guardRange;

	public AIGoalGuard() : base(AIGoalType.Guard)
	{
	}

	public AIGoalGuard(Structure structure, int guardRange) : base(AIGoalType.Guard)
	{
		_structure = structure;
		_actor = null;
		_guardRange = guardRange;
	}

	public AIGoalGuard(Actor actor, int guardRange) : base(AIGoalType.Guard)
	{
		_actor = actor;
		_structure = null;
		_guardRange = guardRange;
		Type = AIGoalType.Guard;
	}

	/// <summary>
	/// Read each time it is used, so if a guarded actor moves, the guard area moves with it.
	/// </summary>
	private Map.Cell guardCell {
		get {
			if (_actor != null)
				return _actor.CellPosition;
			if (_structure != null)
				return _structure.CellPosition;

			return null;
		}
	}

	public override string ToString()
	{
		return "Guard " + (_actor != null ? _actor.Name : (_structure != null ? _structure.Name : string.Empty));
	}

	public override bool CanBeAccomplished()
	{
		// A hidden actor, or a goal with nothing to guard, is never accomplishable.
		if (_actor != null ? !_actor.IsVisible : _structure == null)
			return false;

		// Agent.FindPath uses the agent's per-think path cache, so the path Begin later requests
		// for the chosen cell may already be cached.
		List<Map.Cell> guardableArea = GetCellsInGuardArea();
		foreach (Map.Cell c in guardableArea) {
			// Make sure the agent can actually guard this cell, or if the agent IS the cell, make sure
			// it's nearby
			if (Agent.FindPath(c) != null) {
				return true;
			}
		}

		return false;
	}

	public override void Begin()
	{
		_finishedMoving = _finishedCasting = false;

		var cellsInArea = GetCellsInGuardArea();
		Map.Cell best = null;
		// Because this starts at 0 and the comparison is strict, cells weighing 0 are never
		// chosen, including unreachable ones; if all cells weigh 0 the agent stays put.
		float bestWeight = 0;
		foreach (Map.Cell c in cellsInArea) {
			float weight = WeighCell(c);
			if (weight > bestWeight) {
				bestWeight = weight;
				best = c;
			}
		}

		if (best != null)
			Agent.Move(Agent.FindPath(best), OnMoveFinished);
		else
			OnMoveFinished();
	}

	public override bool Tick()
	{
		return _finishedMoving && _finishedCasting;
	}

	private float WeighCell(Map.Cell cell)
	{
		float distanceWeight = 1.0f;

		var path = Map.instance.pathfinder.FindPath(Agent.Actor.Controller, Agent.Actor.CellPosition, cell);
		if (path == null)
			return 0;

		// Guard locations with adjacent structures are better
		float structureWeight = 0.5f;
		// With no supporting structures in range the weight stays at 0.5.
		var structures = MapManager.instance.GetSupportInRange(cell);
		if (structures.Count != 0) {
			// The result is 0.5 minus the share of enemy structures, clamped to 0..1: with 4
			// structures, one of them enemy, it is (2 - 1) / 4 = 0.25; own and neutral structures
			// leave it unchanged.
			structureWeight = structures.Count / 2f;
			foreach (Structure s in structures) {
				if (s.FactionType == Constants.FactionType.Neutral)
					continue;
				else
					structureWeight += (s.FactionType == Agent.Actor.FactionType) ? 0 : -1;
			}
			structureWeight /= structures.Count;
			structureWeight = Mathf.Min(1.0f, Mathf.Max(0, structureWeight));
		}

		return structureWeight * distanceWeight;
	}

	private List<Map.Cell> GetCellsInGuardArea()
	{
		return Map.instance.pathfinder.FloodOutwards(guardCell, 1, _guardRange, CanPassThrough, CanLandOn,
			(cell) => { return Agent.NodeCost(cell); });
	}

	private bool CanPassThrough(Map.Cell cell)
	{
		// The guarded entity's own cell is always passable and landable, regardless of what stands
		// on it, so the flood can start from it.
		if (cell == guardCell)
			return true;

		return Agent.CanPassThrough(cell);
	}

	private bool CanLandOn(Map.Cell cell)
	{
		if (cell == guardCell)
			return true;

		return Agent.CanLandOn(cell);
	}

	public override bool Deserialize(Dictionary<string, object> dict) 
	{
		base.Deserialize(dict);
		
		try {
			string actorTag = dict["_actor"] as string;
			// A missing key throws and is caught below, failing the load; a null tag clears that
			// target.
			if (actorTag == null)
				_actor = null;
			else
				_actor = MapManager.instance.FindActorByTag(actorTag);

			string structureTag = dict["_structure"] as string;
			if (structureTag == null)
				_structure = null;
			else
				_structure = (Structure)MapManager.instance.FindPoiByTag(structureTag);

			_guardRange = System.Convert.ToInt32(dict["_guardRange"]);
		}
		catch (System.Exception e) {
			Logger.LogMessage("An error occurred deserializing AIGoalGuard: " + e.Message, Logger.LogType.Warning);
			return false;
		}

		return true;
	}
	
	public override Dictionary<string, object> Serialize()
	{
		var dict = base.Serialize();

		if (_actor != null) {
			dict.Add("_actor", _actor.Tag);
			dict.Add("_structure", null);
		}
		else if (_structure != null) {
			dict.Add("_structure", _structure.Tag);
			dict.Add("_actor", null);
		}

		dict.Add("_guardRange", _guardRange);

		return dict;
	}
}
