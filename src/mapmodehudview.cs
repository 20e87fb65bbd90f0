/*
 * Builds and drives the map-mode heads-up display in a Unity scene. It finds NGUI widgets by name
 * and wires click, tooltip and hotkey handlers that raise this view's events. It redraws the
 * selection panels, spell tray and turn indicator from an IMapModeHudModel and an IFactionModel.
 * The constructor needs the HUD objects to exist already, because every widget is looked up with
 * GameObject.Find. Setters only mark IsDirty; each Tick repaints when dirty and then polls
 * hotkeys. Range and grid highlights are built by coroutines on MapManager.instance, which stop
 * adding sprites once the shared list they started with is replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bridaro.Common;
using UnityEngine;

public class MapModeHudView : IMapModeHudView
{
    #region Static variables

    /// <summary>
    /// Turn indicator background sprites. DisplayTurnIndicator uses the Highborn name for Highborn
    /// and the Decay name for every other faction value.
    /// </summary>
    public const string TurnIndicatorSpriteHighborn = "ui_faction_hb_x512";
    public const string TurnIndicatorSpriteDecay = "ui_faction_d_x512";

    /// <summary>
    /// Text overlays for the turn indicator, chosen by the same Highborn-or-else rule as the
    /// backgrounds.
    /// </summary>
    public const string TurnIndicatorTextSpriteHighborn = "ui_hb_turn_text";
    public const string TurnIndicatorTextSpriteDecay = "ui_d_turn_text";

    /// <summary>
    /// A row of the faction spell tray holds this many spells. With more spells, UpdateSpellTray
    /// moves the panel from HudSpellPanelY6 up to HudSpellPanelY12, a rise of 61 units.
    /// ShowCastedSpellInfo also lifts its banner by castedSpellPanelOffset.
    /// </summary>
    public const int HudSpellRowSize = 6;
    public const float HudSpellPanelY6 = -80f;
    public const float HudSpellPanelY12 = -19f;
    /// <summary>
    /// Extra rise for the casted-spell banner when the tray has two rows. It is added as a float to
    /// the start position and cast to int for the tween end point.
    /// </summary>
    private const float castedSpellPanelOffset = 60f;

    #endregion

    #region Fields

    /// <summary>
    /// These stay null if the lookup inside the constructor's try block throws, and Tick checks for
    /// null before enabling them.
    /// </summary>
    private UIImageButton _nextButton;
    private UIImageButton _prevButton;

    private UILabel _playerSelectionNameLabel;
    private UILabel _playerSelectionHealthLabel;
    private UIFilledSprite _playerSelectionHealthBar;
    private UISlider _playerHealthProgressBar;

    private UILabel _enemySelectionNameLabel;
    private UILabel _enemySelectionHealthLabel;
    private UIFilledSprite _enemySelectionHealthBar;
    private UISlider _enemyHealthProgressBar;

    private GameObject _turnIndicatorPanel;
    private UISprite _turnIndicatorFactionSprite;
    private UISprite _turnIndicatorTextSprite;

    /// <summary>
    /// Maps Unity input button names to handlers. PollKeys fires every entry whose button went down
    /// this frame. When other hotkeys are off, PollKeys indexes the PauseMenu entry directly, so
    /// that key must stay in the table.
    /// </summary>
    private Dictionary<string, Action> _buttonDownHandlers;

    /// <summary>
    /// Tick sets this to the result of UpdateSpellTray. While it is true, IsDirty stays set, so one
    /// more repaint follows a button whose enabled state flipped.
    /// </summary>
    private bool _oneMoreTick;

    /// <summary>
    /// Starts false and flips on every OnStructureCaptured call. Only the calls that find it false
    /// refresh the move range.
    /// </summary>
    private bool didYouKnowThisGetsCalledTwiceForReallyNoReadilyApparentReasonSoThisTogglingFlagOnlyLetsItHappenOnce;

    #endregion

    #region Constructor

    /// <summary>
    /// Order matters here: the HUD prefab is instantiated first so the GameObject.Find lookups
    /// below can see its children. With instantiatePrefabs false, the same named objects must
    /// already be in the scene. Most lookups use their result at once and throw a
    /// NullReferenceException if it is missing. The next and previous buttons are the exception,
    /// because they are wrapped in try/catch.
    /// </summary>
    public MapModeHudView(IMapModeHudModel hudModel, IFactionModel factionModel, bool instantiatePrefabs)
    {
        Model = hudModel;
        FactionModel = factionModel;
        MovementRangeSprites = new List<GameObject>();
        GridDebugSquares = new List<GameObject>();
        GridDebugCoords = new List<GameObject>();

        if (instantiatePrefabs)
        {
            var hudPrefab = Resources.Load("UI/HUD") as GameObject;
            // HudRoot is static, so it holds the most recently instantiated HUD and is left
            // unchanged when instantiatePrefabs is false. ShowCastedSpellInfo parents its banners
            // to it.
            HudRoot = UnityEngine.Object.Instantiate(hudPrefab) as GameObject;
        }

        var playerPanel = GameObject.Find("PlayerSelectionPanel");
        var enemyPanel = GameObject.Find("EnemySelectionPanel");
        var playerPortrait = Utility.FindChildObject(playerPanel, "PlayerSelectionPortrait");
        var enemyPortrait = Utility.FindChildObject(enemyPanel, "EnemySelectionPortrait");

        #region player selection widget

        // Widgets are matched by GameObject name among all descendants. If the name is absent,
        // FirstOrDefault yields null, and the failure only shows later when a repaint writes to
        // the label.
        _playerSelectionNameLabel = playerPortrait.GetComponentsInChildren<UILabel>()
            .FirstOrDefault(label => label.name == "UnitSelectionNameLabel");
        _playerSelectionHealthLabel = playerPortrait.GetComponentsInChildren<UILabel>()
            .FirstOrDefault(label => label.name == "UnitSelectionHealthLabel");

        FriendlyMonolithSpellIcon = playerPortrait.GetComponentsInChildren<UISprite>()
            .FirstOrDefault(s => s.name == "MonolithSpellIcon").gameObject;
        // The tooltip text is read each time hovering starts, not captured now, so
        // OnFriendlySelectionChanged can change FriendlyMonolithSpellIconTooltip later. A show
        // value of false clears the shared tooltip.
        FriendlyMonolithSpellIcon.gameObject.AddComponent<JSUIEventProxy>().Tooltip += (theIcon, show) =>
        {
            if (!show)
            {
                UITooltip.ShowText(null);
                return;
            }

            UITooltip.ShowText(FriendlyMonolithSpellIconTooltip);
        };
        // Stays hidden until a friendly Monolith is selected.
        FriendlyMonolithSpellIcon.SetActiveRecursively(false);

        _playerSelectionHealthBar = playerPortrait.GetComponentsInChildren<UIFilledSprite>()
            .FirstOrDefault(fs => fs.name == "Foreground" && fs.transform.parent.name == "HealthBar");
        PlayerSelectionHUDPortrait = playerPortrait.GetComponentsInChildren<UISprite>()
            .FirstOrDefault(s => s.name == "HighbornPortrait");
        PlayerBuffs = playerPanel.GetComponentInChildren<UITable>();
        // Passing a null actor destroys whatever children the buff table starts with, so it stays
        // empty until a selection is shown.
        UpdateSpellBuffs(null, PlayerBuffs, false);

        #endregion

        #region enemy selection widget

        _enemySelectionNameLabel = enemyPortrait.GetComponentsInChildren<UILabel>()
            .FirstOrDefault(label => label.name == "UnitSelectionNameLabel");
        _enemySelectionHealthLabel = enemyPortrait.GetComponentsInChildren<UILabel>()
            .FirstOrDefault(label => label.name == "UnitSelectionHealthLabel");
        _enemySelectionHealthBar = enemyPortrait.GetComponentsInChildren<UIFilledSprite>()
            .FirstOrDefault(fs => fs.name == "Foreground" && fs.transform.parent.name == "HealthBar");

        EnemyMonolithSpellIcon = enemyPortrait.GetComponentsInChildren<UISprite>()
            .FirstOrDefault(s => s.name == "MonolithSpellIcon").gameObject;
        EnemyMonolithSpellIcon.gameObject.AddComponent<JSUIEventProxy>().Tooltip += (theIcon, show) =>
        {
            if (!show)
            {
                UITooltip.ShowText(null);
                return;
            }

            UITooltip.ShowText(EnemyMonolithSpellIconTooltip);
        };
        EnemyMonolithSpellIcon.SetActiveRecursively(false);

        EnemySelectionHUDPortrait = enemyPortrait.GetComponentsInChildren<UISprite>()
            .FirstOrDefault(s => s.name == "EnemyPortrait");
        EnemySelectionHUDPortraitBG = enemyPortrait.GetComponentsInChildren<UISprite>()
            .FirstOrDefault(s => s.name == "EnemyPortraitBackground");
        EnemyBuffs = enemyPanel.GetComponentInChildren<UITable>();
        UpdateSpellBuffs(null, EnemyBuffs, false);

        #endregion

        // Loaded once here and instantiated again for each cast in ShowCastedSpellInfo.
        CastedSpellPanelPrefab = Resources.Load("UI/Windows/CastedSpellPanel") as GameObject;

        #region buttons

        // A failure here is logged and tolerated. The button fields stay null, and any click proxy
        // after the failing lookup is never attached.
        try
        {
            _nextButton = GameObject.Find("ButtonNext").GetComponent<UIImageButton>();
            GameObject.Find("ButtonNext").AddComponent<JSUIEventProxy>().Click += go =>
            {
                if (this.NextUnitSelected != null)
                {
                    this.NextUnitSelected();
                }
            };

            _prevButton = GameObject.Find("ButtonPrev").GetComponent<UIImageButton>();
            GameObject.Find("ButtonPrev").AddComponent<JSUIEventProxy>().Click += go =>
            {
                if (this.PreviousUnitSelected != null)
                {
                    this.PreviousUnitSelected();
                }
            };
        }
        catch
        {
            Logger.LogFormattedMessage(Logger.LogType.Warning,
                "MapModeHudView.MapModeHudView(IMapModeHudViewControlelr, bool) error fetching next/prev buttons, pretending we can continue");
        }

        MenuButtonContainer = GameObject.Find("MenuButtonContainer");
        EndTurnButtonContainer = GameObject.Find("EndTurnButtonContainer");

        EndTurnButton = EndTurnButtonContainer.GetComponentInChildren<UIButton>();
        // Mouse clicks respect ContextButtonEnabled. The ContextButton hotkey below raises the
        // same event without checking it.
        EndTurnButton.gameObject.AddComponent<JSUIEventProxy>().Click += go =>
        {
            if (this.ContextButtonPressed != null && _contextButtonEnabled)
            {
                this.ContextButtonPressed();
            }
        };
        // The label text comes from the string table key END_TURN, replacing whatever the prefab
        // holds.
        EndTurnButtonContainer.GetComponentInChildren<UILabel>().text = StringTable.GetString("END_TURN");

        MenuButton = MenuButtonContainer.GetComponentInChildren<UIButton>();
        MenuButton.gameObject.AddComponent<JSUIEventProxy>().Click += go =>
        {
            if (this.PauseButtonPressed != null)
            {
                this.PauseButtonPressed();
            }
        };

        #endregion

        #region turn indicator

        _turnIndicatorPanel = GameObject.Find("TurnIndicatorPanel");
        _turnIndicatorFactionSprite = _turnIndicatorPanel.GetComponentsInChildren<UISprite>()
            .FirstOrDefault(sprite => sprite.name == "TurnIndicatorBackground");
        _turnIndicatorTextSprite = _turnIndicatorPanel.GetComponentsInChildren<UISprite>()
            .FirstOrDefault(sprite => sprite.name == "TextSprite");
        HideTurnIndicator();

        #endregion

        #region windows

        // AddComponent attaches new window behaviours to the named panels, so each constructed
        // view adds another component to each panel.
        this.DialogWindow = GameObject.Find("DialogPanel").AddComponent<DialogWindow>();
        SpellWindow = GameObject.Find("SpellPopupPanel").AddComponent<SpellPopup>();

        // If either window is missing, the error is logged and Application.Quit is requested. Quit
        // does not return from this constructor, which carries on.
        if (this.DialogWindow == null || SpellWindow == null)
        {
            Logger.LogFormattedMessage(Logger.LogType.Error,
                "MapModeHudView.ctor() failed to find window objects: Dialog Window: {0}, Spell Window: {1}",
                this.DialogWindow == null ? "not found" : "found",
                SpellWindow == null ? "not found" : "found");
            Application.Quit();
        }

        // Camera panning is locked while the dialog is open and released when it hides.
        this.DialogWindow.Shown += () =>
        {
            MapManager.instance.GetMapCamera().DisallowCameraMovement();
        };
        this.DialogWindow.Hidden += () =>
        {
            MapManager.instance.GetMapCamera().AllowCameraMovement();
        };

        #endregion

        // Every actor added to the map afterwards gets the auto-selection hooks from OnActorAdded.
        MapManager.instance.ActorAdded += OnActorAdded;

        #region hotkeys

        // Spell1 to Spell12 map to faction slots 0 to 11 with isHotkeyed true. That flag lets a
        // held Shift key redirect them to hero spells inside spellClick.
        _buttonDownHandlers = new Dictionary<string, Action>
        {
            { "Spell1", () => spellClick(0, false, true) },
            { "Spell2", () => spellClick(1, false, true) },
            { "Spell3", () => spellClick(2, false, true) },
            { "Spell4", () => spellClick(3, false, true) },
            { "Spell5", () => spellClick(4, false, true) },
            { "Spell6", () => spellClick(5, false, true) },
            { "Spell7", () => spellClick(6, false, true) },
            { "Spell8", () => spellClick(7, false, true) },
            { "Spell9", () => spellClick(8, false, true) },
            { "Spell10", () => spellClick(9, false, true) },
            { "Spell11", () => spellClick(10, false, true) },
            { "Spell12", () => spellClick(11, false, true) },
            {
                "PauseMenu", () =>
                {
                    // Only the hotkey path plays the button sound; a click on the Menu button
                    // raises the event silently.
                    if (this.PauseButtonPressed != null)
                    {
                        AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_01", false, 0, HBAudioType.SFX);
                        this.PauseButtonPressed();
                    }
                }
            },
            {
                "NextUnit", () =>
                {
                    // Holding Shift with the NextUnit key cycles backwards.
                    if (Input.GetButton("Shift Modifier"))
                    {
                        if (this.PreviousUnitSelected != null)
                        {
                            this.PreviousUnitSelected();
                        }
                    }
                    else if (this.NextUnitSelected != null)
                    {
                        this.NextUnitSelected();
                    }
                }
            },
            {
                "Attack", () =>
                {
                    if (this.AttackOrdered != null)
                    {
                        this.AttackOrdered();
                    }
                }
            },
            {
                "Move", () =>
                {
                    if (this.MoveOrdered != null)
                    {
                        this.MoveOrdered();
                    }
                }
            },
            {
                "ContextButton", () =>
                {
                    if (this.ContextButtonPressed != null)
                    {
                        this.ContextButtonPressed();
                    }
                }
            },
            {
                "UndoButton", () =>
                {
                    if (this.UndoButtonPressed != null)
                    {
                        this.UndoButtonPressed();
                    }
                }
            },
            { "QuickSave", () => SaveGame() },
            { "QuickLoad", () => LoadGame() },
            { "LoadSave", () => ShowLoadSave() },
            { "ShowDIS", () => ShowDIS() }
        };

        #endregion

        #region faction spell buttons

        // SpellGrid's children become SpellButtons in the table's child order. Slot i of that list
        // is paired with the i-th value of FactionModel.POISpells in the tooltip, the click
        // handler and the tray. The dictionary's enumeration order therefore decides which spell
        // each button fires.
        FactionSpellPanel = GameObject.Find("FactionSpellPanel");
        SpellGrid = FactionSpellPanel.GetComponentInChildren<UITable>();
        SpellButtons = new List<GameObject>();

        int buttonIndex = 0;
        foreach (var child in SpellGrid.children)
        {
            var spellButton = child.gameObject;
            SpellButtons.Add(spellButton);

            // A copy for each iteration: buttonIndex is one variable shared by the whole loop, so
            // closures that captured it directly would all see its final value.
            int spellNumber = buttonIndex;
            var spellButtonProxy = spellButton.AddComponent<JSUIEventProxy>();
            spellButtonProxy.Click += go =>
            {
                // The UIButtonScale enabled flag doubles as the castable flag that UpdateSpellTray
                // maintains, so clicks on greyed buttons are ignored.
                if (SpellButtons[spellNumber].GetComponentInChildren<UIButtonScale>().enabled)
                {
                    spellClick(spellNumber, false, false);
                }
            };
            spellButtonProxy.Tooltip += (spellButtonGameObject, show) =>
            {
                if (!show)
                {
                    UITooltip.ShowText(null);
                    return;
                }

                // Slots beyond the faction's spell count show no tooltip.
                if (FactionModel.POISpells.Count <= spellNumber)
                {
                    return;
                }

                // ToArray copies the values on every hover, so they can be indexed in the
                // dictionary's enumeration order.
                var spell = FactionModel.POISpells.Values.ToArray()[spellNumber];
                var sb = new StringBuilder();
                sb.Append(string.Format("{0}\n\n", spell.Name));
                sb.Append(string.Format("{0}\n\n", spell.Description));
                sb.Append(string.Format("Cooldown: {0}", spell.CooldownTime));
                UITooltip.ShowText(sb.ToString());
            };

            buttonIndex++;
        }

        #endregion

        #region hero spell buttons

        HeroSpellContainer = Utility.FindChildObject(playerPanel, "HeroSpellContainer");
        HeroSpellButtons = new List<UIButtonScale>();
        HeroSpellButtonBGs = new List<UISprite>();
        HeroSpellButtonCooldownLabels = new List<UILabel>();
        HeroSpellButtonCooldownOverlays = new List<UISprite>();

        EnemySpellContainer = Utility.FindChildObject(enemyPanel, "EnemyHeroSpellContainer");
        EnemyHeroSpellButtons = new List<UIButtonScale>();
        EnemyHeroSpellButtonBGs = new List<UISprite>();
        EnemyHeroSpellButtonCooldownLabels = new List<UILabel>();
        EnemyHeroSpellButtonCooldownOverlays = new List<UISprite>();

        // Each side has exactly two hero spell slots, found by the global names HeroSpell1,
        // HeroSpell2, EnemyHeroSpell1 and EnemyHeroSpell2.
        for (int i = 0; i < 2; i++)
        {
            var heroSpell = GameObject.Find(string.Format("HeroSpell{0}", i + 1));
            HeroSpellButtons.Add(heroSpell.GetComponentInChildren<UIButtonScale>());
            HeroSpellButtonBGs.Add(heroSpell.GetComponentsInChildren<UISprite>()
                .FirstOrDefault(s => s.name == "Background"));
            HeroSpellButtonCooldownLabels.Add(heroSpell.GetComponentsInChildren<UILabel>()
                .FirstOrDefault(l => l.name == "CooldownLabel"));
            HeroSpellButtonCooldownOverlays.Add(heroSpell.GetComponentsInChildren<UISprite>()
                .FirstOrDefault(s => s.name == "CooldownOverlay"));

            var enemyHeroSpell = GameObject.Find(string.Format("EnemyHeroSpell{0}", i + 1));
            EnemyHeroSpellButtons.Add(enemyHeroSpell.GetComponentInChildren<UIButtonScale>());
            // Unlike the friendly side, the enemy background is the first UISprite found under the
            // slot, not one named Background.
            EnemyHeroSpellButtonBGs.Add(enemyHeroSpell.GetComponentInChildren<UISprite>());
            EnemyHeroSpellButtonCooldownLabels.Add(enemyHeroSpell.GetComponentsInChildren<UILabel>()
                .FirstOrDefault(l => l.name == "CooldownLabel"));
            EnemyHeroSpellButtonCooldownOverlays.Add(enemyHeroSpell.GetComponentsInChildren<UISprite>()
                .FirstOrDefault(s => s.name == "CooldownOverlay"));

            // A copy for each iteration, so each closure keeps its own slot index instead of the
            // final value of i.
            int heroSpellNumber = i;
            var heroSpellProxy = heroSpell.AddComponent<JSUIEventProxy>();
            heroSpellProxy.Click += go =>
            {
                if (HeroSpellButtons[heroSpellNumber].enabled)
                {
                    spellClick(heroSpellNumber, true, false);
                }
            };
            heroSpellProxy.Tooltip += (heroSpellButtonGameObject, show) =>
            {
                if (!show)
                {
                    UITooltip.ShowText(null);
                    return;
                }

                // A tooltip appears only when the selection is a Hero with a spell in this slot.
                if (Model.FriendlySelection == null || !(Model.FriendlySelection is Hero))
                {
                    return;
                }

                var hero = Model.FriendlySelection as Hero;
                if (hero.Spells.Count <= heroSpellNumber)
                {
                    return;
                }

                var spell = hero.Spells[heroSpellNumber];
                var sb = new StringBuilder();
                sb.Append(string.Format("{0}\n\n", spell.Name));
                sb.Append(string.Format("{0}\n\n", spell.Description));
                sb.Append(string.Format("Cooldown: {0}", spell.CooldownTime));
                UITooltip.ShowText(sb.ToString());
            };

            // Both slots start hidden. Tick shows the slots the selected hero actually fills.
            HeroSpellButtons[i].gameObject.SetActiveRecursively(false);
            EnemyHeroSpellButtons[i].gameObject.SetActiveRecursively(false);
        }

        #endregion

        // Leaves MovementRangeSprites as a new empty list.
        this.ClearRangeSprites();

        // Returning here also skips the selection-event subscriptions below.
        // AreHotkeysOtherThanEscapeAllowed then stays false, so only the PauseMenu hotkey is
        // polled.
        if (Model == null || Model.Forests == null)
        {
            return;
        }

        // Each forest key names a scene object called Forest_ plus the key. Every direct child of
        // that object gets a TreeSwitcher, which SetForestFades later drives. Forests with no
        // scene object are skipped.
        foreach (var forest in Model.Forests)
        {
            var forestObject = GameObject.Find("Forest_" + forest.Key);

            if (forestObject == null)
            {
                continue;
            }

            for (int treeIndex = 0, treeCount = forestObject.transform.GetChildCount(); treeIndex < treeCount; treeIndex++)
            {
                forestObject.transform.GetChild(treeIndex).gameObject.AddComponent<TreeSwitcher>();
            }
        }

        Model.EnemySelectionChanged += OnEnemySelectionChanged;
        Model.FriendlySelectionChanged += OnFriendlySelectionChanged;
        AreHotkeysOtherThanEscapeAllowed = true;
    }

    #endregion

    public event Action AttackOrdered;
    public event Action ContextButtonPressed;
    public event Action MoveOrdered;
    public event Action NextUnitSelected;
    public event Action PauseButtonPressed;
    public event Action PreviousUnitSelected;
    public event Action UndoButtonPressed;
    public event Action<Spell> SpellClicked;
    /// <summary>
    /// Filter for attack-range highlighting. With no subscriber, AttackRange_CellIsInteresting
    /// returns false for every cell.
    /// </summary>
    public event CellInterestingness IsCellInteresting;

    /// <summary>
    /// _ShowAttackRange calls this without a null check, so it must be set before any attack range
    /// is shown.
    /// </summary>
    public ActorFriendliness ActorFriendlinessHandler { get; set; }

    #region Properties

    public static GameObject HudRoot { get; private set; }

    // Buttons
    private bool _contextButtonEnabled = true;

    /// <summary>
    /// Setting any of these button flags only marks the view dirty; the widgets change on the next
    /// Tick.
    /// </summary>
    public bool ContextButtonEnabled
    {
        get
        {
            return _contextButtonEnabled;
        }

        set
        {
            _contextButtonEnabled = value;
            IsDirty = true;
        }
    }

    private bool _nextButtonEnabled = true;

    public bool NextButtonEnabled
    {
        get
        {
            return _nextButtonEnabled;
        }

        set
        {
            _nextButtonEnabled = value;
            IsDirty = true;
        }
    }

    private bool _previousButtonEnabled = true;

    public bool PreviousButtonEnabled
    {
        get
        {
            return _previousButtonEnabled;
        }

        set
        {
            _previousButtonEnabled = value;
            IsDirty = true;
        }
    }

    private bool _undoButtonEnabled = true;

    public bool UndoButtonEnabled
    {
        get
        {
            return _undoButtonEnabled;
        }

        set
        {
            _undoButtonEnabled = value;
            IsDirty = true;
        }
    }

    /// <summary>
    /// Tick clears this after a repaint unless UpdateSpellTray reports that a button state flipped.
    /// </summary>
    public bool IsDirty { get; set; }

    // Menu button
    private GameObject MenuButtonContainer { get; set; }

    private UIButton MenuButton { get; set; }

    // EndTurn button
    private UIButton EndTurnButton { get; set; }

    private GameObject EndTurnButtonContainer { get; set; }

    // Player widget
    private UISprite PlayerSelectionHUDPortrait { get; set; }

    // Status box
    private UITable PlayerBuffs { get; set; }

    private GameObject FriendlyMonolithSpellIcon { get; set; }

    // Enemy widget
    private UISprite EnemySelectionHUDPortrait { get; set; }

    private UISprite EnemySelectionHUDPortraitBG { get; set; }

    // Status box
    private UITable EnemyBuffs { get; set; }

    private GameObject EnemyMonolithSpellIcon { get; set; }

    // Spells list
    private List<GameObject> SpellButtons { get; set; }

    private GameObject FactionSpellPanel { get; set; }

    private UITable SpellGrid { get; set; }

    // Player-specific Spells
    private GameObject HeroSpellContainer { get; set; }

    private List<UIButtonScale> HeroSpellButtons { get; set; }

    private List<UISprite> HeroSpellButtonBGs { get; set; }

    private List<UISprite> HeroSpellButtonCooldownOverlays { get; set; }

    private List<UILabel> HeroSpellButtonCooldownLabels { get; set; }

    // Spells list for the guy they're fighting
    private GameObject EnemySpellContainer { get; set; }

    private List<UIButtonScale> EnemyHeroSpellButtons { get; set; }

    private List<UISprite> EnemyHeroSpellButtonBGs { get; set; }

    private List<UISprite> EnemyHeroSpellButtonCooldownOverlays { get; set; }

    private List<UILabel> EnemyHeroSpellButtonCooldownLabels { get; set; }

    public DialogWindow DialogWindow { get; private set; }

    public SpellPopup SpellWindow { get; private set; }

    private List<GameObject> MovementRangeSprites { get; set; }

    private List<GameObject> GridDebugSquares { get; set; }

    private List<GameObject> GridDebugCoords { get; set; }

    private IMapModeHudModel Model { get; set; }

    private IFactionModel FactionModel { get; set; }

    private GameObject CastedSpellPanelPrefab { get; set; }

    #endregion

    #region Private Methods

    #region Closures

    /// <summary>
    /// Turns a button or hotkey index into a Spell and raises SpellClicked if
    /// MapManager.instance.FriendlySelection can cast it. Example: the Shift+Spell2 hotkey gives
    /// spellNumber 1 with isHeroSpell true, so it targets the selected hero's second spell. Without
    /// Shift it targets the second faction spell.
    /// </summary>
    private void spellClick(int spellNumber, bool isHeroSpell, bool isHotkeyed)
    {
        Spell spell = null;
        var isFriendlyHotkey = UnityEngine.Input.GetButton("Shift Modifier") && isHotkeyed;

        // it is possible that both of these conditions are true
        // e.g. the user hotkeys and then shift hotkeys when llyr is selected
        // in this case, we'll treat this as a faction spell cast
        isHeroSpell = isHeroSpell || isFriendlyHotkey;

        // handle an out-of-bounds spell type or quantity
        if ((isHeroSpell && (Model.FriendlySelection as Hero) == null)
            || (!isHeroSpell && spellNumber + 1 > FactionModel.POISpells.Count))
        {
            // Example: with 3 faction spells, spellNumber 3 fails the count test because 3 + 1 >
            // 3, and nothing is raised. A hero request with no Hero selected also stops here.
            return;
        }

        if (isHeroSpell)
        {
            Hero hero = null;
            if (Model.FriendlySelection == null || (Model.FriendlySelection as Hero) == null)
            {
                return;
            }

            hero = Model.FriendlySelection as Hero;
            // This test stops any spellNumber at or beyond hero.Spells.Count before the list is
            // indexed.
            if (spellNumber >= hero.Spells.Count)
            {
                return;
            }

            spell = hero.Spells[spellNumber];
        }
        else
        {
            if (spellNumber > SpellButtons.Count)
            {
                return;
            }

            // Uses the same dictionary-order indexing as the tray and the tooltips.
            spell = FactionModel.POISpells.Values.ToArray()[spellNumber];
        }

        // Castability is checked against MapManager's friendly selection, not the model's.
        if (this.SpellClicked != null
            && spell.CanCast(MapManager.instance.FriendlySelection) == true)
        {
            this.SpellClicked(spell);
        }
    }

    #endregion

    /// <summary>
    /// Repaints both selection panels from the model. Only Tick calls this, and only when dirty, so
    /// a selection change appears on the next dirty tick.
    /// </summary>
    private void UpdateSelectionBoxes()
    {
        #region update enemy information to the hud

        // With no enemy selection, the panel shows blank text, a hidden portrait and hero spells,
        // an emptied buff table and the red background.
        if (Model.EnemySelection == null)
        {
            _enemySelectionNameLabel.text = string.Empty;
            _enemySelectionHealthLabel.text = string.Empty;
            _enemySelectionHealthBar.fillAmount = 0;
            EnemySelectionHUDPortrait.gameObject.SetActiveRecursively(false);
            UpdateSpellBuffs(null, EnemyBuffs, false);
            if (_enemyHealthProgressBar != null)
            {
                _enemyHealthProgressBar.sliderValue = 1f;
            }

            EnemySpellContainer.SetActiveRecursively(false);
            EnemySelectionHUDPortraitBG.spriteName = "c_p_back_red";
        }
        else
        {
            _enemySelectionNameLabel.text = Model.EnemySelection.Name;
            string spriteName = Model.EnemySelection.HUDPortraitSpriteName;
            // The portrait starts as the default sprite. For Neutral or None factions it is
            // replaced by the neutral variant, and for Decay by the enemy variant, in each case
            // only when that variant is non-empty.
            if (Model.EnemySelection.FactionType == Constants.FactionType.Neutral
                || Model.EnemySelection.FactionType == Constants.FactionType.None)
            {
                if (string.IsNullOrEmpty(Model.EnemySelection.HUDPortraitSpriteNameNeutral) == false)
                {
                    spriteName = Model.EnemySelection.HUDPortraitSpriteNameNeutral;
                }
            }

            if (Model.EnemySelection.FactionType == Constants.FactionType.Decay)
            {
                if (string.IsNullOrEmpty(Model.EnemySelection.HUDPortraitSpriteNameEnemy) == false)
                {
                    spriteName = Model.EnemySelection.HUDPortraitSpriteNameEnemy;
                }
            }

            EnemySelectionHUDPortrait.spriteName = spriteName;

            EnemySelectionHUDPortrait.gameObject.SetActiveRecursively(true);

            #region hit point display for enemy selection

            // Points of interest that are not Structures show no hit points. Every other selection
            // shows clamped values and its buffs.
            if (Model.EnemySelection is PointOfInterest
                && (Model.EnemySelection is Structure) == false)
            {
                // we don't graph ruins, because it's a binary function
                _enemySelectionHealthLabel.text = string.Empty;
                _enemySelectionHealthBar.fillAmount = 0;
            }
            else
            {
                // Clamping keeps the label and bar in range. Example: 12 of 10 shows "10 / 10"
                // with fill 1, and -3 of 10 shows "0 / 10" with fill 0.
                var clampedHitpoints = Mathf.Clamp(Model.EnemySelection.DisplayCurrentHitPoints, 0, Model.EnemySelection.DisplayMaximumHitPoints);
                _enemySelectionHealthLabel.text = string.Format(
                    "{0} / {1}",
                    clampedHitpoints,
                    Model.EnemySelection.DisplayMaximumHitPoints);
                _enemySelectionHealthBar.fillAmount = (float)(clampedHitpoints) / Model.EnemySelection.DisplayMaximumHitPoints;

                var actor = Model.EnemySelection as Actor;
                if (actor != null)
                {
                    EnemyBuffs.enabled = true;
                    this.UpdateSpellBuffs(actor, EnemyBuffs, true);
                }

                // Forces a negative x scale to mirror the portrait and switches the pivot to
                // bottom-right. Taking the absolute value first keeps repeated repaints from
                // flipping it back.
                Vector3 theMonsterPortraitScaleIsNowEqualTo = EnemySelectionHUDPortrait.transform.localScale;
                theMonsterPortraitScaleIsNowEqualTo.x = Math.Abs(theMonsterPortraitScaleIsNowEqualTo.x) * -1f;
                EnemySelectionHUDPortrait.transform.localScale = theMonsterPortraitScaleIsNowEqualTo;
                EnemySelectionHUDPortrait.pivot = UIWidget.Pivot.BottomRight;
            }

            // This runs after the block above, so a Structure first gets the mirrored layout and
            // then loses it here. It ends up unmirrored with a bottom-left pivot.
            if (Model.EnemySelection is PointOfInterest || Model.EnemySelection is Structure)
            {
                Vector3 mapPoiIconImageScaleIsNowEqualTo = EnemySelectionHUDPortrait.transform.localScale;
                mapPoiIconImageScaleIsNowEqualTo.x = Math.Abs(mapPoiIconImageScaleIsNowEqualTo.x);
                EnemySelectionHUDPortrait.transform.localScale = mapPoiIconImageScaleIsNowEqualTo;
                EnemySelectionHUDPortrait.pivot = UIWidget.Pivot.BottomLeft;
            }

            if (_enemyHealthProgressBar != null)
            {
                _enemyHealthProgressBar.sliderValue = 1f;
            }

            #endregion

            #region ugly faction-based portrait background

            // Decay selections get the red background, and every other faction gets the green one.
            if (Model.EnemySelection.FactionType == Constants.FactionType.Decay)
            {
                EnemySelectionHUDPortraitBG.spriteName = "c_p_back_red";
            }
            else
            {
                EnemySelectionHUDPortraitBG.spriteName = "c_p_back_green";
            }

            #endregion
        }
        #endregion

        #region update friend information to the hud

        // With no friendly selection, the hero spell container is hidden and the friendly buff
        // table is emptied.
        if (Model.FriendlySelection == null)
        {
            _playerSelectionNameLabel.text = string.Empty;
            _playerSelectionHealthLabel.text = string.Empty;
            _playerSelectionHealthBar.fillAmount = 0;
            PlayerSelectionHUDPortrait.gameObject.SetActiveRecursively(false);
            UpdateSpellBuffs(null, PlayerBuffs, false);
            if (_playerHealthProgressBar != null)
            {
                _playerHealthProgressBar.sliderValue = 1f;
            }

            HeroSpellContainer.SetActiveRecursively(false);
        }
        else
        {
            _playerSelectionNameLabel.text = Model.FriendlySelection.Name;

            // Same rule as the enemy side: a point of interest that is not a Structure shows no
            // hit points.
            if (Model.FriendlySelection is PointOfInterest
                && (Model.FriendlySelection is Structure) == false)
            {
                _playerSelectionHealthLabel.text = string.Empty;
                _playerSelectionHealthBar.fillAmount = 0;
            }
            else
            {
                var clampedHitpoints = Mathf.Clamp(Model.FriendlySelection.DisplayCurrentHitPoints, 0, Model.FriendlySelection.DisplayMaximumHitPoints);
                _playerSelectionHealthLabel.text = string.Format(
                    "{0} / {1}",
                    clampedHitpoints,
                    Model.FriendlySelection.DisplayMaximumHitPoints);
                _playerSelectionHealthBar.fillAmount = (float)(clampedHitpoints) / Model.FriendlySelection.DisplayMaximumHitPoints;

                var actor = Model.FriendlySelection as Actor;
                if (actor != null)
                {
                    PlayerBuffs.enabled = true;
                    this.UpdateSpellBuffs(actor, PlayerBuffs, false);
                }
            }

            PlayerSelectionHUDPortrait.spriteName = Model.FriendlySelection.HUDPortraitSpriteName;

            PlayerSelectionHUDPortrait.gameObject.SetActiveRecursively(true);

            if (_playerHealthProgressBar != null)
            {
                _playerHealthProgressBar.sliderValue = 1f;
            }

            HeroSpellContainer.SetActiveRecursively(true);
        }

        #endregion

    }

    #region Status Box manipulation

    private static GameObject SpellBuffPrefab { get; set; }

    /// <summary>
    /// Rebuilds a buff table from scratch. Every current child is destroyed and the child list is
    /// emptied. Then one icon is added for each idol effect, followed by one for each spell effect.
    /// A null actor just empties the table. Each tooltip text is captured when its icon is built,
    /// so later changes to an effect only show after the next rebuild.
    /// </summary>
    private void UpdateSpellBuffs(Actor actor, UITable table, bool invertIcons)
    {
        foreach (var child in table.children)
        {
            if (child != null && child.gameObject != null)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        // Destroy takes effect later in the frame, so the child list is cleared here instead of
        // waiting for the objects to disappear.
        table.children.Clear();

        if (actor != null)
        {
            // Loaded on first use and shared by every instance through the static property.
            if (SpellBuffPrefab == null)
            {
                SpellBuffPrefab = Resources.Load("UI/SpellBuff") as GameObject;
            }

            foreach (var idol in actor.IdolEffects)
            {
                var tooltipText = string.Format(
                    "{0}\n{1}", idol.Name, idol.HudDisplayText);
                var spellIconGo = NGUITools.AddChild(table.gameObject, SpellBuffPrefab);
                spellIconGo.GetComponentInChildren<UISprite>().spriteName = idol.BuffImage;
                spellIconGo.transform.localScale = invertIcons
                    ? new Vector2(-1, 1)
                    : new Vector2(1, 1);

                var jsSpellIconSprite = spellIconGo.GetComponent<UISprite>();
                jsSpellIconSprite.transform.localScale = new Vector2(40f, 40f);
                var jsSpellIconProxy = spellIconGo.AddComponent<JSUIEventProxy>();
                jsSpellIconProxy.Tooltip += (theBuff, show) =>
                {
                    if (!show)
                    {
                        UITooltip.ShowText(null);
                        return;
                    }

                    var sb = new StringBuilder();
                    sb.Append(string.Format(
                        "{0}", tooltipText));
                    UITooltip.ShowText(sb.ToString());
                };

                // The collider lets NGUI deliver the hover events that drive this tooltip.
                spellIconGo.AddComponent<BoxCollider>();
            }

            foreach (var spell in actor.SpellEffects)
            {
                var tooltipText = string.Format(
                    "{0}\n{1}", spell.Name, spell.TooltipText);
                var spellIconGo = NGUITools.AddChild(table.gameObject, SpellBuffPrefab);
                spellIconGo.transform.localScale = invertIcons
                    ? new Vector2(-1f, 1f)
                    : new Vector2(1, 1);

                var jsSpellIconSprite = spellIconGo.GetComponent<UISprite>();
                // Falls back to the spell's regular icon when it has no buff image.
                var spellIconSpriteName = string.IsNullOrEmpty(spell.BuffImage)
                    ? spell.IconImage
                    : spell.BuffImage;
                jsSpellIconSprite.spriteName = spellIconSpriteName;
                jsSpellIconSprite.transform.localScale = new Vector2(40f, 40f);

                var jsSpellIconProxy = spellIconGo.AddComponent<JSUIEventProxy>();
                jsSpellIconProxy.Tooltip += (theBuff, show) =>
                {
                    if (!show)
                    {
                        UITooltip.ShowText(null);
                        return;
                    }

                    var sb = new StringBuilder();
                    sb.Append(string.Format(
                        "{0}", tooltipText));
                    UITooltip.ShowText(sb.ToString());
                };

                spellIconGo.AddComponent<BoxCollider>();
            }

            // Asks the UITable to lay out the new icons on its next update. This is only set when
            // an actor supplied icons.
            table.repositionNow = true;
        }
    }

    #endregion

    // returns whether the caller's button states should be forcibly marked as out of date
    private bool UpdateSpellTray()
    {
        // Example: a faction spell that goes on cooldown disables its button in this pass and sets
        // the flag. The next pass finds the button already disabled and leaves the flag false, so
        // the repainting stops.
        bool oneMoreTickPlease = false;
        var spellPanelPosition = FactionSpellPanel.transform.localPosition;
        // Seven or more faction spells put the panel at y -19 for two rows; six or fewer put it at
        // -80.
        FactionSpellPanel.transform.localPosition = new Vector3(
            spellPanelPosition.x,
            FactionModel.POISpells.Keys.Count > HudSpellRowSize ? HudSpellPanelY12 : HudSpellPanelY6,
            spellPanelPosition.z);

        #region faction-specific spells
        // The loop always walks 12 slots, so SpellGrid must contain at least 12 buttons. Slots
        // past the spell count show the inactive icon at full colour and stay disabled.
        for (int i = 0; i < 12; i++)
        {
            var background = SpellButtons[i].GetComponentsInChildren<UISprite>().FirstOrDefault(s => s.name == "Background");
            var cooldownOverlay = SpellButtons[i].GetComponentsInChildren<UISprite>().FirstOrDefault(s => s.name == "CooldownOverlay");
            var cooldownLabel = SpellButtons[i].GetComponentInChildren<UILabel>();

            if (i < FactionModel.POISpells.Keys.Count)
            {
                var spell = FactionModel.POISpells.Values.ToArray()[i];

                background.spriteName = spell.IconImage;

                // Cooldown is checked first. A spell that is not ready shows its remaining turns
                // whether or not the selection could cast it.
                if (spell.IsReady == false)
                {
                    cooldownOverlay.enabled = true;
                    cooldownLabel.text = spell.CooldownTimeRemaining.ToString();
                    cooldownLabel.enabled = true;

                    // Remaining turns of 1 to 4 each pick an overlay sprite, and 5 keeps whatever
                    // overlay sprite the slot had. Any other value, including 0 while not ready,
                    // logs a warning, hides the overlay and greys the icon.
                    switch (spell.CooldownTimeRemaining)
                    {
                        case 1:
                            cooldownOverlay.spriteName = "Icon_Spell_timer_3q";
                            break;
                        case 2:
                            cooldownOverlay.spriteName = "Icon_Spell_timer_2q";
                            break;
                        case 3:
                            cooldownOverlay.spriteName = "Icon_Spell_timer_1q";
                            break;
                        case 4:
                            cooldownOverlay.spriteName = "Icon_Spell_timer_4q";
                            break;
                        case 5:
                            break;
                        default:
                            Logger.LogFormattedMessage(Logger.LogType.Warning,
                                "MapModHudView.UpdateSpellTray() crazy cooldown time of {0} for {1}",
                                   spell.CooldownTimeRemaining, spell.Name);
                            cooldownOverlay.enabled = false;
                            background.color = Color.gray;
                            break;
                    }
                    // this guard statement prevents only the first dirty tick from happening
                    if (SpellButtons[i].GetComponentInChildren<UIButtonScale>().enabled)
                    {
                        oneMoreTickPlease = true;
                    }

                    SpellButtons[i].GetComponentInChildren<UIButtonScale>().enabled = false;
                }
                else
                if (Model.FriendlySelection == null || Model.FriendlySelection as PointOfInterest != null
                    || spell.CanCast(Model.FriendlySelection) == false)
                {
                    // A spell that is ready but not castable is greyed out. That covers no
                    // selection, a point-of-interest selection, or CanCast returning false.
                    cooldownLabel.enabled = false;
                    cooldownOverlay.enabled = false;
                    background.color = Color.gray;
                    // this guard statement prevents only the first dirty tick from happening
                    if (SpellButtons[i].GetComponentInChildren<UIButtonScale>().enabled)
                    {
                        oneMoreTickPlease = true;
                    }

                    SpellButtons[i].GetComponentInChildren<UIButtonScale>().enabled = false;
                }
                else
                {
                    cooldownLabel.enabled = false;
                    cooldownOverlay.enabled = false;
                    // Restores full colour, undoing any grey left by an earlier pass.
                    background.color = Color.white;
                    SpellButtons[i].GetComponentInChildren<UIButtonScale>().enabled = true;
                }
            }
            else
            {
                cooldownLabel.enabled = false;
                cooldownOverlay.enabled = false;
                background.spriteName = "Spell_Temp_Icon_Inactive";
                background.color = Color.white;
                SpellButtons[i].GetComponentInChildren<UIButtonScale>().enabled = false;
            }
        }
        #endregion

        #region player hero-specific spells

        // Hero slots are only touched while a Hero is selected. Otherwise they keep their last
        // state, and Tick hides the container.
        if (Model.FriendlySelection != null && Model.FriendlySelection as Hero != null)
        {
            for (int i = 0; i < 2; i++)
            {
                var hero = Model.FriendlySelection as Hero;
                // Stops at the hero's spell count, so for a hero with one spell the second slot is
                // left untouched.
                if (i + 1 > hero.Spells.Count)
                {
                    break;
                }

                var spell = hero.Spells[i];

                // A hero spell is blocked when it is on cooldown or when CanCast fails. In the
                // CanCast case with zero cooldown, the overlay uses the Timer_04 sprite and no
                // number is shown.
                var cantCast = false;
                if (spell.CooldownTimeRemaining > 0 || spell.CanCast(hero) == false)
                {
                    cantCast = true;
                }

                if (!cantCast)
                {
                    this.HeroSpellButtonCooldownOverlays[i].enabled = false;
                    this.HeroSpellButtonCooldownLabels[i].enabled = false;
                    // this guard statement prevents only the first dirty tick from happening
                    if (this.HeroSpellButtons[i].enabled == false)
                    {
                        oneMoreTickPlease = true;
                    }

                    this.HeroSpellButtons[i].enabled = true;
                }
                else // can't cast, probably on cooldown
                {
                    // this guard statement prevents only the first dirty tick from happening
                    if (this.HeroSpellButtons[i].enabled)
                    {
                        oneMoreTickPlease = true;
                    }

                    this.HeroSpellButtons[i].enabled = false;
                    this.HeroSpellButtonCooldownOverlays[i].enabled = true;

                    if (spell.CooldownTimeRemaining > 0)
                    {
                        this.HeroSpellButtonCooldownLabels[i].text = spell.CooldownTimeRemaining.ToString();
                        this.HeroSpellButtonCooldownLabels[i].enabled = true;
                    }

                    switch (spell.CooldownTimeRemaining)
                    {
                        case 1:
                            this.HeroSpellButtonCooldownOverlays[i].spriteName = "UI_zHero_Timer_03";
                            break;
                        case 2:
                            this.HeroSpellButtonCooldownOverlays[i].spriteName = "UI_zHero_Timer_02";
                            break;
                        case 3:
                            this.HeroSpellButtonCooldownOverlays[i].spriteName = "UI_zHero_Timer_01";
                            break;
                        case 0:
                        case 4:
                            this.HeroSpellButtonCooldownOverlays[i].spriteName = "UI_zHero_Timer_04";
                            break;
                        case 5:
                            Logger.LogFormattedMessage(Logger.LogType.Warning,
                                "MapModeHudView.UpdateSpellTray() derp need quints not quarters for {0}", spell.Name);
                            break;
                        default:
                            Logger.LogFormattedMessage(Logger.LogType.Warning,
                                "MapModHudView.UpdateSpellTray() crazy cooldown time of {0} for {1}",
                                   spell.CooldownTimeRemaining, spell.Name);
                            this.HeroSpellButtonCooldownOverlays[i].enabled = false;
                            this.HeroSpellButtonBGs[i].color = Color.gray;
                            break;
                    }
                }
            }
        }
        #endregion

        #region enemy hero spells
        // Enemy hero slots depend only on cooldown; CanCast is never consulted for the enemy side.
        if (Model.EnemySelection != null && Model.EnemySelection as Hero != null)
        {
            for (int i = 0; i < 2; i++)
            {
                var hero = Model.EnemySelection as Hero;
                if (i + 1 > hero.Spells.Count)
                {
                    break;
                }

                var spell = hero.Spells[i];

                // The enemy cooldown overlay uses the same 1 to 4 sprite mapping as the friendly
                // hero slots. A value of 5 only logs a warning.
                if (spell.CooldownTimeRemaining > 0)
                {
                    // this guard statement prevents only the first dirty tick from happening
                    if (this.EnemyHeroSpellButtons[i].enabled)
                    {
                        oneMoreTickPlease = true;
                    }

                    this.EnemyHeroSpellButtons[i].enabled = false;
                    this.EnemyHeroSpellButtonCooldownOverlays[i].enabled = true;
                    this.EnemyHeroSpellButtonCooldownLabels[i].text =
                        spell.CooldownTimeRemaining.ToString();
                    this.EnemyHeroSpellButtonCooldownLabels[i].enabled = true;

                    switch (spell.CooldownTimeRemaining)
                    {
                        case 1:
                            this.EnemyHeroSpellButtonCooldownOverlays[i].spriteName = "UI_zHero_Timer_03";
                            break;
                        case 2:
                            this.EnemyHeroSpellButtonCooldownOverlays[i].spriteName = "UI_zHero_Timer_02";
                            break;
                        case 3:
                            this.EnemyHeroSpellButtonCooldownOverlays[i].spriteName = "UI_zHero_Timer_01";
                            break;
                        case 4:
                            this.EnemyHeroSpellButtonCooldownOverlays[i].spriteName = "UI_zHero_Timer_04";
                            break;
                        case 5:
                            Logger.LogFormattedMessage(Logger.LogType.Warning,
                                "MapModeHudView.UpdateSpellTray() derp need quints not quarters for {0}", spell.Name);
                            break;
                        default:
                            Logger.LogFormattedMessage(Logger.LogType.Warning,
                                "MapModHudView.UpdateSpellTray() crazy cooldown time of {0} for {1}",
                                   spell.CooldownTimeRemaining, spell.Name);
                            this.EnemyHeroSpellButtonCooldownOverlays[i].enabled = false;
                            this.EnemyHeroSpellButtonBGs[i].color = Color.gray;
                            break;
                    }
                }
                else
                {
                    this.EnemyHeroSpellButtonCooldownOverlays[i].enabled = false;
                    this.EnemyHeroSpellButtonCooldownLabels[i].enabled = false;
                    // this guard statement prevents only the first dirty tick from happening
                    if (!this.EnemyHeroSpellButtons[i].enabled)
                    {
                        oneMoreTickPlease = true;
                    }

                    this.EnemyHeroSpellButtons[i].enabled = true;
                }
            }
        }
        #endregion

        return oneMoreTickPlease;
    }

    // Text
    private HUDText RandomText { get; set; }

    /// <summary>
    /// The entity selected last, friendly or not; null once that selection is cleared.
    /// </summary>
    private MapEntity LastSelection { get; set; }

    /// <summary>
    /// Prefers the most recent selection from either side, then the enemy selection, then the
    /// friendly one.
    /// </summary>
    private void ShowDIS()
    {
        DISWindow.ShowDISWindow(LastSelection ?? Model.EnemySelection ?? Model.FriendlySelection);
    }

    private void ShowLoadSave()
    {
        // Passes whether the current scene is anything other than MainMenu.
        LoadSave.ShowLoadSaveWindow(Application.loadedLevelName != "MainMenu");
    }

    private void SaveGame()
    {
        MapManager.instance.Quicksave();
    }

    public void ShowGameSavedFloater()
    {
        FloatSomeText("Game Saved!");
    }

    public void FloatSomeText(string text)
    {
        this.FloatSomeText(text, Color.white);
    }

    /// <summary>
    /// The HUDText floater is created under Anchor_Center on first use and reused after that.
    /// </summary>
    public void FloatSomeText(string text, Color color)
    {
        if (RandomText == null)
        {
            var anchor = GameObject.Find("Anchor_Center").GetComponent<UIAnchor>();
            RandomText = NGUITools.AddChild(anchor.gameObject, Resources.Load("UI/RandomText") as GameObject).GetComponent<HUDText>();
        }

        RandomText.Add(text, color, 1.0f);
    }

    private void LoadGame()
    {
        MapManager.instance.Quickload();
    }

    /// <summary>
    /// Repaints only when dirty, then always polls hotkeys. The repaint runs in this order:
    /// selection panels, next and previous buttons, end-turn and menu visibility, spell tray, then
    /// hero slot icons.
    /// </summary>
    public void Tick()
    {
        if (this.IsDirty)
        {
            // Reset before UpdateSpellTray runs, so the value written back to IsDirty is that
            // pass's result alone.
            _oneMoreTick = false;
            this.UpdateSelectionBoxes();
            if (_nextButton != null)
            {
                _nextButton.enabled = this.NextButtonEnabled;
            }

            if (_prevButton != null)
            {
                _prevButton.enabled = this.PreviousButtonEnabled;
            }

            // ContextButtonEnabled shows or hides the end-turn and menu containers together.
            this.EndTurnButtonContainer.SetActiveRecursively(ContextButtonEnabled);
            this.MenuButtonContainer.SetActiveRecursively(ContextButtonEnabled);

            _oneMoreTick = _oneMoreTick || this.UpdateSpellTray();

            if (Model.FriendlySelection as Hero != null)
            {
                var hero = Model.FriendlySelection as Hero;
                this.HeroSpellContainer.SetActiveRecursively(true);

                for (int i = 0; i < 2; i++)
                {
                    Spell spell = null;
                    // Each check below logs and skips a slot it cannot fill, and that slot keeps
                    // whatever visibility it already had.
                    if (i < hero.Spells.Count)
                    {
                        spell = hero.Spells[i];
                        if (spell == null)
                        {
                            Logger.LogFormattedMessage(Logger.LogType.Error,
                                "MapModeHudView.Tick() null spell found on {0} in position {1}", hero.Name, i);
                        }
                        else if (HeroSpellButtonBGs[i] == null)
                        {
                            Logger.LogFormattedMessage(Logger.LogType.Error,
                                "MapModeHudView.Tick() null spell button background in position {0}", i);
                        }
                        else if (spell.HeroIconImages == null)
                        {
                            Logger.LogFormattedMessage(Logger.LogType.Error,
                                "MapModeHudView.Tick() null icon image for hero spell {0}", spell.Name);
                        }
                        else if (spell.HeroIconImages[spell.LevelKnown - 1] == null)
                        {
                            Logger.LogFormattedMessage(Logger.LogType.Error,
                                "MapModeHudView.Tick() no icon for hero {0} spell number {1}",
                                hero.Name, spell.LevelKnown - 1);
                        }
                        else
                        {
                            // Icons are picked by level: a spell with LevelKnown 2 reads element 1
                            // of HeroIconImages.
                            this.HeroSpellButtonBGs[i].spriteName = spell.HeroIconImages[spell.LevelKnown - 1];
                            this.HeroSpellButtons[i].gameObject.SetActiveRecursively(true);
                        }
                    }
                    else
                    {
                        this.HeroSpellButtons[i].gameObject.SetActiveRecursively(false);
                    }
                }
            }
            else
            {
                this.HeroSpellContainer.SetActiveRecursively(false);
            }

            // The view stays dirty only if UpdateSpellTray reported a flip.
            this.IsDirty = _oneMoreTick;
        }

        this.PollKeys();
    }

    /// <summary>
    /// using this delegate for determining when input is allowed should obviate the need
    /// for the isAllowed,isDialoging,isPaused,etc
    /// </summary>
    public Func<GameObject, bool> GlobalInteractionValidator { get; set; }
    /// <summary>
    /// When this is false, PollKeys handles only the PauseMenu button. The constructor sets it to
    /// true at its very end.
    /// </summary>
    public bool AreHotkeysOtherThanEscapeAllowed { get; set; }


    private void PollKeys()
    {
        // The validator is called with a null GameObject. If it rejects interaction, no key is
        // handled at all, including PauseMenu.
        if (GlobalInteractionValidator != null && GlobalInteractionValidator(null) == false)
        {
            return;
        }

        if (AreHotkeysOtherThanEscapeAllowed)
        {
            // Pressed buttons are gathered into a list before any handler runs. Every button
            // pressed this frame fires, in the dictionary's enumeration order.
            _buttonDownHandlers
                .Where(handler => Input.GetButtonDown(handler.Key))
                .ToList()
                .ForEach(handler => { handler.Value(); });
        }
        else
        {
            if (Input.GetButtonDown("PauseMenu"))
            {
                _buttonDownHandlers["PauseMenu"]();
            }
        }
    }

    public void DisplayTurnIndicator(Constants.FactionType faction)
    {
        // Any faction other than Highborn shows the Decay sprites.
        _turnIndicatorFactionSprite.spriteName = faction == Constants.FactionType.Highborn ? TurnIndicatorSpriteHighborn : TurnIndicatorSpriteDecay;
        _turnIndicatorTextSprite.spriteName = faction == Constants.FactionType.Highborn ? TurnIndicatorTextSpriteHighborn : TurnIndicatorTextSpriteDecay;
        // Resizes the text sprite to its source pixel size after the sprite name changes.
        _turnIndicatorTextSprite.MakePixelPerfect();
        _turnIndicatorPanel.SetActiveRecursively(true);
    }

    public void HideTurnIndicator()
    {
        _turnIndicatorPanel.SetActiveRecursively(false);
    }

    private MissionEndWindow _missionEndWindow;

    public void ShowMissionEndWindow(Constants.FactionType faction, Action restartAction, Action quitAction, Action loadAction, Action continueAction)
    {
        // Pauses the map and sets IsShowingChatDialog before creating the window.
        // HideMissionEndWindow neither unpauses nor clears that flag, and it needs this method to
        // have run first.
        MapManager.instance.Pause();
        MapManager.instance.IsShowingChatDialog = true;
        _missionEndWindow = new MissionEndWindow(faction, restartAction, quitAction, loadAction, continueAction);
    }

    public void HideMissionEndWindow()
    {
        _missionEndWindow.Destroy();
        _missionEndWindow = null;
    }

    public void ShowSpellPopup(Spell spell)
    {
        SpellWindow.DisplaySpellPopup(spell);
    }

    public void ShowAttackRange(Actor actor)
    {
        if (actor == null)
        {
            return;
        }

        // Coroutines run on MapManager.instance because this view is not a MonoBehaviour. The
        // attack highlights are added to the current MovementRangeSprites without clearing it
        // first.
        MapManager.instance.StartCoroutine(this._ShowAttackRange(actor));
    }

    public void ShowSupportRange(PointOfInterest structure)
    {
        if (structure == null)
        {
            return;
        }

        MapManager.instance.StartCoroutine(this._ShowSupportRange(structure));
    }

    public Action RangeSpritesCleared { get; set; }

    /// <summary>
    /// Runs the RangeSpritesCleared callback first, then destroys every highlight the range
    /// coroutines have made so far.
    /// </summary>
    public void ClearRangeSprites()
    {
        if (this.RangeSpritesCleared != null)
        {
            this.RangeSpritesCleared();
        }

        foreach (var move in MovementRangeSprites)
        {
            UnityEngine.Object.Destroy(move);
        }

        // The list is replaced rather than cleared. Each range coroutine keeps the list it started
        // with and stops once this field points elsewhere, so this line also cancels any highlight
        // still being built.
        MovementRangeSprites = new List<GameObject>();
    }

    public void ShowGridDebugSquares()
    {
        MapManager.instance.StartCoroutine(this.ShowGridDebugSquaresCoroutine());
    }

    /// <summary>
    /// Adds one debug square and one coordinate label for each map cell, yielding a frame after
    /// every fourth cell. Example: 100 cells take 25 frames after the first wait.
    /// </summary>
    private IEnumerator ShowGridDebugSquaresCoroutine()
    {
        var moveSquarePrefab = Resources.Load("Sprites/MoveSquare") as GameObject;
        var coordsPrefab = Resources.Load("UI/Misc/GridSquareCoordinates") as GameObject;

        // save away a reference for comparison at the end of this animation
        var debugSprites = GridDebugSquares;

        yield return new WaitForEndOfFrame();

        int counter = 0;
        foreach (var cell in Map.instance.Cells)
        {
            // Stops only when GridDebugSquares has been replaced by another list.
            if (debugSprites != GridDebugSquares)
            {
                yield break;
            }

            var sprite = (GameObject)GameObject.Instantiate(moveSquarePrefab);
            var tempVector = cell._worldPosition;
            tempVector.y = 0.1f;
            sprite.transform.position = tempVector;
            // Colour is looked up in Map.TerrainColors by the integer value of the terrain type.
            // Impassible cells override it with red.
            Color color = Map.TerrainColors[(int)cell._terrainType];
            if (cell._terrainType == Map.TerrainType.Impassible)
            {
                color = Color.red;
            }

            sprite.renderer.material.SetColor("_TintColor", color);
            this.GridDebugSquares.Add(sprite);

            // The container is looked up by name again for every cell.
            var HudDebugCrapContainer = GameObject.Find("HudDebugCrapContainer");
            var label = NGUITools.AddChild(HudDebugCrapContainer, coordsPrefab);
            var theText = label.GetComponentInChildren<UILabel>();
            // The label follows its square on screen, without scaling by depth.
            var follower = label.AddComponent<UIFollowTargetExt>();
            follower.target = sprite.gameObject.transform;
            follower.ScaleWithZ = false;

            this.GridDebugCoords.Add(label);

            theText.text = string.Format("({0}, {1})", cell.x, cell.y);

            if (++counter % 4 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    public void HideGridDebugSquares()
    {
        foreach (var debugSquare in GridDebugSquares)
        {
            GameObject.Destroy(debugSquare);
        }

        foreach (var coordSquare in GridDebugCoords)
        {
            GameObject.Destroy(coordSquare);
        }

        this.GridDebugSquares.Clear();
        this.GridDebugCoords.Clear();
    }

    public void ShowMoveRange(Actor actor, Constants.FactionType currentFaction)
    {
        // Cleared here so old highlights vanish at once. The coroutine clears again, and its list
        // replacement stops any earlier range coroutine still running.
        this.ClearRangeSprites();

        if (actor == null)
        {
            return;
        }

        MapManager.instance.StartCoroutine(this._ShowMoveRange(actor, currentFaction));
    }

    private IEnumerator _ShowMoveRange(Actor actor, Constants.FactionType currentFaction)
    {
        this.ClearRangeSprites();

        // Units of the faction whose turn it is show what they can still reach this turn; other
        // units show a full turn. Example: with a movement rate of 5 and 2 points left, the reach
        // is 2 for the current faction and 5 otherwise.
        var highlightCells = Map.instance.pathfinder.FloodOutwards(actor.Controller,
            actor.CellPosition,
            actor.FactionType == currentFaction?actor.MovementPointsRemaining:actor.MovementRate);
        var rangeSpritePrefab = Resources.Load("Sprites/MoveSquare") as GameObject;

        // save away a reference for comparison at the end of this animation
        var moveSprites = this.MovementRangeSprites;

        yield return new WaitForEndOfFrame();

        int counter = 0;
        foreach (var cell in highlightCells)
        {
            // The break only ends the loop early; sprites already placed stay in the old list,
            // which ClearRangeSprites has already emptied of live objects.
            if (moveSprites != MovementRangeSprites)
            {
                break; // send to epilogue
            }

            var sprite = (GameObject)GameObject.Instantiate(rangeSpritePrefab);
            sprite.transform.position = cell._worldPosition + Vector3.up * 0.15f;

            // Units of another faction get a translucent reddish tint. Flying units ignore terrain
            // and use TerrainColors[1]. All other units use their cell's terrain colour.
            if (actor.FactionType != currentFaction)
            {
                sprite.renderer.material.SetColor(
                    "_TintColor", new Color(0.8f, 0.33f, 0.33f, 0.5f));
            }
            else if (actor.MovementType == Constants.MovementType.Flying)
            {
                sprite.renderer.material.SetColor(
                    "_TintColor", Map.TerrainColors[1]);
            }
            else
            {
                sprite.renderer.material.SetColor(
                    "_TintColor", Map.TerrainColors[(int)cell._terrainType]);
            }

            this.MovementRangeSprites.Add(sprite);

            if (++counter % 4 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    private IEnumerator _ShowAttackRange(Actor actor)
    {
        // First flood: cells between MinAttackRange and MaxAttackRange steps away that the
        // IsCellInteresting subscriber accepts.
        var highlightCells = Map.instance.pathfinder.FloodOutwards(actor.CellPosition,
            actor.MinAttackRange, actor.MaxAttackRange,
            this.AttackRange_CanPassThrough, this.AttackRange_CellIsInteresting, this.SupportRange_NodeCost);

        // The second flood adds Port cells within one step of the actor.
        highlightCells.AddRange(Map
            .instance
            .pathfinder
            .FloodOutwards(actor.CellPosition,
                0, 1,
                this.AttackRange_CanPassThrough,
                this.AttackRange_CellIsPort,
                this.SupportRange_NodeCost));
        var targetPrefab = Resources.Load("Sprites/TargetCircle") as GameObject;

        // save away a reference for comparison at the end of this animation
        var moveSprites = MovementRangeSprites;

        yield return new WaitForEndOfFrame();

        int counter = 0;
        foreach (var cell in highlightCells)
        {
            if (moveSprites != MovementRangeSprites)
            {
                break; // send to epilogue
            }

            var sprite = (GameObject)GameObject.Instantiate(targetPrefab);
            // Blue marks cells whose actor the handler calls friendly, and Port cells. Every other
            // cell is red.
            if (ActorFriendlinessHandler(cell.Actor) == true
                || (cell.POI != null && cell.POI.Type == Constants.PoiType.Port))
            {
                sprite.renderer.material.SetColor("_TintColor", Color.blue);
            }
            else
            {
                sprite.renderer.material.SetColor("_TintColor", Color.red);
            }

            sprite.transform.position = cell._worldPosition + Vector3.up * 0.15f;
            this.MovementRangeSprites.Add(sprite);

            if (++counter % 4 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    private IEnumerator _ShowSupportRange(PointOfInterest poi)
    {
        var supportRange = 0;
        // Reach is 1 for a Firespout, SupportRange for other Structures, and 0 for anything else.
        if (poi.Type == Constants.PoiType.Firespout)
        {
            supportRange = 1;
        }
        else if (poi is Structure)
        {
            supportRange = (poi as Structure).SupportRange;
        }

        var highlightCells = Map.instance.pathfinder.FloodOutwards(poi.CellPosition,
            1, supportRange,
            this.SupportRange_CanPassThrough, this.SupportRange_CanLandOn, this.SupportRange_NodeCost);
        var targetPrefab = Resources.Load("Sprites/SupportSquare") as GameObject;
        // Default tint for factions other than Decay and Highborn. All three faction tints get
        // half alpha, and then a Firespout replaces its tint with its own colour and alpha.
        var color = new Color(0.3f, 0.3f, 0.15f);
        if (poi.FactionType == Constants.FactionType.Decay)
        {
            color = Color.red;
        }
        else if (poi.FactionType == Constants.FactionType.Highborn)
        {
            color = Color.blue;
        }

        color.a = 0.5f;

        // firespout has its own aura color
        if (poi.Type == Constants.PoiType.Firespout)
        {
            color = new Color(1f, 0.609375f, 0.23828125f, 0.6484375f);
        }

        // save away a reference for comparison at the end of this animation
        var moveSprites = MovementRangeSprites;

        yield return new WaitForEndOfFrame();

        int counter = 0;
        foreach (var cell in highlightCells)
        {
            if (moveSprites != MovementRangeSprites)
            {
                break; // send to epilogue
            }

            var sprite = (GameObject)GameObject.Instantiate(targetPrefab);
            sprite.renderer.material.SetColor("_TintColor", color);
            sprite.transform.position = cell._worldPosition + Vector3.up * 0.15f;
            this.MovementRangeSprites.Add(sprite);

            if (++counter % 4 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    private bool AttackRange_CellIsPort(Map.Cell cell)
    {
        // Target filter for the port pass of the attack flood.
        return cell.POI != null && cell.POI is Port;
    }

    private bool AttackRange_CellIsInteresting(Map.Cell cell)
    {
        if (this.IsCellInteresting != null)
        {
            // Defers to the IsCellInteresting subscriber when there is one.
            return this.IsCellInteresting(cell);
        }

        return false;
    }

    private bool AttackRange_CanPassThrough(Map.Cell cell)
    {
        // Every flood treats each cell as passable at a cost of 1, so ranges count plain steps.
        return true;
    }

    private bool SupportRange_CanLandOn(Map.Cell cell)
    {
        return true;
    }

    private bool SupportRange_CanPassThrough(Map.Cell cell)
    {
        return true;
    }

    private int SupportRange_NodeCost(Map.Cell cell)
    {
        return 1;
    }

    /// <summary>
    /// Pushes each forest's current value from the model to the TreeSwitcher components the
    /// constructor added. Forests with no scene object are skipped.
    /// </summary>
    public void SetForestFades()
    {
        foreach (var forest in Model.Forests)
        {
            var sName = "Forest_" + forest.Key;
            var sGO = GameObject.Find(sName);

            if (sGO == null)
            {
                continue;
            }

            var trees = sGO.GetComponentsInChildren<TreeSwitcher>();

            foreach (var tree in trees)
            {
                tree.Switch(forest.Value);
            }
        }
    }

    /// <summary>
    /// Spawns a short-lived banner under HudRoot that names the caster and the spell. The banner
    /// slides from below the bottom-centre anchor to above it. After 2.75 seconds the tween is
    /// toggled, and 2.75 seconds after that the banner is destroyed.
    /// </summary>
    public void ShowCastedSpellInfo(Spell spell, bool isFriendlyFaction)
    {
        GameObject change = null;
        GameObject skip = null;
        UISprite casterPortraitRenderer = null;
        UISprite spellIconRenderer = null;

        var casterPortraitSpriteName = spell.Caster.HUDPortraitSpriteName;

        var anchor = GameObject.Find("Anchor_BottomCenter").GetComponent<UIAnchor>();
        var CastedSpellPanel = NGUITools.AddChild(HudRoot, CastedSpellPanelPrefab);

        var initialXOffset = -10;
        var initialYOffset = -200;
        var finalYOffset = 200;

        // With a second spell row, the end point rises by 60, so y 200 becomes 260 relative to the
        // anchor.
        if (FactionModel.POISpells.Keys.Count > HudSpellRowSize)
        {
            finalYOffset += (int)castedSpellPanelOffset;
        }

        var castpan_start = anchor.transform.localPosition;
        castpan_start += new Vector3(initialXOffset, initialYOffset);

        var castpan_end = anchor.transform.localPosition;
        castpan_end += new Vector3(initialXOffset, finalYOffset);

        CastedSpellPanel.transform.localPosition = castpan_start;
        var CSPTweenPos = CastedSpellPanel.GetComponent<TweenPosition>();
        CSPTweenPos.from = castpan_start;
        CSPTweenPos.to = castpan_end;

        CastedSpellPanel.SetActiveRecursively(true);

        var verb = spell.IsHeroSpell ? "cast" : "invoke";
        // Adds a third-person s unless the caster's name already ends in s. Example: a hero spell
        // by Archer reads "Archer casts", and one by Knights reads "Knights cast".
        if (!spell.Caster.Name.EndsWith("s"))
        {
            verb = verb + "s";
        }

        // Combat support spells always read "fires", overriding the verb chosen above.
        if (spell.Type == SpellType.CombatSupportArrows
            || spell.Type == SpellType.CombatSupportFireballs
            || spell.Type == SpellType.CombatSupportLightning
            || spell.Type == SpellType.CombatSupportSiegeTower)
        {
            verb = "fires";
        }

        CastedSpellPanel.GetComponentsInChildren<UILabel>().FirstOrDefault(l => l.name == "CasterLabel").text =
            string.Format("{0} {1}", spell.Caster.Name, verb);
        CastedSpellPanel.GetComponentsInChildren<UILabel>().FirstOrDefault(l => l.name == "SpellLabel").text =
            string.Format("{0}", spell.Name);

        // Only one of the two sub-trees is shown. The enemy side uses the caster's enemy portrait
        // when one is set.
        if (isFriendlyFaction)
        {
            change = Utility.FindChildObject(CastedSpellPanel, "FriendlyStuff");
            skip = Utility.FindChildObject(CastedSpellPanel, "EnemyStuff");
        }
        else
        {
            skip = Utility.FindChildObject(CastedSpellPanel, "FriendlyStuff");
            change = Utility.FindChildObject(CastedSpellPanel, "EnemyStuff");

            if (string.IsNullOrEmpty(spell.Caster.HUDPortraitSpriteNameEnemy) == false)
            {
                casterPortraitSpriteName = spell.Caster.HUDPortraitSpriteNameEnemy;
            }
        }

        skip.SetActiveRecursively(false);
        change.SetActiveRecursively(true);

        casterPortraitRenderer = change.GetComponentsInChildren<UISprite>().FirstOrDefault(s => s.name == "CasterPortrait");
        spellIconRenderer = change.GetComponentsInChildren<UISprite>().FirstOrDefault(s => s.name == "SpellIcon");

        casterPortraitRenderer.spriteName = casterPortraitSpriteName;
        spellIconRenderer.spriteName = spell.IconImage;

        var panelPosition = CastedSpellPanel.transform.localPosition;
        // Raises the banner's current position by the same 60 units when the tray has two rows.
        // The tween's from and to values were already set above.
        if (FactionModel.POISpells.Keys.Count > HudSpellRowSize)
        {
            panelPosition.y += castedSpellPanelOffset;
        }

        CastedSpellPanel.transform.localPosition = new Vector3(panelPosition.x, panelPosition.y, panelPosition.z);
        // Nested delays: the toggle runs at 2.75 seconds and the destroy at 5.5 seconds after the
        // call.
        DelayedTrigger.Execute(2.75f, () =>
        {
            CSPTweenPos.Toggle();
            DelayedTrigger.Execute(2.75f, () =>
            {
                GameObject.Destroy(CastedSpellPanel);
            });
        });
    }
    #endregion

    #region firing mah lazer

    #region Unit Health Mapping

    #region Enemy Well-Wicker Unit Health Mapping

    #region enemy Slenderman Health Mapping

    private string EnemyMonolithSpellIconTooltip { get; set; }

    private Structure LastSelectedEnemyStructure { get; set; }

    /// <summary>
    /// Hides the previously selected enemy structure's world health bar. For a Monolith it shows
    /// the spell icon and builds the tooltip. It shows the new structure's bar, in the neutral
    /// colour for Neutral structures. Finally it moves the Captured subscription from the old
    /// structure to the new one.
    /// </summary>
    private void OnEnemySelectionChanged(MapEntity selection)
    {
        // A null selection, as passed by OnStructureCaptured, clears LastSelection and hides the
        // Monolith icon.
        LastSelection = selection;
        var selectedStructure = selection as Structure;
        var oldInterestingPlace = LastSelectedEnemyStructure;

        #region cache away the old selection's status
        if (oldInterestingPlace != null && oldInterestingPlace.Defenders != null)
        {
            this.ManipulateStructureHealthbar(oldInterestingPlace, Constants.EnemyHealthBarColor, false);
        }

        #endregion

        #region setting relevant information
        if (selectedStructure != null)
        {
            if (selectedStructure is Monolith)
            {
                var spell = (selectedStructure as Monolith).Spell;
                this.EnemyMonolithSpellIcon.SetActiveRecursively(true);
                var myIcon = this.EnemyMonolithSpellIcon.GetComponent<UISprite>();
                myIcon.spriteName = string.Format("{0}", spell.IconImage);

                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("{0}\n\n", spell.Name));
                sb.Append(string.Format("{0}\n\n", spell.Description));
                sb.Append(string.Format("Cooldown: {0}", spell.CooldownTime));

                this.EnemyMonolithSpellIconTooltip = sb.ToString();
            }
            else
            {
                this.EnemyMonolithSpellIconTooltip = string.Empty;
                this.EnemyMonolithSpellIcon.gameObject.SetActiveRecursively(false);
            }

            // A health bar is shown only for structures that have a Defenders object.
            if (selectedStructure.Defenders != null)
            {
                var barColor = Constants.EnemyHealthBarColor;
                if (selection.FactionType == Constants.FactionType.Neutral)
                {
                    barColor = Constants.NeutralHealthBarColor;
                }

                this.ManipulateStructureHealthbar((Structure)selection, barColor, true);
            }
        }
        else
        {
            this.EnemyMonolithSpellIcon.gameObject.SetActiveRecursively(false);
        }
        #endregion

        #region Caching
        // The old structure stops reporting captures once it is no longer the cached enemy
        // selection.
        if (oldInterestingPlace != null)
        {
            oldInterestingPlace.Captured -= OnStructureCaptured;
        }

        if (selectedStructure != null)
        {
            selectedStructure.Captured += OnStructureCaptured;
        }

        LastSelectedEnemyStructure = selectedStructure;

        if (LastSelectedEnemyStructure != null)
        {
            LastSelectedEnemyStructure.Captured += OnStructureCaptured;
        }
        #endregion
    }

    #endregion

    #region friendly Convictorium Health Mapping

    private string FriendlyMonolithSpellIconTooltip { get; set; }

    private Structure LastSelectedFriendlyStructure { get; set; }

    /// <summary>
    /// Mirrors OnEnemySelectionChanged for the friendly side, always using the friendly bar colour.
    /// </summary>
    private void OnFriendlySelectionChanged(MapEntity selection)
    {
        LastSelection = selection;
        var selectedStructure = selection as Structure;
        var oldInterestingPlace = LastSelectedFriendlyStructure;

        #region cache away the old selection's status
        if (oldInterestingPlace != null && oldInterestingPlace.Defenders != null)
        {
            this.ManipulateStructureHealthbar(oldInterestingPlace, Constants.FriendlyHealthBarColor, false);
        }
        #endregion

        #region setting relevant information
        if (selectedStructure != null)
        {
            if (selectedStructure is Monolith)
            {
                var spell = (selectedStructure as Monolith).Spell;
                this.FriendlyMonolithSpellIcon.SetActiveRecursively(true);
                var myIcon = this.FriendlyMonolithSpellIcon.GetComponent<UISprite>();
                myIcon.spriteName = string.Format("{0}", spell.IconImage);

                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("{0}\n\n", spell.Name));
                sb.Append(string.Format("{0}\n\n", spell.Description));
                sb.Append(string.Format("Cooldown: {0}", spell.CooldownTime));

                this.FriendlyMonolithSpellIconTooltip = sb.ToString();
            }
            else
            {
                this.FriendlyMonolithSpellIconTooltip = string.Empty;
                this.FriendlyMonolithSpellIcon.gameObject.SetActiveRecursively(false);
            }

            if (selectedStructure.Defenders != null)
            {
                this.ManipulateStructureHealthbar(
                    (Structure)selection, Constants.FriendlyHealthBarColor, true);
            }
        }
        else
        {
            this.FriendlyMonolithSpellIcon.gameObject.SetActiveRecursively(false);
        }
        #endregion

        #region Caching
        if (oldInterestingPlace != null)
        {
            oldInterestingPlace.Captured -= OnStructureCaptured;
        }

        if (selectedStructure != null)
        {
            selectedStructure.Captured += OnStructureCaptured;
        }

        LastSelectedFriendlyStructure = selectedStructure;

        if (LastSelectedFriendlyStructure != null)
        {
            LastSelectedFriendlyStructure.Captured += OnStructureCaptured;
        }
        #endregion
    }

    #endregion

    /// <summary>
    /// Creates the defenders' world-space health bar the first time it is shown and sets its colour
    /// only then, so later calls with another colour keep the first one. Turning the bar on
    /// requires a non-null Defenders. Turning it off tolerates a null Defenders or bar and only
    /// hides the bar.
    /// </summary>
    private void ManipulateStructureHealthbar(Structure structure, Color color, bool turnOn)
    {
        if (turnOn)
        {
            if (structure.Defenders.HealthBar == null)
            {
                structure.Defenders.HealthBar = UnitHealthBar.AddUnitHealthBar(structure.GameObject);
                structure.Defenders.HealthBar.HealthForeground.color = color;
            }

            structure.Defenders.HealthBar.HasAction = false;
            structure.Defenders.HealthBar.LogicallyVisible = true;
            // The bar value is the defenders' hit points divided by their maximum.
            structure.Defenders.HealthBar.Value =
                structure.Defenders.Hitpoints / structure.Defenders.MaxHitpoints;
        }
        else
        {
            if (structure.Defenders != null && structure.Defenders.HealthBar != null)
            {
                structure.Defenders.HealthBar.LogicallyVisible = false;
            }
        }
    }

    /// <summary>
    /// After the flag step, removes the captured structure from both cached selections by running
    /// the selection handlers with null. Then it clears the model's selections if either still
    /// points at that structure.
    /// </summary>
    private void OnStructureCaptured(Structure structure, Constants.FactionType loser, Constants.FactionType taker)
    {
        // for now, since there are no decay-side control points... 
        if (didYouKnowThisGetsCalledTwiceForReallyNoReadilyApparentReasonSoThisTogglingFlagOnlyLetsItHappenOnce)
        {
            // A call that finds the flag set only resets it. The other calls refresh the friendly
            // actor's move range during the Highborn turn and then set the flag.
            didYouKnowThisGetsCalledTwiceForReallyNoReadilyApparentReasonSoThisTogglingFlagOnlyLetsItHappenOnce = false;
        }
        else
        {
            if (MapManager.instance.CurrentFaction.FactionType == Constants.FactionType.Highborn
                && (this.Model.FriendlySelection as Actor) != null)
            {
                this.ShowMoveRange(this.Model.FriendlySelection as Actor, Constants.FactionType.Highborn);
            }

            didYouKnowThisGetsCalledTwiceForReallyNoReadilyApparentReasonSoThisTogglingFlagOnlyLetsItHappenOnce = true;
        }

        // Structures are compared by reference with the cached and model selections.
        if (this.LastSelectedEnemyStructure == structure)
        {
            this.OnEnemySelectionChanged(null);
        }

        if (this.LastSelectedFriendlyStructure == structure)
        {
            this.OnFriendlySelectionChanged(null);
        }

        if (this.Model.EnemySelection == structure)
        {
            this.Model.EnemySelection = null;
        }

        if (this.Model.FriendlySelection == structure)
        {
            this.Model.FriendlySelection = null;
        }
    }
    #endregion

    #region Actor

    /// <summary>
    /// Starting combat, attacking, being attacked, moving and casting all lead to the same
    /// auto-select check. NoLongerThoughtAbout leads to the deselect check.
    /// </summary>
    private void OnActorAdded(Actor actor)
    {
        actor.InitiatedCombat += this.ActorMightNeedSelection;
        actor.Attacking += this.ActorMightNeedSelection;
        actor.Attacked += this.ActorMightNeedSelection;
        actor.MoveStarted += this.ActorMightNeedSelection;
        actor.CastingSpell += this.ActorMightNeedSelection;
        actor.NoLongerThoughtAbout += this.ActorMightNeedDeselection;
    }

    /// <summary>
    /// Adapter for the events that also pass a spell; the spell is ignored.
    /// </summary>
    private void ActorMightNeedSelection(Actor actor, Spell spell)
    {
        this.ActorMightNeedSelection(actor);
    }

    /// <summary>
    /// Only Decay actors are auto-selected as the enemy selection. The old selection is cleared
    /// first, and the actor is selected only if visible, so an invisible Decay actor leaves the
    /// enemy panel empty.
    /// </summary>
    private void ActorMightNeedSelection(Actor actor)
    {
        if (this.Model.EnemySelection as Actor == actor)
        {
            return;
        }

        if (actor.FactionType == Constants.FactionType.Decay
            && actor != this.Model.EnemySelection)
        {
            this.Model.EnemySelection = null;
            if (actor.IsVisible)
            {
                actor.OnSelected();
                this.Model.EnemySelection = actor;
            }
        }
    }

    private void ActorMightNeedDeselection(Actor actor)
    {
        // Only the Decay actor that is currently the enemy selection gets deselected; other actors
        // are ignored.
        if (actor.FactionType == Constants.FactionType.Decay
         && this.Model.EnemySelection == actor)
        {
            actor.OnDeselected();
            this.Model.EnemySelection = null;
        }
    }

    #endregion

    #endregion
    #endregion
}
