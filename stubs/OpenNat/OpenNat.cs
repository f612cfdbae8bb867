// Stand-in for Open.Nat (UPnP / NAT-PMP port mapping): no router answers here, so discovery fails as Open.Nat does when none answers.
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Open.Nat
{
	[Flags]
	public enum PortMapper
	{
		Pmp = 1,
		Upnp = 2
	}

	public enum Protocol
	{
		Tcp,
		Udp
	}

	public class Mapping
	{
		public Protocol Protocol { get; private set; }
		public int PrivatePort { get; private set; }
		public int PublicPort { get; private set; }
		public string Description { get; private set; }

		public Mapping(Protocol protocol, int privatePort, int publicPort, string description)
		{
			Protocol = protocol;
			PrivatePort = privatePort;
			PublicPort = publicPort;
			Description = description;
		}
	}

	public abstract class NatDevice
	{
		public abstract Task<IPAddress> GetExternalIPAsync();
		public abstract Task CreatePortMapAsync(Mapping mapping);
	}

	public class NatDeviceNotFoundException : Exception
	{
		public NatDeviceNotFoundException() : base("No NAT device was found") { }
	}

	public class NatDiscoverer
	{
		public static readonly TraceSource TraceSource = new TraceSource("Open.NAT");

		// Searches until the token is cancelled; with no router answering, the task then faults
		// with NatDeviceNotFoundException, as Open.Nat's does.
		public async Task<NatDevice> DiscoverDeviceAsync(PortMapper portMapper, CancellationTokenSource cancellationTokenSource)
		{
			TraceSource.TraceEvent(TraceEventType.Information, 0, "Start Discovery (" + portMapper + ")");
			try
			{
				await Task.Delay(Timeout.Infinite, cancellationTokenSource.Token).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
			}
			TraceSource.TraceEvent(TraceEventType.Information, 0, "Device not found");
			throw new NatDeviceNotFoundException();
		}
	}
}
