/*
 * Draws a software cursor from a texture and moves it with mouse axis input while the system
 * cursor stays locked, starting from the screen centre.
 */
using UnityEngine;

public class Cursor : MonoBehaviour {
	public Texture texture = null;
	public Rect rect;
	public Vector2 size;
	public Vector2 position;
	public float sensitivity = 1200.0f;
	public float startDelay = 0.25f;

	void Awake() {
		SetTexture("UI/cur");
	}
	
	
	
	
	void OnGUI () {
		
		rect.x = position.x - size.x * 0.25f;
		// Position uses a bottom-left origin while GUI rects use top-left, so y is flipped; e.g.
		// height 600, y 50 and a 32-pixel texture give rect.y 542.
		rect.y = Screen.height - position.y - size.y * 0.25f;
		GUI.DrawTexture (rect, texture);
	}
	
	public void SetTexture(string textureName) {
		texture = (Texture)Resources.Load(textureName, typeof(Texture));
		position = new Vector2(Screen.width/2f, Screen.height/2f);
		size = new Vector2(texture.width, texture.height);
		rect = new Rect(0.0f, 0.0f, size.x, size.y);
	}
	
	void LateUpdate () {
		
		Screen.lockCursor = true;
		
		// Movement waits until startDelay seconds have passed.
		if (startDelay > 0.0f) {
			startDelay -= Time.deltaTime;
			return;
		}
		
		position.x += Input.GetAxis("Mouse X") * sensitivity * Time.deltaTime;
		position.x = Mathf.Clamp(position.x, 0.0f, Screen.width);
		
		position.y += Input.GetAxis("Mouse Y") * sensitivity * Time.deltaTime;
		position.y = Mathf.Clamp(position.y, 0.0f, Screen.height);
	}
	
}
