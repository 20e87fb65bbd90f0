using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions after a delay in game time, from any code. The pending actions live on a hidden
/// object of the current level, so a level load drops the ones that have not run yet.
/// </summary>
public class DelayedTrigger : MonoBehaviour
{
	private class Trigger
	{
		public float time;
		public Action action;
	}

	private static DelayedTrigger _instance;

	// Kept in order of due time; triggers due at the same time keep the order they were added in.
	private readonly List<Trigger> _triggers = new List<Trigger>();

	/// <summary>
	/// Runs the action once, when the given number of seconds of game time have passed.
	/// </summary>
	public static void Execute(float seconds, Action action)
	{
		if (_instance == null)
		{
			GameObject timer = new GameObject("DelayedTrigger");
			_instance = timer.AddComponent<DelayedTrigger>();
		}

		_instance.Add(Time.time + seconds, action);
	}

	private void Add(float time, Action action)
	{
		int index = _triggers.Count;
		while (index > 0 && _triggers[index - 1].time > time)
		{
			index--;
		}
		_triggers.Insert(index, new Trigger { time = time, action = action });
	}

	void Update()
	{
		// An action may add triggers of its own; those due already run in this frame too.
		while (_triggers.Count > 0 && _triggers[0].time <= Time.time)
		{
			Trigger trigger = _triggers[0];
			_triggers.RemoveAt(0);
			if (trigger.action != null)
			{
				trigger.action();
			}
		}
	}
}
