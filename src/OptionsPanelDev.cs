/*
 * On Awake, adds an InputManager to its own object, registers itself as a delegate, and opens an
 * OptionsWindow on the HUD camera's object, passing true.
 */
using UnityEngine;


public class OptionsPanelDev : MonoBehaviour, IInputDelegate 
{
    /// <summary>
    /// Priority 2 is reported to the input manager for this delegate.
    /// </summary>
    int IInputDelegate.InputPriority
    {
        get { return 2; }
    }

    /// <summary>
    /// All six input handlers return false whatever their arguments.
    /// </summary>
    bool IInputDelegate.OnMouseDown(int button, Vector2 pos)
    {
        return false;
    }

    bool IInputDelegate.OnMouseUp(int button, Vector2 pos)
    {
        return false;
    }

    bool IInputDelegate.OnMouseHover(Vector2 pos)
    {
        return false;
    }

    bool IInputDelegate.OnMouseTooltip(Vector2 pos)
    {
        return false;
    }

    bool IInputDelegate.OnDrag(Vector2 delta)
    {
        return false;
    }

    bool IInputDelegate.OnScroll(float delta)
    {
        return false;
    }

    private OptionsWindow OptionsWindow
    {
        get;
        set;
    }

    private UICamera HudCamera
    {
        get;
        set;
    }

    public void Awake()
    {
        // The manager is added to this object before the delegate is registered through
        // InputManager.Instance.
        this.gameObject.AddComponent<InputManager>();

        InputManager.Instance.AddDelegate(this);

        this.HudCamera = GameObject.Find("HudCamera").GetComponent<UICamera>();

        this.OptionsWindow = new OptionsWindow(HudCamera.gameObject, true);
        this.OptionsWindow.Show();
    }
}
