using UnityEngine;

/// <summary>
/// For determining whether or not a cell would be interesting.
/// </summary>
public delegate bool CellInterestingness(Map.Cell cell);
