using System;
using System.Collections.Generic;

using UnityEngine;

using Bridaro.Common;

/// <summary>
/// A place a unit next to it can use, such as a lever or a door. What using it does is up to the
/// level, which listens to Interacting.
/// </summary>
public class Interactable : PointOfInterest
{
	#region Events
	/// <summary>
	/// Raised when a unit uses the place: the place, the unit, and whether the place is enabled
	/// (active) at that moment.
	/// </summary>
	public event Action<Interactable, Actor, bool> Interacting;
	#endregion

	#region Constructors
	/// <param name="type">The kind of place, which also names its model</param>
	public Interactable(Constants.PoiType type)
		: base(type)
	{
	}
	#endregion

	#region Methods
	/// <summary>
	/// Called when the given unit uses this place.
	/// </summary>
	protected virtual void OnInteracting(Actor actor, bool enabled)
	{
		if (Interacting != null)
		{
			Interacting(this, actor, enabled);
		}
	}

	/// <summary>
	/// The unit uses this place. An inactive place still reports the use, as disabled.
	/// </summary>
	public void Interact(Actor actor)
	{
		Logger.LogMessage(actor.Name + " used " + Name + ".", Logger.LogType.Verbose);
		OnInteracting(actor, IsActive);
	}
	#endregion
}
