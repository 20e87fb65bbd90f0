/*
 * Keeps a UI element over a world target on each late update, optionally shrinking it with depth
 * and offsetting it, and destroys the element once the target is gone.
 */
using System;
using UnityEngine;
using Bridaro.Common;

public class UIFollowTargetExt : UIFollowTarget {
	bool _scaleWithZ = true;

    public bool ScaleWithZ {
        get { return _scaleWithZ; }
        set { _scaleWithZ = value; }
    }

	#region Properties
	public Nullable<Vector3> FollowOffset { get; set; }
	#endregion

	void LateUpdate()
	{
		if (target == null)
		{
			GameObject.Destroy(gameObject);
			return;
		}

		Vector3 pos = mGameCamera.WorldToViewportPoint(target.position);

		// Determine the visibility and the target's depth (negative if the object is behind the camera)
		bool isVisible = (pos.z > 0f) && (pos.x > 0f) && (pos.x < 1f) && (pos.y > 0f) && (pos.y < 1f);

		if (disableIfInvisible && mIsVisible != isVisible)
		{
			// Determine the new visibility state
			SetVisible(isVisible);
		}
		
		transform.position = mUICamera.ViewportToWorldPoint(pos);

        if (isVisible && ScaleWithZ) {
			// Scale is 2 divided by the square root of the mapped z, e.g. z 4 gives 1 and z 16
			// gives 0.5.
			float scaleFactor = Mathf.Sqrt(transform.position.z);
			float scaleTmp = 2.0f * (1.0f / scaleFactor);
			Vector3 scale = new Vector3( 1 * scaleTmp, 1 * scaleTmp, 1);
			
            mTrans.localScale = scale;
        }

		{
			pos = mTrans.localPosition;
			// Snapped to whole units before the offset is added, with z flattened to 0.
			pos.x = Mathf.RoundToInt(pos.x);
			pos.y = Mathf.RoundToInt(pos.y);
			pos.z = 0f;
			if(FollowOffset != null && FollowOffset.HasValue) {
				pos+= FollowOffset.Value;
			}
			mTrans.localPosition = pos;
		}
	}

}
