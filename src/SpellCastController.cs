/*
 * Runs spells one at a time through a lazily created shared instance: Cast queues a spell, each
 * Update call either updates the current spell or starts the next queued one, and FinishSpellCast
 * frees the slot for the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class SpellCastController
{
    private SpellCastController()
    {
        SpellCastQueue = new Queue<Spell>();
    }

    private static SpellCastController _instance = null;

    public static SpellCastController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SpellCastController();
            }

            return _instance;
        }
    }

    public Queue<Spell> SpellCastQueue { get; set; }
    private Spell CurrentSpell { get; set; }
    public Action<Spell> SpellCastStarted { get; set; }
    public Action<Spell> SpellCastFinished { get; set; }

    /// <summary>
    /// The next Instance access builds a fresh controller with an empty queue and no handlers.
    /// </summary>
    public static void ClearInstance()
    {
        _instance = null;
    }

    public void Cast(Spell spell)
    {
        SpellCastQueue.Enqueue(spell);
    }

    public void FinishSpellCast(Spell spell)
    {
        // The reference check ignores finishes for any spell that isn't current, and an idle
        // controller given null still raises SpellCastFinished with null.
        if ((object)spell == (object)CurrentSpell)
        {
            if (SpellCastFinished != null)
            {
                SpellCastFinished(spell);
            }
            CurrentSpell = null;
        }
    }

    public void Update()
    {
        if (CurrentSpell != null)
        {
            CurrentSpell.Update();
        }
        else if (SpellCastQueue.Count > 0)
        {
            // A dequeued spell starts here but gets its first Update only on the following call.
            CurrentSpell = SpellCastQueue.Dequeue();
            if (SpellCastStarted != null)
            {
                SpellCastStarted(CurrentSpell);
            }
            CurrentSpell.StartCast();
        }
    }
}
