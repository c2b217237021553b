/*
 * Hosts six WCF services on named pipes that expose defect data, the defect file, job data and
 * static sizes, receive net counters and accept roll-ticket changes. Connect first hooks the
 * services' events to the static handlers here and then opens one ServiceHost per contract at the
 * base address plus a suffix. Disconnect closes and clears these hosts and unhooks the roll-ticket
 * handler. ExposeDefectFileToService swaps the file the file service reads. The job and config
 * replies are written with BinaryWriter into memory streams in a fixed field order that the
 * reading side must mirror. Registry settings and services are looked up again on every access.
 */
using CoarseInspection;
using Brilato.Core;
using JalbeNix.PdfReport.Settings;
using JalbeNix.QLink;
using JalbeNix.RollMap;
using JalbeNix.ServiceRegistry;
using RemotableObjects.WcfService.Implementation;
using RemotableObjects.WcfService.Interface;
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums.QLink;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
using TubeRecorder.DefectFile;
using TubeStorage.Binary;
using TubeSystem.Objects;
using TubeSystem.Objects.RollMap;
using TubeSystem.Workflow.NetCounters;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeScan;

public class TubeScanServer
{
    #region Fields

    /// <summary>
    /// This reads typed binary objects using the registered TubeScan types. It is used when net
    /// counters arrive.
    /// </summary>
    private static readonly BinaryTypeIO s_typeIO = new(RegisterKnownBinaryTubeScanTypes.Instance);

    // The address QLinkEditor dials (RemoteCore Client): one endpoint per service under it.
    private const string PipeBaseAddress = "net.pipe://localhost/TubeScan/";

    /// <summary>
    /// This is the defect file currently handed to the file service. This class disposes it when a
    /// different file replaces it.
    /// </summary>
    private static nqDefectFile s_defectFileOnService;
    private static ServiceHost s_dataServiceHost;
    private static ServiceHost s_fileServiceHost;
    private static ServiceHost s_workflowServiceHost;
    private static ServiceHost s_jobServiceHost;
    private static ServiceHost s_configServiceHost;
    private static ServiceHost s_rollTicketChangeServiceHost;

    private static DefectPresentersRegistrar s_DefectPresentersRegistrarInstance;

    #endregion

    #region properties

    /// <summary>
    /// The registrar is created on first read and the same instance is returned afterwards.
    /// </summary>
    public static DefectPresentersRegistrar DefectPresentersRegistrarInstance
    {
        get
        {
            if (s_DefectPresentersRegistrarInstance == null)
                return s_DefectPresentersRegistrarInstance = new();
            return s_DefectPresentersRegistrarInstance;
        }
    }
    #endregion

    #region Connect/Disconnect

    /// <summary>
    /// Opens the services QLinkEditor reads TubeScan through, on named pipes as the editor dials
    /// them: streamed, unsecured and unlimited in size, as the editor's channels are.
    /// </summary>
    public static void Connect() => Connect(PipeBaseAddress);

    /// <summary>
    /// Each endpoint is the base address plus a fixed name, for example the base followed by
    /// "Data".
    /// </summary>
    internal static void Connect(string baseAddress)
    {
        // Streamed transfer with a long.MaxValue size limit lets large defect data pass without
        // buffering a whole message.
        var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None) { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = long.MaxValue };

        var defectsData = DefectFileService.DefectsData;
        // Presenters and the counter handler are attached before any host opens, so the first
        // request already sees them.
        defectsData.SetPresenters(DefectPresentersRegistrarInstance);
        defectsData.ReadAllMachineCounters += DefectsData_ReadAllMachineCounters;

        var dataService = new WcfDataService();
        ((IBaseWcfService)dataService).SetupParameters(defectsData);
        var fileService = new WcfFileService();
        ((IBaseWcfService)fileService).SetupParameters(s_defectFileOnService);
        var workflowService = new WcfWorkflowService();
        workflowService.UpdateNetCountersEvt += WorkflowServer_UpdateNetCountersEvt;
        var jobService = new WcfJobService();
        jobService.GetAllJobDataEvt += JobServer_GetAllJobDataEvt;
        var configService = new WcfConfigService();
        configService.GetStaticSizesEvt += ConfigServer_GetStaticSizesEvt;
        // This is a static event, which Disconnect unhooks again.
        WcfRollTicketChangeService.ChangeRollTicket += OrderService.OnRemoteRollTicketChanged;

        s_dataServiceHost     = OpenHost(dataService, typeof(IWcfDataService), binding, baseAddress + "Data");
        s_fileServiceHost     = OpenHost(fileService, typeof(IWcfFileService), binding, baseAddress + "File");
        s_workflowServiceHost = OpenHost(workflowService, typeof(IWcfWorkflowService), binding, baseAddress + "Workflow");
        s_jobServiceHost      = OpenHost(jobService, typeof(IWcfJobService), binding, baseAddress + "Job");
        s_configServiceHost   = OpenHost(configService, typeof(IWcfConfigService), binding, baseAddress + "Config");
        s_rollTicketChangeServiceHost = OpenHost(new WcfRollTicketChangeService(), typeof(IWcfRollTicketChangeService), binding, baseAddress + "RollTicketChange");
    }

    /// <summary>
    /// The passed object becomes the host's singleton service instance, which
    /// ExposeDefectFileToService reaches through SingletonInstance.
    /// </summary>
    private static ServiceHost OpenHost(object service, Type contract, Binding binding, string address)
    {
        var host = new ServiceHost(service);
        host.AddServiceEndpoint(contract, binding, address);
        host.Open();
        return host;
    }

    public static void Disconnect()
    {
        // Hosts that were never opened are null and are skipped.
        foreach (var host in new[] { s_dataServiceHost, s_fileServiceHost, s_workflowServiceHost, s_jobServiceHost, s_configServiceHost, s_rollTicketChangeServiceHost })
            host?.Close();
        // Once the fields are cleared, a later ExposeDefectFileToService no longer reaches a file
        // host.
        s_dataServiceHost = s_fileServiceHost = s_workflowServiceHost = s_jobServiceHost = s_configServiceHost = s_rollTicketChangeServiceHost = null;
        WcfRollTicketChangeService.ChangeRollTicket -= OrderService.OnRemoteRollTicketChanged;
    }

    /// <summary>
    /// The data services read the defects from this (open) file; the file exposed before is
    /// disposed only now, as the services held it without a copy.
    /// </summary>
    public static void ExposeDefectFileToService(nqDefectFile defectFile)
    {
        // Passing the same file again keeps it. Only a different file causes the old one to be
        // disposed.
        if (s_defectFileOnService != null && s_defectFileOnService != defectFile)
            s_defectFileOnService.Dispose();
        s_defectFileOnService = defectFile;
        (s_fileServiceHost?.SingletonInstance as IBaseWcfService)?.SetupParameters(defectFile);
    }

    /// <summary>
    /// The reply is four Int32 values, 16 bytes in all: 1000, 4, the maximum defect entries per
    /// roll and the images per lane. The stream is returned positioned after the last write.
    /// </summary>
    private static Stream ConfigServer_GetStaticSizesEvt()
    {
        var result_stream    = new MemoryStream();
        var result_bw        = new BinaryWriter(result_stream);
        var maxDefectEntries = RollSettings.MaxDefectStorageEntriesPerRoll;
        var imagesPerLane    = RollSettings.ImagesPerLane;
        result_bw.Write(1000);
        result_bw.Write(4);
        result_bw.Write(maxDefectEntries);
        result_bw.Write(imagesPerLane);
        return result_stream;
    }

    private static Stream JobServer_GetAllJobDataEvt()
    {
        var result_stream = new MemoryStream();
        // leaveOpen is true, so disposing the writer leaves the returned stream usable.
        using (var result_bw = new BinaryWriter(result_stream, Encoding.Default, true))
        {
            var operators =  PdfReportSettings.RecentOperators;
            // The first recent operator counts as the last one. An empty string is sent when there
            // are none.
            var lastOperator = operators == null || operators.Count <= 0 ? string.Empty : operators.ElementAtOrDefault(0);
            var serialNumber = LicenseService.LicenseSystemSN;
            var ticket = OrderService.CurrentRollTicket;

            // Field order is the production state id, serial number, lane count, operator, roll
            // id, directory, unique id, article, job directory and roll number, followed by the
            // two counters below. BinaryWriter.Write(string) throws on a null string.
            result_bw.Write((int)m_QLinkProductionService.CurrentState.Id);
            result_bw.Write(serialNumber);
            result_bw.Write(ticket.RepeatConfig.LaneCount);
            result_bw.Write(lastOperator);
            result_bw.Write(ticket.RollID);
            result_bw.Write(ticket.AbsoluteDirectory);
            result_bw.Write(ticket.RollUniqueID);
            result_bw.Write(ticket.ArticleID);
            result_bw.Write(StorageService.CurrentJobDirectory);
            result_bw.Write(ticket.RollNumber);

            var repeatCounterTotal         = 0;
            var defectiveRepeatCounterTotal = 0;

            // The net counter of the current position is preferred. Defective repeats are total
            // minus net; for example, 500 total and 470 net give 30.
            var netCounter = OrderService.Current.CurrentPosition.CurrentRollCounter;
            if (netCounter != null)
            {
                repeatCounterTotal = (int)netCounter.TotalRepeatCounter;
                defectiveRepeatCounterTotal = (int)(repeatCounterTotal - netCounter.NettoRepeatCounter);
            }
            else
            {
                // Without a net counter, the roll counter service is used, filtered by the
                // ticket's not-inspected flag and the configured counter filter.
                var rollCounter               = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
                var rollCounterSettingsReader = ServiceExtensions.Settings[SettingsType.RollCounter] as IRollCounterSettings;
                repeatCounterTotal          = rollCounter.RepeatCount;

                defectiveRepeatCounterTotal = rollCounter.GetDefectiveRepeatCount(
                    ticket.CountNotInsepctedAsBad,
                    rollCounterSettingsReader.TubeScanCounterFilter,
                    repeatCounterTotal
                );
            }

            result_bw.Write(repeatCounterTotal);
            result_bw.Write(defectiveRepeatCounterTotal);
        }

        return result_stream;
    }

    /// <summary>
    /// The header is read first, then the shared communication instance is filled in place.
    /// Disposing the reader also closes the incoming stream.
    /// </summary>
    private static void WorkflowServer_UpdateNetCountersEvt(Stream data)
    {
        using (var br = new BinaryReader(data))
        {
            s_typeIO.ReadStart(br);
            s_typeIO.ReadObject(br, WebNetCountersSupport.CommunicationInstance);
        }
    }

    /// <summary>
    /// All four good and defective counts use the same settings flag, the same filter and the same
    /// repeat total. This flag comes from the roll counter settings, not from the ticket as in the
    /// job reply.
    /// </summary>
    private static void DefectsData_ReadAllMachineCounters(out bool                       machineStopped, out ProductionStateID aCurrentProductionState, 
                                                           out int                        aRepeatCounterTotal, out int          aLabelCounterTotal, 
                                                           out int                        aGoodLabelCounterTotal, out int       aDefectiveLabelCounterTotal, 
                                                           out int                        aGoodRepeatCounterTotal, out int      aDefectiveRepeatCounterTotal, 
                                                           out LaneProcessingState[]      laneStates)
    {
        aCurrentProductionState = m_QLinkProductionService.CurrentState.Id;
        var rollCounter = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
        aRepeatCounterTotal = rollCounter.RepeatCount;
        aLabelCounterTotal  = rollCounter.ImageCount;
        var rollCounterSettingsReader = ServiceExtensions.Settings[SettingsType.RollCounter] as IRollCounterSettings;
        var countNotInspectedAsBad    = rollCounterSettingsReader.CountNotInspectedAsDefect;
        var tubeScanCounterFilter     = rollCounterSettingsReader.TubeScanCounterFilter;
        aGoodLabelCounterTotal = rollCounter.GetGoodImageCount(countNotInspectedAsBad, tubeScanCounterFilter, aRepeatCounterTotal);
        aDefectiveLabelCounterTotal = rollCounter.GetDefectiveImageCount(countNotInspectedAsBad, tubeScanCounterFilter, aRepeatCounterTotal);
        aGoodRepeatCounterTotal = rollCounter.GetGoodRepeatCount(countNotInspectedAsBad, tubeScanCounterFilter, aRepeatCounterTotal);
        aDefectiveRepeatCounterTotal = rollCounter.GetDefectiveRepeatCount(countNotInspectedAsBad, tubeScanCounterFilter, aRepeatCounterTotal);
        machineStopped               = tsProductionData.Instance.MachineStopped;
        laneStates                   = OrderService.CurrentRollTicket.GetLaneStates();
    }

    #endregion

    #region Helper

    /// <summary>
    /// Each property looks up the registry on every access and returns null when the entry is
    /// missing or of another type.
    /// </summary>
    private static TubeContracts.Configuration.IRollSettings RollSettings => ServiceExtensions.Settings[SettingsType.Roll] as TubeContracts.Configuration.IRollSettings;

    private static Brilato.Licensing.ILicenseService LicenseService => ServiceExtensions.Services[ServiceType.License] as Brilato.Licensing.ILicenseService;

    private static JalbeNix.PdfReport.Settings.PdfReportSettings PdfReportSettings => ServiceExtensions.Settings[SettingsType.PdfReport] as JalbeNix.PdfReport.Settings.PdfReportSettings;

    private static TubeRecorder.DefectFileService DefectFileService => ServiceExtensions.Services[ServiceType.DefectFile] as TubeRecorder.DefectFileService;

    private static IQLinkProductionService m_QLinkProductionService => ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService;

    private static TubeContracts.IO.IStorageService StorageService => ServiceExtensions.Services[ServiceType.Storage] as TubeContracts.IO.IStorageService;

    private static OrderService OrderService => ServiceExtensions.Services[ServiceType.Order] as OrderService;

    #endregion
}
