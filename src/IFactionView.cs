/*
 * Declares the view for a local faction. It sets up and moves a spell area indicator, and it
 * raises input events whose names pair a click with the LocalFactionState it belongs to. It also
 * exposes that state and the spell range flag.
 */
using System;
using UnityEngine;

public interface IFactionView
{
    // Spell AOE Indicator
    void SetupSpellAOEIndicator(int range);
    void UpdateSpellAOEIndicator(Vector3 position);

    // Spell AOE Indicator events
    event Action<LocalFactionState> SpellAOESelectionEntered;
    event Action SpellAOESelectionUpdated;

    // Input events for local faction
    event Action<Map.Cell> CellLeftClicked_OurTurn;
    event Action<Map.Cell> CellLeftClicked_ShowingMoveRange;
    event Action<Map.Cell> CellLeftClicked_SpellAOESelection;
    event Action<Map.Cell> CellRightClicked_ShowingMoveRange;
    /// <summary>
    /// Unlike the other click events, this one carries no cell.
    /// </summary>
    event Action CellRightClicked_SpellAOESelection;
    event Action<Map.Cell> CellHovered;
    event Action<Map.Cell> CellQueried;
    event Action OurTurnEntered;

    // Miscellaneous
    LocalFactionState CurrentState { get; set; }
    Faction Faction { get; }
    /// <summary>
    /// Has a public setter, so code outside the view can change it.
    /// </summary>
    bool IsSpellInRange { get; set; }
}
