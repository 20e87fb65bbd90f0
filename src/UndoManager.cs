using System.Collections.Generic;

public class UndoManager
{
    private Dictionary<string, object> _latest;
    private Dictionary<string, object> _previous;
    private UndoManager()
    {
        _latest = null; _previous = null;
    }
    private static UndoManager _instance = null;
    public static UndoManager Instance {
        get { if (_instance == null) { _instance = new UndoManager(); } return _instance; }
    }
    public bool HasData { get { return _previous != null; } }

    public void Save()
    {
        if (MapManager.instance.Scene.Loading || MapManager.instance.CurrentFaction.FactionType != Constants.FactionType.Highborn) return;
        // The last snapshot moves to _previous, so undo restores the state from one save back.
        _previous = _latest;
        _latest = MapManager.instance.SaveScene();
    }
    public void Load()
    {
        if (_latest == null || _previous == null) return;
        MapManager.instance.LoadScene(_previous);
        MapManager.instance.hudView.IsDirty = true;
        // Only one undo runs until the next Save shifts _latest down; HasData reads false
        // meanwhile.
        _previous = null;
    }
    public void Undo()
    {
        Load();
    }
    public void Clear()
    {
        _latest = null; _previous = null;
    }
}
