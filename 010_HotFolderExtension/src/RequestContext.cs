/*
 * Processes one request file from the hot folder. It picks a handler by the file's base name,
 * deserializes the JSON into that handler's request type, runs it, and writes the serialized
 * result to a sibling file whose name has "Request" replaced by "Response". If the handler fails,
 * the response file holds an ErrorResponse instead. Afterwards the request file is moved to backup
 * or deleted, unless an IOException escaped, in which case it stays in place. The handlers are
 * created once in the constructor and all share the workflow service resolved from the registry.
 */
using Newtonsoft.Json;
using NLog;
using NLog.Targets;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System;
using System.IO;
using TubeContracts.Infrastructure;

namespace HotFolderExtension
{
	internal class RequestContext
	{
		private static Logger log = LogManager.GetCurrentClassLogger() ;
		/// <summary>
		/// Field initializers run before the constructor body, so this is already resolved when the
		/// handlers below receive it.
		/// </summary>
		private IQLinkConnectService m_workflow = ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.QLinkConnect] as IQLinkConnectService ;
		private IRequestState m_GetOrder;
		private IRequestState m_Subscription;
		private IRequestState m_LoadRoll;
		private IRequestState m_NameRoll;
		private IRequestState m_AddOrder;
		private IRequestState m_AddOrderPosition;
		private IRequestState m_SystemState;
		private IRequestState m_Splice;
		private IRequestState m_GetCurrentOrder;
		private IRequestState m_LaneChange;
		private IRequestState m_CounterReset;
		private IRequestState m_RepeatChange;
		private IRequestState m_JobLoad;
		private HotFolderExtensionSettings m_settings;
		private string m_ResponseFolder;

		public RequestContext( HotFolderExtensionSettings settings )
		{
			m_settings = settings;
			m_ResponseFolder = settings.Folder;
			m_GetOrder = new GetOrderRequestState(m_workflow);
			m_GetCurrentOrder = new GetCurrentOrderRequestState(m_workflow);
			// Unlike the other handlers, the subscription handler also receives the hot folder
			// path.
			m_Subscription = new SubscriptionRequestState( m_workflow, settings.Folder );
			m_LoadRoll = new LoadRollRequesttState( m_workflow );
			m_NameRoll = new NameRollRequesttState( m_workflow );
			m_AddOrder = new AddOrderRequestState( m_workflow );
			m_AddOrderPosition = new AddOrderPositionRequestState( m_workflow );
			m_SystemState = new SystemStateRequestState( m_workflow );
			m_Splice = new SpliceRequestState( m_workflow );
			m_LaneChange = new LaneChangeRequestState( m_workflow );
			m_CounterReset = new CounterResetRequestState( m_workflow );
			m_RepeatChange = new RepeatChangeRequestState(m_workflow);
			m_JobLoad = new JobLoadRequestState( m_workflow );
		}

		public void Execute( string fileName )
		{
			bool doSkip = false;
			IRequestState state = null;
			string responseString = string.Empty ;
			string responseFile = string.Empty ;
			try
			{
				state = GetState( fileName ) ;
				// The early return still runs the finally block, so an unrecognised file is logged
				// and then deleted or moved to backup.
				if ( state == null )
					return;

				string requestString ;
				using ( var reader = File.OpenText( fileName ) )
					requestString = reader.ReadToEnd() ;

				// For example, "C:\hot\LoadRollRequest.json" gives "C:\hot\LoadRollResponse.json";
				// Replace changes every occurrence in the file name, but not in the directory.
				responseFile = Path.Combine( Path.GetDirectoryName( fileName ) , Path.GetFileName( fileName ).Replace( "Request" , "Response" ) ) ;
				// Any failure in deserializing, executing or writing the response is turned into
				// an error response file, so the caller always gets a reply.
				try
				{
					var requestObject = JsonConvert.DeserializeObject( requestString , state.GetRequestType() ) ;
					log.Info( "Received {0}" , requestObject ) ;
					var responseObject = state.Execute( requestObject ) ;
					responseString = JsonConvert.SerializeObject( responseObject , Formatting.Indented ) ;
					using ( var writer = new StreamWriter( responseFile ) )
					{
						writer.BaseStream.SetLength( 0 );
						writer.Write( responseString );
					}
				}
				catch ( Exception exc )
				{
					var error = $"Error processing hotfolder request {fileName}: {requestString}";
					HotFolderWatcher.FireOnError(exc,error);
					log.Warn(exc, error);
					// responseString is not set on this path, so the backup copy of the response
					// written in finally is empty for a failed request.
					requestString = JsonConvert.SerializeObject( new ErrorResponse() { Error = exc.Message } , Formatting.Indented );
					using ( var writer = new StreamWriter( responseFile ) )
					{
						writer.BaseStream.SetLength( 0 ) ;
						writer.Write( requestString ) ;
					}
				}
			}
			catch ( IOException exc )
			{
				// Covers failures to read the request and failures to write the error response;
				// the request file is then left untouched.
				doSkip = true ;
				log.Warn(exc,"Error accessing file {0}", fileName);
			}
			finally
			{
				if ( !doSkip )
				{
					if ( state == null )
						log.Warn( "Deleting unknown request file {0}" , fileName ) ;

					try
					{
						if ( m_settings.StoreCommunicationBackup )
						{
							// File.Move throws if the backup target already exists; that lands in
							// the catch below and is logged like a failed delete.
							File.Move( fileName , m_settings.GetBackupFile( fileName ) ); 
							// responseFile is still empty only for unrecognised files, so no
							// response backup is written for them.
							if ( !String.IsNullOrWhiteSpace( responseFile ) )
							{
								using ( var writer = new StreamWriter( m_settings.GetBackupFile( responseFile ) ) )
								{
									writer.BaseStream.SetLength( 0 ) ;
									writer.Write( responseString ) ;
								}
							}
						}
						else
							File.Delete( fileName ) ;
					}
					catch ( Exception exc )
					{
						log.Warn( exc , "Unable to delete file {0}" , fileName ) ;
					}
				}
			}
		}

		private IRequestState GetState( string fileName )
		{
			// Matches the exact, case-sensitive base name without extension; any other name yields
			// null.
			switch ( Path.GetFileNameWithoutExtension( fileName ) )
			{
				case "GetOrderRequest":
					return m_GetOrder ;
				case "SubscriptionRequest":
					return m_Subscription ;
				case "LoadRollRequest":
					return m_LoadRoll ;
				case "NameRollRequest":
					return m_NameRoll ;
				case "AddOrderRequest":
					return m_AddOrder ;
				case "AddOrderPositionRequest":
					return m_AddOrderPosition ;
				case "SystemStateRequest":
					return m_SystemState ;
				case "SpliceRequest":
					return m_Splice ;
				case "GetCurrentOrderRequest":
					return m_GetCurrentOrder;
				case "RepeatChangeRequest":
					return m_RepeatChange;
				case "LaneChangeRequest":
					return m_LaneChange ;
				case "CounterResetRequest":
					return m_CounterReset ;
				case "JobLoadRequest":
					return m_JobLoad ;
				default:
					return null ;
			}
		}
	}
}
