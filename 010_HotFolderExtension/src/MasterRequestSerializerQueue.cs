/*
 * Queues outgoing request objects and writes each one as a JSON file into a directory on a
 * dedicated background thread, then tracks which responses are still outstanding. Add appends to
 * the queue under m_Lock, or replaces the newest entry of the same type, and signals an
 * AutoResetEvent. The worker drains the queue through TryGetFirst and Serialize. After each
 * successful write, WaitForResponse records the expected response name with a timestamp in
 * m_SentRequests. A FileWatcher callback clears that entry when the response file appears, and a
 * timer drops entries older than the configured timeout with a popup. Each warning is suppressed
 * only once it has already been shown and its messageDisabled callback has set the matching
 * disabled flag to true.
 */
using Newtonsoft.Json;
using NLog;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TubeContracts.Infrastructure;


namespace HotFolderExtension
{
	internal class MasterRequestSerializerQueue
	{
		//-------------------------------------------------------------------------
		private string m_Directory;
		private static Logger log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Pending requests in send order, guarded by m_Lock; the string is both the key that
		/// overwriteLast matches on and the output file name without extension.
		/// </summary>
		private LinkedList<(object request, string type)> m_Requests = new LinkedList<(object request, string type)>();
		private Thread m_Worker;
		private object m_Lock = new object();
		/// <summary>
		/// Auto-reset, so several Set calls made before the worker wakes collapse into one wake-up,
		/// which is why the worker drains the whole queue each time.
		/// </summary>
		private AutoResetEvent m_ResetEvent = new AutoResetEvent(false);
		private HotFolderExtensionSettings m_HotFolderExtensionSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Hotfolder] as HotFolderExtensionSettings ;
		private IStatusMessageService m_StatusMessageService = ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.StatusMessage] as IStatusMessageService ;
		/// <summary>
		/// Keyed by the expected response name, with the last send time as the value; guarded by
		/// m_ResponseLock because the worker, the watcher callback and the timer all touch it.
		/// </summary>
		private Dictionary<string, DateTime> m_SentRequests = new Dictionary<string, DateTime>();
		private bool m_WarnedSendError,m_WarnedTimeout, m_WarnedSendDisabled, m_WarnedTimoutDisabled;
		private object m_ResponseLock = new object();
		private FileWatcher m_ResponseWatcher;
		/// <summary>
		/// Per-response-name counterparts of the warned and disabled flags, so each response name
		/// has its own suppression state.
		/// </summary>
		private HashSet<string> m_WarnedWaitingForResponse = new HashSet<string>();
		private HashSet<string> m_WarnedWaitingForResponseDisabled = new HashSet<string>();
		private System.Threading.Timer m_Timer;

		public MasterRequestSerializerQueue( string directory )
		{
			m_Directory = directory;
			m_ResponseWatcher = new FileWatcher( m_Directory, "*Response.json" , false);
			m_ResponseWatcher.Created += OnResponseReceived;

			m_Worker = new Thread( BackgroundSender );
			m_Worker.Name = "BackgroundSender: " + directory;
			m_Worker.IsBackground = true;
			m_Worker.Start() ;

			// The timeout check runs on a thread-pool timer, using FileWatcher.TIMER_INTERVAL both
			// as the first delay and as the period.
			m_Timer = new System.Threading.Timer(OnResponseTimedOut, null, FileWatcher.TIMER_INTERVAL, FileWatcher.TIMER_INTERVAL);
		}

		/// <summary>
		/// With overwriteLast the search runs from the tail, so only the newest entry of that type
		/// is replaced and it keeps its place; for example, queue [A1, B, A2] plus a new A3 gives
		/// [A1, B, A3].
		/// </summary>
		public void Add( object request, string type , bool overwriteLast)
		{
			lock ( m_Lock )
			{
				if ( overwriteLast )
				{
					for ( var node = m_Requests.Last ; node != null ; node = node.Previous )
						if ( node.Value.type == type )
						{
							node.Value = (request, type);
							// Returning without Set is enough, because the replaced node is still
							// queued and will be picked up by the next drain.
							return ;
						}
				}
				m_Requests.AddLast( (request, type) ) ;
			}
			m_ResetEvent.Set();
		}

		private void BackgroundSender()
		{
			// WaitOne without a timeout only ever returns true, so this loop lasts for the
			// thread's lifetime; IsBackground keeps it from holding the process open.
			while ( m_ResetEvent.WaitOne() )
			{
				// TryGetFirst takes each item out under the lock, so Serialize does its file I/O
				// without holding m_Lock and Add is not blocked meanwhile.
				while ( TryGetFirst( out var item ) )
					Serialize( item.Item1, item.Item2 );
			}
		}

		private void Serialize( object req , string fileName )
		{
			string s = JsonConvert.SerializeObject( req , Formatting.Indented );
			if ( m_HotFolderExtensionSettings.StoreCommunicationBackup )
				log.Info( "Sending {0}: {1}" , fileName , s ) ;

			// For example, type "GetOrderRequest" is written to
			// "<directory>/GetOrderRequest.json".
			string file = Path.Combine( m_Directory , fileName + ".json" ) ;
			try
			{
				// OpenFile retries the exclusive open for up to 100 ms and throws TimeoutException
				// otherwise, which lands in the catch below.
				using ( var writer = new StreamWriter( OpenFile( file, 100 ) ) )
				{
					writer.BaseStream.SetLength( 0 );
					writer.Write( s );
				}
				// Only reached after a successful write, so a failed send is never tracked for a
				// response timeout.
				WaitForResponse( fileName );
				// Clearing the flag lets the next send failure pop up again.
				m_WarnedSendError = false;
			}
			catch ( Exception exc )
			{
				if (!m_WarnedSendError || !m_WarnedSendDisabled)
				{
					m_WarnedSendError = true;
					log.Warn( exc, "Couldn't write request {0} to {1}", s, file );
					m_StatusMessageService.PopupMessage($"Couldn't send {fileName} to {m_Directory}. TubeScan client won't be synchronized.",messageDisabled: SendErrorDisabled);
				}
			}
		}

		private void WaitForResponse( string req )
		{
			// For example, "LoadRollRequest" becomes "LoadRollResponse", which matches the base
			// file name that OnResponseReceived removes.
			string resp = req.Replace( "Request", "Response" );
			lock (m_ResponseLock)
			{
				if ( m_SentRequests.ContainsKey( resp ) )
				{
					if (!GetWarnedWaitingForResponse(resp) || !GetWarnedWaitingForResponseDisabled(resp))
					{
						SetWarnedWaitingForResponse(resp, true);
						m_StatusMessageService.PopupMessage($"Sending new '{req}' to '{m_Directory}' while still waiting for response of last request.", messageDisabled: x => SetWarnedWaitingForResponseDisabled(resp, x));
					}

					// Refreshing the timestamp makes the timeout count from the latest send of
					// this request, not from the first.
					m_SentRequests[resp] = DateTime.Now ;
				}
				else
					m_SentRequests.Add( resp , DateTime.Now ) ;
			}
		}

		private void SendErrorDisabled( bool disabled )
		{
			m_WarnedSendDisabled = disabled;
		}

		private void TimeoutDisabled(bool disabled)
		{
			m_WarnedTimoutDisabled = disabled;
		}

		/// <summary>
		/// Only response names known to GetResponseType are handled; the returned type serves only
		/// as that filter, and any other matching file is left on disk.
		/// </summary>
		private void OnResponseReceived( Object sender , FileSystemEventArgs e )
		{
			var watcher = (FileWatcher)sender;
			var type = GetResponseType( e.FullPath );
			if ( type != null )
			{
				lock (m_ResponseLock)
				{
					string resp = Path.GetFileNameWithoutExtension( e.FullPath );
					// A response that arrived in time clears the global timeout warning, so the
					// next timeout pops up again.
					if ( m_SentRequests.Remove( resp ) )
					{
						m_WarnedTimeout = false;
					}

					SetWarnedWaitingForResponse(resp, false);
				}

				using ( var reader = new StreamReader( e.FullPath ) )
				{
					var responseStr = reader.ReadToEnd() ;
					// A plain text search for an "Error" property decides whether the body is read
					// as an ErrorResponse; other bodies are not parsed.
					if ( responseStr.Contains( "\"Error\":" ) )
					{
						var error = JsonConvert.DeserializeObject<ErrorResponse>( responseStr );
						m_StatusMessageService.PopupMessage(  "Received client error: " + error.Error ) ;
					}
				}
				File.Delete( e.FullPath );
			}
		}

		private void OnResponseTimedOut(object state)
		{
			lock (m_ResponseLock)
			{
				// The keys are copied first because removing entries from a Dictionary while
				// enumerating it would throw.
				var keys = m_SentRequests.Keys.ToArray() ;
				var now = DateTime.Now;
				foreach ( var key in keys )
				{
					var time = m_SentRequests[key];
					// For example, with SynchronizationTimeoutSeconds = 30, an entry sent more
					// than 30000 ms ago is reported and removed, so each timed-out send is
					// reported at most once.
					if ( now.Subtract(time).TotalMilliseconds > m_HotFolderExtensionSettings.SynchronizationTimeoutSeconds * 1000 )
					{
						if ( !m_WarnedTimeout || !m_WarnedTimoutDisabled )
						{
							m_WarnedTimeout = true;
							m_StatusMessageService.PopupMessage( "Response timeout for "+key+" in "+m_Directory+"." , messageDisabled: TimeoutDisabled);
						}
						m_SentRequests.Remove( key );
					}
				}
			}
		}

		/// <summary>
		/// Opens the specified file for writing, grabbing an exclusive lock. If the file already
		/// exists, the file will be truncated to zero length.
		/// The file exclusive lock will remain as long as the stream is not disposed ( closed ).
		/// </summary>
		/// <param name = "file" >The file to be opened for (exclusive) writing.</param>
		/// <param name = "timeoutMillis" >Timeout waiting for access to the file.</param>
		/// <returns>A handle to the file as a FileStream.</returns>
		/// <exception cref = "TimeoutException">If the file could not be writed to within the timeout.</exception>
		private static FileStream OpenFile(string file, int timeoutMillis)
		{
			DateTime start = DateTime.Now;
			Exception exception = null;
			// Retries back to back without delay and keeps the last failure as the inner
			// exception; if timeoutMillis is 0 or less, the loop never runs and the inner
			// exception is null.
			while (DateTime.Now.Subtract(start).TotalMilliseconds < timeoutMillis)
			{
				try
				{
					return File.Open(file, FileMode.Create, FileAccess.Write, FileShare.None);
				}
				catch (Exception ex)
				{
					exception = ex;
				}
			}
			throw new TimeoutException("Couldn't open file exclusive " + file, exception);
		}

		private Type GetResponseType( string fileName )
		{
			// GetOrder and GetCurrentOrder responses share a type, names starting with
			// "Notification_" map to the notification base type, and anything else gives null.
			switch ( Path.GetFileNameWithoutExtension( fileName ) )
			{
				case "GetOrderResponse":
				case "GetCurrentOrderResponse":
					return typeof(GetOrderResponse) ;
				case "SubscriptionResponse":
					return typeof(ConnectNotificationType) ;
				case "LoadRollResponse":
					return typeof(LoadRollResponse) ;
				case "NameRollResponse":
					return typeof(NameRollResponse) ;
				case "AddOrderResponse":
					return typeof(AddOrderResponse) ;
				case "AddOrderPositionResponse":
					return typeof(AddOrderPositionResponse) ;
				case "SystemStateResponse":
					return typeof(SystemStates) ;
				case "SpliceResponse":
					return typeof(SpliceResponse) ;
				case "LaneChangeResponse":
					return typeof(LaneChangeResponse) ;
				case "RepeatChangeResponse":
					return typeof(RepeatChangeResponse) ;
				case "CounterResetResponse":
					return typeof(CounterResetResponse) ;
				case "JobLoadResponse":
					return typeof(JobLoadResponse) ;
				default:
					if ( Path.GetFileNameWithoutExtension( fileName).StartsWith("Notification_"))
						return typeof(ConnectNotificationBase);
					return null;
			}
		}

		/// <param name="first">the first item</param>
		/// <returns>if false the list was empty. if true you actually received an item</returns>
		private bool TryGetFirst( out (object,string) first )
		{
			// Reading the head and removing it under one lock keeps this atomic against Add
			// replacing that node.
			lock ( m_Lock )
			{
				var node = m_Requests.First;
				if ( node == null )
				{
					first = (null, null);
					return false;
				}
				m_Requests.RemoveFirst();
				first = node.Value;
				return true;
			}
		}

		private bool GetWarnedWaitingForResponseDisabled(string key)
		{
			return m_WarnedWaitingForResponseDisabled.Contains(key);
		}

		/// <summary>
		/// Adding or removing the key keeps set membership equal to the flag value.
		/// </summary>
		private void SetWarnedWaitingForResponseDisabled(string key, bool value)
		{
			if (!value)
				m_WarnedWaitingForResponseDisabled.Remove(key);
			else
				m_WarnedWaitingForResponseDisabled.Add(key);
		}

		private bool GetWarnedWaitingForResponse(string key)
		{
			return m_WarnedWaitingForResponse.Contains(key);
		}

		private void SetWarnedWaitingForResponse(string key, bool value)
		{
			if (!value)
				m_WarnedWaitingForResponse.Remove(key);
			else
				m_WarnedWaitingForResponse.Add(key);
		}
	}
}
