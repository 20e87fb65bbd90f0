using System;
using System.Collections.Generic;

/// <summary>
/// Searches a graph of path nodes: cheapest paths for an agent (A*), the nodes within a cost range
/// of a start (flood fill) and the nearest node something can stand on. Every node returned has
/// its _gCost set to the cost at which the search reached it. The results are new lists, so
/// searches may run while the result of another is walked.
/// </summary>
public class Pathfinder<T> where T : PathNode
{
	private readonly T[] _nodes;
	private readonly Dictionary<PathNode, int> _indices = new Dictionary<PathNode, int>();

	public Pathfinder(T[] nodes)
	{
		_nodes = nodes;
		for (int i = 0; i < nodes.Length; i++)
		{
			_indices[nodes[i]] = i;
		}
	}

	/// <summary>
	/// Cheapest path for the agent from start to goal, both included, or null when there is none.
	/// Entering a node costs agent.NodeCost; the nodes on the way must pass agent.CanPassThrough.
	/// The goal may be taken (the AI is sent to the cells of towns and ports, and a unit moved onto
	/// a taken cell lands on the nearest open one).
	/// </summary>
	public List<T> FindPath(IPathAgent<T> agent, T start, T goal)
	{
		return FindPath(agent, start, goal, false);
	}

	/// <summary>
	/// As FindPath, but with limitToMovementPoints the path ends at the last node on the way that
	/// the agent can stand on and reach with its remaining movement points, so it may stop short
	/// of the goal (and hold only the start).
	/// </summary>
	public List<T> FindPath(IPathAgent<T> agent, T start, T goal, bool limitToMovementPoints)
	{
		if (start == null || goal == null || !_indices.ContainsKey(start) || !_indices.ContainsKey(goal))
		{
			return null;
		}
		if (start != goal && limitToMovementPoints && !agent.CanLandOn(goal))
		{
			return null;
		}

		int[] cost = NewCosts();
		int[] parent = new int[_nodes.Length];
		bool[] closed = new bool[_nodes.Length];
		int startIndex = _indices[start];
		int goalIndex = _indices[goal];

		var openNodes = new List<int>();
		var openScores = new List<int>();
		cost[startIndex] = 0;
		parent[startIndex] = -1;
		openNodes.Add(startIndex);
		openScores.Add(agent.Heuristic(start, goal));

		while (openNodes.Count > 0)
		{
			int current = TakeCheapest(openNodes, openScores);
			if (closed[current])
			{
				continue;
			}
			closed[current] = true;

			if (current == goalIndex)
			{
				return BuildPath(agent, parent, cost, goalIndex, limitToMovementPoints);
			}

			// The start is left whatever stands on it; other nodes only if the agent may pass.
			if (current != startIndex && !agent.CanPassThrough(_nodes[current]))
			{
				continue;
			}

			foreach (PathNode neighbor in _nodes[current].neighbors)
			{
				int next;
				if (!_indices.TryGetValue(neighbor, out next))
				{
					continue;
				}
				int reached = cost[current] + agent.NodeCost(_nodes[next]);
				if (reached < cost[next])
				{
					// A cheaper way reopens a node the heuristic closed too early.
					cost[next] = reached;
					parent[next] = current;
					closed[next] = false;
					openNodes.Add(next);
					openScores.Add(reached + agent.Heuristic(_nodes[next], goal));
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Takes the open node with the lowest score out of the open list, the earliest added among
	/// equal scores. A node may be listed more than once; the closed flags skip the later ones.
	/// </summary>
	private static int TakeCheapest(List<int> openNodes, List<int> openScores)
	{
		int best = 0;
		for (int i = 1; i < openScores.Count; i++)
		{
			if (openScores[i] < openScores[best])
			{
				best = i;
			}
		}
		int node = openNodes[best];
		openNodes.RemoveAt(best);
		openScores.RemoveAt(best);
		return node;
	}

	private List<T> BuildPath(IPathAgent<T> agent, int[] parent, int[] cost, int goalIndex, bool limitToMovementPoints)
	{
		var path = new List<T>();
		for (int i = goalIndex; i != -1; i = parent[i])
		{
			T node = _nodes[i];
			node._gCost = cost[i];
			path.Add(node);
		}
		path.Reverse();

		if (limitToMovementPoints)
		{
			int last = path.Count - 1;
			while (last > 0 && (path[last]._gCost > agent.MovementPointsRemaining || !agent.CanLandOn(path[last])))
			{
				last--;
			}
			path.RemoveRange(last + 1, path.Count - last - 1);
		}

		return path;
	}

	/// <summary>
	/// Every node reachable from start in minCost..maxCost steps, the start included when minCost
	/// is 0. Each step costs 1 and nothing blocks.
	/// </summary>
	public List<T> FloodOutwards(T start, int minCost, int maxCost)
	{
		return FloodOutwards(start, minCost, maxCost, node => true, node => true, node => 1);
	}

	/// <summary>
	/// The nodes the agent can move to with the given movement points: reached through nodes it
	/// can pass, and able to stand on. The start itself is not listed.
	/// </summary>
	public List<T> FloodOutwards(IPathAgent<T> agent, T start, int movementPoints)
	{
		return FloodOutwards(start, 1, movementPoints, agent.CanPassThrough, agent.CanLandOn, agent.NodeCost);
	}

	/// <summary>
	/// Spreads out from start, entering each node at nodeCost(node), and lists, cheapest first, the
	/// nodes whose accumulated cost lies in minCost..maxCost and for which include is true (the start
	/// costs 0). The flood only spreads on from nodes for which canPassThrough is true, the start
	/// included; a node it cannot pass may still be listed.
	/// </summary>
	public List<T> FloodOutwards(T start, int minCost, int maxCost, Func<T, bool> canPassThrough, Func<T, bool> include, Func<T, int> nodeCost)
	{
		var result = new List<T>();
		if (start == null || !_indices.ContainsKey(start))
		{
			return result;
		}

		int[] cost = NewCosts();
		bool[] closed = new bool[_nodes.Length];
		var openNodes = new List<int>();
		var openScores = new List<int>();
		int startIndex = _indices[start];
		cost[startIndex] = 0;
		openNodes.Add(startIndex);
		openScores.Add(0);

		while (openNodes.Count > 0)
		{
			int current = TakeCheapest(openNodes, openScores);
			if (closed[current])
			{
				continue;
			}
			closed[current] = true;
			T node = _nodes[current];

			if (cost[current] >= minCost && include(node))
			{
				node._gCost = cost[current];
				result.Add(node);
			}

			if (!canPassThrough(node))
			{
				continue;
			}

			foreach (PathNode neighbor in node.neighbors)
			{
				int next;
				if (!_indices.TryGetValue(neighbor, out next) || closed[next])
				{
					continue;
				}
				int reached = cost[current] + nodeCost(_nodes[next]);
				if (reached <= maxCost && reached < cost[next])
				{
					cost[next] = reached;
					openNodes.Add(next);
					openScores.Add(reached);
				}
			}
		}

		return result;
	}

	/// <summary>
	/// The node fewest steps from cell that canLandOn accepts, cell itself only when
	/// includeTargetCell is set; null when there is none.
	/// </summary>
	public T NearestOpenCell(T cell, Func<T, bool> canLandOn, bool includeTargetCell)
	{
		if (cell == null || !_indices.ContainsKey(cell))
		{
			return null;
		}

		int[] cost = NewCosts();
		var queue = new Queue<int>();
		int startIndex = _indices[cell];
		cost[startIndex] = 0;
		queue.Enqueue(startIndex);

		while (queue.Count > 0)
		{
			int current = queue.Dequeue();
			T node = _nodes[current];
			if ((current != startIndex || includeTargetCell) && canLandOn(node))
			{
				node._gCost = cost[current];
				return node;
			}

			foreach (PathNode neighbor in node.neighbors)
			{
				int next;
				if (_indices.TryGetValue(neighbor, out next) && cost[next] == int.MaxValue)
				{
					cost[next] = cost[current] + 1;
					queue.Enqueue(next);
				}
			}
		}

		return null;
	}

	private int[] NewCosts()
	{
		int[] cost = new int[_nodes.Length];
		for (int i = 0; i < cost.Length; i++)
		{
			cost[i] = int.MaxValue;
		}
		return cost;
	}
}
