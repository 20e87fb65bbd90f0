// Stand-in for the HUDText add-on: floating text entries over a unit, and the follower that keeps them there.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each added text becomes a label below this object, removed once its stay duration has passed.
/// </summary>
public class HUDText : MonoBehaviour
{
	class Entry
	{
		public UILabel label;
		public float expires;
	}

	List<Entry> mEntries = new List<Entry>();

	public void Add(object obj, Color c, float stayDuration)
	{
		if (obj == null) return;
		GameObject go = new GameObject("Entry");
		go.layer = gameObject.layer;
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		UILabel label = go.AddComponent<UILabel>();
		label.text = obj.ToString();
		label.color = c;
		mEntries.Add(new Entry { label = label, expires = Time.time + stayDuration });
	}

	void Update()
	{
		for (int i = mEntries.Count - 1; i >= 0; --i)
		{
			Entry e = mEntries[i];
			if (e.label == null || Time.time >= e.expires)
			{
				if (e.label != null) Destroy(e.label.gameObject);
				mEntries.RemoveAt(i);
			}
		}
	}
}

/// <summary>
/// Base of a follower kept over its target: Start picks the camera that sees the target and the one that
/// draws this object; the game's subclass places the object each LateUpdate (the base has none, so only
/// the subclass's runs) and hides the widgets below while the target is out of view.
/// </summary>
public class UIFollowTarget : MonoBehaviour
{
	public Transform target;
	/// <summary>Camera that sees the target; the main camera when left empty.</summary>
	public Camera gameCamera;
	/// <summary>Camera that draws this object; the one above it, else another UI camera's.</summary>
	public Camera uiCamera;
	public bool disableIfInvisible = true;

	protected Transform mTrans;
	protected Camera mGameCamera;
	protected Camera mUICamera;
	protected bool mIsVisible = true;

	void Awake() { mTrans = transform; }

	void Start()
	{
		mGameCamera = gameCamera != null ? gameCamera : Camera.main;
		mUICamera = uiCamera != null ? uiCamera : FindUICamera();
	}

	Camera FindUICamera()
	{
		Camera cam = NGUITools.FindInParents<Camera>(gameObject);
		if (cam != null) return cam;
		foreach (UICamera uic in UICamera.cameras)
		{
			Camera c = uic.GetComponent<Camera>();
			if (c != null && c != mGameCamera) return c;
		}
		return mGameCamera;
	}

	/// <summary>
	/// Shows or hides the widgets below this object.
	/// </summary>
	protected void SetVisible(bool val)
	{
		mIsVisible = val;
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>()) w.enabled = val;
	}
}
