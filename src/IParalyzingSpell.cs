/*
 * Declares an internal spell contract with a settable shader name and a duration-unit flag.
 */
using System;
using UnityEngine;

internal interface IParalyzingSpell
{
    String ParalyzedShaderName { get; set; }
    bool IsDurationInHalfTurns { get; }
}
