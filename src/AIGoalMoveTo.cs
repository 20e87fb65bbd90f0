/*
 * Sends an AI agent to a fixed map cell. The target can be given as a cell, as coordinates or as
 * the current cell of an entity, and it is saved as x and y coordinates. The goal completes once
 * the move ends and the base OnMoveFinished has finished considering spells.
 */
using System.Collections.Generic;

using Bridaro.Common;

public class AIGoalMoveTo : AIGoal
{
	private Map.Cell _target;

	public AIGoalMoveTo() : base(AIGoalType.MoveTo)
	{
	}

	public AIGoalMoveTo(Map.Cell cell) : base(AIGoalType.MoveTo)
	{
		_target = cell;
	}

	public AIGoalMoveTo(int x, int y) : base(AIGoalType.MoveTo)
	{
		_target = Map.instance.GetCell(x, y);
	}

	public AIGoalMoveTo(MapEntity entity)  : base(AIGoalType.MoveTo)
	{
		if (entity == null)  {
			Logger.LogMessage("Null MapEntity passed to AIGoalMoveTo.", Logger.LogType.Error);
			// On a null entity _target stays null, so CanBeAccomplished reports false because the
			// agent's FindPath returns null for a null cell.
			return;
		}

		// The entity's position is read once; the goal does not follow the entity if it moves
		// later.
		_target = entity.CellPosition;
	}

	public override string ToString()
	{
		return "Move to " + (_target != null ? _target.ToString() : string.Empty);
	}

	public override bool CanBeAccomplished()
	{
		// The path found here is cached for this think, so Begin reuses it instead of recomputing.
		return Agent.FindPath(_target) != null;
	}

	public override void Begin()
	{
		_finishedMoving = _finishedCasting = false;

		Agent.Move(Agent.FindPath(_target), OnMoveFinished);
	}

	public override bool Tick()
	{
		return _finishedMoving && _finishedCasting;
	}

	public override bool Deserialize(Dictionary<string, object> dict) 
	{
		base.Deserialize(dict);
		
		try {
			int x = System.Convert.ToInt32(dict["TargetCellX"]);
			int y = System.Convert.ToInt32(dict["TargetCellY"]);

			_target = Map.instance.GetCell(x, y);
		}
		catch (System.Exception e) {
			Logger.LogMessage("An error occurred deserializing AIGoalMoveTo: " + e.Message, Logger.LogType.Warning);
			return false;
		}

		return true;
	}

	public override Dictionary<string, object> Serialize()
	{
		Dictionary<string, object> dict = base.Serialize();
		dict.Add("TargetCellX", _target.x);
		dict.Add("TargetCellY", _target.y);

		return dict;
	}
}
