/*
 * Drives the load/save window. A static entry point creates or reactivates the window prefab and
 * pauses the map. Start then builds one SaveItem per file reported by JSSerializationManager, adds
 * an optional "New Save" placeholder, sorts them by date and creates a grid row for each. Clicking
 * a row sets SelectedItem, which moves the selection highlight and decides which of the save, load
 * and delete buttons are enabled; those buttons save through MapManager, load through
 * LoadingScene, or delete the file after a yes/no message box. Static fields hold the window, the
 * registered callbacks, the placeholder flag and the pending file name, so every instance shares
 * them and they survive scene loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

using Bridaro.Common;

public class LoadSave : MonoBehaviour
{
    /// <summary>
    /// Callbacks set by RegisterHandlers and cleared by ClearHandlers: LoadAction runs after a load
    /// is requested, CancelAction after the close button, and SaveAction after a scene is saved.
    /// Each is checked for null before it is invoked.
    /// </summary>
    private static Action LoadAction;
    private static Action CancelAction;
    private static Action SaveAction;

    /// <summary>
    /// The open window, kept statically so ShowLoadSaveWindow can reuse it and the static Destroy
    /// can remove it; Start also points it at the object it runs on.
    /// </summary>
    private static GameObject _window;
    private LoadSave.SaveItem _selectedItem;
    private GameObject _itemPrefab;
    [SerializeField] private UIGrid _itemGrid;
    [SerializeField] private UITiledSprite _itemGridForeground;
    [SerializeField] private UITiledSprite _itemGridBackground;
    [SerializeField] private UISprite _itemHoverHighlight;
    [SerializeField] private UISprite _itemSelectHighlight;
    [SerializeField] private GameObject _saveButton;
    [SerializeField] private GameObject _loadButton;
    [SerializeField] private GameObject _deleteButton;
    [SerializeField] private UIPanel _UIPanel;
    [SerializeField] private UIDraggablePanel _UIDraggablePanel;
    /// <summary>
    /// Starts true so the first Update sizes the grid backdrop; AddItem sets it again, and Update
    /// clears it after resizing.
    /// </summary>
    private bool _itemSizeChanged = true;
    /// <summary>
    /// Data for every row in display order, including the placeholder when one is shown; Update
    /// uses its count for the grid height.
    /// </summary>
    private List<SaveItem> _saveItems;

    /// <summary>
    /// Set by ShowLoadSaveWindow before the window starts; when false, no placeholder row is added
    /// and the save button starts disabled.
    /// </summary>
    private static bool _showDefaultSave = true;

    public LoadSave.SaveItem SelectedItem
    {
        get { return _selectedItem; }
        // Assigning a non-null item swaps the hover highlight for the selection highlight;
        // assigning null changes neither highlight, so callers hide the selection themselves.
        private set
        {
            _selectedItem = value;
            if (value != null)
            {
                // hide the hover fx
                _itemHoverHighlight.gameObject.SetActiveRecursively(false);
                _itemSelectHighlight.gameObject.SetActiveRecursively(true);
            }
        }
    }

    public GameObject SaveButton
    {
        get { return _saveButton; }
    }

    public GameObject LoadButton
    {
        get { return _loadButton; }
    }

    public GameObject DeleteButton
    {
        get { return _deleteButton; }
    }

    /// <summary>
    /// The camera the window is parented to and message boxes are shown on; Start looks it up by
    /// name.
    /// </summary>
    private GameObject Camera { get; set; }

    /// <summary>
    /// Static so the chosen file name outlives the scene change that LoadSaveGame starts.
    /// </summary>
    private static string _pendingItem = string.Empty;
    public static string PendingItem
    {
        get { return _pendingItem; }
        set { _pendingItem = value; }
    }

    private void Start()
    {
        _window = this.gameObject;
        _itemPrefab = Resources.Load("UI/Windows/LoadSaveWindowItem") as GameObject;

        Logger.LogFormattedMessage(Logger.LogType.Info, "Getting saved games from disk.");
        // Only the keys (file names) are used; the SaveItem constructor parses each one and throws
        // if the second dot-separated piece is not a number.
        Dictionary<string, System.DateTime> saves = JSSerializationManager.Instance.SaveGameFiles;

        _saveItems = new List<SaveItem>();

        foreach (KeyValuePair<string, System.DateTime> save in saves)
        {
            _saveItems.Add(new SaveItem(save.Key));
        }

        if (_saveItems.Count == 0)
            Debug.Log("No saved games found.");

        // The placeholder is added before sorting and before rows are created, so it gets a grid
        // row like any save.
        CreatePlaceholderItem();

        _saveItems.Sort(SortFiles);

        SetupItemGrid();
        SetupActionButtonGrid();

        _itemGrid.repositionNow = true;
        _itemGrid.Reposition();

        // Both highlights start hidden, undoing the one the placeholder's selection turned on; the
        // loop below shows the selection again on the placeholder row, whose position is known
        // only after Reposition.
        _itemHoverHighlight.gameObject.SetActiveRecursively(false);
        _itemSelectHighlight.gameObject.SetActiveRecursively(false);

        foreach (SaveItem item in _saveItems)
        {
            if (item.isDefaultSave == true)
            {
                _itemSelectHighlight.gameObject.SetActiveRecursively(true);
                _itemSelectHighlight.transform.position = item.gameObject.transform.position;

                // The placeholder is selected but has no file yet, so only saving stays possible.
                EnableButton(_loadButton, false);
                EnableButton(_deleteButton, false);
            }
        }

        //call destroy on clicking close button
        GameObject.Find("CloseButton").AddComponent<JSUIEventProxy>().Click += (GameObject obj) =>
        {
            // Closing goes through the static Destroy, which also resumes the map, before the
            // cancel callback runs.
            AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
            Destroy();

            //call this if we registered a close action
            if (CancelAction != null)
                CancelAction();

        };

        // HudCamera is tried first, then Camera; if neither exists the method stops here and the
        // window stays unparented.
        Camera = GameObject.Find("HudCamera");
        if (Camera == null)
        {
            Camera = GameObject.Find("Camera");
        }

        if (Camera == null)
        {
            Logger.LogMessage("Cannot find a camera to display a NGUIMessageBox.", Logger.LogType.Error);
            return;
        }

        // A freshly instantiated window has no parent, so it is attached to the camera with zero
        // local position and unit scale; a window that already has a parent keeps its place.
        if (_window.transform.parent == null)
        {
            _window.transform.parent = Camera.transform;
            _window.transform.localPosition = Vector3.zero;
            _window.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Adds an unsaved row for the current level, named after the next free number: saves named
    /// "New Save 2" and "Save 7" give "New Save 8". It has no file until OnSaveClick writes one.
    /// </summary>
    private void CreatePlaceholderItem ()
    {                
        if (_showDefaultSave == false)
        {
            EnableButton(SaveButton, false);
            return;            
        }

        // Computed before the placeholder is added, so the placeholder's own name does not count.
        int saveNumber = GetLastSaveNumber();

        SaveItem item = new SaveItem();
        item.levelName = Application.loadedLevelName;
        item.name = "New Save " + saveNumber;
        item.date = System.DateTime.Now.Ticks;
        item.isDefaultSave = true;

        _saveItems.Add(item);
        SelectedItem = item;

        _itemGrid.repositionNow = true;
        _itemGrid.Reposition();
    }

    private void SetupItemGrid()
    {
        foreach (SaveItem item in _saveItems)
        {
            Logger.LogMessage("Adding item " + item.name + " to grid.", Logger.LogType.Serialization);
            AddItem(item);
        }
    }

    /// <summary>
    /// Creates a row from the prefab under the grid, fills its labels from the item and wires
    /// hover, click and double-click; the item keeps a reference to its row so the highlight, save
    /// and delete code can reach it.
    /// </summary>
    private void AddItem(SaveItem item)
    {
        GameObject newItem = NGUITools.AddChild(_itemGrid.gameObject, _itemPrefab);

        // Here we're attaching the GameObject of the item to the data item
        // so that we can reference it later
        item.gameObject = newItem;

        if (item.isDefaultSave == true)
        {
            Utility.FindChildObject(newItem, "DescriptionLabel").GetComponent<UILabel>().text = this.GetSaveDisplayText(item);                    
        }
        else
        {
            Utility.FindChildObject(newItem, "DescriptionLabel").GetComponent<UILabel>().text = this.GetSaveDisplayText(item);                    
        }

        // The date field holds DateTime ticks, so it converts straight back to a date for the
        // label.
        Utility.FindChildObject(newItem, "DateLabel").GetComponent<UILabel>().text = new System.DateTime(item.date).ToString();

        newItem.name = item.name;


        JSUIEventProxy uiProxy = newItem.AddComponent<JSUIEventProxy>();

        // Only entering a row moves and shows the hover highlight; leaving does not hide it, but
        // selecting a row does.
        uiProxy.Hover += (GameObject obj, bool isOver) =>
        {
            if (isOver == true)
            {
                _itemHoverHighlight.gameObject.SetActiveRecursively(true);
                _itemHoverHighlight.transform.position = obj.transform.position;
            }
        };

        uiProxy.Click += (GameObject obj) =>
        {
            _itemHoverHighlight.gameObject.SetActiveRecursively(false);
            _itemSelectHighlight.transform.position = obj.transform.position;
            SelectedItem = item;

            // Overwriting is allowed only for saves of the level that is loaded now and not for
            // quick saves: a save named "Quick Save" gives a file name containing ".Quick Save",
            // so that row cannot be saved over.
            bool canSave = SelectedItem.levelName == Application.loadedLevelName && SelectedItem.Filename.Contains(".Quick Save") == false;

            EnableButton(_saveButton, canSave);
            // The placeholder has no file, so it can be neither loaded nor deleted.
            EnableButton(_loadButton, !SelectedItem.isDefaultSave);
            EnableButton(_deleteButton, !SelectedItem.isDefaultSave);

        };

        // A double-click acts like the load button, which saves instead when the placeholder is
        // selected.
        uiProxy.DoubleClick += OnLoadClick;

        _itemSizeChanged = true;
    }

    /// <summary>
    /// Hooks up the onClick events for the save, load and delete buttons at the bottom.
    /// </summary>
    private void SetupActionButtonGrid()
    {
        if (_saveButton)
        {
            // MouseUp calls OnSaveClick; the checks below only set the button's starting enabled
            // state.
            _saveButton.AddComponent<JSUIEventProxy>().MouseUp += this.OnSaveClick;

            #region Check to see if 'Save Game' button should be disabled or not
            //don't enable saving unless we're in a map
            if (MapManager.instance == null || MapManager.instance.Scene == null)
            {
                // Outside a map scene saving is disabled, except in OptionMenuDevScene.
                if (Application.loadedLevelName != "OptionMenuDevScene")
                    EnableButton(_saveButton, false);
            }

            #endregion
        }

        if (_loadButton)
        {
            _loadButton.AddComponent<JSUIEventProxy>().MouseUp += this.OnLoadClick;
            
        }

        if (_deleteButton)
        {
            // Both dialog actions capture mbox, which the delete button's handler fills in when it
            // shows the box, so each action can close the box it came from.
            NGUIMessageBox mbox = null;
            System.Action<GameObject> yesAction = (GameObject go) => 
            {
                AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
                string path = Constants.WriteablePath + "/" + SelectedItem.Filename;

                //remove it from the window
                SelectedItem.gameObject.transform.parent = null;
                // The row is unparented just above because Destroy takes effect only at the end of
                // the frame; otherwise the Reposition call right after would still lay out the row
                // being removed.
                Destroy(SelectedItem.gameObject);
                _itemGrid.Reposition();
                _itemGrid.repositionNow = true;

                // The path is the writable folder plus the file name rebuilt from the item's
                // fields.
                JSSerializationManager.Instance.Delete(path);

                // Nothing is selected any more, as when the window opens without a placeholder.
                SelectedItem = null;
                _itemSelectHighlight.gameObject.SetActiveRecursively(false);
                EnableButton(_loadButton, false);
                EnableButton(_deleteButton, false);

                mbox.Destroy();
                mbox = null;

            };
            System.Action<GameObject> noAction = (GameObject go) => 
            {
                AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
                mbox.Destroy();
                mbox = null;

            };


            _deleteButton.AddComponent<JSUIEventProxy>().MouseUp += (GameObject obj) =>
            {
                AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);

                // The selected item is read when the button is released; while nothing or only the
                // placeholder is selected the button is disabled, and its collider with it.
                string message = string.Format("Are you sure you want to delete save file \"{0}\"?", SelectedItem.name);

                //Yes/No buttons
                mbox = NGUIMessageBox.ShowMessageBox(Camera.GetComponent<UICamera>(), "Delete Save File", message, NGUIMessageBox.YesNoButtons, yesAction, noAction);

            };
        }
    }

    /// <summary>
    /// Stores the file to load in PendingItem, then switches scene. If a PersistentData object
    /// exists, it goes through LoadingScene, which reads LevelToLoad; otherwise it goes straight to
    /// the save's level. LoadAction runs after the switch is requested.
    /// </summary>
    private void LoadSaveGame(SaveItem item)
    {
        PendingItem = item.Filename;

        GameObject pData = GameObject.Find("PersistentData");
        PersistentData persistentData = null;

        if (pData != null)
        {
            persistentData = pData.GetComponent<PersistentData>();
            persistentData.LevelToLoad = item.levelName;
            Application.LoadLevel("LoadingScene");
        }
        else
        {
            Application.LoadLevel(item.levelName);
        }

        if (LoadAction != null)
            LoadAction();
    }

    /// <summary>
    /// Resumes the map unless the current level is MainMenu, matching the pause in
    /// ShowLoadSaveWindow, then destroys the window object; with no window open, only the resume
    /// happens.
    /// </summary>
    public static void Destroy()
    {
        if (Application.loadedLevelName != "MainMenu")
            MapManager.instance.Resume();
        if (_window != null)
        {
            Destroy(_window);
            _window = null;
        }
    }

    /// <summary>
    /// Stores the placeholder flag for the next Start, then creates the window from its prefab or
    /// reactivates the existing one. A reactivated window does not run Start again, so its rows
    /// stay as they were.
    /// </summary>
    public static void ShowLoadSaveWindow(bool showDefaultSave)
    {
        _showDefaultSave = showDefaultSave;

        Logger.LogFormattedMessage(Logger.LogType.Info, "Showing Load/Save window.");
        if (_window == null)
        {
            GameObject window = Resources.Load("UI/Windows/SaveLoadOptionsWindow") as GameObject;
            _window = Instantiate(window) as GameObject;
        }
        else
        {
            _window.SetActiveRecursively(true);
        }

        if (Application.loadedLevelName != "MainMenu")
            MapManager.instance.Pause();

    }

    /// <summary>
    /// Replaces all three callbacks at once; passing null for one of them clears it.
    /// </summary>
    public static void RegisterHandlers(System.Action loadAction, System.Action cancelAction, System.Action saveAction)
    {
        LoadAction = loadAction;
        CancelAction = cancelAction;
        SaveAction = saveAction;
    }

    /// <summary>
    /// Clears the static event handlers for this object.
    /// </summary>
    public static void ClearHandlers()
    {
        LoadAction = null;
        CancelAction = null;
        SaveAction = null;
    }

    private void Update()
    {
        if (_window.active == true)
        {          
            if (_itemSizeChanged == true)
            {
                Vector3 size = _itemGridBackground.transform.localScale;
                // Sizes the backdrop to fit the rows but never below the panel's clip height: a
                // cell height of 60 with 7 rows gives 60 * 7 + 20 = 440, which beats a clip height
                // of 300.
                float totalheightOfGrid = (_itemGrid.cellHeight * _saveItems.Count) + 20;
                size.y = Mathf.Max(_UIPanel.clipRange.w, totalheightOfGrid); // The grid is close to the length of 5.  But we have to change the height by the number of saved games to have the grids look the same
                _itemGridBackground.transform.localScale = size;
                _itemGridForeground.transform.localScale = size;

                _itemSizeChanged = false;
            }
        }
    }

    /// <summary>
    /// Data for one row; file-backed items are parsed from their file name, and
    /// CreatePlaceholderItem fills in the placeholder.
    /// </summary>
    public class SaveItem
    {
        public string levelName;
        public long date;
        public string name;
        public GameObject gameObject;
        public UISprite background;
        public bool isDefaultSave;

        public SaveItem()
        {
        }

        /// <summary>
        /// Parses "level.ticks.name.extension": "C01M02.637000.Save 3.ext" splits into four pieces,
        /// giving level "C01M02", date 637000 and name "Save 3", and the last piece is skipped.
        /// Path.GetFileName drops any folder in front of the level name, and a second piece that is
        /// missing or not numeric makes this throw.
        /// </summary>
        public SaveItem(string filename)
        {
            string[] splits = filename.Split(new char[] { '.' });
            levelName = Path.GetFileName(splits[0]);
            string datestring = splits[1];
            date = long.Parse(datestring);

            // The filename may contain '.' so we have to reparse the name
            for (int i = 2; i < splits.Length - 1; i++)
            {
                name += splits[i];
            }
        }

        /// <summary>
        /// Rebuilt from the fields on each read, so changing date or name changes the file it
        /// points to; the extension comes from Constants.
        /// </summary>
        public string Filename
        {
            get
            {
                return levelName + "." + date + "." + name + Constants.SaveGameFileExtension;
            }
        }
    }

    private string GetSaveDisplayText (LoadSave.SaveItem item)
    {   
        string sDisplayText;

        if (item == null)
        {
            string errorName = Application.loadedLevelName;
            int iChapter = Convert.ToInt16(errorName.Substring(1, 2));
            int iMission = Convert.ToInt16(errorName.Substring(errorName.IndexOf('M') + 1, 2));

            if (iChapter > 1)
            {
                sDisplayText = string.Format("Chapter {0}, Mission - {1} New Save{3}", iChapter, iMission, _saveItems.Count + 1);
            }
            else
            {
                sDisplayText = string.Format("Mission {0} - {1}{2}", iMission, _saveItems.Count + 1);
            }            
        }
        else
        {
            // The chapter is the two characters after the first one, and the mission the two after
            // the first 'M': "C02M05" gives "Chapter 2, Mission - 5 name", while a chapter of 1
            // gives "Mission 5 - name". Non-digits in those places make Convert throw.
            string itemLevel = item.levelName;
            int iChapter = Convert.ToInt16(itemLevel.Substring(1, 2));
            int iMission = Convert.ToInt16(itemLevel.Substring(itemLevel.IndexOf('M') + 1, 2));

            if (iChapter > 1)
            {
                sDisplayText = string.Format("Chapter {0}, Mission - {1} {2}", iChapter, iMission, item.name);
            }
            else
            {
                sDisplayText = string.Format("Mission {0} - {1}", iMission, item.name);
            }
        }

        return sDisplayText;
    }

    /// <summary>
    /// Disabling also turns off the BoxCollider so the button stops receiving clicks, and greys its
    /// child label; the object must carry a UIButton, a BoxCollider and a child UILabel.
    /// </summary>
    private void EnableButton (GameObject go, bool enabled)
    {
        UIButton uiButton = go.GetComponent<UIButton>();
        uiButton.isEnabled = enabled;

        BoxCollider collider = go.GetComponent<BoxCollider>();
        collider.enabled = enabled;

        UILabel label = go.GetComponentInChildren<UILabel>();
        if (enabled)
        {
            label.color = Color.white;
        }
        else
        {
            label.color = Color.gray;
        }
    }

    #region Helper methods
    /// <summary>
    /// Compares save dates: in the Unity editor earlier dates sort first, while on other platforms
    /// the two dates are swapped so the newest sorts first. The placeholder is dated when the
    /// window opens, so it lands after older saves in the editor and before them elsewhere.
    /// </summary>
    private static int SortFiles(SaveItem item1, SaveItem item2)
    {
        DateTime date1;
        DateTime date2;

        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            date1 = new System.DateTime(item1.date);
            date2 = new System.DateTime(item2.date);
        }
        else
        {
            date2 = new System.DateTime(item1.date);
            date1 = new System.DateTime(item2.date);
        }

        if (date1 > date2)
            return 1;
        else if (date1 < date2)
            return -1;
        else
            return 0;
    }

    private int GetLastSaveNumber()
    {
        if (_saveItems.Count > 0)
        {
            int lastSaveNumber = 0;
            foreach (SaveItem item in _saveItems)
            {
                // Keeps only the digits of each name, so "Save 12b4" becomes "124". A name with no
                // digits leaves an empty string; its FormatException, like an OverflowException
                // for too many digits, is caught and counts as 0.
                string name = Regex.Replace(item.name, "[^0-9]+", string.Empty);
                int saveNumber = 0;

                try
                {
                    saveNumber = System.Convert.ToInt32(name);
                }
                catch
                {
                    saveNumber = 0;
                }

                if (saveNumber > lastSaveNumber) { lastSaveNumber = saveNumber; }
            }

            // add one to the last save number
            return lastSaveNumber + 1;
        }
        else
        {
            return 1;
        }
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Shared by the load button and row double-clicks: the placeholder is saved instead of loaded,
    /// and with nothing selected only the sound plays.
    /// </summary>
    private void OnLoadClick(GameObject go)
    {
        AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
        if (SelectedItem != null && SelectedItem.isDefaultSave == true)
        {
            OnSaveClick(go);
        }
        else if (SelectedItem != null)
        {
            // Hide windows if not on load level scene because unpause will happen after new level is loaded.
            if (MapManager.instance == null || MapManager.instance.Scene == null)
            {
                Destroy();
            }
            LoadSaveGame(SelectedItem);
        }
    }

    /// <summary>
    /// Writes the placeholder straight away and overwrites an existing save only after a yes/no
    /// prompt; either path ends by destroying the window, which resumes the map outside MainMenu.
    /// </summary>
    private void OnSaveClick(GameObject gameObject)
    {
        NGUIMessageBox mbox = null;
        // Runs from the overwrite prompt: the old file is deleted before the scene is written,
        // then the window and the box are closed.
        System.Action<GameObject> yesAction = (GameObject go) =>
        {
            AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
            string modifiedSelectedItemFileName = SelectedItem.Filename.Replace("New ", string.Empty);
            string filename = Constants.WriteablePath + "/" + modifiedSelectedItemFileName;
            JSSerializationManager.Instance.Delete(filename);

            // update save-date             
            SelectedItem.date = System.DateTime.Now.Ticks;

            // unpause the map manager - now needed for scenes like the M04 stuttering when saving from the options menu
            MapManager.instance.Resume();
            MapManager.instance.SaveScene(filename);

            if (SaveAction != null)
                SaveAction();

            SelectedItem.isDefaultSave = false;

            Destroy();
            mbox.Destroy();
            mbox = null;
        };
        System.Action<GameObject> noAction = (GameObject go) =>
        {
            AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
            mbox.Destroy();
            mbox = null;
        };


        AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);

        if (SelectedItem != null)
        {
            UILabel label = Utility.FindChildObject(SelectedItem.gameObject, "DescriptionLabel").GetComponent<UILabel>();

            if (SelectedItem.isDefaultSave == true)
            {
                MapManager.instance.Resume();                
                // Every "New " in the file name is dropped, so the placeholder "New Save 3" of
                // level C01M02 is written as "C01M02", its ticks and "Save 3", joined by dots,
                // plus the extension.
                string modifiedSelectedItemFileName = SelectedItem.Filename.Replace("New ", string.Empty);
                string filename = Constants.WriteablePath + "/" + modifiedSelectedItemFileName;
                MapManager.instance.SaveScene(filename);

                if (SaveAction != null)
                    SaveAction();

                SelectedItem.isDefaultSave = false;

                Destroy();
            }
            else
            {
                string message = string.Format("Overwrite save file \"{0}\"?", SelectedItem.name);

                //Yes/No buttons
                mbox = NGUIMessageBox.ShowMessageBox(Camera.GetComponent<UICamera>(), "Overwrite Save File", message, NGUIMessageBox.YesNoButtons, yesAction, noAction);
            }
        }

        //don't enable saving unless we're in a map
        if (MapManager.instance == null || MapManager.instance.Scene == null)
        {
            if (Application.loadedLevelName != "OptionMenuDevScene")
                EnableButton(_saveButton, false);
        }
    }

    #endregion
}
