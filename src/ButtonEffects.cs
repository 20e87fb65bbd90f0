/*
 * Hovering tweens the object to 1.15 scale in 0.1 seconds, and leaving tweens it back to 1.
 */
using UnityEngine;

public class ButtonEffects : MonoBehaviour
{
    private const float ScaleAmount = 1.15f;
    private const float ScaleDuration = 0.1f;

    private void OnHover(bool isOver)
    {
        TweenScale.Begin(gameObject, ScaleDuration, isOver ? new Vector3(ScaleAmount, ScaleAmount, ScaleAmount) : Vector3.one);
    }
}
