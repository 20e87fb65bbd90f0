/*
 * Drives a computer-controlled faction one actor at a time. Each Tick picks the first active actor
 * whose AIAgent is not Done, asks it to Think, and then waits until that agent marks itself Done
 * before choosing the next one. When no such actor remains, the turn is ended through MapManager.
 * OnTurnBegan clears every Done flag so each agent gets a fresh pass, and Reset forces the current
 * agent to finish.
 */
using Bridaro.Common;
using System;
using UnityEngine;

public class AIFaction : Faction
{
   public AIFaction() : base() { }

   private AIAgent _currentAgent;

   /// <summary>
   /// Replaces any existing controller with an AIAgent and wires its Thinking and DoneThinking
   /// events to the actor. Monks get only a wounded-comrade interrupt; other unit types react to
   /// nearby enemies and structures within the default radius.
   /// </summary>
   public override void AddController(GameObject obj, Actor actor)
   {
      if (actor.Controller != null)
         GameObject.Destroy(actor.Controller);

      AIAgent ai = actor.GameObject.AddComponent<AIAgent>();
      actor.Controller = ai;
      actor.Controller.Actor = actor;

      ai.Thinking += actor.OnThoughtOf;
      ai.DoneThinking += actor.OnNoLongerThoughtOf;

      ai.InterruptResist = 0;

      if (actor.Type == Constants.UnitType.Monk)
      {
         ai.Interrupts.Add(new AIInterruptWoundedComrade(1000));
      }
      else
      {
         ai.Interrupts.Add(new AIInterruptNearbyEnemy(Constants.DefaultAIReactionRadius));
         ai.Interrupts.Add(new AIInterruptNearbyStructure(Constants.DefaultAIReactionRadius));
      }
   }

   public void Reset()
   {
      if(_currentAgent != null)
      {
         _currentAgent.Done = true;
      }
   }

   public override void OnTurnBegan()
   {
      // Without resetting Done below, every agent would still be finished from the previous turn,
      // so Tick would find none and end the turn at once.
      _currentAgent = null;

      foreach (Actor actor in Actors)
      {
         AIAgent agent = actor.Controller as AIAgent;
         if (agent != null)
            agent.Done = false;
      }

      base.OnTurnBegan();
   }

   public override void Tick()
   {
      // While paused nothing advances, so an agent that is mid-thought stays current.
      if (MapManager.instance.IsPaused)
         return;

      if (_currentAgent == null)
      {
         foreach (Actor actor in Actors)
         {
            AIAgent agent = actor.Controller as AIAgent;
            if (agent != null && !agent.Done && agent.Actor.IsActive)
            {
               _currentAgent = agent;
               _currentAgent.Think(this);
               break;
            }
         }

         if (_currentAgent == null)
         {
            Logger.LogMessage("No more agents. Ending turn.", Logger.LogType.AI);
            MapManager.instance.EndTurn();
            return;
         }
      }

      // Raising DoneThinking here runs actor.OnNoLongerThoughtOf through the subscription made in
      // AddController. The next agent is chosen on the following Tick, not this one.
      if (_currentAgent.Done)
      {
         if (_currentAgent.DoneThinking != null)
            _currentAgent.DoneThinking();
         _currentAgent = null;
      }
   }
}
