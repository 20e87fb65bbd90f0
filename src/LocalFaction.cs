/*
 * Turns map input into events for the human player's side. A state machine over LocalFactionState
 * decides which cell clicks, hovers and queries are passed on. The faction subscribes to
 * MapManager's cell events when it enters OurTurn and unsubscribes when it enters EnemyTurn, and
 * each handler forwards input only in the states that accept it. OnTurnBegan switches to OurTurn
 * after the base turn setup, OnTurnEnded removes any AOE indicator and switches to EnemyTurn, and
 * Tick updates the state machine each frame. The spell area indicator is a projector that is
 * created on request and destroyed when AOE selection is left.
 */
using System;
using UnityEngine;
using Bridaro.Common;

public class LocalFaction : Faction, IFactionView
{
   #region Events
   public event Action<Map.Cell> CellLeftClicked_OurTurn;
   public event Action<Map.Cell> CellLeftClicked_ShowingMoveRange;
   public event Action<Map.Cell> CellLeftClicked_SpellAOESelection;

   public event Action<LocalFactionState> SpellAOESelectionEntered;
   public event Action SpellAOESelectionUpdated;

   public event Action<Map.Cell> CellRightClicked_ShowingMoveRange;
   public event Action CellRightClicked_SpellAOESelection;

   public event Action<Map.Cell> CellHovered;
   public event Action<Map.Cell> CellQueried;

   public event Action OurTurnEntered;
   #endregion

   #region Properties
   /// <summary>
   /// CurrentState reads and writes straight through to this machine.
   /// </summary>
   StateMachine<LocalFactionState> _stateMachine { get; set; }
   public LocalFactionState CurrentState
   {
      get { return _stateMachine.CurrentState; }
      set { _stateMachine.CurrentState = value; }
   }

   public Faction Faction { get { return this; } }
   /// <summary>
   /// Set from outside; only UpdateSpellAOEIndicator reads it, to choose the indicator colour.
   /// </summary>
   public bool IsSpellInRange { get; set; }
   #endregion

   #region Contructor
   public LocalFaction()
   {
      // Each state binds enter, update and exit callbacks. Only OurTurn, EnemyTurn and
      // SpellAOESelection do real work; the move-range and waiting states have empty hooks.
      _stateMachine = new StateMachine<LocalFactionState>();
      _stateMachine.AddState(new StateMachine<LocalFactionState>.State
      {
            id = LocalFactionState.OurTurn,
            onEnter = new StateMachine<LocalFactionState>.EnterStateCallback(this.EnterOurTurn),
            onUpdate = new StateMachine<LocalFactionState>.UpdateStateCallback(this.UpdateOurTurn),
            onExit = new StateMachine<LocalFactionState>.ExitStateCallback(this.ExitOurTurn)
      });
      _stateMachine.AddState(new StateMachine<LocalFactionState>.State
      {
            id = LocalFactionState.ShowingMoveRange,
            onEnter = new StateMachine<LocalFactionState>.EnterStateCallback(this.EnterShowingMoveRange),
            onUpdate = new StateMachine<LocalFactionState>.UpdateStateCallback(this.UpdateShowingMoveRange),
            onExit = new StateMachine<LocalFactionState>.ExitStateCallback(this.ExitShowingMoveRange)
      });
      _stateMachine.AddState(new StateMachine<LocalFactionState>.State
      {
            id = LocalFactionState.SpellAOESelection,
            onEnter = new StateMachine<LocalFactionState>.EnterStateCallback(this.EnterSpellAOESelection),
            onUpdate = new StateMachine<LocalFactionState>.UpdateStateCallback(this.UpdateSpellAOESelection),
            onExit = new StateMachine<LocalFactionState>.ExitStateCallback(this.ExitSpellAOESelection)
      });
      _stateMachine.AddState(new StateMachine<LocalFactionState>.State
      {
            id = LocalFactionState.WaitingForAction,
            onEnter = new StateMachine<LocalFactionState>.EnterStateCallback(this.EnterWaitingForAction),
            onUpdate = new StateMachine<LocalFactionState>.UpdateStateCallback(this.UpdateWaitingForAction),
            onExit = new StateMachine<LocalFactionState>.ExitStateCallback(this.ExitWaitingForAction)
      });
      // This state has no id set, so it takes the enum default, EnemyTurn.
      _stateMachine.AddState(new StateMachine<LocalFactionState>.State
      {
            onEnter = new StateMachine<LocalFactionState>.EnterStateCallback(this.EnterEnemyTurn),
            onUpdate = new StateMachine<LocalFactionState>.UpdateStateCallback(this.UpdateEnemyTurn),
            onExit = new StateMachine<LocalFactionState>.ExitStateCallback(this.ExitEnemyTurn)
      });
   }
   #endregion

   #region IFactionView
   /// <summary>
   /// Resets the view.
   /// </summary>
   public void OnTurnEnded(Constants.FactionType faction, int turn)
   {
      // Destroying and clearing the indicator here keeps a leftover one from lasting into the
      // enemy turn.
      if(_spellAOEIndicator != null)
      {
         GameObject.Destroy(_spellAOEIndicator);
         _spellAOEIndicator = null;
      }

      _stateMachine.CurrentState = LocalFactionState.EnemyTurn;
   }

   /// <summary>
   /// Begins a turn for a player.
   /// </summary>
   public override void OnTurnBegan()
   {
      // The base setup (forest visibility, turn count, movement and action points) runs before the
      // state change, so anything reacting to OurTurn sees the refreshed values.
      base.OnTurnBegan();

      _stateMachine.CurrentState = LocalFactionState.OurTurn;
   }
   
   /// <summary>
   /// Updates player input each frame.
   /// </summary>
   public override void Tick()
   {
      base.Tick();

      _stateMachine.Update();
   }
   #endregion

   #region Callbacks
   /// <summary>
   /// Clicks are ignored while the combat view is open. Otherwise the click goes to the event for
   /// the current state; EnemyTurn and WaitingForAction drop it.
   /// </summary>
   private void OnCellLeftClicked(Map.Cell cell)
   {
      if (MapManager.instance.InCombatView)
         return;

      switch (_stateMachine.CurrentState)
      {
         case LocalFactionState.OurTurn:
            if (CellLeftClicked_OurTurn != null)
               CellLeftClicked_OurTurn(cell);
            break;
         case LocalFactionState.EnemyTurn:
            break;
         case LocalFactionState.ShowingMoveRange:
            if (CellLeftClicked_ShowingMoveRange != null)
               CellLeftClicked_ShowingMoveRange(cell);
            break;
         case LocalFactionState.SpellAOESelection:
            if (CellLeftClicked_SpellAOESelection != null)
               CellLeftClicked_SpellAOESelection(cell);
            break;
         case LocalFactionState.WaitingForAction:
            break;
         default:
            break;
      }
   }

   /// <summary>
   /// Right clicks are acted on only while showing the move range or selecting an AOE. There is no
   /// combat-view check here.
   /// </summary>
   private void OnCellRightClicked(Map.Cell cell)
   {
      switch (_stateMachine.CurrentState)
      {
         case LocalFactionState.OurTurn:
            break;
         case LocalFactionState.EnemyTurn:
            break;
         case LocalFactionState.ShowingMoveRange:
            OnCellRightClicked_ShowingMoveRange(cell);
            break;
         case LocalFactionState.SpellAOESelection:
            OnCellRightClicked_SpellAOESelection(cell);
            break;
         case LocalFactionState.WaitingForAction:
            break;
         default:
            break;
      }
   }

   /// <summary>
   /// Hovers, like the queries handled next, are forwarded in the three interactive states and
   /// dropped while waiting for an action or during the enemy turn.
   /// </summary>
   private void OnCellHovered(Map.Cell cell)
   {
      switch (_stateMachine.CurrentState)
      {
         case LocalFactionState.OurTurn:
         case LocalFactionState.ShowingMoveRange:
         case LocalFactionState.SpellAOESelection:
            if (CellHovered != null)
               CellHovered(cell);
            break;
         case LocalFactionState.EnemyTurn:
         case LocalFactionState.WaitingForAction:
         default:
            break;
      }
   }

   private void OnCellQueried(Map.Cell cell)
   {
      switch (_stateMachine.CurrentState)
      {
         case LocalFactionState.OurTurn:
         case LocalFactionState.ShowingMoveRange:
         case LocalFactionState.SpellAOESelection:
            if (CellQueried != null)
               CellQueried(cell);
            break;
         case LocalFactionState.EnemyTurn:
         case LocalFactionState.WaitingForAction:
         default:
            break;
      }
   }
   #endregion

   #region State Machine Callbacks
   #region Enemy Turn State
   private void EnterEnemyTurn(LocalFactionState previousState)
   {
      //ignore clicks when the AI is taking their turn
      if(_hasRegisteredForCellClicks)
      {
         // The guard above keeps this block from running when nothing was subscribed. Together
         // with EnterOurTurn, it keeps the handlers attached at most once.
         MapManager.instance.CellLeftClicked -= OnCellLeftClicked;
         MapManager.instance.CellRightClicked -= OnCellRightClicked;
         MapManager.instance.CellHovered -= OnCellHovered;
         MapManager.instance.CellQueried -= OnCellQueried;
         _hasRegisteredForCellClicks = false;
      }
   }
   private void UpdateEnemyTurn() { }
   private void ExitEnemyTurn(LocalFactionState nextState) { }
   #endregion

   #region Our Turn State
   private void EnterOurTurn(LocalFactionState previousState)
   {
      // The flag stops OurTurn from adding the handlers again when it is entered at the start of
      // each turn, which would make every click fire twice.
      if (!_hasRegisteredForCellClicks)
      {
         MapManager.instance.CellLeftClicked += OnCellLeftClicked;
         MapManager.instance.CellRightClicked += OnCellRightClicked;
         MapManager.instance.CellHovered += OnCellHovered;
         MapManager.instance.CellQueried += OnCellQueried;
         _hasRegisteredForCellClicks = true;
      }

      if (OurTurnEntered != null)
         OurTurnEntered();
   }

   private void UpdateOurTurn() { }

   private void ExitOurTurn(LocalFactionState nextState) { }
   #endregion

   #region Showing Move Range State
   private void OnCellRightClicked_ShowingMoveRange(Map.Cell cell)
   {
      if (CellRightClicked_ShowingMoveRange != null)
         CellRightClicked_ShowingMoveRange(cell);
   }

   private void EnterShowingMoveRange(LocalFactionState previousState) { }
   private void UpdateShowingMoveRange() { }
   private void ExitShowingMoveRange(LocalFactionState nextState) { }
   #endregion

   #region Spell AOE State

   private void OnCellRightClicked_SpellAOESelection(Map.Cell cell)
   {
      // The clicked cell is not passed on, so listeners learn only that a right click happened.
      if (CellRightClicked_SpellAOESelection != null)
         CellRightClicked_SpellAOESelection();
   }

   /// <summary>
   /// Listeners receive the state that is being left.
   /// </summary>
   private void EnterSpellAOESelection(LocalFactionState previousState)
   {
      if (SpellAOESelectionEntered != null)
         SpellAOESelectionEntered(previousState);
   }

   /// <summary>
   /// Loads the "Sprites/AOE" resource and sets its projector's orthographicSize to 2 × range + 1;
   /// for example, range 2 gives 5. UpdateSpellAOEIndicator needs the object created here.
   /// </summary>
   public void SetupSpellAOEIndicator(int range)
   {
      _spellAOEIndicator = GameObject.Instantiate(Resources.Load("Sprites/AOE")) as GameObject;
      _spellAOEIndicator.GetComponent<Projector>().orthographicSize = (2f * (float)range + 1);
   }

   private void UpdateSpellAOESelection()
   {
      if (SpellAOESelectionUpdated != null)
         SpellAOESelectionUpdated();
   }

   /// <summary>
   /// Moves the projector to the given point and tints it through the material's _MainColor
   /// property: light green while IsSpellInRange is true, red otherwise.
   /// </summary>
   public void UpdateSpellAOEIndicator(Vector3 position)
   {
      _spellAOEIndicator.transform.position = position;

      Projector p = _spellAOEIndicator.GetComponent<Projector>();
      Color spellAreaColor = IsSpellInRange ? new Color(0.8f, 1f, 0.4f) : Color.red;
      p.material.SetColor("_MainColor", spellAreaColor);
   }

   /// <summary>
   /// Leaving AOE selection always destroys the indicator, so SetupSpellAOEIndicator must run again
   /// before the next selection.
   /// </summary>
   private void ExitSpellAOESelection(LocalFactionState nextState)
   {
      GameObject.Destroy(_spellAOEIndicator);
      _spellAOEIndicator = null;
   }

   #endregion

   #region Waiting For Action State
   private void EnterWaitingForAction(LocalFactionState previousState) { }
   private void UpdateWaitingForAction() { }
   private void ExitWaitingForAction(LocalFactionState nextState) { }
   #endregion
   #endregion

   /// <summary>
   /// True while the four MapManager cell handlers are attached.
   /// </summary>
   private bool _hasRegisteredForCellClicks;
   /// <summary>
   /// Null once AOE selection has been left or the turn has ended.
   /// </summary>
   private GameObject _spellAOEIndicator;
}
