/*
 * Walks an AI agent around a cycle of waypoints, one leg per think. Each Begin moves to the first
 * reachable waypoint, starting from _currentWaypoint, and then advances the index so the next
 * think heads for the following waypoint. The index is saved alongside the waypoint cells so that
 * a loaded patrol resumes where it stopped.
 */
using System.Collections.Generic;
using Bridaro.Common;

public class AIGoalPatrol : AIGoal
{
	Map.Cell[] _waypoints;
	int _currentWaypoint;

	public AIGoalPatrol () : base(AIGoalType.Patrol)
	{
	}

	public AIGoalPatrol(Map.Cell[] cells) : base(AIGoalType.Patrol)
	{
		_waypoints = cells;
		_currentWaypoint = 0;
		Type = AIGoalType.Patrol;
	}

	public override string ToString()
	{
		string s = string.Empty;
		for (int c = 0; c < _waypoints.Length; ++c)
			s += "->" + _waypoints[c];

		return "Patrol " + s;
	}

	public override bool CanBeAccomplished()
	{
		foreach (Map.Cell cell in _waypoints) {
			if (Agent.FindPath(cell) != null) {
				return true;
			}
		}

		return false;
	}

	public override void Begin()
	{
		_finishedMoving = _finishedCasting = false;

		// doneWaypoint is the waypoint just before the current one, so the search tries each
		// waypoint once: with 4 waypoints and current 1 it is (1 + 3) % 4 = 0, and the loop checks
		// 1, 2 and 3 and stops at 0.
		int doneWaypoint = (_currentWaypoint + (_waypoints.Length - 1)) % _waypoints.Length;
		while (Agent.FindPath(_waypoints[_currentWaypoint]) == null && _currentWaypoint != doneWaypoint) {
			_currentWaypoint = (_currentWaypoint + 1) % _waypoints.Length;
		}

		// If no waypoint is reachable, the goal finishes without moving.
		if (Agent.FindPath(_waypoints[_currentWaypoint]) == null) {
			OnMoveFinished();
			return;
		}

		Agent.Move(Agent.FindPath(_waypoints[_currentWaypoint]), OnMoveFinished);
		// The index is advanced after the move is issued, so the next Begin starts at the waypoint
		// after this one.
		_currentWaypoint = (_currentWaypoint + 1) % _waypoints.Length;
	}

	public override bool Tick()
	{
		return _finishedMoving && _finishedCasting;
	}

	public override bool Deserialize (Dictionary<string, object> dict) 
	{
		base.Deserialize(dict);

		try {
			var waypointData = (Dictionary<string, object>)dict["_waypoints"];
			_waypoints = new Map.Cell[waypointData.Count];

			int c = 0;
			foreach (KeyValuePair<string, object> kvp in waypointData) {
				var waypoint = (Dictionary<string, object>)kvp.Value;
				int x = System.Convert.ToInt32(waypoint["x"]);
				int y = System.Convert.ToInt32(waypoint["y"]);
				// Waypoints are filled in the order in which the saved dictionary enumerates its
				// entries.
				_waypoints[c] = Map.instance.GetCell(x, y);
				++c;
			}

			_currentWaypoint = System.Convert.ToInt32(dict["_currentWaypoint"]);
		}
		catch {
			Logger.LogMessage("An error occurred deserializing AIGoalPatrol.", Logger.LogType.Warning);
			return false;
		}
		return true;
	}
	
	public override Dictionary<string, object> Serialize()
	{
		var dict = base.Serialize();

		var waypointData = new Dictionary<string, object>();
		int c = 0;
		foreach (Map.Cell cell in _waypoints) {
			Dictionary<string, object> waypoint = new Dictionary<string, object>();
			waypoint.Add("x", cell.x);
			waypoint.Add("y", cell.y);
			waypointData.Add("waypoint" + c.ToString(), waypoint);
			++c;
		}
		dict.Add("_waypoints", waypointData);

		dict.Add("_currentWaypoint", _currentWaypoint);

		return dict;
	}
}
