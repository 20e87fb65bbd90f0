/*
 * Computes a float on every read from a base value and named modifiers, and never returns less
 * than 0.125. Multiplicative modifiers are fractions of the base, additive ones are flat amounts,
 * and each is keyed by an id so callers can later replace or remove it. Serialize and Deserialize
 * carry the two modifier tables as string-to-object dictionaries.
 */
using UnityEngine;
using System.Collections.Generic;
using Bridaro.Common;
using System;

public class AdjustableProperty : IJSSerializable
{
    /// <summary>
    /// Keys are caller-chosen ids, and one id may sit in both tables; RemoveModifier drops it from
    /// both.
    /// </summary>
    private Dictionary<string, float> _additiveModifiers;
    private Dictionary<string, float> _multiplicativeModifiers;

    public AdjustableProperty(float baseValue)
    {
        _additiveModifiers = new Dictionary<string, float>();
        _multiplicativeModifiers = new Dictionary<string, float>();

        BaseValue = baseValue;
    }

    public float FloatValue { get { return CalculateValue(); } }
    /// <summary>
    /// Truncates toward zero, so the 0.125 floor reads as 0.
    /// </summary>
    public int IntValue { get { return (int)CalculateValue(); } }
    public float BaseValue { get; set; }

    private float CalculateValue()
    {
        // Example: base 10 with multiplicative 0.5 and 0.2 and additive 3 gives 10 + 5 + 2 + 3 =
        // 20. A multiplicative -2 gives -10, which is clamped up to 0.125.
        float totalMultiplicativeModifier = 0;
        foreach (KeyValuePair<string, float> multiplicativeModifier in _multiplicativeModifiers)
        {
            totalMultiplicativeModifier += multiplicativeModifier.Value * BaseValue;
        }

        float totalAdditiveModifier = 0;
        foreach (KeyValuePair<string, float> additiveModifier in _additiveModifiers)
        {
            totalAdditiveModifier += additiveModifier.Value;
        }

        return Mathf.Max(BaseValue + totalMultiplicativeModifier + totalAdditiveModifier, 0.125f);
    }

    /// <summary>
    /// Reusing an id overwrites its earlier value instead of stacking.
    /// </summary>
    public void AddAdditiveModifier(string id, float mod)
    {
        if (_additiveModifiers.ContainsKey(id))
        {
            _additiveModifiers[id] = mod;
        }
        else
        {
            _additiveModifiers.Add(id, mod);
        }
    }

    public void AddMultiplicativeModifier(string id, float mod)
    {
        if (_multiplicativeModifiers.ContainsKey(id))
        {
            _multiplicativeModifiers[id] = mod;
        }
        else
        {
            _multiplicativeModifiers.Add(id, mod);
        }
    }

    public void RemoveModifier(string id)
    {
        _multiplicativeModifiers.Remove(id);
        _additiveModifiers.Remove(id);
    }

    public bool Deserialize(Dictionary<string, object> dict)
    {
        try
        {
            Dictionary<string, object> modifiers = (Dictionary<string, object>)dict["_additiveModifiers"];
            // If a later cast or conversion throws, the additive table already holds the new
            // entries when false is returned.
            _additiveModifiers.Clear();
            foreach (KeyValuePair<string, object> modifier in modifiers)
            {
                AddAdditiveModifier(modifier.Key, Convert.ToSingle(modifier.Value));
            }

            _multiplicativeModifiers.Clear();
            modifiers = (Dictionary<string, object>)dict["_multiplicativeModifiers"];
            foreach (KeyValuePair<string, object> modifier in modifiers)
            {
                AddMultiplicativeModifier(modifier.Key, Convert.ToSingle(modifier.Value));
            }
        }
        catch
        {
            Logger.LogMessage("An error occurred deserializing AdjustableProperty class.", Logger.LogType.Warning);
            return false;
        }

        return true;
    }

    public Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        // The live tables are stored by reference, not copied.
        dict.Add("_additiveModifiers", _additiveModifiers);
        dict.Add("_multiplicativeModifiers", _multiplicativeModifiers);
        return dict;
    }
}
