/*
 * Declares a faction model that exposes its actor list and a spell for each point of interest.
 */
using System.Collections.Generic;

public interface IFactionModel
{
    List<Actor> Actors { get; }
    Dictionary<PointOfInterest,Spell> POISpells { get; set; }
}
