/*
 * MonoBehaviour singleton that turns mouse input into calls on a priority-ordered list of
 * IInputDelegate handlers. Each frame it does nothing while the app is unfocused or paused, or
 * when NGUI's last raycast hit a UI collider. Otherwise it sends button presses and releases, then
 * hover, then a tooltip request once the cursor has rested for TooltipHoldDuration. Every dispatch
 * walks the list in order and stops at the first handler that returns true. Awake must run before
 * Instance is used, since it sets the instance and attaches a UICamera whose unhandled events fall
 * through to this object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Bridaro.Common;

public class InputManager : MonoBehaviour {
  private static InputManager _instance;
  public  Cursor              cursor;

  private List<IInputDelegate> _delegates                      = new List<IInputDelegate>();
  private Vector2              _mousePosDuringPreviousUpdate;
  /// <summary>
  /// -1 means no hold is being timed.
  /// </summary>
  private float                _cursorHoldStartTime            = -1;
  /// <summary>
  /// Set when a hold starts and cleared when the tooltip fires, the cursor moves or a button is
  /// pressed, so each rest yields at most one tooltip request.
  /// </summary>
  private bool                 _tooltipAvailable;

  ////////////////////////////////////////////////////////////////////////////////
  // Statics - Public properties / methods
  ////////////////////////////////////////////////////////////////////////////////
  ////////////////////////////////////////////////
  // mousePosition
  ////////////////////////////////////////////////
  public static Vector2 mousePosition {
    // Input.mousePosition is a Vector3; the implicit conversion drops z.
    get { return Input.mousePosition; }
  }

  ////////////////////////////////////////////////////////////////////////////////
  // Instance - Public properties / methods
  ////////////////////////////////////////////////////////////////////////////////
  ////////////////////////////////////////////////
  // Instance
  ////////////////////////////////////////////////
  public static InputManager Instance { get { return _instance; } }

  /// <summary>
  /// Seconds the cursor must stay still before a tooltip request; Awake sets it to 1.
  /// </summary>
  public static float TooltipHoldDuration { get; set; }
  
  ////////////////////////////////////////////////
  // AddDelegate()
  ////////////////////////////////////////////////
  public void AddDelegate(IInputDelegate del) {
    _delegates.Add(del);
    // Sorted ascending, so the handler with the lowest InputPriority is asked first. List.Sort is
    // not stable, so handlers of equal priority may swap order on any add.
    _delegates.Sort(delegate(IInputDelegate first, IInputDelegate second) {
      if (first.InputPriority < second.InputPriority) {
        return -1;
      }
      else if (first.InputPriority > second.InputPriority) {
        return 1;
      }

      return 0;
    });
  }

  ////////////////////////////////////////////////
  // RemoveDelegate()
  ////////////////////////////////////////////////
  public void RemoveDelegate(IInputDelegate del) {
    // Handlers must not add or remove handlers from inside a callback, because every dispatch uses
    // foreach over this list, which throws when the list changes mid-walk.
    _delegates.Remove(del);
  }

  ////////////////////////////////////////////////////////////////////////////////
  // MonoBehaviour
  ////////////////////////////////////////////////////////////////////////////////
  ////////////////////////////////////////////////
  // OnApplicationFocus()
  ////////////////////////////////////////////////
  private bool IsTabbedOut {get;set;}
  private void OnApplicationFocus(bool flag) {
    Logger.Spam("InputManager.OnApplicationFocus() flag = {0} @ {1}", flag, DateTime.Now);
    // Losing focus stops all input handling in Update until focus returns.
    IsTabbedOut = !flag;
  }

  ////////////////////////////////////////////////
  // OnApplicationPause()
  ////////////////////////////////////////////////
  private void OnApplicationPause(bool flag) {
    Logger.Spam("InputManager.OnApplicationPause() flag = {0} @ {1}", flag, DateTime.Now);
    // Pause passes true when pausing, the opposite of the focus meaning: paused sets IsTabbedOut
    // true.
    IsTabbedOut = flag;
  }

  ////////////////////////////////////////////////
  // Update()
  ////////////////////////////////////////////////
  void Update() {
    if (IsTabbedOut) {
      return;
    }
    
    // NGUI hit a UI element, so the world handlers get no clicks, hover or tooltips this frame.
    if (UICamera.lastHit.collider != null) {
      return;
    }

    // Buttons 0 to 2 are left, right and middle. Press and release positions come from
    // UICamera.lastTouchPosition, while hover and tooltips use Input.mousePosition.
    for (var button = 0; button < 3; ++button) {
      if (Input.GetMouseButtonDown(button)) {
        OnPressDown(button, UICamera.lastTouchPosition);
      }
      if (Input.GetMouseButtonUp(button)) {
        OnPressUp(button, UICamera.lastTouchPosition);
      }
    }

    OnCursor();
  }

  ////////////////////////////////////////////////
  // Awake()
  ////////////////////////////////////////////////
  void Awake() {
    IsTabbedOut = false;
    TooltipHoldDuration = 1f;
    UICamera cameraComponent = Camera.main.gameObject.AddComponent<UICamera>();
    // With an event mask of 0 this UICamera reaches no objects, so its events fall through to this
    // GameObject.
    cameraComponent.eventReceiverMask = 0;
    UICamera.fallThrough = this.gameObject;

    _instance = this;
  }

  ////////////////////////////////////////////////
  // Start()
  ////////////////////////////////////////////////
  void Start() {
  }

  ////////////////////////////////////////////////
  // OnCursor()
  ////////////////////////////////////////////////
  void OnCursor() {
    Vector2 pos = mousePosition;

    // Hover is sent every frame, whether the cursor moved or not.
    OnCursorHover(pos);

    // Vector2 equality in Unity allows a tiny tolerance, so very small jitter still counts as
    // resting.
    if (_mousePosDuringPreviousUpdate == pos) {
      // Example: the cursor stops at time 5.0 and the hold starts. With TooltipHoldDuration at 1,
      // the first frame at 6.0 or later sends one tooltip request.
      if (-1.0f == _cursorHoldStartTime) {
        _tooltipAvailable = true;
        _cursorHoldStartTime = Time.time;
      }
      else if (Time.time - _cursorHoldStartTime >= TooltipHoldDuration && _tooltipAvailable) {
        _tooltipAvailable = false;
        OnCursorTooltip(pos);
      }
    }
    else {
      // Any movement restarts the hold and hides a tooltip that is showing.
      _cursorHoldStartTime = -1.0f;
      _tooltipAvailable = false;
      UITooltip.ShowText(null);
    }

    _mousePosDuringPreviousUpdate = pos;
  }

  ////////////////////////////////////////////////
  // OnPressDown()
  ////////////////////////////////////////////////
  void OnPressDown(int button, Vector2 pos) {
    // A press cancels a pending tooltip; another appears only after the cursor moves and then
    // rests again, because the hold start stays set until movement resets it.
    _tooltipAvailable = false;
    UITooltip.ShowText(null);
    Logger.LogMessage("OnPressDown("+button+", "+pos+")", Logger.LogType.Input);
    foreach (IInputDelegate del in _delegates) {
      if (del.OnMouseDown(button, pos)) {
        return;
      }
    }
  }

  ////////////////////////////////////////////////
  // OnPressUp()
  ////////////////////////////////////////////////
  void OnPressUp(int button, Vector2 pos) {
    Logger.LogMessage("OnPressUp("+button+", "+pos+")", Logger.LogType.Input);
    foreach (IInputDelegate del in _delegates) {
      if (del.OnMouseUp(button, pos)) {
        return;
      }
    }
  }

  ////////////////////////////////////////////////
  // OnCursorHover()
  ////////////////////////////////////////////////
  void OnCursorHover(Vector2 pos) {
    Logger.LogMessage("OnCursorHover("+pos+")", Logger.LogType.Input);
    foreach (IInputDelegate del in _delegates) {
      if (del.OnMouseHover(pos)) {
        return;
      }
    }
  }

  ////////////////////////////////////////////////
  // OnCursorTooltip()
  ////////////////////////////////////////////////
  void OnCursorTooltip(Vector2 pos) {
    Logger.LogMessage("OnCursorTooltip("+pos+")", Logger.LogType.Input
    );
    foreach (IInputDelegate del in _delegates) {
      if (del.OnMouseTooltip(pos)) {
        return;
      }
    }
  }

  ////////////////////////////////////////////////
  // OnDrag()
  ////////////////////////////////////////////////
  void OnDrag(Vector2 delta) {
    // Not called within this class; NGUI delivers drag messages to the fallThrough object set in
    // Awake.
    Logger.LogMessage("OnDrag"+delta, Logger.LogType.Input);
    foreach (IInputDelegate del in _delegates) {
      if (del.OnDrag(delta)) {
        return;
      }
    }
  }

  ////////////////////////////////////////////////
  // OnScroll()
  ////////////////////////////////////////////////
  void OnScroll(float delta) {
    // Reached the same way as OnDrag, carrying the scroll amount.
    Logger.LogFormattedMessage(Logger.LogType.Input, "InputManager.OnScroll({0})", delta);
    foreach (IInputDelegate del in _delegates) {
      if (del.OnScroll(delta)) {
        return;
      }
    }
  }
}
