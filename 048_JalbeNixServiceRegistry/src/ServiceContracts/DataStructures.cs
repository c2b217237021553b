using System;
using Newtonsoft.Json;
using System.Linq;

namespace JalbeNix.ServiceRegistry.ServiceContracts {
	/// <summary>
	/// Class to serialize what the QLink backend sends as Order with position details
	/// </summary>
	public class ConnectOrder {
		public string OrderID;
		public string OrderDescription;
		public ConnectPosition[] Positions;
	}

	/// <summary>
	/// Class to serialize what the QLink backend sends as Article/Roll details in orders
	/// </summary>
	public class ConnectArticleBase {
		public string ArticleID;
		public string ArticleDescription;
		public string TemplateName;
		public double WebWidth;
		public double LaneOffset;
		/// <summary>
		/// One entry per lane; ToString reports Lanes.Length and throws if Lanes is null.
		/// </summary>
		public double[] Lanes;
		public double RepeatHeight;
		public double RepeatWidth;
		public int ImagesPerLane;
		public string[] PdfReferences;
		public string PdfDiecut;

		public override string ToString() => "Article: ArticleID=" + ArticleID + ", Lanes=" + Lanes.Length + ", RepeatHeight=" + RepeatHeight + ", RepeatWidth=" + RepeatWidth;
	}

	/// <summary>
	/// Class to serialize what the QLink backend sends as Roll details
	/// </summary>
	public class ConnectRollBase {
		public string RollID;
		public string RollDescription;
		public string InspectionMachineName;
		public long TotalRepeatCount;
		public long GoodRepeatCount;
		public long BadRepeatCount;
		public long NotInspectedRepeatCount;
		public long TotalLabelCount;
		public long GoodLabelCount;
		public long BadLabelCount;
		public long NotInspectedLabelCount;
		public ConnectRollState State;
	}

	/// <summary>
	/// Class to serialize what the QLink backend sends as Positions in a Order
	/// </summary>
	public class ConnectPosition {
		public int Pos;
		public ConnectArticleBase Article;
		public ConnectRollBase[] Rolls;
	}

	/// <summary>
	/// Class to serialize what is needed to change RepeatHeight
	/// </summary>
	public class RepeatChangeRequest {
		public double RepeatHeight;
		public int ImagesPerLane;
	}

	/// <summary>
	/// Class to serialize what is send as Response from RepeatChange
	/// </summary>
	public class RepeatChangeResponse : RepeatChangeRequest { }

	/// <summary>
	/// Class to serialize what is needed to change LaneOffset and Lanes
	/// </summary>
	public class LaneChangeRequest {
		public double LaneOffset;
		public double[] Lanes;
	}
	/// <summary>
	/// Class to serialize what is send as Response from LaneChange
	/// </summary>
	public class LaneChangeResponse : LaneChangeRequest { }

	/// <summary>
	/// Class to serialize what is needed to reset the Repeat/Label Counter
	/// </summary>
	public class CounterResetRequest {
		public bool Reset;
	}

	/// <summary>
	/// Class to serialize what is send as Response from Counter Reset
	/// </summary>
	public class CounterResetResponse {
		public int OldRepeatCount;
		public int NewRepeatCount;
		public bool Success;
	}

	/// <summary>
	/// Class to serialize what is needed to load a Job
	/// </summary>
	public class JobLoadRequest {
		public string JobName;
	}

	/// <summary>
	/// Class to serialize what is send as Response from Job Load
	/// </summary>
	public class JobLoadResponse : JobLoadRequest { }

	/// <summary>
	/// Class to serialize what is needed to add a new Order
	/// </summary>
	public class AddOrderRequest {
		public string OrderID;
		public string OrderDescription;

		public override string ToString() => "AddOrderRequest: OrderID=" + OrderID;
	}

	/// <summary>
	/// Class to serialize what is send as Response from Order
	/// </summary>
	public class AddOrderResponse {
		public string OrderID;
	}

	/// <summary>
	/// Class to serialize what is needed to add a new Article to an Order and splice the new roll
	/// All values are optional
	/// </summary>
	public class SpliceRequest {
		public string OrderID;
		/// <summary>
		/// -1 marks the position as not given, since every value is optional.
		/// </summary>
		public int Pos = -1;
		public string ArticleID;

		public override string ToString() => "SpliceRequest: OrderID=" + OrderID + ", ArticleID=" + ArticleID + ", Pos=" + Pos;
	}

	public class SpliceResponse {
		public int RollCount;
	}

	/// <summary>
	/// Class to serialize what is needed to start/stop the machine
	/// </summary>
	public struct SystemStates {
		public SystemState Camera;
		public SystemState Reference;
		public SystemState Inspection;
		public SystemState Production;
		/// <summary>
		/// True if any field differs where other asks for a change, or whenever production goes
		/// from On to Off.
		/// </summary>
		public bool ChangeRequired(SystemStates other) =>
			ChangeRequired(Camera, other.Camera) ||
			ChangeRequired(Reference, other.Reference) ||
			ChangeRequired(Inspection, other.Inspection) ||
			ChangeRequired(Production, other.Production) ||
				(Production == SystemState.On && other.Production == SystemState.Off); // change production state from on to off in any case (cause offline note pad mode)
		/// <summary>
		/// DontChange in the target never requires a change, whatever the current state.
		/// </summary>
		static bool ChangeRequired(SystemState myState, SystemState otherState) => otherState != SystemState.DontChange && myState != otherState;
		public override string ToString() => "SystemStates: Camera=" + Camera + ", Reference=" + Reference + ", Inspection=" + Inspection + ", Production=" + Production;
	}

	/// <summary>
	/// Class to serialize what is needed to add an Article to an existing Order
	/// </summary>
	public class AddOrderPositionRequest {
		public string OrderID;
		public ConnectArticleBase Article;

		public override string ToString() => "AddOrderPositionRequest: OrderID=" + OrderID + ", Article=[" + Article?.ToString() + "]";
	}

	/// <summary>
	/// Class to serialize what is send as Response from AddOrderPosition
	/// </summary>
	public class AddOrderPositionResponse {
		public string OrderID;
		public int Pos;
		public string ArticleID;
	}

	/// <summary>
	/// Class to serialize what is needed to add a Roll to a position in the current Order
	/// </summary>
	public class NameRollRequest {
		public string OrderID;
		/// <summary>
		/// -1 marks the position as not given.
		/// </summary>
		public int Pos = -1;
		public string ArticleID;
		public string RollID;
		public string RollDescription;
		public string InspectionMachineName;

		public override string ToString() => "NameRollRequest: OrderID=" + OrderID + ", ArticleID=" + ArticleID + ", Pos=" + Pos + ", RollID=" + RollID;
	}

	/// <summary>
	/// Class to serialize what is send as Response from NameRoll
	/// </summary>
	public class NameRollResponse {
		public string OrderID;
		public int Pos;
		public string ArticleID;
		public string RollID;
		public string InspectionMachineName;
	}

	/// <summary>
	/// Class to serialize what is needed to add a existing Roll
	/// </summary>
	public class LoadRollRequest {
		public string RollID;
		public string InspectionMachineName;

		public override string ToString() => "LoadRollRequest: RollID=" + RollID;
	}

	/// <summary>
	/// Class to serialize what is send as Response from LoadRoll
	/// </summary>
	public class LoadRollResponse {
		public string RollID;
		public string InspectionMachineName;
	}

	/// <summary>
	/// Class to serialize what is needed to get a existing Order
	/// </summary>
	public class GetOrderRequest {
		public string OrderID;
		
		public override string ToString() => "GetOrderRequest: OrderID=" + OrderID;
	}

	/// <summary>
	/// Class to serialize what is needed to get the current Order
	/// </summary>
	public class GetCurrentOrderRequest {
		public override string ToString() => "GetCurrentOrderRequest";
	}

	/// <summary>
	/// Class to serialize what is send as Response from GetOrder
	/// </summary>
	public class GetOrderResponse {
		public ConnectOrder Order;
	}

	/// <summary>
	/// Class to serialize what is send as Request for Subscription
	/// </summary>
	public class SubscriptionRequest {
		public string Url;
		/// <summary>
		/// Flag view of NotificationTypes; JsonIgnore keeps only the array in the JSON.
		/// </summary>
		[JsonIgnore] public ConnectNotificationType NotificationType
		{
			get {
				// An empty array gives None; a null array throws.
				var types = ConnectNotificationType.None;
				foreach(ConnectNotificationType type in NotificationTypes) types |= type;
				return types;
			}
			// Splits the flags text, so a combination such as "A, B" becomes one array entry per
			// flag.
			set => NotificationTypes = value.ToString().Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select( val => (ConnectNotificationType)Enum.Parse(typeof(ConnectNotificationType), val)).ToArray();
		}
		public ConnectNotificationType[] NotificationTypes;
	}

	/// <summary>
	/// Class to serialize what is send as Response from Subscription
	/// </summary>
	public class SubscriptionResponse {
		public string SubscriptionId;
	}

	/// <summary>
	/// Class to serialize what is send as Notification
	/// </summary>
	public class ConnectNotificationBase {
		public ConnectNotificationType NotificationType;
		public string OrderID;
		public string OrderDescription;
		public int Pos;
		public ConnectArticleBase Article;
		public ConnectRollBase Roll;
	}


	/// <summary>
	/// Class to serialize as response when an Http Query is not possible
	/// </summary>
	public class ErrorResponse {
		public string Error;
	}

}
