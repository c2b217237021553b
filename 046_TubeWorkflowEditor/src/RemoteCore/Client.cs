/*
 * Creates WCF client proxies for the TubeScan services. Each public Make method passes only its
 * contract type and endpoint name to MakeChannel. MakeChannel picks a TCP or named pipe binding
 * with the given transfer and security settings and appends the name to the matching base address.
 * Every call returns a new channel.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using RemoteCore.WCF.Configuration;
using RemotableObjects.WcfService.Interface;
using TubeStorage.Binary;

namespace RemoteCore.WCF.ClientServer
{
	/// <summary>
	/// Makes the client channels to the TubeScan services. Each service has its own endpoint under
	/// the TubeScan base address: net.pipe://localhost/TubeScan/&lt;Name&gt; or, with TCP,
	/// net.tcp://localhost:8733/TubeScan/&lt;Name&gt;.
	/// </summary>
	public static class Client
	{
		/// <summary>
		/// The base addresses end with a slash, so the name appended by MakeChannel becomes the
		/// last path segment of the endpoint.
		/// </summary>
		private const string PipeBaseAddress = "net.pipe://localhost/TubeScan/";
		/// <summary>
		/// The TCP base address names the local host and a fixed port, so TCP mode also reaches
		/// only a service on this machine.
		/// </summary>
		private const string TcpBaseAddress = "net.tcp://localhost:8733/TubeScan/";

		/// <summary>
		/// The public methods differ only in contract type and endpoint name. All transport
		/// settings are handed through unchanged.
		/// </summary>
		public static IWcfDataService MakeWcfDataChannel(DataContractType dataContractType, bool useTcp, TransferMode transferMode,
			SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, NetNamedPipeSecurityMode pipeSecurityMode, BinaryTypeDef knownTypes)
		{
			return MakeChannel<IWcfDataService>("Data", useTcp, transferMode, tcpSecurityMode, tcpReliableSessionEnabled, pipeSecurityMode);
		}

		public static IWcfJobService MakeWcfJobChannel(DataContractType dataContractType, bool useTcp, TransferMode transferMode,
			SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, NetNamedPipeSecurityMode pipeSecurityMode, BinaryTypeDef knownTypes)
		{
			return MakeChannel<IWcfJobService>("Job", useTcp, transferMode, tcpSecurityMode, tcpReliableSessionEnabled, pipeSecurityMode);
		}

		public static IWcfWorkflowService MakeWcfWorkflowChannel(DataContractType dataContractType, bool useTcp, TransferMode transferMode,
			SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, NetNamedPipeSecurityMode pipeSecurityMode, BinaryTypeDef knownTypes)
		{
			return MakeChannel<IWcfWorkflowService>("Workflow", useTcp, transferMode, tcpSecurityMode, tcpReliableSessionEnabled, pipeSecurityMode);
		}

		public static IWcfRollTicketChangeService MakeWcfRollTicketChangeChannel(DataContractType dataContractType, bool useTcp, TransferMode transferMode,
			SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, NetNamedPipeSecurityMode pipeSecurityMode, BinaryTypeDef knownTypes)
		{
			return MakeChannel<IWcfRollTicketChangeService>("RollTicketChange", useTcp, transferMode, tcpSecurityMode, tcpReliableSessionEnabled, pipeSecurityMode);
		}

		public static IWcfConfigService MakeWcfConfigChannel(DataContractType dataContractType, bool useTcp, TransferMode transferMode,
			SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, NetNamedPipeSecurityMode pipeSecurityMode, BinaryTypeDef knownTypes)
		{
			return MakeChannel<IWcfConfigService>("Config", useTcp, transferMode, tcpSecurityMode, tcpReliableSessionEnabled, pipeSecurityMode);
		}

		public static IWcfFileService MakeWcfFileChannel(DataContractType dataContractType, bool useTcp, TransferMode transferMode,
			SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, NetNamedPipeSecurityMode pipeSecurityMode, BinaryTypeDef knownTypes)
		{
			return MakeChannel<IWcfFileService>("File", useTcp, transferMode, tcpSecurityMode, tcpReliableSessionEnabled, pipeSecurityMode);
		}

		/// <summary>
		/// The data travels as streams, so the message size is not limited; the binary type
		/// definitions are applied by the client wrappers that read those streams.
		/// </summary>
		private static T MakeChannel<T>(string name, bool useTcp, TransferMode transferMode,
			SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, NetNamedPipeSecurityMode pipeSecurityMode)
		{
			Binding binding;
			string address;
			if (useTcp)
			{
				// The reliable session flag goes to the NetTcpBinding constructor.
				// MaxReceivedMessageSize has to be raised on each binding separately, because the
				// WCF default is 65536 bytes.
				binding = new NetTcpBinding(tcpSecurityMode, tcpReliableSessionEnabled) { TransferMode = transferMode, MaxReceivedMessageSize = long.MaxValue };
				address = TcpBaseAddress + name;
			}
			else
			{
				// Only pipeSecurityMode applies here; tcpSecurityMode and the reliable session
				// flag have no effect on this path.
				binding = new NetNamedPipeBinding(pipeSecurityMode) { TransferMode = transferMode, MaxReceivedMessageSize = long.MaxValue };
				address = PipeBaseAddress + name;
			}
			// CreateChannel does not connect. WCF opens the channel on the first call or an
			// explicit Open, so an unreachable service shows up then rather than here.
			return new ChannelFactory<T>(binding, new EndpointAddress(address)).CreateChannel();
		}
	}
}
