/*
 * Enum of easing curve shapes: step, linear, sine, and polynomial powers two through five.
 */
namespace dradelin.Core.Curves
{
	public enum EasingType
	{
		Step,
		Linear,
		Sine,
		Quadratic,
		Cubic,
		Quartic,
		Quintic
	}
}
