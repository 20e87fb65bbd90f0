/*
 * Holds a two-value enable condition with DoNothing set explicitly to zero, the enum default.
 */
namespace AnimationOrTween
{
	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
	}
}
