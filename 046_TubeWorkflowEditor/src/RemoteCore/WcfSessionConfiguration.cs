using System.ServiceModel;

namespace RemoteCore.WCF.Configuration
{
	/// <summary>
	/// How the service contracts exchange their data: every operation carries a raw stream written
	/// and read with the binary type definitions of the TubeScan objects.
	/// </summary>
	public enum DataContractType
	{
		BinaryStream
	}

	/// <summary>
	/// Session settings of the WCF channels between the QLink editor and TubeScan: named pipes on
	/// this machine unless TCP is chosen, streamed transfer, no transport security.
	/// </summary>
	public static class WcfSessionConfiguration
	{
		public static DataContractType DataContractType { get; set; } = DataContractType.BinaryStream;

		public static bool UseTcp { get; set; } = false;

		public static TransferMode TransferMode { get; set; } = TransferMode.Streamed;

		public static SecurityMode TcpSecurityMode { get; set; } = SecurityMode.None;

		public static bool TcpReliableSessionEnabled { get; set; } = false;

		public static NetNamedPipeSecurityMode PipeSecurityMode { get; set; } = NetNamedPipeSecurityMode.None;
	}
}
