using System.Collections.Generic;

public class UndoManager
{
    private Dictionary<string, object> _data1;
    private Dictionary<string, object> _data2;
    private UndoManager()
    {
        _data1 = null; _data2 = null;
    }
    private static UndoManager _instance = null;
    public static UndoManager Instance {
        get { if (_instance == null) { _instance = new UndoManager(); } return _instance; }
    }
    public bool HasData { get { return _data2 != null; } }

    public void Save()
    {
        if (MapManager.instance.Scene.Loading || MapManager.instance.CurrentFaction.FactionType != Constants.FactionType.Highborn) return;
        // _data2 takes the previous snapshot, so undo restores the state from one save back.
        _data2 = _data1;
        _data1 = MapManager.instance.SaveScene();
    }
    public void Load()
    {
        if (_data1 == null || _data2 == null) return;
        MapManager.instance.LoadScene(_data2);
        MapManager.instance.hudView.IsDirty = true;
        // Only one undo runs until the next Save shifts _data1 down; HasData reads false
        // meanwhile.
        _data2 = null;
    }
    public void Undo()
    {
        Load();
    }
    public void Clear()
    {
        _data1 = null; _data2 = null;
    }
}
