/*
 * Declares the model behind the map-mode HUD. It raises events when an actor is added, when a
 * selection or the spell set changes, and for forest landing checks. It holds enemy and friendly
 * selections, a forest table and the two factions of interest.
 */
using System;
using System.Collections.Generic;

// ---------------------------
// IMapModeHudModel
// ---------------------------

public interface IMapModeHudModel
{
    // -------------
    // Events
    // -------------

    event Action<Actor,Map.Cell,Map.Cell> CheckForestLanding;
    event Action<Actor> ActorAdded;
    event Action<MapEntity> EnemySelectionChanged;
    event Action<MapEntity> FriendlySelectionChanged;
    event Action POISpellsChanged;

    // -------------
    // Properties
    // -------------

    MapEntity EnemySelection { get; set; }
    MapEntity FriendlySelection { get; set; }
    /// <summary>
    /// Keyed by int, the same type as the forestID that OnActorEnteredForest takes.
    /// </summary>
    Dictionary<int,bool> Forests { get; set; }

    // Factions that we are concerned about
    Faction PlayerFaction { get; set; }
    Faction EnemyFaction { get; set; }

    // -------------
    // Methods
    // -------------

    void OnActorEnteredForest(Actor actor, Map.Cell cell, int forestID);

}
