// Stand-in for the Wwise Unity integration (AkUtilities): Wwise short ids, which name triggers, events and states by number.
using System.Text;

public class AkUtilities
{
	public class ShortIDGenerator
	{
		// 32-bit FNV-1 hash of the lower-case name.
		public static uint Compute(string in_name)
		{
			uint hash = 2166136261;
			foreach (byte b in Encoding.UTF8.GetBytes(in_name.ToLowerInvariant()))
			{
				hash *= 16777619;
				hash ^= b;
			}
			return hash;
		}
	}
}
