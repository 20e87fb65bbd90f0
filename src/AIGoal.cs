using System.Collections.Generic;

/// <summary>
/// Base of all AI goals. A goal starts with Begin, is polled by Tick until it returns true, and
/// saves its Type so CreateInstance can rebuild it.
/// </summary>
public abstract class AIGoal : IJSSerializable
{
	protected bool _finishedMoving;
	protected bool _finishedCasting;

	/// <summary>
	/// The AIAgent that will carry out this goal.
	/// </summary>
	public AIAgent Agent { get; set; }

	public AIGoalType Type { get; protected set; }

	protected AIGoal(AIGoalType type)
	{
		Type = type;
		_finishedMoving = false;
		_finishedCasting = false;
	}

	public static AIGoal CreateInstance(AIGoalType type)
	{
		AIGoal goal = null;
		// Unhandled types return null, which the caller then dereferences.
		switch (type) {
			case AIGoalType.Attack:
				goal = new AIGoalAttack();
				break;
			case AIGoalType.Guard:
				goal = new AIGoalGuard();
				break;
			case AIGoalType.Heal:
				goal = new AIGoalHeal();
				break;
			case AIGoalType.MoveTo:
				goal = new AIGoalMoveTo();
				break;
			case AIGoalType.Patrol:
				goal = new AIGoalPatrol();
				break;
		}
		return goal; 
	}

	/// <summary>
	/// Returns whether this goal can be accomplished immediately.
	/// </summary>
	public virtual bool CanBeAccomplished()
	{
		return false;
	}

	/// <summary>
	/// Starts this goal.
	/// </summary>
	public virtual void Begin()
	{
	}

	/// <summary>
	/// Marks that this agent has finished moving and should consider casting any beneficial spells.
	/// If it has opportunities, it will wait. Otherwise, this goal is over.
	/// </summary>
	public virtual void OnMoveFinished()
	{
		_finishedMoving = true;
		// The goal finishes only after this callback sets _finishedCasting, which subclasses check
		// in Tick.
		Agent.ConsiderSpells(() => {
			_finishedCasting = true;
		});
	}

	/// <summary>
	/// Returns true when this goal is complete and the AIController should 
	/// think again.
	/// </summary>
	public abstract bool Tick();

	public virtual bool Deserialize (Dictionary<string, object> dict)
	{
		return true;
	}

	public virtual Dictionary<string, object> Serialize()
	{
		var dict = new Dictionary<string, object>();
		dict.Add("Type", Type);
		return dict;
	}
}
