/// <summary>
/// For determining whether an actor would be friendly.
/// </summary>
public delegate bool ActorFriendliness(Actor actor);
