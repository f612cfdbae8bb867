namespace dradelin.Engine.AI
{
	/// <summary>
	/// Text helpers for the GOAP logs.
	/// </summary>
	public static class GoapAgent
	{
		public static string PrettyPrint(GoapAction action)
		{
			return action != null ? action.GetType().Name : "null";
		}
	}
}
