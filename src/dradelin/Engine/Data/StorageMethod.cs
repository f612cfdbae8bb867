/*
 * Enum of data storage formats: XML, binary or JSON.
 */
namespace dradelin.Engine.Data
{
	public enum StorageMethod
	{
		XML,
		Binary,
		JSON
	}
}
