using System;

/// <summary>
/// Inspector tooltip text of a field.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ToolTipAttribute : Attribute
{
	public readonly string text;

	public ToolTipAttribute(string tooltip)
	{
		text = tooltip;
	}
}
