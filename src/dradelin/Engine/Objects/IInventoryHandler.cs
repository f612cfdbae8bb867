/*
 * Contract for any object that holds a settable IInventory through Inv.
 */
namespace dradelin.Engine.Objects
{
	public interface IInventoryHandler
	{
	    IInventory Inv { get; set; }
	}
}
