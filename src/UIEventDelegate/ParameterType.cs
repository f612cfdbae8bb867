/*
 * Enum telling whether a parameter is passed by value or by reference.
 */
namespace UIEventDelegate
{
	public enum ParameterType
	{
		Value,
		Reference
	}
}
