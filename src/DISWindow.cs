/*
 * Two MonoBehaviours run pop-up NGUI windows: a credits window made from a cached prefab and
 * closed by its button, and a details window that shows either a selected map entity or a spell.
 * ShowDISWindow is the way in. It pauses the map, stores the entity in static state and adds the
 * window prefab under the HUD camera; a DISWindow's Start then finds its child objects, wires the
 * tabs and close button, and draws the entity view. Each switch between the entity and spell views
 * destroys the left and right detail objects and builds new ones. It also asks LateUpdate to
 * resize the scrolling panel over the next two frames. HideDISWindow resumes the map, destroys the
 * window and clears the static entity so that another window can open.
 */
using System;
using System.Linq;
using Bridaro.Common;
using UnityEngine;

public class CreditsWindow : MonoBehaviour
{
    /// <summary>
    /// Shared by all credits windows: the prefab is loaded on the first call and reused by every
    /// later call.
    /// </summary>
    private static GameObject _prefab = null;

    // Use this for initialization
    private void Start()
    {
        // Close Button
        Utility.FindChildObject(gameObject, "CloseButton", true).AddComponent<JSUIEventProxy>().Click += obj =>
        {
            // Destroys the whole window object this component is on, not just the button.
            Destroy(gameObject);
        };
    }

    /// <summary>
    /// Each call adds a new copy under nguiRoot; nothing here checks whether one is already open.
    /// </summary>
    public static void ShowCreditsWindow(GameObject nguiRoot)
    {
        if (_prefab == null)
            _prefab = Resources.Load("UI/CreditsWindow") as GameObject;

        GameObject go = NGUITools.AddChild(nguiRoot, _prefab);
        Logger.Spam("MissionPicker.CreditsWindow() compiler warning hack {0}", go.name); // Prevent compilation errors due to go being unused
    }
}

/// <summary>
/// The static _window and _selectedEntity let the static ShowDISWindow pass the entity to the
/// instance built from the prefab. All other fields belong to the open window and are rebuilt on
/// each view switch.
/// </summary>
public class DISWindow : MonoBehaviour
{
    /// <summary>
    /// Portrait tints for the two factions handled in SetupLeftSideForEntity.
    /// </summary>
    readonly Color HighbornColor = new Color(0.1764706F, 0.46666667F, 0.8980392F);
    readonly Color DecayColor = new Color(0.7764706F, 0.22745098F, 0.24313726F);
    readonly Color NeutralColor = new Color(1F, 1F, 1F, 1F);
    /// <summary>
    /// Tab backgrounds sit at 0.7 alpha and go fully opaque while hovered.
    /// </summary>
    readonly Color NormalColor = new Color(1F, 1F, 1F, 0.7F);
    readonly Color HoverColor = new Color(1F, 1F, 1F, 1F);

    /// <summary>
    /// Non-null while a window is open; ShowDISWindow will not open a second one until
    /// HideDISWindow clears it.
    /// </summary>
    private static GameObject _window = null;
    private static MapEntity _selectedEntity;

    private UIPanel _frontPanel;
    /// <summary>
    /// The current view's spawned stats block; the right-side table is _rightSideDetails. Every
    /// view switch destroys both before building new ones.
    /// </summary>
    private GameObject _leftSideDetails;
    private UIDraggablePanel _draggablePanel;
    private UITiledSprite _draggablePanelBG;
    private GameObject _rightSideDetails;
    private GameObject _infoContainer;
    private GameObject _infoTablePrefab;

    private GameObject _entityTabs;
    private GameObject _spellTabs;

    /// <summary>
    /// Null until a spell icon is clicked; the spell view falls back to the first entry of
    /// Spell.SpellList while it is null.
    /// </summary>
    private Spell _selectedSpell;

    /// <summary>
    /// Panel bounds captured once in Start, before any content is added; used as the baseline scale
    /// for the background.
    /// </summary>
    private Vector3 _initialSize;
    /// <summary>
    /// Frames left in which LateUpdate resizes the panel; setting it to 2 runs ResizeDraggablePanel
    /// on each of the next two LateUpdates.
    /// </summary>
    private int _resizeDraggablePanel;

    // Use this for initialization
    private void Start()
    {
        _resizeDraggablePanel = 0;
        // Lookups go through the static _window, so Start depends on ShowDISWindow having assigned
        // it when it added the prefab.
        _draggablePanel = Utility.FindChildObject(_window, "DraggablePanel").GetComponent<UIDraggablePanel>();
        _draggablePanelBG = Utility.FindChildObject(_draggablePanel.gameObject, "ScrollingPageBG").GetComponent<UITiledSprite>();
        _infoContainer = Utility.FindChildObject(_draggablePanel.gameObject, "InformationContainer");

        _infoTablePrefab = Resources.Load("UI/Windows/DIS/InformationGrid") as GameObject;

        _initialSize = new Vector3(_draggablePanel.bounds.size.x, _draggablePanel.bounds.size.y, _draggablePanel.bounds.size.z);
        _selectedSpell = null;

        _frontPanel = Utility.FindChildObject(_window, "FrontPanel").GetComponent<UIPanel>();
        SetupTabs();
        // The first view is the entity view, so the spell tab set starts hidden.
        _spellTabs.SetActiveRecursively(false);

        // Close Button
        GameObject closeBtn = Utility.FindChildObject(_frontPanel.gameObject, "CloseButton");
        closeBtn.AddComponent<JSUIEventProxy>().Click += obj =>
        {
            HideDISWindow();
        };
        // Must come after SetupTabs, because ShowSelectedEntity toggles the tab objects that
        // SetupTabs assigns.
        ShowSelectedEntity();
    }

    public void LateUpdate()
    {       
        // Counts down: 2 resizes and leaves 1, 1 resizes and leaves 0, and 0 does nothing.
        if (_resizeDraggablePanel > 0)
        {
            ResizeDraggablePanel(); _resizeDraggablePanel--;
        }
    }

    public void ResizeDraggablePanel()
    {
        _draggablePanel.UpdateScrollbars(true);
        // Only the y scale follows the content. For example, if the content bounds grow to 900
        // high, the background becomes 900 high while width and depth keep their initial values.
        _draggablePanelBG.transform.localScale = new Vector3(_initialSize.x, _draggablePanel.bounds.size.y, _initialSize.z);
        
    }

    public void ResetDraggablePanel()
    {
        // Undoes any earlier stretch, so a shorter new view does not keep a tall background.
        _draggablePanelBG.transform.localScale = new Vector3(_initialSize.x, _initialSize.y, _initialSize.z);
        _draggablePanel.ResetPosition();
    }

    private void ShowSelectedEntity()
    {
        // Resets before rebuilding so the new content starts from the baseline size and position.
        ResetDraggablePanel();
        Destroy(_leftSideDetails);
        Destroy(_rightSideDetails);

        _entityTabs.SetActiveRecursively(true);
        _spellTabs.SetActiveRecursively(false);
        SetupLeftSideForEntity();
        SetupRightSideForEntity();
    }

    private void SetupLeftSideForEntity()
    {
        Utility.FindChildObject(_frontPanel.gameObject, "NameLabel").GetComponent<UILabel>().text = _selectedEntity.Name;

        UISprite entityIcon = Utility.FindChildObject(_frontPanel.gameObject, "Portrait").GetComponent<UISprite>();
        entityIcon.spriteName = _selectedEntity.DISPortraitSpriteName;
        entityIcon.MakePixelPerfect();

        UISprite entityTint = Utility.FindChildObject(_frontPanel.gameObject, "PortraitTint").GetComponent<UISprite>();
        // Any other faction leaves the tint as it was, so a colour set by an earlier view, such as
        // NeutralColor from the spell view, stays.
        switch(_selectedEntity.FactionType) 
        {
            case Constants.FactionType.Highborne: entityTint.color = HighbornColor; break;
            case Constants.FactionType.Decay: entityTint.color = DecayColor; break;
        }
    }

    private void SetupRightSideForEntity()
    {
        // The table is created before the type check, so both detail builders add rows into it. An
        // entity that is neither Actor nor PointOfInterest gets an empty table.
        _rightSideDetails = NGUITools.AddChild(_infoContainer, _infoTablePrefab);
        if (_selectedEntity is Actor)
        {
            SetupActorDetails(_selectedEntity as Actor);
        }
        else if (_selectedEntity is PointOfInterest)
        {
            SetupPOIDetails(_selectedEntity as PointOfInterest);
        }
        // Content was just added, so the panel is resized over the next two frames.
        _resizeDraggablePanel = 2;
    }

    private void SetupActorDetails(Actor actor)
    {
        GameObject statsContainer = Utility.FindChildObject(_frontPanel.gameObject, "StatsContainer");
        GameObject prefab = Resources.Load("UI/Windows/DIS/ActorStats") as GameObject;
        _leftSideDetails = NGUITools.AddChild(statsContainer, prefab);

        Utility.FindChildObject(_leftSideDetails, "TypeLabel").GetComponent<UILabel>().text = actor.Type.ToString();
        Utility.FindChildObject(_leftSideDetails, "HealthLabel").GetComponent<UILabel>().text = actor.DisplayHealth.ToString();
        Utility.FindChildObject(_leftSideDetails, "MovementLabel").GetComponent<UILabel>().text = actor.MovementRate.ToString();
        Utility.FindChildObject(_leftSideDetails, "AttackRangeLabel").GetComponent<UILabel>().text = actor.MaxAttackRange.ToString();
        // A range above 1 counts as ranged: range 1 shows "Melee" and range 3 shows "Ranged".
        Utility.FindChildObject(_leftSideDetails, "AttackTypeLabel").GetComponent<UILabel>().text = actor.MaxAttackRange > 1? "Ranged": "Melee";
        Utility.FindChildObject(_leftSideDetails, "DamageLabel").GetComponent<UILabel>().text = actor.DamageType.ToString();
        Utility.FindChildObject(_leftSideDetails, "MDefenseLabel").GetComponent<UILabel>().text = ValueToString(actor.MagicalDefense);
        Utility.FindChildObject(_leftSideDetails, "PDefenseLabel").GetComponent<UILabel>().text = ValueToString(actor.PhysicalDefense);

        if (actor is Hero)
        {
            Hero hero = actor as Hero;
            for (int i = 0; i < hero.Spells.Count; i++)
            {
                GameObject spellSheetResource = Resources.Load("UI/Windows/DIS/SpellInformation") as GameObject;
                GameObject spellInfo = NGUITools.AddChild(_rightSideDetails, spellSheetResource);
                // Each row's name gets its index as a prefix, so rows have distinct names in spell
                // order.
                spellInfo.name = i + spellInfo.name;
                GameObject spellIcon = Utility.FindChildObject(spellInfo, "SpellIcon");
                spellIcon.GetComponent<UISprite>().spriteName = hero.Spells[i].IconImage;
                // Copied to a local so each click handler captures its own spell; capturing i
                // would read hero.Spells.Count once the loop ends.
                Spell temp = hero.Spells[i];
                spellIcon.AddComponent<JSUIEventProxy>().Click += obj =>
                {
                    _selectedSpell = temp;
                    // Clicking a hero's spell icon switches the window to the spell view for that
                    // spell.
                    ShowSelectedSpell();
                };
                Utility.FindChildObject(spellInfo, "SpellNameLabel").GetComponent<UILabel>().text = hero.Spells[i].Name;
                Utility.FindChildObject(spellInfo, "SpellDescriptionLabel").GetComponent<UILabel>().text = hero.Spells[i].Description;
            }
        }

        GameObject backStory = Resources.Load("UI/Windows/DIS/ActorBlurb") as GameObject;
        NGUITools.AddChild(_rightSideDetails, backStory);

        // The blurb row is found among all labels in the table by name. Its text comes from the
        // actor name's string key plus ".BLURB".
        _rightSideDetails.GetComponentsInChildren<UILabel>().FirstOrDefault(label => label.name == "BlurbLabel").text = StringTable.GetString(StringTable.GetKey(actor.Name) + ".BLURB");

        // Runs after every row, blurb included, has been added, so the table lays out all of them.
        _rightSideDetails.GetComponent<UITable>().Reposition();
    }

    /// <summary>
    /// Lower multipliers read as better defense, and thresholds are checked from the top down: 1.25
    /// gives "abysmal", 1.0 "low", 0.8 "average", 0.6 "good" and 0.4 "great".
    /// </summary>
    private string ValueToString(float value)
    {
        if (value >= 1.25)
            return "abysmal";
        if (value >= 0.95)
            return "low";
        if (value >= 0.75)
            return "average";
        if (value >= 0.5)
            return "good";
        return "great";
    }

    private void SetupPOIDetails(PointOfInterest poi)
    {
        // Only structures get details; any other point of interest leaves the left side empty and
        // the right table with no rows.
        if (poi is Structure)
        {
            Structure structure = poi as Structure;

            GameObject statsContainer = Utility.FindChildObject(_frontPanel.gameObject, "StatsContainer");
            GameObject prefab = Resources.Load("UI/Windows/DIS/StructureStats") as GameObject;
            _leftSideDetails = NGUITools.AddChild(statsContainer, prefab);

            Utility.FindChildObject(_leftSideDetails, "TypeLabel").GetComponent<UILabel>().text = structure.Type.ToString();
            Utility.FindChildObject(_leftSideDetails, "CapturableLabel").GetComponent<UILabel>().text = "Yes or No?";
            Utility.FindChildObject(_leftSideDetails, "HealthLabel").GetComponent<UILabel>().text = structure.DisplayHealth.ToString();
            Utility.FindChildObject(_leftSideDetails, "DefenseRangeLabel").GetComponent<UILabel>().text = structure.SupportRange.ToString();
            // A monolith has no defenders, so no fighting stats.
            if (structure.Defenders != null)
            {
                Utility.FindChildObject(_leftSideDetails, "DamageLabel").GetComponent<UILabel>().text = structure.Defenders.DamageType.ToString();
                // Unlike actors, ranged or melee is decided by the structure's SupportRange rather
                // than by the defenders.
                Utility.FindChildObject(_leftSideDetails, "AttackTypeLabel").GetComponent<UILabel>().text = structure.SupportRange > 1 ? "Ranged" : "Melee";
                Utility.FindChildObject(_leftSideDetails, "MDefenseLabel").GetComponent<UILabel>().text = ValueToString(structure.Defenders.MagicalDefense);
                Utility.FindChildObject(_leftSideDetails, "PDefenseLabel").GetComponent<UILabel>().text = ValueToString(structure.Defenders.PhysicalDefense);
            }

            GameObject info = Resources.Load("UI/Windows/DIS/StructureInfo") as GameObject;
            GameObject spellInfo = NGUITools.AddChild(_rightSideDetails, info);
            // Reward and back-story text are looked up from the point of interest's name key with
            // ".REWARD" and ".BLURB" suffixes.
            Utility.FindChildObject(spellInfo, "1.HelpInfoLabel").GetComponent<UILabel>().text = StringTable.GetString(StringTable.GetKey(poi.Name) + ".REWARD");
            Utility.FindChildObject(spellInfo, "3.BackStory").GetComponent<UILabel>().text = StringTable.GetString(StringTable.GetKey(poi.Name) + ".BLURB");
            // Repositions the inner info table, which lays out its own rows.
            spellInfo.GetComponent<UITable>().Reposition();
        }
    }

    private void ShowSelectedSpell()
    {
        ResetDraggablePanel();
        Destroy(_leftSideDetails);
        Destroy(_rightSideDetails);

        _spellTabs.SetActiveRecursively(true);
        _entityTabs.SetActiveRecursively(false);
        // The right side is built first because SetupRightSideForSpell may pick a default
        // _selectedSpell, and SetupLeftSideForSpell reads that spell.
        SetupRightSideForSpell();
        SetupLeftSideForSpell();
    }

    private void SetupRightSideForSpell()
    {
        _rightSideDetails = NGUITools.AddChild(_infoContainer, _infoTablePrefab);
        GameObject spellSheetResource = Resources.Load("UI/Windows/DIS/SpellInformation") as GameObject;

        int count = 0;
        // Lists every spell from Spell.SpellList, not only the selected hero's.
        foreach (Spell spell in Spell.SpellList())
        {
            // When nothing is selected, for example when the spell tab is opened from a non-hero
            // entity, the first spell in the list becomes the selection.
            if (count == 0 && _selectedSpell == null)
            {
                _selectedSpell = spell;
            }

            GameObject spellInfo = NGUITools.AddChild(_rightSideDetails, spellSheetResource);
            // Post-increment: the first row gets prefix 0 and count moves to 1, and so on.
            spellInfo.name = count++ + spellInfo.name;
            GameObject spellIcon = Utility.FindChildObject(spellInfo, "SpellIcon");
            spellIcon.GetComponent<UISprite>().spriteName = spell.IconImage;
            // A local copy so each handler keeps the spell from its own iteration.
            Spell temp = spell;
            spellIcon.AddComponent<JSUIEventProxy>().Click += obj =>
                                                              {
                                                                  _selectedSpell = temp;
                                                                  ShowSelectedSpell();
                                                              };
            Utility.FindChildObject(spellInfo, "SpellNameLabel").GetComponent<UILabel>().text = spell.Name;
            Utility.FindChildObject(spellInfo, "SpellDescriptionLabel").GetComponent<UILabel>().text = spell.Description;
        }
        // Layout first, then two frames of panel resizing.
        _rightSideDetails.GetComponent<UITable>().Reposition();
        _resizeDraggablePanel = 2;
    }

    private void SetupLeftSideForSpell()
    {
        Utility.FindChildObject(_frontPanel.gameObject, "NameLabel").GetComponent<UILabel>().text = _selectedSpell.Name;

        UISprite entityIcon = Utility.FindChildObject(_frontPanel.gameObject, "Portrait").GetComponent<UISprite>();
        entityIcon.spriteName = _selectedSpell.IconImage;
        entityIcon.MakePixelPerfect();

        UISprite entityTint = Utility.FindChildObject(_frontPanel.gameObject, "PortraitTint").GetComponent<UISprite>();
        // Spells have no faction, so the portrait tint goes back to plain white.
        entityTint.color = NeutralColor;

        GameObject statsContainer = Utility.FindChildObject(_frontPanel.gameObject, "StatsContainer");
        GameObject prefab = Resources.Load("UI/Windows/DIS/SpellDetails") as GameObject;
        _leftSideDetails = NGUITools.AddChild(statsContainer, prefab);

        Utility.FindChildObject(_leftSideDetails, "SpellNameLabel").GetComponent<UILabel>().text = _selectedSpell.Name;
        Utility.FindChildObject(_leftSideDetails, "SpellDescriptionLabel").GetComponent<UILabel>().text = _selectedSpell.Description;
    }

    private void SetupTabs()
    {
        GameObject tabs = Utility.FindChildObject(_frontPanel.gameObject, "Tabs");
        // One hover handler is shared by both tabs; it recolours the hovered tab's "Background"
        // child.
        Action<GameObject, bool> backgroundHover = (obj, isOver) => 
        {
            UISlicedSprite Background = Utility.FindChildObject(obj, "Background").GetComponent<UISlicedSprite>();
            Background.color = isOver? HoverColor : NormalColor;
        };
        _entityTabs = Utility.FindChildObject(tabs, "Entity");
        GameObject spellInfo = Utility.FindChildObject(_entityTabs, "SpellInfoTab");
        JSUIEventProxy proxy = spellInfo.AddComponent<JSUIEventProxy>();
        // Opens the spell view with the current _selectedSpell, or the first listed spell if none
        // is selected.
        proxy.Click += obj => ShowSelectedSpell();
        proxy.Hover += backgroundHover;

        _spellTabs = Utility.FindChildObject(tabs, "Spell");
        GameObject entityInfo = Utility.FindChildObject(_spellTabs, "EntityInfoTab");
        proxy = entityInfo.AddComponent<JSUIEventProxy>();
        // Redraws the entity view from the static _selectedEntity, which stays set while the
        // window is open.
        proxy.Click += obj => ShowSelectedEntity();
        proxy.Hover += backgroundHover;
    }

    public void HideDISWindow()
    {
        // Pairs with the Pause in ShowDISWindow.
        MapManager.instance.Resume();
        Destroy(_window);
        // Clearing the static entity means a later window cannot reuse this one's selection.
        _selectedEntity = null;
    }

    public static void ShowDISWindow(MapEntity selectedEntity)
    {
        // Calls made while a window is open, or with a null entity, are ignored, so the map is
        // paused only when a window actually opens.
        if (_window == null && selectedEntity != null)
        {
            MapManager.instance.Pause();
            GameObject nguiRoot = GameObject.Find("HudCamera").GetComponent<UICamera>().gameObject;
            GameObject prefab = Resources.Load("UI/Windows/DIS/DISWindow") as GameObject;
            // Assigned before the prefab is added, because the new window's Start reads it.
            _selectedEntity = selectedEntity;
            _window = NGUITools.AddChild(nguiRoot, prefab);
        }
    }
}
