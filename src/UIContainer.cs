/*
 * Creates the assigned prefab at start, if one is set, as a child of this object.
 */
using UnityEngine;

public class UIContainer : MonoBehaviour {
	[SerializeField]
	private GameObject _contentsPrefab;

	// Use this for initialization
	void Start () {
		if(_contentsPrefab) {
			GameObject go = Instantiate(_contentsPrefab) as GameObject;
			go.transform.parent = this.transform;
		}
	}
}
