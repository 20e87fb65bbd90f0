using UnityEngine;

/// <summary>
/// This interface describes a pathfinding agent.
/// </summary>
public interface IPathAgent<NodeType> where NodeType : PathNode
{
    int Heuristic( NodeType start, NodeType end );
    int NodeCost( NodeType node );
    /// <summary>
    /// A node may be passable without being a valid place to stop.
    /// </summary>
    bool CanLandOn( NodeType node );
    bool CanPassThrough( NodeType node );
    int MovementPointsRemaining { get; }
}
