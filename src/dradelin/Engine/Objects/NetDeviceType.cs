/*
 * Explicit values 0 to 8 name concrete devices, with -1 for Unknown and 42 for SubGrid.
 */
namespace dradelin.Engine.Objects
{
	public enum NetDeviceType
	{
		Unknown = -1,
		EntryPoint = 0,
		Server = 1,
		PC = 2,
		Alarm = 3,
		Firewall = 4,
		ConnectedDevice = 5,
		IDS = 6,
		Phone = 7,
		Door = 8,
		SubGrid = 42
	}
}
