/*
 * Builds a message box from the MessageBoxPanel prefab as a child of a UI camera, and finds its
 * title, message, buttons and sprites by child name. ShowMessageBox fills in the texts and wires
 * click handlers through JSUIEventProxy components added to the buttons. It removes the No button
 * unless both the No flag and a callback are given. The prefab is loaded once and cached in a
 * static property shared by every box.
 */
using UnityEngine;
using System;
using System.Linq;

public class NGUIMessageBox {
  #region Enums
  /// <summary>
  /// The values are 0, 1 and 2, so Yes sets no bit in the flag test in ShowMessageBox.
  /// </summary>
  public enum MessageBoxButtons {
    Yes,
    No,
    Cancel
  }
  #endregion

  #region Properties
  public GameObject Window { get; set; }
  public UILabel Title {get;set;}
  public UILabel Message { get; set; }
  public UIButtonScale YesButton { get; set; }
  public UIButtonScale NoButton { get; set; }
  public UISlicedSprite WindowSprite {get;set;}
  public UISlicedSprite WindowRimSprite { get; set; }
  public string Format { get; set; }
  /// <summary>
  /// Static: loaded on the first construction and reused by every later box.
  /// </summary>
  static GameObject Prefab { get; set; }
  #endregion

  #region Constructors
  
  public NGUIMessageBox(UICamera parent) {
    if (Prefab == null) {
      Prefab = Resources.Load("UI/Windows/MessageBoxPanel") as GameObject;
    }
    if (Prefab == null) {
      Debug.Log("No go ");
    }
    // Each box gets its own copy of the prefab as a child of the camera's GameObject.
    Window = NGUITools.AddChild(parent.gameObject, Prefab);
    Vector3 pos = Window.gameObject.transform.localPosition;
  
    pos.z = -97;
    Window.gameObject.transform.localPosition = pos;
  
    // FirstOrDefault yields null when no child has the name. The prefab must therefore hold
    // children named exactly like these, because ShowMessageBox uses Title, Message and both
    // buttons directly.
    Message = Window.gameObject.GetComponentsInChildren<UILabel>().FirstOrDefault((UILabel label)=> {return label.name == "Message"; });
    Title = Window.gameObject.GetComponentsInChildren<UILabel>().FirstOrDefault((UILabel label)=> {return label.name == "Title"; });
    YesButton = Window.gameObject.GetComponentsInChildren<UIButtonScale>().FirstOrDefault((UIButtonScale btn)=> {return btn.name == "YesButton"; });
    NoButton = Window.gameObject.GetComponentsInChildren<UIButtonScale>().FirstOrDefault((UIButtonScale btn)=> {return btn.name == "NoButton"; });
    WindowSprite = Window.gameObject.GetComponentsInChildren<UISlicedSprite>().FirstOrDefault((UISlicedSprite comp)=> {return comp.name == "MessageBoxWindow"; });
    WindowRimSprite = Window.gameObject.GetComponentsInChildren<UISlicedSprite>().FirstOrDefault((UISlicedSprite comp)=> {return comp.name == "MessageBoxWindowRim"; });
    
    Vector3 newPosition = Window.gameObject.transform.localPosition;
    GameObject yesButton = YesButton.gameObject;
    Vector3 pos2 = yesButton.transform.localPosition;
    pos2.z = newPosition.z + -0.1f;
  
    GameObject noButton = NoButton.gameObject;
    Vector3 pos3 = noButton.transform.localPosition;
    pos3.z = newPosition.z + -0.1f;

    // Activates the window and all its children.
    Window.gameObject.SetActiveRecursively(true);
  }

  public NGUIMessageBox(UICamera camera, string format):this(camera) {
    Format = format;
  }

  #endregion

  #region Statics
  public static MessageBoxButtons YesNoButtons = MessageBoxButtons.No;
  #endregion
  /// <summary>
  /// A caller that passes a yesCallback must close the box itself, through this or otherwise,
  /// because the default close handler is attached only when no yesCallback is given.
  /// </summary>
  public void Destroy() {
      GameObject.Destroy(Window.gameObject);
  }
  public static void ShowMessageBox(UICamera parent, string title, string text) {
    ShowMessageBox(parent, title, text, MessageBoxButtons.Yes, null, null);
  }	
  public static NGUIMessageBox ShowMessageBox(UICamera parent, string title, string text, MessageBoxButtons buttons, Action<GameObject> yesCallback, Action<GameObject> noCallback)
	{
      NGUIMessageBox mbox = new NGUIMessageBox(parent);
  
      mbox.Title.text = title;
      mbox.Message.text = text;
      // Shifts the window 0.02 along world z, on top of the local z of -97 set in the constructor.
      mbox.Window.transform.position += new Vector3(0, 0, -0.02f);

      if(yesCallback != null) {
        mbox.YesButton.gameObject.AddComponent<JSUIEventProxy>().Click += yesCallback;
      }
      else {
        mbox.YesButton.gameObject.AddComponent<JSUIEventProxy>().Click += (GameObject clicked) =>  {
          GameObject.Destroy(mbox.Window.gameObject);
        };
      }
      // No is 1, so the No button is kept only for a value with that bit set, such as No, and only
      // when a noCallback is given. The three-argument overload passes Yes (0), so its box always
      // loses the No button, and DestroyImmediate removes it before the box is returned.
      if((buttons & MessageBoxButtons.No) != MessageBoxButtons.No || noCallback == null) {
        NGUITools.DestroyImmediate(mbox.NoButton.gameObject);
      }
      else {
        mbox.NoButton.gameObject.AddComponent<JSUIEventProxy>().Click += noCallback;
      }

    return mbox;
  }

  #region Methods
  #endregion
}
