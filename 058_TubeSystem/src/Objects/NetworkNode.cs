using AuxiliaryFunctions.IO;
using NLog;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace TubeSystem.Objects
{
	/// <summary>
	/// 
	/// </summary>
	public class NetworkNode
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		private Uri m_Uri;

		private IPAddress m_IP = IPAddress.None;

		/// <summary>
		/// 
		/// </summary>
		public LocationKind LocationKind
		{
			get
			{
				var locationKind = LocationKind.Unknown;
				if (m_Uri != null && m_Uri.IsAbsoluteUri)
				{
					locationKind = m_Uri.IsLoopback ? LocationKind.Local : LocationKind.Remote;
				}
				return locationKind;
			}
		}

		/// <summary>
		/// Gets the UNCI pp path.
		/// </summary>
		/// <value>
		/// The UNCI pp path.
		/// </value>
		public string UNCIPPath { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkNode" /> class.
		/// </summary>
		public NetworkNode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkNode" /> class.
		/// </summary>
		/// <param name="path">The path.</param>
		public NetworkNode(string path)
		{
			path = EvaluateSymbolicLink(path);
			// Relative paths also parse, and a relative Uri has no host, so the IP lookup can fail
			// and leave m_IP at None.
			if (Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out m_Uri))
			{
				UpdateIPAddress();
			}
			
			if (m_IP != IPAddress.None)
			{
				var Host = m_Uri.Host;
				if (!string.IsNullOrWhiteSpace(Host))
				{
					// Only the first occurrence of the host text, matched regardless of case, is
					// replaced.
					var hostIndex = path.IndexOf(Host, StringComparison.OrdinalIgnoreCase);
					if (hostIndex >= 0)
						path = path.Substring(0, hostIndex) + m_IP.ToString() + path.Substring(hostIndex + Host.Length);
				}
			}
			// Falls back to the path without substitution when resolution failed.
			UNCIPPath = path;
		}

		private static string EvaluateSymbolicLink(string path)
		{
			try
			{
				string target = SymbolicLink.GetTarget(path);
				// Link resolution failures are ignored, and the original path is used.
				if (target != null)
					return target;
			}
			catch { }
			return path;
		}

		/// <summary>
		/// Updates the IP address.
		/// </summary>
		private void UpdateIPAddress()
		{
			try
			{
				if (m_Uri.IsLoopback)
				{
					m_IP = IPAddress.Loopback;
				}
				else if (m_Uri.HostNameType == UriHostNameType.IPv4)
				{
					m_IP = IPAddress.Parse(m_Uri.Host);
				}
				else if (m_Uri.HostNameType == UriHostNameType.IPv6)
				{
					log.Warn("Detected IPv6 address: {0}", m_Uri.Host);
					m_IP = IPAddress.Parse(m_Uri.Host);
				}
				else
				{
					// Prefers an IPv4 address and otherwise takes the first address of any family,
					// calling DNS a second time.
					var ipv4Address = Dns.GetHostEntry(m_Uri.Host).AddressList.FirstOrDefault(p => p.AddressFamily == AddressFamily.InterNetwork);
					m_IP = ipv4Address == null ? Dns.GetHostEntry(m_Uri.Host).AddressList[0] : ipv4Address;
				}
			}
			catch (Exception ex) // All exceptions are being eaten here
			{
				// Any failure leaves None, so the constructor keeps the host name in the path.
				m_IP = IPAddress.None;
				log.Warn(ex, "Could not resolve IPv4 address from DNS name {0}", m_Uri.IsAbsoluteUri ? m_Uri.Host : m_Uri.OriginalString);
			}
		}
	}
}
