/*
 * After each update, projects two marker transforms through a source camera and sets this camera's
 * normalized viewport to the screen box between them, with orthographic size scaled by the box's
 * height.
 */
using UnityEngine;

/// <summary>
/// Fits this camera's viewport to the screen area between two transforms seen by the source camera.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	private Camera mCam;

	void Start () { mCam = camera; if (sourceCamera == null) sourceCamera = Camera.main; }

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);
			// On a 1000×500 screen, tl (100,400) and br (600,100) give x 0.1, y 0.2, width 0.5,
			// height 0.6.
			Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height,
				(br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);

			float size = fullSize * rect.height;

			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
		}
	}
}
