namespace dradelin.Game.Networking
{
	/// <summary>
	/// NCNotAccessible is 0, so a value left unset reads as no Internet access; the values follow
	/// declaration order.
	/// </summary>
	public enum NetConnectivity
	{
		NCNotAccessible, //! Connection to the Internet is not available.
		NCDirectPublicClient, //! Direct connection to the Internet is available.
		NCDirectPrivateClient, //! Direct connection is available, but there is a firewall or other UPnP enabled device.
		NCHolePunchTroughClient,//! You are behing a NAT that doesn't support UPnP. And the destination peer doesn't support direct connection.
		NCHolePunchTroughServer //! You are behind a NAT that doesn't support UPnP. But the destination peer supports direct connection.
		/*
			* When creating or joining a session. It's necessary to determine which kind of internet connectivity we got. 
		*/
	}
}
