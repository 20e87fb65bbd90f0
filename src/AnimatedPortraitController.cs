/*
 * Shows one animated portrait for the current map selection, using lookups from unit types and
 * point-of-interest types to child objects found by name under a parent. The constructor builds
 * both lookups and hides every entry, so SwitchSelection only has to hide the object it last
 * enabled. Each switch then enables the object matching the new selection and tints the portrait
 * camera's background, or leaves the background black when nothing matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Bridaro.Common;

public class AnimatedPortraitController {
	/// <summary>
	/// Portrait per unit type; any type without an entry shows no portrait.
	/// </summary>
	private Dictionary<Constants.UnitType, GameObject> _unitPortrait;
	private Dictionary<Constants.PoiType, GameObject> _poiPortrait;
	/// <summary>
	/// The only portrait SwitchSelection has enabled; null while none is shown.
	/// </summary>
	private GameObject _currentGameObject;
	private Camera _camera;
	private Color _bgColor;

	public AnimatedPortraitController(GameObject parentGameObject, Color bgColor, Color particleColor) {
		_unitPortrait = new Dictionary<Constants.UnitType, GameObject>();
		_unitPortrait.Add(Constants.UnitType.Archer, parentGameObject.FindChildObject("ArcherAnimatedPortrait"));
		_unitPortrait.Add(Constants.UnitType.Knight, parentGameObject.FindChildObject("KnightAnimatedPortrait"));
		_unitPortrait.Add(Constants.UnitType.Paladin, parentGameObject.FindChildObject("PaladinAnimatedPortrait"));
		_unitPortrait.Add(Constants.UnitType.Monk, parentGameObject.FindChildObject("MonkAnimatedPortrait"));
		_unitPortrait.Add(Constants.UnitType.MinotaurChampion, parentGameObject.FindChildObject("MinotaurAnimatedPortrait"));
		_unitPortrait.Add(Constants.UnitType.Skeleton, parentGameObject.FindChildObject("SkeletonAnimatedPortrait"));

		_poiPortrait = new Dictionary<Constants.PoiType, GameObject>();
		_poiPortrait.Add(Constants.PoiType.Town, parentGameObject.FindChildObject("TownPortrait"));
		_poiPortrait.Add(Constants.PoiType.Monastery, parentGameObject.FindChildObject("MonasteryPortrait"));
		_poiPortrait.Add(Constants.PoiType.Monolith, parentGameObject.FindChildObject("MonolithPortrait"));
		
		_camera = parentGameObject.GetComponentInChildren<Camera>();
		_bgColor = bgColor;

		if (_camera == null) {
			Logger.LogFormattedMessage(Logger.LogType.Error, "AnimatedPortraitController.ctor() could not find camera for portrait");
		}

		// disable all units
		foreach (GameObject go in _unitPortrait.Values) {
		    if (go != null) {
				go.SetActiveRecursively(false);
		    }
		}

		// disable all pois
		foreach (GameObject go in _poiPortrait.Values) {
			if (go != null) {
				go.SetActiveRecursively(false);
			}
		}
	}

	public void SwitchSelection(MapEntity newSelection) {
		if (_currentGameObject != null) {
			_currentGameObject.SetActiveRecursively(false);
		}
		_currentGameObject = null;

		// Reset to black first, so an empty or unmatched selection leaves no tinted background.
		_camera.backgroundColor = Color.black;

		if (newSelection == null) {
			return;
		}

		Actor actor = newSelection as Actor;
		if ((actor != null) && _unitPortrait.ContainsKey(actor.Type)) {
			_currentGameObject = _unitPortrait[actor.Type];
		}

		// Checked after the actor case, so if both casts succeed the point-of-interest entry wins.
		PointOfInterest poi = newSelection as PointOfInterest;
		if (poi != null && _poiPortrait.ContainsKey(poi.Type)) {
			_currentGameObject = _poiPortrait[poi.Type];
		}

		// Also null when the matched dictionary entry is itself null, which keeps the background
		// black.
		if (_currentGameObject != null) {
			_currentGameObject.SetActiveRecursively(true);
			_camera.backgroundColor = _bgColor;
		}
	}
}
