using System;

/// <summary>
/// Marks an int or enum field as a bit mask of the given flag enum, so the inspector shows one
/// toggle per flag.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class BitMaskAttribute : Attribute
{
	public Type propType;

	public BitMaskAttribute(Type aType)
	{
		propType = aType;
	}
}
