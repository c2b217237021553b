/*
 * Declares the callback type that is handed the WebNetCountersSupport instance that changed.
 */
using NLog.Fluent;
using TubeContracts.QLink;
using System.Xml.Serialization;

namespace TubeSystem.Workflow.NetCounters
{
    public delegate void WebNetCountersSupportChangetFromClientDlg ( WebNetCountersSupport client  );
}
