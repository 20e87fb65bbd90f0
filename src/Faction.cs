/*
 * Models one side in the game. It holds the side's actors, idol effects and point-of-interest
 * spells, counts its turns, and answers how any map entity appears to it. OnTurnBegan refreshes
 * per-forest visibility, increments the turn and refills each actor's points; subclasses override
 * AddController and Tick to supply input. The forest visibility cache is sized from
 * Map.instance.ForestCount, so the map must exist before a faction is constructed. Saving writes
 * Turn, the actors keyed by tag and the idol effects. Loading runs in two passes chosen by
 * DeserializationPass.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Bridaro.Common;

public abstract class Faction : IFactionModel, IJSSerializable
{
   /// <summary>
   /// Holds one flag per forest index, set when at least one active actor of this faction stands in
   /// that forest; UpdateForestVisibility rebuilds it.
   /// </summary>
   bool[]   _hasVisibilityIntoForest; // is there a better way to buffer this information rather than looping through Actors every frame (need to check enemy forest visibility)

   public Faction()
   {
      Actors = new List<Actor>();
      IdolEffects = new List<IdolEffect>();

      Turn = 0;

      POISpells = new Dictionary<PointOfInterest, Spell>();

      // The size is fixed here from the map's forest count, so every _forest index read from a
      // cell must stay below it.
      _hasVisibilityIntoForest = new bool[Map.instance.ForestCount];
      for (int i = 0; i < Map.instance.ForestCount; i++)
         _hasVisibilityIntoForest[i] = false;
   }

   public List<Actor> Actors { get; private set; }
   public int Turn { get; set; }

   public DeserializationPass DeserializationPass { get; set; }

   public Dictionary<PointOfInterest, Spell> POISpells { get; set; }   // dist spells need to know whos faction spell is coming into affect and what spell is being cast. Need to save tag/spell too.
   /// <summary>
   /// Builds a new list on each read, with POI spells first and then the spells of every hero
   /// actor; changing the returned list does not change the faction.
   /// </summary>
   public List<Spell> Spells
   {
      get
      {
         List<Spell> spells = new List<Spell>();
         spells.AddRange(POISpells.Values);

         foreach (Actor actor in Actors)
         {
            if (!actor.IsHero)
               continue;
            Hero hero = actor as Hero;
            spells.AddRange(hero.Spells);
         }

         return spells;
      }
   }
   public Constants.FactionType FactionType { get; set; }
   /// <summary>
   /// Counts only actors whose IsActive is true; actors removed with RemoveActor are not in Actors
   /// at all.
   /// </summary>
   public int LivingActorCount
   {
      get
      {
         var result = 0;
         foreach (var actor in Actors)
         {
            if (actor.IsActive)
               result++;
         }
         return result;
      }
   }
   public List<IdolEffect> IdolEffects { get; set; }

   /// <summary>
   /// Adding an actor that is already present does nothing, so its controller is not replaced a
   /// second time. Otherwise the controller is attached before the actor joins the list.
   /// </summary>
   public void AddActor(Actor actor)
   {
      if (Actors.Contains(actor))
         return;

      AddController(actor.GameObject, actor);

      Actors.Add(actor);
   }

   /// <summary>
   /// Any previous controller component is destroyed first, so an actor carries only the controller
   /// from the faction that added it last.
   /// </summary>
   public virtual void AddController(GameObject obj, Actor actor)
   {
      if (actor.Controller != null)
         GameObject.Destroy(actor.Controller);

      actor.Controller = actor.GameObject.AddComponent<ActorController>();
      actor.Controller.Actor = actor;
   }

   public void RemoveActor(Actor actor)
   {
      if (!Actors.Contains(actor))
         return;
      Actors.Remove(actor);
   }

   /// <summary>
   /// Returns the first actor of the given type in list order, or null when none matches.
   /// </summary>
   public virtual Actor GetActor(Constants.UnitType type)
   {
      Actor result = null;

      foreach (Actor actor in Actors)
      {
         if (actor.Type == type)
         {
            result = actor;
            break;
         }
      }

      return result;
   }

   /// <summary>
   /// Forest visibility is refreshed first so that VisibilityOf reflects positions at the start of
   /// this turn. Every actor, active or not, gets its full movement rate and exactly one action
   /// point.
   /// </summary>
   public virtual void OnTurnBegan()
   {
      UpdateForestVisibility();

      Turn++;
      
      foreach(Actor actor in Actors)
      {
         actor.MovementPointsRemaining = actor.MovementRate;
         actor.ActionPointsRemaining = 1;
      }
   }

   public virtual void Tick() { }

   /// <summary>
   /// Starts from Visible and ORs in further flags. Inactive is added when the entity is inactive
   /// or off the grid. Stealth and Forest are added only for entities of another faction, and
   /// Ghosted is added whatever the faction. Example: an enemy in forest 2, while none of our
   /// active actors is in forest 2, yields Visible | Forest.
   /// </summary>
   public Constants.VisibleStates VisibilityOf(MapEntity entity)
   {
      Constants.VisibleStates result = Constants.VisibleStates.Visible;

      if (!entity.IsActive || entity.CellPosition == null)
         result |= Constants.VisibleStates.Inactive;
      if (entity.FactionType != FactionType && (entity.VisibleState & Constants.VisibleStates.Stealth) == Constants.VisibleStates.Stealth)
      {
         result |= Constants.VisibleStates.Stealth;
      }

      // The null and -1 checks run before the array is indexed, so off-grid and non-forest cells
      // never touch it.
      if(entity.FactionType != FactionType && entity.CellPosition != null && entity.CellPosition._forest != -1 && !_hasVisibilityIntoForest[entity.CellPosition._forest])
      {
         result |= Constants.VisibleStates.Forest;
      }

      if ((entity.VisibleState & Constants.VisibleStates.Ghosted) == Constants.VisibleStates.Ghosted)
         result |= Constants.VisibleStates.Ghosted;

      return result;
   }

   /// <summary>
   /// Clears every flag, then sets one for each forest that holds an active actor. IsInForest is
   /// updated for every placed actor, active or not; actors with no cell keep their previous value.
   /// </summary>
   public void UpdateForestVisibility()
   {
      for (int i = 0; i < _hasVisibilityIntoForest.Length; i++)
         _hasVisibilityIntoForest[i] = false;

      foreach (Actor actor in Actors)
      {
         if (actor.IsActive && actor.CellPosition != null && actor.CellPosition._forest != -1)
         {
            _hasVisibilityIntoForest[actor.CellPosition._forest] = true;
         }
         if (actor.CellPosition != null)
            actor.IsInForest = actor.CellPosition._forest == -1 ? false : true;
      }
   }

   /// <summary>
   /// In the First pass this restores Turn, the actors and the idol effects. The Second pass
   /// expects Actors to be populated and layers effects and controller state on top. An exception
   /// in the first pass logs a warning and returns false, and the remaining entries are not read.
   /// </summary>
   public virtual bool Deserialize(Dictionary<string, object> dict)
   {
      if(DeserializationPass == DeserializationPass.First)
      {
         try
         {
            Turn = Convert.ToInt32(dict["Turn"]);
         }
         catch
         {
            Logger.LogMessage("An error occurred deserializing Faction (1).", Logger.LogType.Warning);
            return false;
         }

         var actorsDict = (Dictionary<string, object>)dict["Actors"];
         foreach (var item in actorsDict)
         {
            Actor actor = null;
            try
            {
               // Existing actors are found by tag. A missing actor is created only when its tag
               // contains "Defenders" (as a POI defender) or "AssociatedActor" (from its saved
               // Type name). Any other unknown tag is logged and skipped.
               actor = MapManager.instance.FindActorByTag(item.Key);
               if(actor == null)
               {
                  if (item.Key.Contains("Defenders"))
                  {
                     actor = Actor.CreateInstance(Constants.UnitType.PoiDefender);
                  }
                  else if (item.Key.Contains("AssociatedActor"))
                  {
                     var type = (item.Value as Dictionary<string, object>)["Type"] as string;
                     Constants.UnitType actorType = (Constants.UnitType)Enum.Parse(typeof(Constants.UnitType), type);
                     actor = Actor.CreateInstance(actorType);
                     if (actor.Moving == null)
                        MapManager.instance.Scene.HookUpEvents(actor);
                  }

                  if(actor == null)
                  {
                     Logger.LogMessage("Deserializing Faction: Unable to find actor " + item.Key + ".", Logger.LogType.Serialization);
                     continue;
                  }
               }

               // The controller is marked as being in the first pass before the actor reads its
               // own data.
               if (actor.Controller != null)
                  actor.Controller.DeserializationPass = DeserializationPass.First;

               actor.Deserialize((Dictionary<string, object>)item.Value);
            }
            catch
            {
               Logger.LogMessage("An error occurred deserializing Faction (" + (actor != null ? actor.Tag : item.Key) + ").", Logger.LogType.Warning);
               return false;
            }
         }

         var idolEffectsDict = (Dictionary<string, object>)dict["IdolEffects"];
         foreach (var item in idolEffectsDict)
         {
            try
            {
               var type = (item.Value as Dictionary<string, object>)["Type"] as string;
               Constants.IdolType idolType = (Constants.IdolType)Enum.Parse(typeof(Constants.IdolType), type);
               // Effects are appended to whatever the list already holds.
               IdolEffects.Add(new IdolEffect(idolType));
            }
            catch
            {
               Logger.LogMessage("An error occurred deserializing Faction (IdolEffects).", Logger.LogType.Warning);
               return false;
            }
         }
      }

      if(DeserializationPass == DeserializationPass.Second)
      {
         var actorsDict = (Dictionary<string, object>)dict["Actors"];
         // Only actors whose tag appears in the saved Actors dictionary are touched. Each one gets
         // every idol effect, then each saved spell effect whose key names a spell known to
         // MapManager. Keys that name no known spell are dropped without a message.
         foreach (Actor actor in Actors)
         {
            Dictionary<string, object> subObject = null;
            if (actorsDict.ContainsKey(actor.Tag))
               subObject = (Dictionary<string, object>)actorsDict[actor.Tag];
            else
               continue;

            foreach (var effect in IdolEffects)
            {
               effect.Apply(actor);
            }

            var effectsDict = (Dictionary<string, object>)subObject["SpellEffects"];
            foreach (var spellKey in effectsDict.Keys)
            {
               if (MapManager.instance.Spells.ContainsKey(spellKey))
               {
                  actor.SpellEffects.Add(MapManager.instance.Spells[spellKey]);
               }
            }

            // Only AI factions pass the actor's saved entry to its controller for the second pass.
            if (FactionType == Constants.FactionType.AI)
            {
               if (subObject != null)
               {
                  actor.Controller.DeserializationPass = DeserializationPass.Second;
                  actor.Controller.Deserialize(subObject);
               }
               else
               {
                  Logger.LogMessage("Failed to find dictionary for " + actor.Tag, Logger.LogType.Serialization);
               }
            }
         }
         
      }
      return true;
   }

   /// <summary>
   /// Writes Turn, the actors keyed by Tag, and the idol effects keyed "idolEffect0", "idolEffect1"
   /// and so on in list order. If two actors share a tag, Dictionary.Add throws ArgumentException;
   /// this is logged and the later actor is left out of the saved data.
   /// </summary>
   public virtual Dictionary<string, object> Serialize()
   {
      Dictionary<string, object> dict = new Dictionary<string, object>();
         
      dict.Add("Turn", Turn);

      Dictionary<string, object> actorsDict = new Dictionary<string, object>();
      foreach (var actor in Actors)
      {
         try
         {
            actorsDict.Add(actor.Tag, actor.Serialize());
         }
         catch (ArgumentException) //means theres multiple of the same unit
         {
            Logger.LogMessage("Duplicate key exception serializing Faction: " + actor.FactionType + " " + actor.Name + ", " + actor.Tag, Logger.LogType.Serialization);
         }
      }
      dict.Add("Actors", actorsDict);

      Dictionary<string, object> idolEffectsDict = new Dictionary<string, object>();
      int num = 0;
         
      foreach (var effect in IdolEffects)
      {
         idolEffectsDict.Add("idolEffect" + num, effect.Serialize());
         ++num;
      }
      dict.Add("IdolEffects", idolEffectsDict);

      return dict;
   }
}
