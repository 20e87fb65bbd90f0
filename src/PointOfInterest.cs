using System;
using System.Collections.Generic;

using UnityEngine;

using Bridaro.Common;

/// <summary>
/// The base of every place on the map that is not a unit: structures, ports, monoliths, blockers,
/// firespouts and interactables. A point of interest sits on one cell and shows the model
/// "POIs/" + its type.
/// </summary>
public abstract class PointOfInterest : MapEntity
{
	#region Constructors
	/// <summary>
	/// Subclasses create their instances through their own CreateInstance methods.
	/// </summary>
	/// <param name="type">The kind of place</param>
	protected PointOfInterest(Constants.PoiType type)
	{
		Type = type;
	}
	#endregion

	#region Properties
	/// <summary>
	/// The kind of place; it also names the model resource.
	/// </summary>
	public Constants.PoiType Type { get; protected set; }
	/// <summary>
	/// What a unit does when it interacts with this place
	/// </summary>
	public Constants.PoiActionType ActionType { get; protected set; }
	/// <summary>
	/// The map token sprite shown while the place is not selected
	/// </summary>
	public string NormalTokenSpriteName { get; protected set; }
	/// <summary>
	/// The map token sprite shown while the place is selected
	/// </summary>
	public string SelectedTokenSpriteName { get; protected set; }
	/// <summary>
	/// The points the player's score gains when the player takes this place, or loses when the
	/// enemy takes it back
	/// </summary>
	public int ScoreValue { get; protected set; }
	#endregion

	#region Methods
	/// <summary>
	/// Builds the entity's object and places the model of its type under it, as actors do with
	/// theirs. The sound type is set first so the selection sound is named after the type.
	/// </summary>
	protected override void CreateGameObject()
	{
		SoundType = Type.ToString().ToLower();
		base.CreateGameObject();

		var prefab = Resources.Load("POIs/" + Type) as GameObject;
		if (prefab == null)
		{
			Logger.LogMessage("Failed to load model prefab for POI type " + Type, Logger.LogType.Error);
		}
		else
		{
			Model = (GameObject)UnityEngine.Object.Instantiate(prefab);
			Model.transform.position = GameObject.transform.position;
			Model.transform.parent = GameObject.transform;
		}

		if (CellPosition != null)
		{
			GameObject.transform.position = CellPosition._worldPosition;
		}
		UpdateVisibility();
	}
	#endregion
}
