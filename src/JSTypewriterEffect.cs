using UnityEngine;

/// <summary>
/// Types a label's text out a few characters at a time. The text is the one handed to DialogText,
/// or else the label's own text when the effect starts. The effect removes itself once the whole
/// text shows, so its presence on a label means the text is still being typed.
/// </summary>
public class JSTypewriterEffect : MonoBehaviour {

	public float CharactersPerSecond = 40f;

	string _text;
	float _typed;
	bool _done;

	/// <summary>
	/// The text to type; when it is not set the label's current text is typed.
	/// </summary>
	public string DialogText {
		set {
			_text = value;
		}
	}

	UILabel Label {
		get { return GetComponent<UILabel>(); }
	}

	void Awake() {
		// A newer effect on the same label replaces any earlier one that has not finished.
		foreach (JSTypewriterEffect other in GetComponents<JSTypewriterEffect>()) {
			if (other != this) {
				other.Stop();
			}
		}
	}

	void Start() {
		if (_done) {
			return;
		}
		if (_text == null) {
			_text = Label.text;
		}
		Label.text = string.Empty;
	}

	void Update() {
		if (_done) {
			return;
		}

		_typed += CharactersPerSecond * Time.deltaTime;
		int count = Mathf.Min(_text.Length, Mathf.FloorToInt(_typed));
		Label.text = _text.Substring(0, count);

		if (count >= _text.Length) {
			Stop();
		}
	}

	/// <summary>
	/// Shows the whole text at once and ends the effect.
	/// </summary>
	public void Finish() {
		if (_done) {
			return;
		}
		if (_text != null) {
			Label.text = _text;
		}
		Stop();
	}

	void Stop() {
		_done = true;
		enabled = false;
		Destroy(this);
	}
}
