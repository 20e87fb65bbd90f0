#region Using statements

using UnityEngine;
using System;
using System.Collections.Generic;

#endregion

/// <summary>
/// Simple interface to handle JSON-based serialization and deserialization.
/// The idea is each object handles the serialization and deserialization of
/// its own components only.
/// </summary>
public interface IJSSerializable
{
	#region Methods

	/// <summary>
	/// The bool result reports success; Serialize builds what Deserialize reads back.
	/// </summary>
	bool Deserialize(Dictionary<string, System.Object> dict);
	Dictionary<string, System.Object> Serialize();

	#endregion
}
