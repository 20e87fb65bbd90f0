/*
 * Declares the map-mode HUD view. Button and spell clicks leave it as events, while callers ask it
 * to show ranges, a spell popup and forest fades. Two delegate hooks let outside code decide which
 * cells are interesting and which actors are friendly.
 */
using System;
using UnityEngine;

public interface IMapModeHudView
{
    // -------------
    // Events
    // -------------

    event CellInterestingness IsCellInteresting;
    event Action MoveOrdered;
    event Action AttackOrdered;
    event Action ContextButtonPressed;
    event Action NextUnitSelected;
    event Action PreviousUnitSelected;
    event Action UndoButtonPressed;
    event Action PauseButtonPressed;
    event Action<Spell> SpellClicked;

    // -------------
    // Properties
    // -------------

    ActorFriendliness ActorFriendlinessHandler { get; set; }
    bool ContextButtonEnabled { get; set; }
    bool NextButtonEnabled { get; set; }
    bool PreviousButtonEnabled { get; set; }
    bool UndoButtonEnabled { get; set; }
    /// <summary>
    /// Both getter and setter are public, and the interface sets no rule for when the flag is
    /// cleared.
    /// </summary>
    bool IsDirty { get; set; }

    // -------------
    // Methods
    // -------------

    void ShowMoveRange(Actor actor, Constants.FactionType currentFaction);
    void ShowAttackRange(Actor actor);
    void ShowSupportRange(PointOfInterest structure);
    void ShowSpellPopup(Spell spell);

    void ClearRangeSprites();

    void SetForestFades();

}
