/*
 * Keeps one REST client per subscriber URL in a static registry and forwards inspection
 * notifications from the workflow service to it by HTTP POST. Subscribe either creates and
 * registers a client, which attaches itself to InspectionEvent, or, for a URL it already knows,
 * only replaces that client's notification mask. Unsubscribe finds the client by id, detaches it
 * and removes it. Each notification is filtered by the mask and posted on a thread-pool task, and
 * send failures are only logged.
 */
using Grapevine.Client;
using Grapevine.Shared;
using Newtonsoft.Json;
using NLog;
using NLog.Targets;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HotFolderExtension
{
	internal class RestClient : Grapevine.Client.RestClient
	{
		/// <summary>
		/// Keyed by subscriber URL; every read and write happens under s_Lock.
		/// </summary>
		private static Dictionary<string, RestClient> s_Subscribers = new Dictionary<string, RestClient>();
		/// <summary>
		/// Generated once per instance, so subscribing the same URL again returns the same id.
		/// </summary>
		public string SubscriberId { get ; } = Guid.NewGuid().ToString() ;
		public Uri Uri { get; private set; }
		public ConnectNotificationType SubscriptionTypes { get; private set; }
		private static object s_Lock = (s_Subscribers as System.Collections.ICollection).SyncRoot;
		private static Logger log = LogManager.GetCurrentClassLogger() ;

		internal static SubscriptionResponse Subscribe( IQLinkConnectService service , SubscriptionRequest subscriptionInfo )
		{
			RestClient client;
			lock ( s_Lock )
			{
				// On this path the service argument is unused; the client's event handler is
				// already attached.
				if ( s_Subscribers.TryGetValue( subscriptionInfo.Url, out client ) )
					// if we find it update the subscription types
					client.SubscriptionTypes = subscriptionInfo.NotificationType;
				else
				{
					client = new RestClient( subscriptionInfo.Url , subscriptionInfo, service );
					s_Subscribers.Add( subscriptionInfo.Url , client );
				}
			}

			// Exceptions from creating a client, such as an invalid URL or a non-http scheme,
			// propagate to the caller before anything is registered.
			return new SubscriptionResponse() { SubscriptionId = client.SubscriberId } ;
		}

		internal static bool Unsubscribe( IQLinkConnectService service , string subscriberId )
		{
			lock (s_Lock)
			{
				foreach (var item in s_Subscribers)
					if (item.Value.SubscriberId == subscriberId)
					{
						service.InspectionEvent -= item.Value.OnInspectionEvent;
						// Returning right after Remove means the enumeration never continues over
						// the modified dictionary.
						s_Subscribers.Remove(item.Key);
						return true;
					}

				return false;
			}
		}

		private RestClient( string url , SubscriptionRequest subscriptionInfo , IQLinkConnectService client )
		{
			Uri = new Uri( url ) ;
			Host = Uri.Host ;
			Port = Uri.Port ;
			Scheme = ToGrapevineScheme( Uri ) ;
			SubscriptionTypes = subscriptionInfo.NotificationType ;
			client.InspectionEvent += OnInspectionEvent ;
		}

		private void OnInspectionEvent(ConnectNotificationBase notification)
		{
			// The notification is sent only if its type shares at least one flag bit with
			// SubscriptionTypes.
			if ((SubscriptionTypes & notification.NotificationType) == 0)
				// I'm not interested
				return;

			// Posting on a thread-pool task keeps the event raiser from waiting on HTTP, so
			// notifications can arrive out of order.
			Task.Run(() =>
			{
				RestRequest request = null;
				try
				{
					request = new RestRequest()
					{
						ContentType = ContentType.TEXT_JSON,
						HttpMethod = HttpMethod.POST,
						RequestUri = Uri,
						Resource = Uri.AbsolutePath
					};
					log.Info( "Sending {0} notification to {1}", notification.NotificationType, Uri ) ;
					request.Payload = JsonConvert.SerializeObject(notification) ;
					Execute(request) ;
				}
				catch ( Exception e )
				{
					// Payload is null in the log if the failure happened before it was assigned.
					log.Warn( e , "Error sending {0} notification to {1}: {2}" , notification.NotificationType , Uri, request?.Payload ) ;
				}
			} );
		}

		private static UriScheme ToGrapevineScheme( Uri me )
		{
			// Matching is case-insensitive; any scheme other than http or https throws
			// ArgumentException.
			switch ( me.Scheme.ToLowerInvariant() )
			{
				case "http":
					return UriScheme.Http ;
				case "https":
					return UriScheme.Https ;
				default:
					throw new ArgumentException( "only http(s) supported" ) ;
			}
		}
	}
}
