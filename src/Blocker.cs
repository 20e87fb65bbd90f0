using System;
using System.Collections.Generic;

using UnityEngine;

using Bridaro.Common;

/// <summary>
/// A gate or drawbridge on one cell. While it is active no unit can enter its cell; opening it
/// makes it inactive, so the cell can be crossed, and closing it makes it block again. Its state
/// is saved with the rest of the entity.
/// </summary>
public class Blocker : PointOfInterest
{
	#region Constructors
	/// <summary>
	/// Use CreateInstance to create a blocker.
	/// </summary>
	/// <param name="type">Blocker or Drawbridge</param>
	protected Blocker(Constants.PoiType type)
		: base(type)
	{
	}
	#endregion

	#region Methods
	/// <summary>
	/// Lets units through.
	/// </summary>
	public void Open()
	{
		Logger.LogMessage(Name + " opened.", Logger.LogType.Verbose);
		IsActive = false;
	}

	/// <summary>
	/// Blocks the cell again. A unit standing on it is moved to the nearest open cell.
	/// </summary>
	public void Close()
	{
		Logger.LogMessage(Name + " closed.", Logger.LogType.Verbose);
		IsActive = true;
	}

	/// <summary>
	/// Returns a blocker of the given type, or null for a type that is not a blocker.
	/// </summary>
	/// <param name="type">Blocker or Drawbridge</param>
	public static Blocker CreateInstance(Constants.PoiType type)
	{
		switch (type)
		{
			case Constants.PoiType.Blocker:
				return new Blocker(type)
				{
					Name = StringTable.GetString("POI.NAME.BLOCKER"),
					DialoguePortraitSpriteName = "BLOCKER",
					NormalTokenSpriteName = "POI_BLOCKER_NORMAL",
					SelectedTokenSpriteName = "POI_BLOCKER_SELECTED"
				};
			case Constants.PoiType.Drawbridge:
				return new Blocker(type)
				{
					Name = StringTable.GetString("POI.NAME.DRAWBRIDGE"),
					DialoguePortraitSpriteName = "DRAWBRIDGE",
					NormalTokenSpriteName = "POI_DRAWBRIDGE_NORMAL",
					SelectedTokenSpriteName = "POI_DRAWBRIDGE_SELECTED"
				};
			default:
				return null;
		}
	}
	#endregion
}
