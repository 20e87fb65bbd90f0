// Stand-in for NGUI's input controls (popup list, slider) and its tooltip.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of choices; choosing a new one sends functionName with it to eventReceiver.
/// </summary>
public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";

	[SerializeField] string mSelection;

	public string selection
	{
		get { return mSelection; }
		set
		{
			if (mSelection == value) return;
			mSelection = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			{
				eventReceiver.SendMessage(functionName, mSelection, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}

/// <summary>
/// A bar from 0 to 1.
/// </summary>
public class UISlider : MonoBehaviour
{
	[SerializeField] float mValue = 1f;

	public float sliderValue
	{
		get { return mValue; }
		set
		{
			mValue = Mathf.Clamp01(value);
		}
	}
}

/// <summary>
/// The screen's tooltip: a label showing the text given last, hidden after null. Made on first use
/// unless the level has one.
/// </summary>
public class UITooltip : MonoBehaviour
{
	static UITooltip mInstance;

	UILabel mLabel;

	void Awake()
	{
		mInstance = this;
		mLabel = GetComponentInChildren<UILabel>();
		if (mLabel == null) mLabel = gameObject.AddComponent<UILabel>();
		mLabel.enabled = false;
	}

	public static void ShowText(string tooltipText)
	{
		bool show = !string.IsNullOrEmpty(tooltipText);
		if (mInstance == null)
		{
			if (!show) return;
			new GameObject("UITooltip").AddComponent<UITooltip>();
		}
		mInstance.mLabel.text = show ? tooltipText : "";
		mInstance.mLabel.enabled = show;
	}
}
