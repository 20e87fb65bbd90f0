/*
 * Moves a tilted map camera, turned 180° in yaw, through six states held in a state machine that
 * is ticked in LateUpdate. Idle handles edge, keyboard and drag panning plus eased scroll zoom,
 * while Focusing, Following, EnteringCombat and LeavingCombat write the transform directly. Public
 * calls such as FocusOn, FollowObject, GoIntoCombatView and LeaveCombatView store targets and
 * callbacks in fields and then switch state. The matching update method reads those fields each
 * frame and, for the timed states, moves on to Idle or Combat when finished. Input arrives through
 * the IInputDelegate methods once Start registers with InputManager, and only x and z are saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places the camera over our game map at an angle.
/// </summary>
public class MapCamera : MonoBehaviour, IInputDelegate
{
    #region private members
    /// <summary>
    /// Each member is registered in Awake with enter, update and exit handlers; only Idle accepts
    /// panning, scroll zoom and the start of a drag.
    /// </summary>
    private enum CameraState
    {
        Idle,
        Focusing,
        Following,
        EnteringCombat,
        Combat,
        LeavingCombat,
    }

    private StateMachine<CameraState> CameraStateMachine;

    /// <summary>
    /// Pitch 40° and 50° with yaw 180°, so the camera faces world -z and screen right is world -x;
    /// UpdateZoom blends from the low pitch at minimum height to the high pitch at maximum height.
    /// </summary>
    private Quaternion _lowRot = Quaternion.Euler(40f, 180f, 0f);
    private Quaternion _highRot = Quaternion.Euler(50f, 180f, 0f);

    /// <summary>
    /// _mouseDown marks a left press that began in Idle; _dragDistance sums squared pointer deltas
    /// until it exceeds _dragThreshhold, which sets _dragging and lets OnDrag pan.
    /// </summary>
    private bool _mouseDown = false;
    private float _dragDistance = 0f;
    private float _dragThreshhold = 50f;
    private bool _dragging = false;

    /// <summary>
    /// Fraction of screen width and height that forms the edge-scroll band; NonSerialized keeps
    /// Unity from storing it, so the initializer value is used.
    /// </summary>
    [NonSerialized]
    public float _boundaryPercent = 0.01f;
    /// <summary>
    /// Heights in world units; _zoomPercent and _targetZoomPercent run 0..1 between them, with 0 at
    /// 8 and 1 at 20. _zoomLerpSpeed is percent per second and _zoomStepSpeed scales each scroll
    /// delta.
    /// </summary>
    private float _minY = 8f;
    private float _maxY = 20f;
    private float _defaultY = 15f;
    private float _zoomPercent;
    private float _targetZoomPercent;
    private float _zoomLerpSpeed = 1.5f;
    private float _zoomStepSpeed = 3f;

    /// <summary>
    /// World units per second at full pan, reached when a keyboard axis or the depth into an edge
    /// band is 1.
    /// </summary>
    [NonSerialized]
    public float _speed = 15f;
    /// <summary>
    /// Focusing moves linearly from start to end over _focusTime seconds, with an optional callback
    /// fired on arrival or when a newer FocusOn replaces it.
    /// </summary>
    private FocusFinishedCallback _onFocusFinished;
    private Vector3 _focusStartPosition;
    private Vector3 _focusEndPosition;
    private float _focusTimeElapsed = 0f;
    private float _focusTime = 1.5f;

    [NonSerialized]
    public float _combatViewTransitionTime = 0.5f;
    [NonSerialized]
    public float _combatViewDistance = 10f;
    [NonSerialized]
    public float _combatViewHeight = 1f;
    
    /// <summary>
    /// Start values hold the map view to return to and end values the combat view; both transitions
    /// share _cameraCombatTransitionPercent and _onCombatFocusFinished.
    /// </summary>
    private Vector3 _cameraCombatStartPosition;
    private Vector3 _cameraCombatEndPosition;
    private Quaternion _cameraCombatStartRotation;
    private Quaternion _cameraCombatEndRotation;
    private float _cameraCombatTransitionPercent;
    private FocusFinishedCallback _onCombatFocusFinished;
    #endregion

    #region public interface
    public delegate void FocusFinishedCallback();
    #endregion

    #region MonoBehaviour
    /// <summary>
    /// Sets the initial zoom and applies it at once: for the default height 15 the percent is (15 -
    /// 8) / (20 - 8) ≈ 0.583. IsTabbedOut is cleared first because UpdateZoom returns early while
    /// it is true.
    /// </summary>
    void Awake()
    {
        IsMovementAllowed = true;
        CameraStateMachine = new StateMachine<CameraState>();
        // This state leaves id unset, so it takes the enum default, which is Idle as the first
        // member.
        CameraStateMachine.AddState(new StateMachine<CameraState>.State
        {
            onEnter = EnterIdle,
            onUpdate = UpdateIdle,
            onExit = ExitIdle
        });
        CameraStateMachine.AddState(new StateMachine<CameraState>.State
        {
            id = CameraState.Focusing,
            onEnter = EnterFocusing,
            onUpdate = UpdateFocusing,
            onExit = ExitFocusing,
        });
        CameraStateMachine.AddState(new StateMachine<CameraState>.State
        {
            id = CameraState.Following,
            onEnter = EnterFollowing,
            onUpdate = UpdateFollowing,
            onExit = ExitFollowing,
        });
        CameraStateMachine.AddState(new StateMachine<CameraState>.State
        {
            id = CameraState.EnteringCombat,
            onEnter = EnterEnteringCombat,
            onUpdate = UpdateEnteringCombat,
            onExit = ExitEnteringCombat,
        });
        CameraStateMachine.AddState(new StateMachine<CameraState>.State
        {
            id = CameraState.Combat,
            onEnter = EnterCombat,
            onUpdate = UpdateCombat,
            onExit = ExitCombat,
        });
        CameraStateMachine.AddState(new StateMachine<CameraState>.State
        {
            id = CameraState.LeavingCombat,
            onEnter = EnterLeavingCombat,
            onUpdate = UpdateLeavingCombat,
            onExit = ExitLeavingCombat,
        });
        CameraStateMachine.CurrentState = CameraState.Idle;

        float zoom = (_defaultY - _minY) / (_maxY - _minY);
        _zoomPercent = zoom;
        _targetZoomPercent = zoom;

        IsTabbedOut = false;
        // With force set and equal percents, Mathf.Sign(0) is 1 and any step taken is undone by
        // the sign check, so the percent ends equal to the target while height and pitch are
        // written.
        UpdateZoom(true);
    }

    void Start()
    {
        // Runs in Start, after every Awake in the scene has run.
        InputManager.Instance.AddDelegate(this);
    }

    /// <summary>
    /// Runs after all Update calls in the frame, so following and transitions use entity positions
    /// already moved this frame.
    /// </summary>
    void LateUpdate()
    {
        CameraStateMachine.Update();
    }
    #endregion

    #region Camera State Machine
    #region Idle
    private void EnterIdle(CameraState prevState)
    {

    }
    private void UpdateIdle()
    {
        // Zoom eases before the pause check, so it keeps moving while the map is paused even
        // though panning stops.
        UpdateZoom();

        // Only update camera when allowed.
        if (MapManager.instance.IsPaused)
        {
            return;
        }

        // Get the left border of the screen.
        float leftBorder = Screen.width * _boundaryPercent;
        // Get the right border of the screen.
        float rightBorder = Screen.width * (1f - _boundaryPercent);
        // Get the bottom border of the screen.
        float bottomBorder = Screen.height * _boundaryPercent;
        // Get the top border of the screen.
        float topBorder = Screen.height * (1f - _boundaryPercent);

        Vector2 mousePosition = InputManager.mousePosition;

        // A pointer outside the window cancels all panning for the frame, keyboard included,
        // because this return comes before the axes are read.
        if (mousePosition.x < 0f || mousePosition.x > Screen.width || mousePosition.y < 0f || mousePosition.y > Screen.height)
        {
            return;
        }

        // Axes are negated because the yaw-180 view makes screen right world -x and screen up
        // world -z. When the pointer is inside an edge band, that band's value replaces the
        // keyboard value for its axis.
        float horizontalSpeed = 0;
        float verticalSpeed = 0;

        // Get the speed from the keyboard input.
        horizontalSpeed = -1f * Input.GetAxis("Horizontal");
        verticalSpeed = -1f * Input.GetAxis("Vertical");

        // Determine the horizontal speed given the relative position of the mouse with the screen borders.
        if (mousePosition.x < leftBorder)
        {
            // Depth into the band scales speed from 0 at its inner edge to 1 at the screen edge.
            // With width 1000 and percent 0.01, leftBorder is 10, so x = 5 gives 0.5 and x = 995
            // gives -(995 - 990) / 10 = -0.5; both bands have the same width.
            horizontalSpeed = (leftBorder - mousePosition.x) / leftBorder;
        }
        else if (mousePosition.x > rightBorder)
        {
            horizontalSpeed = -1f * (mousePosition.x - rightBorder) / leftBorder;
        }

        // Determine the vertical speed given the relative position of the mouse with the screen borders.
        if (mousePosition.y < bottomBorder)
        {
            verticalSpeed = (bottomBorder - mousePosition.y) / bottomBorder;
        }
        else if (mousePosition.y > topBorder)
        {
            verticalSpeed = -1f * (mousePosition.y - topBorder) / bottomBorder;
        }

        // Panning is skipped while the HUD disallows hotkeys; SetPosition then clamps to the map
        // bounds and drops the move while movement is disallowed.
        if (MapManager.instance.hudView.AreHotkeysOtherThanEscapeAllowed)
        {
            // Update the position of the camera in terms of our speed and the amount of time that has passed
            SetPosition(transform.position.x + horizontalSpeed * _speed * Time.deltaTime, transform.position.z + verticalSpeed * _speed * Time.deltaTime);
        }
    }
    private void ExitIdle(CameraState nextState)
    {
        Bridaro.Common.Logger.Spam("MapCamera.ExitIdle() exiting idle for {0}", nextState.ToString());

        // Stops any zoom still easing, since UpdateZoom runs only in Idle; otherwise, on return to
        // Idle, height and pitch would resume easing over the position that other states left.
        _targetZoomPercent = _zoomPercent;
    }
    #endregion Idle

    #region Focusing
    private void EnterFocusing(CameraState prevState)
    {
        _focusTimeElapsed = 0f;
    }
    private void UpdateFocusing()
    {
        _focusTimeElapsed += Time.deltaTime;
        // With time 0 the ratio is a positive value over zero, infinity, which clamps to 1, so the
        // move ends on the first update. Clamp01 returns exactly 1, which is what the equality
        // test below relies on.
        float viewPercent = Mathf.Clamp01(_focusTimeElapsed / _focusTime);
        transform.position = Vector3.Lerp(_focusStartPosition, _focusEndPosition, viewPercent);

        if (viewPercent == 1f)
        {
            // The state goes to Idle before the callback runs, so a callback that starts another
            // focus or state is not overwritten afterwards.
            CameraStateMachine.CurrentState = CameraState.Idle;
            if (_onFocusFinished != null)
            {
                FocusFinishedCallback onFinished = _onFocusFinished;
                // Cleared before the call so FocusOn does not fire the same callback a second time.
                _onFocusFinished = null;
                onFinished();
            }
        }
    }
    private void ExitFocusing(CameraState nextState)
    {

    }
    #endregion Focusing

    #region Following
    private GameObject FollowTarget { get; set; }

    private void EnterFollowing(CameraState prevState)
    {

    }
    private void UpdateFollowing()
    {
        // Keeps the current height and places the camera so the target sits at the viewport
        // centre, recomputed each frame.
        transform.position = GetFocusPosition(FollowTarget.transform.position, transform.position.y);
    }
    private void ExitFollowing(CameraState nextState)
    {

    }
    #endregion Following

    #region Entering Combat
    private void EnterEnteringCombat(CameraState prevState)
    {
        // Restarts progress at 0; the leaving transition reuses the same field.
        _cameraCombatTransitionPercent = 0f;
    }
    private void UpdateEnteringCombat()
    {
        // Progress advances by deltaTime / 0.5, so at 50 frames per second it gains 0.04 per frame
        // and reaches exactly 1 after 25 frames.
        _cameraCombatTransitionPercent = Mathf.Clamp01(_cameraCombatTransitionPercent + Time.deltaTime / _combatViewTransitionTime);
        transform.position = Vector3.Lerp(_cameraCombatStartPosition, _cameraCombatEndPosition, _cameraCombatTransitionPercent);
        transform.rotation = Quaternion.Lerp(_cameraCombatStartRotation, _cameraCombatEndRotation, _cameraCombatTransitionPercent);

        if (_cameraCombatTransitionPercent == 1f)
        {
            CameraStateMachine.CurrentState = CameraState.Combat;
        }
    }
    private void ExitEnteringCombat(CameraState nextState)
    {
        // Runs when the state machine leaves EnteringCombat, which the update does on reaching
        // Combat.
        if (_onCombatFocusFinished != null)
        {
            _onCombatFocusFinished();
        }
    }
    #endregion Entering Combat

    #region Combat
    private void EnterCombat(CameraState prevState)
    {

    }
    private void UpdateCombat()
    {

    }
    private void ExitCombat(CameraState nextState)
    {

    }
    #endregion Combat

    #region Leaving Combat
    private void EnterLeavingCombat(CameraState prevState)
    {
        _cameraCombatTransitionPercent = 0f;
    }
    private void UpdateLeavingCombat()
    {
        _cameraCombatTransitionPercent = Mathf.Clamp01(_cameraCombatTransitionPercent + Time.deltaTime / _combatViewTransitionTime);
        // The entry blend in reverse, from the combat view back to the saved map view.
        transform.position = Vector3.Lerp(_cameraCombatEndPosition, _cameraCombatStartPosition, _cameraCombatTransitionPercent);
        transform.rotation = Quaternion.Lerp(_cameraCombatEndRotation, _cameraCombatStartRotation, _cameraCombatTransitionPercent);

        if (_cameraCombatTransitionPercent == 1f)
        {
            CameraStateMachine.CurrentState = CameraState.Idle;
        }
    }
    private void ExitLeavingCombat(CameraState nextState)
    {
        // Snaps to the saved map position so the camera ends exactly there.
        transform.position = _cameraCombatStartPosition;
        if (_onCombatFocusFinished != null)
        {
            _onCombatFocusFinished();
        }
    }
    #endregion Leaving Combat
    #endregion Camera State Machine

    #region Camera Movement
    /// <summary>
    /// Gates only SetPosition, so edge, keyboard and drag panning and Deserialize stop, while
    /// focus, follow, combat and zoom still move the camera.
    /// </summary>
    private bool IsMovementAllowed { get; set; }

    public void AllowCameraMovement()
    {
        IsMovementAllowed = true;
    }

    public void DisallowCameraMovement()
    {
        IsMovementAllowed = false;
    }

    private void SetPosition(float x, float z)
    {
        if (!IsMovementAllowed)
        {
            return;
        }

        // Bounds scale with map size: x within ±0.75 × width and z from -7 to 1.85 × height. A 40
        // by 20 map gives x in [-30, 30] and z in [-7, 37]; height is left unchanged.
        float boundaryRight = Map.instance.width  * 0.75f;
        float boundaryLeft  = boundaryRight * -1;
        float boundaryTop   = Map.instance.height * 1.85f;

        float boundaryBottom = -7;

        transform.position = new Vector3
        (
            Mathf.Clamp(x, boundaryLeft, boundaryRight),
            transform.position.y,
            Mathf.Clamp(z, boundaryBottom, boundaryTop)
        );
    }

    public float MaxZoom
    {
        get
        {
            return _maxY;
        }
    }

    public float DefaultZoom
    {
        get
        {
            return _defaultY;
        }
    }

    public bool IsInteractionSafe()
    {
        return CameraStateMachine.CurrentState == CameraState.Idle;
    }

    /// <summary>
    /// Writes height 15 and a 45° pitch straight to the transform without touching the zoom
    /// percents, so this view holds until a scroll makes UpdateZoom run again.
    /// </summary>
    public void GoMaxZoom()
    {
        Quaternion mediumRot = Quaternion.Euler(45f, 180f, 0f);
        Vector3 pos = this.transform.position;
        pos.y = 15f;
        this.transform.rotation = mediumRot;

        this.transform.position = pos;
    }

    public void FollowEntity(MapEntity entity)
    {
        FollowObject(entity.GameObject);
    }

    public void FollowObject(GameObject theObject)
    {
        FollowTarget = theObject;
        CameraStateMachine.CurrentState = CameraState.Following;
    }

    public void StopFollowing()
    {
        FollowTarget = null;
        CameraStateMachine.CurrentState = CameraState.Idle;
    }

    public void GoIntoCombatView(MapEntity playerEntity, MapEntity enemyEntity, FocusFinishedCallback onFinished)
    {
        // Saves the map view only when entering from Idle or Following; a repeat call
        // mid-transition or in Combat keeps the first saved view, so leaving returns there.
        if (CameraStateMachine.CurrentState == CameraState.Idle || CameraStateMachine.CurrentState == CameraState.Following)
        {
            _cameraCombatStartPosition = transform.position;
            _cameraCombatStartRotation = transform.rotation;
        }
        _onCombatFocusFinished = onFinished;
        
        // Looks at the midpoint of the two cells along the 40° low-pitch direction from
        // _combatViewDistance back. With the midpoint at the origin and distance 10, the direction
        // is about (0, -0.64, -0.77), so the end position is about (0, 6.4, 7.7).
        Vector3 focusPoint = (enemyEntity.CellPosition._worldPosition + playerEntity.CellPosition._worldPosition) / 2f;
        Vector3 direction = _lowRot * Vector3.forward;
        _cameraCombatEndPosition = focusPoint - direction * _combatViewDistance;
        _cameraCombatEndRotation = Quaternion.LookRotation(direction);

        CameraStateMachine.CurrentState = CameraState.EnteringCombat;
    }

    /// <summary>
    /// Starts the return only from Combat. While already leaving, the call returns and this
    /// onFinished is not called; in any other state, EnteringCombat included, onFinished runs at
    /// once and the state is unchanged.
    /// </summary>
    public void LeaveCombatView(FocusFinishedCallback onFinished)
    {
        if (CameraStateMachine.CurrentState == CameraState.LeavingCombat)
        {
            return;
        }

        if (CameraStateMachine.CurrentState == CameraState.Combat)
        {
            _onCombatFocusFinished = onFinished;
            CameraStateMachine.CurrentState = CameraState.LeavingCombat;
        }
        else if (onFinished != null)
        {
            onFinished();
        }
    }

    /// <summary>
    /// A pending callback from an earlier focus is cleared and then called, so a caller replaced
    /// mid-move is still notified. Clearing first means a callback that starts a new focus does not
    /// find itself pending.
    /// </summary>
    public void FocusOn(Vector3 newPosition, float time, FocusFinishedCallback onFinished)
    {
        Bridaro.Common.Logger.Spam("MapCamera.FocusOn()");

        //Cleanup the last wait process
        if (_onFocusFinished != null)
        {
            FocusFinishedCallback previous = _onFocusFinished;
            _onFocusFinished = null;
            previous();
        }

        _onFocusFinished = onFinished;
        // Starts from the current position rather than the previous end, so a retarget mid-move
        // continues from where the camera is.
        _focusStartPosition = transform.position;
        _focusTime = time;
        _focusEndPosition = newPosition;
        CameraStateMachine.CurrentState = CameraState.Focusing;
    }

    public void FocusOn(Map.Cell cell, float time, float zoom, FocusFinishedCallback onFinished)
    {
        Vector3 focusPosition = GetFocusPosition(cell._worldPosition, zoom);
        FocusOn(focusPosition, time, onFinished);
    }

    public void FocusOn(Map.Cell cell, float time, FocusFinishedCallback onFinished)
    {
        // Passes the current height, so the camera pans without changing height when that height
        // is already within 8 to 20.
        FocusOn(cell, time, transform.position.y, onFinished);
    }
    #endregion

    /// <summary>
    /// Casts a ray from the target back along the camera's current centre view direction and finds
    /// where it reaches height zoom, using distance = (zoom - pos.y) / direction.y. At 45° pitch, a
    /// target at y 0 with zoom 15 gives direction.y ≈ 0.707 and distance ≈ 21.2, so the camera sits
    /// 15 up and 15 back.
    /// </summary>
    private Vector3 GetFocusPosition(Vector3 pos, float zoom)
    {
        zoom = Mathf.Clamp(zoom, _minY, _maxY);
        Ray ray = camera.ViewportPointToRay(Vector3.one * 0.5f);
        ray.origin = pos;
        ray.direction *= -1f;
        float distance = (zoom - pos.y) / ray.direction.y;
        return new Vector3(ray.origin.x + ray.direction.x * distance, zoom, ray.origin.z + ray.direction.z * distance);
    }


    #region TabOut+Zoom
    private bool IsTabbedOut { get; set; }

    /// <summary>
    /// Losing focus or pausing marks the game tabbed out, which freezes zoom easing and ignores
    /// scrolls until focus returns.
    /// </summary>
    private void OnApplicationFocus(bool flag)
    {
        Bridaro.Common.Logger.Spam("MapCamera.OnApplicationFocus() flag = {0} @ {1}", flag, DateTime.Now);
        IsTabbedOut = !flag;
    }

    private void OnApplicationPause(bool flag)
    {
        Bridaro.Common.Logger.Spam("MapCamera.OnApplicationPause() flag = {0} @ {1}", flag, DateTime.Now);
        IsTabbedOut = flag;
    }

    #region IInputDelegate implementation

    int IInputDelegate.InputPriority
    {
        get { return 2; }
    }

    bool IInputDelegate.OnMouseDown(int button, Vector2 pos)
    {
        // Only a left press that starts in Idle arms dragging; the method always returns false, so
        // it never reports a press as handled.
        if (button != 0 || CameraStateMachine.CurrentState != CameraState.Idle)
        {
            return false;
        }
        _mouseDown = true;
        _dragDistance = 0f;

        return false;
    }

    bool IInputDelegate.OnMouseUp(int button, Vector2 pos)
    {
        if (button != 0 || CameraStateMachine.CurrentState != CameraState.Idle)
        {
            return false;
        }
        _mouseDown = false;
        // Returns true only when the press had turned into a drag, so a plain click reports false.
        if (_dragging)
        {
            _dragging = false;
            return true; // stop dragging
        }
        else
        {
            return false;
        }
    }

    bool IInputDelegate.OnDrag(Vector2 delta)
    {
        if (!_mouseDown)
        {
            return false;
        }

        // Squared deltas accumulate until their sum exceeds 50: with 5-pixel moves that is 25, 50,
        // then 75, so the third move starts dragging and only later moves pan. Each pan shifts
        // 0.02 world units per pixel, so in the yaw-180 view the map appears to follow the
        // pointer.
        if (_dragging)
        {
            SetPosition(transform.position.x + 0.02f * delta.x, transform.position.z + 0.02f * delta.y);
            return true;
        }
        else
        {
            _dragDistance += delta.sqrMagnitude;
            if (_dragDistance > _dragThreshhold)
            {
                _dragging = true;
            }
            return false;
        }
    }

    bool IInputDelegate.OnMouseHover(Vector2 pos)
    {
        if (CameraStateMachine.CurrentState != CameraState.Idle)
        {
            return true;
        }
        return _mouseDown || _dragging;
    }

    bool IInputDelegate.OnMouseTooltip(Vector2 pos)
    {
        if (CameraStateMachine.CurrentState != CameraState.Idle)
        {
            return true;
        }
        return _mouseDown || _dragging;
    }

    bool IInputDelegate.OnScroll(float scrollDelta)
    {
        if (IsTabbedOut)
        {
            return false;
        }

        if (CameraStateMachine.CurrentState != CameraState.Idle)
        {
            return false;
        }
        // A positive scroll lowers the target toward the 8-unit height; a delta of 0.1 moves it by
        // 0.3, clamped to 0..1.
        _targetZoomPercent = Mathf.Clamp01(_targetZoomPercent - scrollDelta * _zoomStepSpeed);

        return true;
    }
    #endregion

    private void UpdateZoom()
    {
        UpdateZoom(false);
    }
    /// <summary>
    /// Steps the percent toward the target by deltaTime × 1.5 and snaps when it overshoots: from
    /// 0.50 toward 0.52 with deltaTime 0.02 it reaches 0.53, the gap's sign flips and the percent
    /// becomes 0.52. Height and pitch are then derived from the percent.
    /// </summary>
    private void UpdateZoom(bool force)
    {
        if (IsTabbedOut)
        {
            return;
        }

        if (_zoomPercent == _targetZoomPercent && !force)
        {
            return;
        }
        float sign = Mathf.Sign(_targetZoomPercent - _zoomPercent);
        _zoomPercent += sign * Time.deltaTime * _zoomLerpSpeed;
        if (sign != Mathf.Sign(_targetZoomPercent - _zoomPercent))
        {
            _zoomPercent = _targetZoomPercent;
        }
        transform.position = new Vector3(transform.position.x, Mathf.Lerp(_minY, _maxY, _zoomPercent), transform.position.z);
        transform.rotation = Quaternion.Lerp(_lowRot, _highRot, _zoomPercent);
    }
    #endregion

    #region Serialization
    public Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        // Only x and z are saved; height and pitch come from the current zoom state.
        dict["x"] = transform.position.x;
        dict["z"] = transform.position.z;

        return dict;
    }

    public bool Deserialize(Dictionary<string, object> dict)
    {
        // A missing key throws from the dictionary indexer, and Convert accepts any numeric form.
        // SetPosition clamps the values to the map bounds and drops them while movement is
        // disallowed, yet true is still returned.
        float x = (float)Convert.ToDouble(dict["x"]);
        float z = (float)Convert.ToDouble(dict["z"]);

        SetPosition(x, z);

        return true;
    }
    #endregion
}
