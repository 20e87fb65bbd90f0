using System.Collections.Generic;
using Bridaro.Common;

/// <summary>
/// Drives a computer-controlled actor: each Think picks a goal, Update ticks it, and once it
/// completes the agent tries one opportunity attack before reporting Done.
/// </summary>
public class AIAgent : ActorController
{
	public AIAgent()
	{
	}

	private List<AIInterrupt> _interrupts = new List<AIInterrupt>();
	private AIGoal _goal;
	private AIGoal _primaryGoal;
	
	/// <summary>
	/// Keyed by destination only, so entries are valid only while the actor stays in the cell it
	/// held when Think rebuilt the cache.
	/// </summary>
	private Dictionary<Map.Cell, List<Map.Cell>> _pathCache;

	/// <summary>
	/// True if the FSM is complete and the PlayerController should ask the AIController to think again.
	/// </summary>
	public bool Done { get; set; }

	/// <summary>
	/// True if the FSM is runinng.
	/// </summary>
	private bool IsActive { get { return _active;} set { _active = value; } }
	private bool _active;

	/// <summary>
	/// True while this AI is waiting for a currently-casting spell to finish.
	/// </summary>
	private bool WaitingForSpellToFinish { get; set; }

	/// <summary>
	/// Fired whenever this agent begins thinking.
	/// </summary>
	public System.Action Thinking { get; set; }

	/// <summary>
	/// Fired whenever this agent finishes thinking.
	/// </summary>
	public System.Action DoneThinking { get; set; }

	/// <summary>
	/// The primary goal for this agent. This is the goal that is executed by default if this agent is not interrupted.
	/// Every agent should have a primary goal.
	/// </summary>
	public AIGoal PrimaryGoal 
	{  
		get 
		{ 
			return _primaryGoal; 
		} 
		set 
		{ 
			_primaryGoal = value;
			// Assigning null throws here, because the agent is set on the new value without a
			// check.
			_primaryGoal.Agent = this;
		}
	}

	/// <summary>
	/// Represents this unit's propensity to complete its PrimaryGoal. If no interrupt has a higher weight than this, the unit
	/// will continue with its primary goal.
	/// </summary>
	public int InterruptResist { get; set; }

	/// <summary>
	/// A list of AIInterrupts that this agent will check every turn to determine if it should continue its primary.
	/// goal, or do something else.
	/// </summary>
	public List<AIInterrupt> Interrupts 
	{ 
		get 
		{ 
			return _interrupts; 
		} 
		set 
		{ 
			_interrupts = value; 
		} 
	}

	/// <summary>
	/// Finds the path to a given destination. This is a separate method from MapManager's FindPath because pathfinding
	/// should be cached in an AIAgent's ActorController in order to avoid wasteful processing.
	/// </summary>
	/// <param name="to">The destination to path to from this agent's current location.</param>
	public List<Map.Cell> FindPath(Map.Cell to)
	{
		if (to == null)
			return null;
		
		// A null path (no route) is cached as well, so unreachable cells are not searched again in
		// the same think.
		if (_pathCache.ContainsKey(to))
			return _pathCache[to];
		else {
			List<Map.Cell> path = Map.instance.pathfinder.FindPath(this, Actor.CellPosition, to, false);
			_pathCache[to] = path;
			return path;
		}
	}
	
	/// <summary>
	/// Resets the wait flags and the path cache, then picks a goal. Done is not cleared here, so
	/// the caller has to reset it before ticking again.
	/// </summary>
	public void Think(Faction faction)
	{
		IsActive = true;
		_waitingForOpportunities = false;
		WaitingForSpellToFinish = false;

		if (Thinking != null)
			Thinking();

		Logger.LogMessage("------------------------------", Logger.LogType.AI);
		Logger.LogMessage(Actor + " - Thinking", Logger.LogType.AI);

		_pathCache = new Dictionary<Map.Cell, List<Map.Cell>>();

		// An interrupt must strictly exceed InterruptResist to replace an achievable primary goal,
		// and must exceed 0 otherwise; on a tie the earlier interrupt in the list stays.
		int maxInterruptWeight = 0;

		AIGoal best = null;

		if (PrimaryGoal != null && PrimaryGoal.CanBeAccomplished()) {
			_goal = PrimaryGoal;
			maxInterruptWeight = InterruptResist;
			Logger.LogMessage("Can accomplish primary goal", Logger.LogType.AI);
		}
		else {
			_goal = null;
			if (PrimaryGoal != null)
				Logger.LogMessage("Cannot accomplish primary goal", Logger.LogType.AI);
		}
		foreach (AIInterrupt i in Interrupts) {
			if (i.Condition(this)) {
				AIGoal goal = i.GenerateGoal(this);
				// The agent is set before Weight and CanBeAccomplished run, because goals reach
				// back through Agent to path and check factions.
				goal.Agent = this;
				int weight = i.Weight(this);
				Logger.LogMessage("Considering interruption " + goal + ", weight: " + weight, Logger.LogType.AI);
				if (weight > maxInterruptWeight && goal.CanBeAccomplished()) {
					best = goal;
					maxInterruptWeight = weight;
				}
			}
		}

		if (best != null) {
			Logger.LogMessage("Primary goal interrupted. Weight: " + maxInterruptWeight + " resist: " + InterruptResist, Logger.LogType.AI);
			_goal = best;
		}

		if (_goal != null) {
			Logger.LogMessage("Carrying out goal " + _goal.ToString(), Logger.LogType.AI);
			_goal.Begin();
		}
	}

	/// <summary>
	/// Finds any targets of opportunity (enemies attackable without moving) and interacts
	/// with the first one if possible.
	/// </summary>
	public void ConsiderOpportunityTargets(Spell.SpellFinishedCallback onFinished)
	{
		Logger.LogMessage(Actor.Tag + " considering opportunity targets. APs: " + Actor.ActionPointsRemaining, Logger.LogType.AI);

		// If we don't have any APs left, we can't do anything.
		if (Actor.ActionPointsRemaining <= 0) {
			onFinished();
			return;
		}

		// Floods from the actor's cell between min and max attack range with a cost of 1 per cell;
		// passing through every cell is allowed, and only enemy actors this actor can interact
		// with count as targets.
		List<Map.Cell> opportunityTargets = Map.instance.pathfinder.FloodOutwards(Actor.CellPosition, Actor.MinAttackRange, Actor.MaxAttackRange,
			(cell) => {
				return true;
			},
			(cell) => {
				// Only target a cell with an actor of another faction that we can interact with
				if (cell.Actor != null && Actor.FactionType != cell.Actor.FactionType) {
					return Actor.CanInteractWith(cell.Actor);
				}
				else
					return false;
			},
			(cell) => {
				return 1;
			});

		if (opportunityTargets.Count == 0) {
			onFinished();
			return;
		}

		Logger.LogMessage(Actor.Name + " interacting with opportunity target " + opportunityTargets[0].Entity.Name, Logger.LogType.AI);

		Actor.Interact(opportunityTargets[0].Actor);

		// Wait until the combat is over to release control
		System.Action combatFinished = null;
		// The handler removes itself when it runs, so each opportunity attack fires onFinished
		// only once.
		combatFinished = () => {
			onFinished();
			CombatManager.Instance.CombatEnded -= combatFinished;
		};
		CombatManager.Instance.CombatEnded += combatFinished;
	}

	bool _waitingForOpportunities;

	protected override void Awake()
	{
		base.Awake();

		WaitingForSpellToFinish = false;
		SpellCast += OnSpellCast;
	}

	void OnSpellCast(Spell spell)
	{
		WaitingForSpellToFinish = true;
		SpellCastController.Instance.SpellCastFinished += OnSpellCastFinished;
	}

	void OnSpellCastFinished(Spell spell)
	{
		WaitingForSpellToFinish = false;
		SpellCastController.Instance.SpellCastFinished -= OnSpellCastFinished;
	}

	public override void Update()
	{
		// Nothing advances while an opportunity attack or a spell cast is still pending.
		if (IsActive && !_waitingForOpportunities && !WaitingForSpellToFinish) {
			// If we're done with our goal, consider attacking any targets we have in range.
			bool wasDone = Done;
			// Once Done is set it stays set, and a missing goal counts as finished immediately.
			Done = Done || _goal == null || _goal.Tick();
			IsActive = !Done;

			// If our goal just became complete, consider opportunity targets.
			if (!wasDone && Done) {
				_waitingForOpportunities = true;
				ConsiderOpportunityTargets(() => { _waitingForOpportunities = false; });
			}
		}

		base.Update();
	}

	public override bool Deserialize(Dictionary<string, object> dict) 
	{
		// Pass one restores the resist value and interrupts. The primary goal waits for pass two,
		// because goals look up their target actors and structures by tag.
		if (DeserializationPass == DeserializationPass.First) {
			if (!base.Deserialize(dict)) {
				Logger.LogMessage("An error occurred deserializing AIAgent.", Logger.LogType.Warning);
				return false;
			}

			this.InterruptResist = System.Convert.ToInt32(dict["InterruptResist"]);

			var interrupts = (Dictionary<string, object>)dict["Interrupts"];
			if (interrupts != null) {
				// Existing interrupts are cleared only when saved ones are present, and a single
				// bad entry aborts the whole load.
				Interrupts.Clear();
				foreach (KeyValuePair<string, object> kvp in interrupts) {
					try {
						var i = (Dictionary<string, object>)kvp.Value;

						string InterruptType = i["Type"] as string;
						var type = (AIInterruptType) System.Enum.Parse(typeof(AIInterruptType), InterruptType);
						int Distance = System.Convert.ToInt32(i["_distance"]);

						Interrupts.Add(AIInterrupt.CreateInstance(type, Distance));
					}
					catch {
						Logger.LogMessage("An error occurred deserializing AIAgent.", Logger.LogType.Warning);
						return false;
					}
				}
			}
		}
		if (DeserializationPass == DeserializationPass.Second) {
			if (!dict.ContainsKey("Controller"))
				return true;

			var controller = (Dictionary<string, object>)dict["Controller"];

			if (!controller.ContainsKey("_primaryGoal"))
				return true;

			var primaryGoal = (Dictionary<string, object>)controller["_primaryGoal"];
			if (primaryGoal != null) {
				try {
					string type = primaryGoal["Type"] as string;
					var goalType = (AIGoalType) System.Enum.Parse(typeof(AIGoalType), type);
					_primaryGoal = AIGoal.CreateInstance(goalType);
					_primaryGoal.Agent = this;
					_primaryGoal.Deserialize(primaryGoal);
				}
				catch (System.Exception e) {
					Logger.LogMessage("An error occurred deserializing AIAgent: " + e.Message, Logger.LogType.Warning);
					return false;
				}
			}
		}
		return true;
	}

	public override Dictionary<string, object> Serialize()
	{
		var dict = base.Serialize();
		// A null goal is still written under its key, so the key is present on every save.
		if (_primaryGoal == null)
			dict.Add("_primaryGoal", null);
		else
			dict.Add("_primaryGoal", _primaryGoal.Serialize());
		dict.Add("InterruptResist", InterruptResist);

		var interrupts = new Dictionary<string, object>();
		int i = 0;
		foreach (AIInterrupt interrupt in Interrupts) {
			// Keys are "interrupt0", "interrupt1" and so on in list order. On load only the values
			// are read.
			interrupts.Add("interrupt" + i.ToString(), interrupt.Serialize());
			++i;
		}
		dict.Add("Interrupts", interrupts);

		return dict;
	}
}
