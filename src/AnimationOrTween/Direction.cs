/*
 * Holds a direction enum whose signed values make Reverse the negation of Forward.
 */
namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}
}
