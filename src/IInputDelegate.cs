/*
 * Declares an input handler contract with an integer InputPriority, where each mouse, drag and
 * scroll callback returns a bool.
 */
using UnityEngine;

// --------------
// Input Delegate
// --------------
// Processes inputs.

public interface IInputDelegate
{
    #region Properties ///////////////////////////////////////////////////////

    int InputPriority { get; }

    #endregion ///////////////////////////////////////////////////////////////
    #region Methods //////////////////////////////////////////////////////////

    /// <summary>
    /// The button is an integer index and pos a 2D position.
    /// </summary>
    bool OnMouseDown(int button, Vector2 pos);
    bool OnMouseUp(int button, Vector2 pos);
    bool OnMouseHover(Vector2 pos);
    bool OnMouseTooltip(Vector2 pos);
    /// <summary>
    /// Drag and scroll receive only a delta, with no position.
    /// </summary>
    bool OnDrag(Vector2 delta);
    bool OnScroll(float delta);

    #endregion ///////////////////////////////////////////////////////////////
}
