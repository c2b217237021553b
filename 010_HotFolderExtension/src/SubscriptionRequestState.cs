/*
 * Writes selected QLinkConnect inspection notifications to numbered JSON files in a folder. The
 * constructor subscribes to InspectionEvent at once, but m_notifications starts at the zero flag
 * value, so nothing is written until Execute stores a mask.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;

namespace HotFolderExtension
{
  internal class SubscriptionRequestState : IRequestState
  {
    private IQLinkConnectService m_Workflow;
    private ConnectNotificationType m_notifications;
    private string m_notificationDir;
    private uint m_counter;
    /// <summary>
    /// Initializes a new instance of the <see cref="SubscriptionRequestState"/> class.
    /// </summary>
    public SubscriptionRequestState(IQLinkConnectService workflow, string notificationDir)
    {
      m_Workflow = workflow;
      m_Workflow.InspectionEvent += OnInspectionEvent;
      m_notificationDir = notificationDir;
    }

    private void OnInspectionEvent(ConnectNotificationBase obj)
    {
      // Bitwise test: an event is written only if its type shares at least one flag with the
      // stored mask.
      if ((obj.NotificationType & m_notifications) != 0)
      {
        string json = JsonConvert.SerializeObject(obj);
        using (StreamWriter writer = new StreamWriter(GetNextFile()))
        {
          writer.BaseStream.SetLength(0);
          writer.Write(json);
        }
      }
    }

    public object Execute(object obj)
    {
      m_notifications = (ConnectNotificationType)obj;
      return m_notifications;
    }

    public Type GetRequestType()
    {
      return typeof(ConnectNotificationType);
    }

    private string GetNextFile()
    {
      m_counter++;
      // The counter starts at zero, so the first file is Notification_0001.json; from 10000 on the
      // name has five digits.
      return Path.Combine(m_notificationDir, string.Format(@"Notification_{0:0000}.json", m_counter));
    }
  }
}
