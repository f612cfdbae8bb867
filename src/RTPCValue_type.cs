/// <summary>
/// Enum of RTPC value scopes: default, global, game object, or unavailable.
/// </summary>
public enum RTPCValue_type
{
	RTPCValue_Default,
	RTPCValue_Global,
	RTPCValue_GameObject,
	RTPCValue_Unavailable
}
