using System.Collections.Generic;

/// <summary>
/// A node of a graph that the Pathfinder searches. Map cells are path nodes.
/// </summary>
public abstract class PathNode
{
	/// <summary>
	/// The nodes one step away from this one.
	/// </summary>
	public abstract List<PathNode> neighbors { get; }

	/// <summary>
	/// The cost at which the last search that returned this node reached it: the total move cost
	/// for a path's nodes, the accumulated cost for a flood's nodes (0 for the start).
	/// </summary>
	public int _gCost;
}
