/// <summary>
/// Enum with two preparation actions: load and unload.
/// </summary>
public enum PreparationType
{
	Preparation_Load,
	Preparation_Unload
}
