using System;
using UnityEngine;

/// <summary>
/// A shot on a "Projectiles/..." prefab: Shoot flies it from origin to target at Speed, then calls
/// the landing callback and removes the projectile's object.
/// </summary>
public class Projectile : MonoBehaviour
{
	/// <summary>
	/// World units per second.
	/// </summary>
	public float Speed = 20f;

	private Vector3 _origin;
	private Vector3 _target;
	private float _flightTime;
	private float _elapsed;
	private Action _onLanded;
	private bool _flying;

	/// <summary>
	/// Starts the flight. onLanded may be null.
	/// </summary>
	public void Shoot(Vector3 origin, Vector3 target, Action onLanded)
	{
		_origin = origin;
		_target = target;
		_onLanded = onLanded;
		_elapsed = 0f;
		_flightTime = Vector3.Distance(origin, target) / Speed;
		_flying = true;

		transform.position = origin;
		if (_flightTime > 0f)
		{
			transform.rotation = Quaternion.LookRotation(target - origin);
		}
	}

	void Update()
	{
		if (!_flying)
		{
			return;
		}

		_elapsed += Time.deltaTime;
		if (_elapsed < _flightTime)
		{
			transform.position = Vector3.Lerp(_origin, _target, _elapsed / _flightTime);
			return;
		}

		transform.position = _target;
		_flying = false;
		if (_onLanded != null)
		{
			_onLanded();
		}
		Destroy(gameObject);
	}
}
