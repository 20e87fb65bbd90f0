/*
 * Holds the map state of one placed entity: its cell, faction, yaw, activity and visibility flags,
 * plus a GameObject created on first access and a selection indicator made on selection. Setting
 * the cell or activating the entity asks MapManager for a free cell when the target is taken. Each
 * VisibleState change swaps stealth effects and shaders before UpdateVisibility shows, hides or
 * ghosts the model. Serialize and Deserialize carry faction, rotation, activity and tag in a
 * dictionary. ActorList and POIList count actors and points of interest by faction, and points
 * also by type.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Bridaro.Common;


/// <summary>
/// The base for any character that can be placed on the unit position on a cell.
/// </summary>
public class MapEntity : IJSSerializable
{
    /// <summary>
    /// Flag set behind VisibleState; IsActive adds and removes its Inactive bit.
    /// </summary>
    private Constants.VisibleStates _visibilityFlags;
    protected bool _isActive = false;
    private Map.Cell _cellPosition;
    protected GameObject _gameObject;
    protected string _tag;
    private Shader _baseShader;


    public BaseScene Scene;

    protected GameObject SelectionIndicator { get; set; }
    /// <summary>
    /// Static, so the prefab is shared by every entity and loaded by the first constructor that
    /// finds it missing.
    /// </summary>
    protected static GameObject SelectionIndicatorPrefab { get; set; }


    public MapEntity()
    {
        SelectionIndicator = null;
        HUDPortraitSpriteName = "c_p_placeholder";
        DISPortraitSpriteName = "dis_pc_placeholder_x300";

        if (SelectionIndicatorPrefab == null)
        {
            SelectionIndicatorPrefab = Resources.Load("Sprites/SelectionCircle") as GameObject;
        }
    }

    #region Public Members
    // what is shown in the tasktray, unit info, and victory conditions
    public virtual string Name { get; set; }
    public string GlobalString { get; set; }

    public GameObject GameObject { 
        get
        {
            // Unity's bool conversion is false for a missing or destroyed object, so reading this
            // after destruction builds a new one through CreateGameObject.
            if (!_gameObject)
            {
                CreateGameObject();
            }
            return _gameObject;
        }
        set
        {
            _gameObject = value;
        }

    }

    public virtual GameObject Model { get; set; }

    public virtual string DialoguePortraitSpriteName { get; set; }
    public virtual string HUDPortraitSpriteName { get; set; }
    public virtual string HUDPortraitSpriteNameEnemy { get; set; }
    public virtual string HUDPortraitSpriteNameNeutral { get; set; }
    public virtual string DISPortraitSpriteName { get; set; }

    public virtual string HighbornMaterialName { get; set; }
    public virtual string DecayMaterialName { get; set; }

    public virtual string NormalizedClassTypeName
    {
        get
        {
            // Full type name lowercased, namespace included; a type Knight with no namespace gives
            // knight.
            return this.GetType().ToString().ToLower();
        }
    }

    public virtual string SelectionSound { get; set; }
    public virtual string SoundType { get; protected set; }
    /// <summary>
    /// Reading or writing goes through GameObject, so it may create the object; only the yaw is
    /// read or changed.
    /// </summary>
    public virtual float Rotation
    {
        get
        {
            return GameObject.transform.eulerAngles.y;
        }
        set
        {
            Vector3 rotation = GameObject.transform.eulerAngles;
            rotation.y = value;
            GameObject.transform.eulerAngles = rotation;
        }
    }
    public virtual string Tag
    {
        get
        {
            return _tag;
        }
        set
        {
            _tag = value;
        }
    }

    public virtual Map.Cell CellPosition
    {
        get
        {
            return _cellPosition;
        }
        set
        {
            // A cell held by a different entity is swapped for MapManager's nearest open cell
            // through this same setter, so that result is checked again. Null clears the position
            // without moving the object; any other cell moves the transform to its world position.
            if (value != null && value.Entity != null && value.Entity != this)
            {
                CellPosition = MapManager.instance.NearestOpenCell(this, value);
                return;
            }
            _cellPosition = value;

            if (value != null && GameObject != null)
            {
                GameObject.transform.position = value._worldPosition;
            }
        }
    }
    public virtual Constants.FactionType FactionType { get; set; }
    
    public virtual int DisplayHealth
    {
        get { return 100; }
    }

    public virtual int DisplayCurrentHitPoints
    {
        get { return 100; }
    }

    public virtual int DisplayMaximumHitPoints
    {
        get { return 100; }
    }

    // [0] = Main Title && [1] = Description of that tile.  Useful for describing actors, POI's, or special system entities.
    public virtual string[] SelectionBoxInfo
    {
        get
        {
            return new string[2] { string.Empty, string.Empty };
        }
    }

    public virtual void OnSelected()
    {
        // Reads _gameObject directly rather than the property, so the object must already exist.
        // The indicator is built once, placed 0.05 below and parented to the entity, and tinted
        // blue by default, red for Decay and white for Neutral.
        AudioManager.Instance.play3DSound(SelectionSound, _gameObject.transform.position, HBAudioType.SFX);
        
        if (SelectionIndicator == null)
        {
            SelectionIndicator = UnityEngine.Object.Instantiate(SelectionIndicatorPrefab) as GameObject;
            SelectionIndicator.transform.position = _gameObject.transform.position + new Vector3(0, -0.05f, 0);
            SelectionIndicator.transform.parent = _gameObject.transform;
        }
        
        //Set color by faction
        Color renderColor = Color.blue;  //Default higborn color
        if (this.FactionType == Constants.FactionType.Decay)
        {
            renderColor = Color.red;
        }
        if (FactionType == Constants.FactionType.Neutral)
        {
            renderColor = Color.white;
        }
        SelectionIndicator.GetComponent<ParticleSystem>().renderer.material.SetColor("_TintColor", renderColor);
    }

    public virtual void OnDeselected()
    {
        // Unity's null comparison treats the destroyed indicator as null once destruction
        // completes at the end of the frame, so the next OnSelected builds a new one.
        MonoBehaviour.Destroy(SelectionIndicator);
    }

    public virtual bool IsActive
    {
        get
        {
            // An entity without a cell always reads inactive, whatever the flag says.
            return _isActive && this.CellPosition != null;
        }
        set
        {
            _isActive = value;

            if (_isActive)
            {
                // Goes through VisibleState, so the model is refreshed before any cell change.
                this.VisibleState &= ~Constants.VisibleStates.Inactive;

                if (this.CellPosition == null)
                {
                    return;
                }

                
                // For a non-Actor, actorUnit is null, so a cell with no actor also returns here;
                // the POI branch below therefore runs only when an actor stands on its cell and
                // moves that actor away. An Actor not registered on its own cell is moved to the
                // nearest open cell.
                Actor actorUnit = this as Actor;
                if (this.CellPosition.Actor == actorUnit)
                {
                    return;
                }

                PointOfInterest poi = this as PointOfInterest;

                if (actorUnit != null)
                {
                    this.CellPosition = MapManager.instance.NearestOpenCell(this, this.CellPosition);
                }
                else if (poi != null)
                {
                    if (this.CellPosition.Actor != null)
                    {
                        this.CellPosition.Actor.CellPosition = MapManager.instance.NearestOpenCell(this.CellPosition.Actor, this.CellPosition);
                    }
                }
            }
            else
            {
                this.VisibleState |= Constants.VisibleStates.Inactive;
            }
        }
    }
    #endregion

    #region Visibility
    public bool IsVisible
    {
        get
        {
            // Exact comparisons, so a value carrying any extra flag, such as Inactive together
            // with Visible, counts as not visible.
            return (this.CellPosition != null 
                && (this.VisibleState == Constants.VisibleStates.Visible
                || this.VisibleState == Constants.VisibleStates.Ghosted
                || this.VisibleState == Constants.VisibleStates.Stealth));
                
        }
    }

    public Constants.VisibleStates VisibleState
    {
        get
        {
            return _visibilityFlags;
        }
        set
        {
            // Compares against the old flags, which are stored only at the end, so the effect is
            // added only when the Stealth bit turns on. It sits 0.4 below the entity and 0.1
            // behind its facing, and each primary renderer turns transparent at alpha 0.3; with no
            // renderers an error is logged and nothing is recoloured.
            if (((value & Constants.VisibleStates.Stealth) == Constants.VisibleStates.Stealth)
                && ((_visibilityFlags & Constants.VisibleStates.Stealth) != Constants.VisibleStates.Stealth))
            {
                GameObject g = Resources.Load("Effects/Stealthy") as GameObject;
                
                _stealthyEffect = GameObject.Instantiate(g) as GameObject;
                _stealthyEffect.transform.rotation = this.GameObject.transform.rotation;
                _stealthyEffect.transform.position = this.GameObject.transform.position - Vector3.up * 0.4f - _stealthyEffect.transform.forward * 0.1f;
                _stealthyEffect.transform.parent = this.GameObject.transform;

                List<Renderer> renderer = Utility.GetPrimaryRenderer(this.GameObject);

                if (renderer.Count < 1)
                {
                    Debug.LogError("Could not find Renderer on object", this.GameObject);
                
                }
                
                foreach (Renderer r in renderer)
                {
                    r.material.shader = Shader.Find("Transparent/VertexLit");
                    r.material.SetColor("_Color", new Color(r.material.color.r, r.material.color.g, r.material.color.b, 0.3f));
                }
            }

            // When the Stealth bit turns off, the Actor's combat text shows the reveal and, if an
            // effect exists, renderers return to VertexLit and the effect is destroyed.
            if (((value & Constants.VisibleStates.Stealth) != Constants.VisibleStates.Stealth)
                && ((_visibilityFlags & Constants.VisibleStates.Stealth) == Constants.VisibleStates.Stealth))
            {
                (this as Actor).Controller.CombatText.DisplayDamageText("Revealed!\n", Constants.HudSpellTextColorStateChange, Constants.HudSpellTextFloatySize);

                if (_stealthyEffect != null)
                {
                    List<Renderer> renderer = Utility.GetPrimaryRenderer(this.GameObject);
                    if (renderer.Count < 1)
                    {
                        Debug.LogError("Could not find Renderer on object", this.GameObject);

                    }

                    foreach (Renderer r in renderer)
                    {
                        r.material.shader = Shader.Find("VertexLit");
                    }

                    MonoBehaviour.Destroy(_stealthyEffect);
                }
            }
            _visibilityFlags = value;
            // Runs after storing, so UpdateVisibility reads the new flags.
            UpdateVisibility();
        }
    }
    #endregion

    public void SetCellPosition(int x, int y)
    {
        // Goes through the CellPosition setter, so an occupied cell yields the nearest open one.
        this.CellPosition = Map.instance.GetCell(x, y);
    }

    private GameObject _stealthyEffect;

    protected virtual void CreateGameObject()
    {
        // Assigns through the GameObject setter, then builds the sound path, e.g.
        // knight/heavy/selection from type name knight and SoundType heavy.
        GameObject = new GameObject(this.Name);
        SelectionSound = NormalizedClassTypeName + "/" + SoundType + "/selection";
    }

    /// <summary>
    /// Hides the whole model hierarchy when not visible; when visible it reactivates it and, if the
    /// Ghosted bit is set, lowers the material alpha to 0.3. Without a model nothing happens.
    /// </summary>
    protected virtual void UpdateVisibility()
    {
        if (Model == null)
        {
            return;
        }

        if (!IsVisible)
        {

            Model.SetActiveRecursively(false);

        }
        else
        {
            Model.SetActiveRecursively(true);
            if ((VisibleState & Constants.VisibleStates.Ghosted) == Constants.VisibleStates.Ghosted)
            {
                Color c = this.Model.renderer.material.color;
                c.a = 0.3f;
                this.Model.renderer.material.color = c;
            }
        }
    }

    #region IJSSerializable implementation

    public virtual bool Deserialize(Dictionary<string, object> dict)
    {
        // Fields are assigned in order, so a failure keeps the earlier ones, logs a warning and
        // returns false. Setting Rotation creates the GameObject if needed, setting IsActive may
        // move an entity that already has a cell, and a non-string Tag becomes null.
        try
        {
            this.FactionType = (Constants.FactionType)Convert.ToInt32(dict["FactionType"]);
            this.Rotation = Convert.ToSingle(dict["Rotation"]);
            this.IsActive = Convert.ToBoolean(dict["IsActive"]);
            this.Tag = dict["Tag"] as string;
        }
        catch
        {
            Logger.LogMessage("An error occurred deserializing MapEntity.", Logger.LogType.Warning);
            return false;
        }
        return true;
    }

    public virtual Dictionary<string, object> Serialize()
    {
        var ret = new Dictionary<string, object>();
        ret.Add("FactionType", (int)this.FactionType);
        ret.Add("Rotation", this.Rotation);
        // Read through the IsActive getter, so an entity with no cell saves false.
        ret.Add("IsActive", this.IsActive);
        ret.Add("Tag", this.Tag);
        return ret;
    }
    #endregion
}

/// <summary>
/// Lets us do a count of actors by teams
/// </summary>
public class ActorList : List<Actor>
{
    public ActorList() : base() { }

    /// <summary>
    /// Lets us find out how many units of a certain type are raveg
    /// </summary>
    /// <param name="type">Which kind of character?</param>
    /// <param name="faction">Which faction?</param>
    /// <returns>The count for that type in that faction</returns>
    public int CountOf(Constants.UnitType type, Constants.FactionType faction, bool activeOnly)
    {
        // Only UnitType.None is counted; any other type returns 0. Faction None counts every
        // actor, optionally only active ones, each named faction counts its own actors, and any
        // other faction value returns 0.
        switch (type)
        {
            case Constants.UnitType.None:
                switch (faction)
                {
                    case Constants.FactionType.None:
                        return activeOnly ? this.FindAll(a => a.IsActive).Count : this.Count;
                    case Constants.FactionType.Highborn:
                    case Constants.FactionType.Decay:
                    case Constants.FactionType.Neutral:
                        return this.GetCount(faction, activeOnly);
                    default:
                        return 0;
                }
            default:
                return 0; // We don't support type yet.
        }
    }

    private int GetCount(Constants.FactionType faction, bool activeOnly)
    {
        int count = 0;
        // One pass; with activeOnly an actor must match the faction and pass IsActive, which also
        // requires a cell.
        foreach (Actor a in this)
        {
            if (activeOnly)
            {
                if (a.FactionType == faction && a.IsActive)
                {
                    count++;
                }
            }
            else
            {
                if (a.FactionType == faction)
                {
                    count++;
                }
            }
        }
        return count;
    }
    private int GetCount(Constants.UnitType type, bool activeOnly)
    {
        int count = 0;
        foreach (Actor a in this)
        {
            if (activeOnly)
            {
                if (a.Type == type && a.IsActive)
                {
                    count++;
                }
            }
            else
            {
                if(a.Type == type)
                {
                    count++;
                }
            }
        }
        return count;
    }
}

/// <summary>
/// Lets us do a count of POI's by teams
/// </summary>
public class POIList : List<PointOfInterest>
{
    public POIList() : base() { }

    /// <summary>
    /// Lets us find out how many points of a certain type are raveg
    /// </summary>
    /// <param name="type">Which kind of portal?</param>
    /// <param name="faction">Which faction?</param>
    /// <returns>The count for that type in that faction</returns>
    public int CountOf(Constants.PoiType type, Constants.FactionType faction)
    {
        // Type None counts by faction alone, with faction None counting every entry. Any other
        // type must match both type and faction, so a type paired with faction None counts only
        // points whose faction is None.
        if (type == Constants.PoiType.None)
        {
            switch (faction)
            {
                case Constants.FactionType.None:
                    return this.Count;
                case Constants.FactionType.Highborn:
                case Constants.FactionType.Decay:
                case Constants.FactionType.Neutral:
                    return this.GetCount(faction);
                default:
                    return 0;
            }
        }
        return this.GetCount(type, faction);
    }

    private int GetCount(Constants.FactionType faction)
    {
        int count = 0;
        foreach (PointOfInterest p in this)
        {
            if (p.FactionType == faction)
            {
                count++;
            }
        }
        return count;
    }
    private int GetCount(Constants.PoiType type)
    {
        int count = 0;
        foreach (PointOfInterest p in this)
        {
            if (p.Type == type)
            {
                count++;
            }
        }
        return count;
    }
    private int GetCount(Constants.PoiType type, Constants.FactionType faction)
    {
        int count = 0;
        foreach (PointOfInterest p in this)
        {
            if (p.Type == type && p.FactionType == faction)
            {
                count++;
            }
        }
        return count;
    }
}
