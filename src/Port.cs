/*
 * A map point of interest that carries one actor by boat to a linked partner port, along a spline
 * through its waypoints. Linking fills the partner's waypoints with this port's list in reverse.
 * Selecting or travelling draws the route as a line that fades out over a few seconds. BoardUnit
 * stores the passenger and raises Boarded, then Travel pauses the turn, shows the boat and moves
 * it each frame through Scene.DoUpdate. At the end of the spline, Unload places the passenger near
 * the partner port, raises Arrived there and resumes the turn.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Bridaro.Common;

public class Port : PointOfInterest {
	// Events
	public event Action<Port, Actor> Boarded;
	public event Action<Port, Actor> Arrived;

	// Properties
	public string BoatSprite { get; set; }
	public bool IsDestination { get; set; }
	public bool IsStart { get; set; }
	/// <summary>
	/// The linked partner port; Link sets this on both ports.
	/// </summary>
	public Port Other { get; set; }
	
	// Fields
	private Actor _passenger;
	private LineRenderer _lineRenderer;
	public SplineRenderer _splineRenderer;
	private Spline _spline;
	/// <summary>
	/// Minus one means no fade is running.
	/// </summary>
	private float _lastSelectedTime = -1f;
	private float _fadeOutTime = 5f;
	private float _transportPct;
	private Color _fadeColor = new Color(1f, 1f, 1f, 1f);
	/// <summary>
	/// Distance per second along the spline, not a fraction of the trip.
	/// </summary>
	public float _transportSpeed = 6f;
	private GameObject _boatModel;
	public List<Vector3> Waypoints;
	
	// Constructor
	protected Port() : base(Constants.PoiType.Port) {
		Type = Constants.PoiType.Port;
		Waypoints = new List<Vector3>();
	}
	
	// Event Handlers
	protected virtual void OnBoarded(Port port, Actor passenger) {
		if (Boarded != null) Boarded(port, passenger);
	}
	
	protected virtual void OnArrived(Port port, Actor passenger) {
		// The event passes port.Other as its port. Unload calls this on the destination with the
		// departing port, so both the instance and the argument refer to the destination.
		if (Arrived != null) Arrived(port.Other, passenger);
	}
	
	// Factory Method
	public static Port CreateInstance() {
		Port port = new Port() {
				Name = StringTable.GetString("POI.NAME.PORT"),
				Type = Constants.PoiType.Port,
				ActionType = Constants.PoiActionType.Travel,
				BoatSprite = "TOKEN_BOAT",
				DialoguePortraitSpriteName = "PORT",
				HUDPortraitSpriteName = "c_p_e_port",
				DISPortraitSpriteName = "dis_pc_e_port_x300",
				NormalTokenSpriteName = "POI_PORT_SELECTED",
				SelectedTokenSpriteName = "POI_PORT_SELECTED"
		};

		return port;
	}
	
	// Methods
	protected override void CreateGameObject() {
		base.CreateGameObject();
		
		// The line renderer is shared by the spline drawing here and by the alpha changes in
		// UpdateFading.
		_lineRenderer = GameObject.AddComponent<LineRenderer>();
		var lineMat = Resources.Load("Materials/PortSpline") as Material;
		_lineRenderer.material = lineMat;
		_lineRenderer.SetColors(Color.white, Color.white);
		_lineRenderer.castShadows = false;
		_lineRenderer.receiveShadows = false;
		_splineRenderer = new SplineRenderer(_lineRenderer);
		
		_spline = new Spline();
		
		var prefab = Resources.Load("POIs/Ship") as GameObject;
		if(prefab == null) {
			Logger.LogMessage("Failed to load model prefab for boat.", Logger.LogType.Error);
			return;
		}
		
		_boatModel = (GameObject)GameObject.Instantiate(prefab);
		_boatModel.transform.position = GameObject.transform.position;
		_boatModel.transform.parent = GameObject.transform;
		// The boat stays parented to the port and hidden until Travel shows it.
		_boatModel.SetActiveRecursively(false);
	}
	
	public override void OnSelected() {
		base.OnSelected();
		DrawPath();
	}
	
	public void AddWaypoint(float x, float y, float z) {
		var v = new Vector3(x, y, z);
		AddWaypoint(v);
	}
	
	public void AddWaypoint(Vector3 waypoint) {
		// Only a height of exactly zero is raised; any other height is kept as given.
		if(waypoint.y == 0) {
			waypoint.y = 0.25f;	 // We need a tiny bit of height to get through the clipping map.
		}
		Waypoints.Add(waypoint);
	}
	
	public void BoardUnit(Actor actor) {
		Logger.LogMessage(actor.ToString() + " getting on the boat at " + this.ToString(), Logger.LogType.Verbose);
		this._passenger = actor;
		_passenger.VisibleState |= Constants.VisibleStates.RidingBoat;
		OnBoarded(this, _passenger);
		Travel();
	}
	
	public void DrawPath() {
		// The first and last waypoints are duplicated once. For example, [A,B,C] becomes
		// [A,A,B,C,C]. On later calls the first two entries are equal, so no more padding is
		// added. The partner is then re-cloned so that it gets the padded list in reverse.
		if(Waypoints.Count > 1 && Waypoints[0] != Waypoints[1]) {
			Waypoints.Insert(0, Waypoints[0]);
			Waypoints.Add(Waypoints[Waypoints.Count-1]);
			if(Other != null) {
				Other.ReverseCloneWaypoints(this);
			}
		}
		_spline.Reset();
		foreach(var waypoint in Waypoints) {
			_spline.AddControlPoint(waypoint);
		}
		// Restarts the fade clock and alpha, so each redraw is shown fully opaque for another five
		// seconds.
		_lastSelectedTime = Time.time;
		_fadeColor.r = _fadeColor.g = _fadeColor.b = _fadeColor.a = 1f;
		_splineRenderer.DrawSpline(_spline);
		Scene.DoUpdate += UpdateFading;
	}
	
	public void Link(Port port) {
		Other = port;
		port.Other = this;
		// The partner's own waypoints are replaced, so this port's waypoints should be filled
		// before linking.
		port.ReverseCloneWaypoints(this);
	}
	
	public void ReverseCloneWaypoints(Port port) {
		Waypoints.Clear();
		_spline.Reset();
		// Walks from the last index down to zero, so the partner's route runs from its own end
		// back toward this port.
		for(int i = port.Waypoints.Count-1; i > -1; i--) {
			Waypoints.Add(port.Waypoints[i]);
		}					
	}
	
	public void Travel() {
		AudioManager.Instance.playSound("map/port/selection", HBAudioType.SFX);
		AudioManager.Instance.playSound("map/port/sail", HBAudioType.SFX);
		// The turn stays paused until Unload resumes it.
		Scene.PauseTurn();
		DrawPath();
		_boatModel.SetActiveRecursively(true);
		MapManager.instance.GetMapCamera().FollowObject(_boatModel);
		Scene.DoUpdate += UpdateMoving;
	}

	public override string ToString() {
		var str = Name;
		if(CellPosition != null)
			str += string.Format(" ({0}, {1})", CellPosition.x, CellPosition.y);
		return str;
	}
		
	public void Unload() {
		DrawPath();
		_boatModel.SetActiveRecursively(false);
		// The passenger lands on the open cell nearest to the partner port, not on the partner's
		// own cell.
		_passenger.CellPosition = MapManager.instance.NearestOpenCell(_passenger, Other.CellPosition);
		_passenger.VisibleState &= ~Constants.VisibleStates.RidingBoat;
		Other.OnArrived(this, _passenger);
		_passenger.OnSelected();
		Scene.ResumeTurn();
		Logger.LogMessage(_passenger.ToString() + " getting off the boat at " + Other.ToString(), Logger.LogType.Verbose);
	}
	
	public void UpdateFading() {
		var now = Time.time;
		if(now - _lastSelectedTime < _fadeOutTime) {
			// Alpha falls linearly from one to zero. For example, two seconds after selection
			// gives 1 - 2/5 = 0.6.
			var pct = (1f - ((now - _lastSelectedTime) / _fadeOutTime));
			_fadeColor.a = pct;
			_lineRenderer.SetColors(_fadeColor, _fadeColor);
		} else {
			// Once the fade time has passed, the handler unsubscribes itself, clears the drawn
			// line and resets the sentinel.
			Scene.DoUpdate -= UpdateFading;
			_splineRenderer.Reset();
			_lastSelectedTime = -1f;
		}
	}
	
	public void UpdateMoving() {
		var temp = _transportPct;
		var nextValue = _spline.ValueAt(temp);
		_boatModel.transform.position = nextValue;
		var tangent = _spline.TangentAt(temp);
		// Turns the tangent into a heading around the y axis. A tangent along +x gives 0 + 90 = 90
		// degrees, and one along +z gives -90 + 90 = 0 degrees.
		_boatModel.transform.eulerAngles = new Vector3(0, Mathf.Atan2(-1 * tangent.z, tangent.x) * Mathf.Rad2Deg + 90, 0);
		// Dividing by the spline length turns the speed into a fraction of the trip. With a speed
		// of 6, a length of 60 and a frame of 0.5 seconds, the trip advances by 0.05, so it takes
		// ten seconds whatever the length.
		_transportPct += Time.deltaTime * _transportSpeed/_spline.length; //Time.deltaTime * dist / dist -- this keeps the speed constant. Dist used for each projection.
		// The value is reset to zero for the next trip, and the handler is removed before Unload
		// so the boat stops being moved.
		if(_transportPct >= 1f) {
			_transportPct = 0f;
			Scene.DoUpdate -= UpdateMoving;
			Unload();
		}
	}
}
