/*
 * Runs a Modbus TCP slave on a background thread that publishes lane measurements to a master and
 * accepts commands from it. Initialize starts the listener using the static Settings, which are
 * read once from a JSON file next to the assembly. Each incoming request goes through
 * OnRequestReceived, which handles reads of holding registers and multi-register writes. Writes to
 * registers 0 and 1 pass start and trim-knife flags to the lane service. Reads refill the shared
 * tube data store with state, fault and sorted lane positions when the request arrives.
 */
using Modbus.Data;
using Modbus.Device;
using Modbus.Message;
using Modbus.Util;
using NLog;
using JalbeNix.ServiceRegistry;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GalveRen
{
    public class GarroVanControl
    {
        private static bool hasTrimKnifes = true;
        /// <summary>
        /// Loaded when the type is first used; Initialize and the request handlers read the IP
        /// address, port and slave ID from here.
        /// </summary>
        public static GarroVanSettings Settings = ReadSettings();
        private static TcpListener s_slaveTcpListener = null;
        private static ModbusSlave s_modbusSlave = null;
        private static Thread s_modbusThread = null;
        /// <summary>
        /// Swapped in for requests addressed to another slave ID; ReadHoldingRegisters switches
        /// back to s_tubeStore before filling it.
        /// </summary>
        private static DataStore s_emptyStore = Modbus.Data.DataStoreFactory.CreateDefaultDataStore();
        private static DataStore s_tubeStore = Modbus.Data.DataStoreFactory.CreateDefaultDataStore();
        /// <summary>
        /// Last start flag forwarded to the lane service, so a repeated write of the same value
        /// does not trigger again.
        /// </summary>
        private static bool measurementStarted = false;
        private static Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The numeric values 0, 1 and 2 are written as-is into holding register 1.
		/// </summary>
		public enum GarroVanState : ushort
		{
			WaitingForReference,
			WaitingForConfirmation,
			Done,
		}

		/// <summary>
		/// Starts the Modbus TCP slave on Settings.IPAddress:Port; does nothing while it is running.
		/// </summary>
		public static void Initialize()
		{
			// The listener doubles as the running flag; Uninitialize clears it, so Initialize can
			// start the slave again afterwards.
			if (s_slaveTcpListener == null)
			{
                log.Info("Starting GarroVanControl Modbus TCP at {0}:{1} as slave {2}", Settings.IPAddress, Settings.Port, Settings.SlaveID);
				s_slaveTcpListener = new TcpListener(IPAddress.Parse(Settings.IPAddress), Settings.Port);
				s_slaveTcpListener.Start();
				s_modbusSlave = ModbusTcpSlave.CreateTcp(Settings.SlaveID, s_slaveTcpListener);
				s_modbusSlave.DataStore = s_tubeStore;
				s_modbusSlave.ModbusSlaveRequestReceived += OnRequestReceived;
				// A background thread does not keep the process alive once the foreground threads
				// end.
				s_modbusThread = new Thread(s_modbusSlave.Listen) { IsBackground = true, Name = "GarroVanControl" };
				s_modbusThread.Start();
			}
		}

		public static void Uninitialize()
		{
			if (s_slaveTcpListener != null)
			{
                log.Info("Stopping GarroVanControl Modbus TCP at {0}:{1} as slave {2}", Settings.IPAddress, Settings.Port, Settings.SlaveID);
                s_modbusSlave.Dispose();
				s_slaveTcpListener.Stop();
				s_slaveTcpListener = null;
				s_modbusSlave = null;
			}
		}

		/// <summary>
		/// Only function codes 3 and 16 for this slave ID are handled here; other codes are just
		/// logged.
		/// </summary>
		private static void OnRequestReceived(object sender, ModbusSlaveRequestEventArgs e)
		{
			if (e.Message.SlaveAddress == Settings.SlaveID)
			{
				switch (e.Message.FunctionCode)
				{
				case 3:
                    ReadHoldingRegisters(e);
					break;
				case 16:
                    PresetMultipleRegisters(e);
					break;
				default:
                    log.Info("Received unknown request {0}", e.Message.ToString());
					break;
				}
			}
            else
            {
                log.Trace("Received Modbus request for unknown slave {0}", e.Message.SlaveAddress);
                s_modbusSlave.DataStore = s_emptyStore;
            }
		}

        private static void PresetMultipleRegisters(ModbusSlaveRequestEventArgs e)
        {
            if (e.Message is WriteMultipleRegistersRequest writeMultipleRegistersRequest)
            {
                log.Trace("PresetMultipleRegisters #{0}: {1}", writeMultipleRegistersRequest.TransactionId, writeMultipleRegistersRequest.ToString());
                // Counting down means a single write covering registers 0 and 1 sets the
                // trim-knife flag before the start flag is acted on. Registers above 1 are
                // ignored.
                for (int i = writeMultipleRegistersRequest.NumberOfPoints - 1; i >= 0; i--)
                {
                    int register_address = writeMultipleRegistersRequest.StartAddress + i;
                    switch (register_address)
                    {
                        case 0:
                            // StartMeasure
                            var value = writeMultipleRegistersRequest.Data[i];
                            log.Trace("PresetMultipleRegisters #{0}, Register {1}: StartMeasure={2}", writeMultipleRegistersRequest.TransactionId, i, writeMultipleRegistersRequest.Data[i]);
                            var on = value != 0;
                            if (on != measurementStarted)
                            {
                                measurementStarted = on;
                                log.Info("PresetMultipleRegisters #{0}, Register {1}: TriggerStartRequest({2})", writeMultipleRegistersRequest.TransactionId, i, on);
                                LaneService.TriggerStartRequest(on);
                            }
                            break;
                        case 1:
                            // HasTrimKnifes
                            hasTrimKnifes = writeMultipleRegistersRequest.Data[i] != 0;
                            LaneService.SetTrimKnifes(hasTrimKnifes);
                            log.Trace("PresetMultipleRegisters #{0}, Register {1}: HasTrimKnifes={2}", writeMultipleRegistersRequest.TransactionId, i, writeMultipleRegistersRequest.Data[i]);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Register layout: 1 holds the state, 2 the fault bits, and 3 onward the sorted knife
        /// positions. Any register up to the requested end that is not filled is zeroed.
        /// </summary>
        private static void ReadHoldingRegisters(ModbusSlaveRequestEventArgs e)
        {
            if (e.Message is ReadHoldingInputRegistersRequest readHoldingInputRegistersRequest)
            {
                log.Trace("ReadHoldingRegisters #{0}: {1}", readHoldingInputRegistersRequest.TransactionId, readHoldingInputRegistersRequest.ToString());
                s_modbusSlave.DataStore = s_tubeStore;
                // Example: start 0 with 10 points gives end 10, capped at Count - 1, so registers
                // 3 through 10 are written.
                int end_address = Math.Min(readHoldingInputRegistersRequest.NumberOfPoints + readHoldingInputRegistersRequest.StartAddress,
                                           s_modbusSlave.DataStore.HoldingRegisters.Count - 1);
                bool hasAnyLanes = false;
                int register_address = 3 /*StartOfKinifeDetectionData*/;
                int fault = LaneService.Fault;
                var current_state = GetState(LaneService.State);

                // Fill up Map from LeftKnifePosition..RightKnifePosition data from tubing machine
                if ((LaneService.State == LaneServiceState.Confirmed) && (fault == 0) && (register_address <= end_address))
                {
                    // Sorting makes the register order follow position rather than the order the
                    // lane service returns them in.
                    double[] lanes = LaneService?.GetLanes().OrderBy(x => x).ToArray();
                    int knifeIndex = 0;
                    int numMeasuredLanes = lanes.Length;
                    // Without trim knives the smallest and largest positions are skipped: five
                    // sorted lanes yield indexes 1 to 3, which is three registers.
                    if (!hasTrimKnifes)
                    {
                        log.Trace("ReadHoldingRegisters #{0}: TrimKnifes disabled", readHoldingInputRegistersRequest.TransactionId);
                        knifeIndex++;
                        numMeasuredLanes--;
                    }

                    string s = "";
                    // Also stops at the end of the store, so extra lanes are dropped rather than
                    // written out of range.
                    for (int i = knifeIndex; i < numMeasuredLanes && register_address < s_modbusSlave.DataStore.HoldingRegisters.Count; i++)
                    {
                        // The position is scaled by ten and rounded to a whole register value, so
                        // 12.34 becomes 123.
                        var lane_position_dm = (ushort)Math.Round(lanes[i] * 10);
                        s_modbusSlave.DataStore.HoldingRegisters[register_address++] = lane_position_dm;
                        s += (s.Length > 0 ? "," : "") + lane_position_dm;
                        hasAnyLanes = true;
                    }
                    log.Trace("ReadHoldingRegisters #{0}: Returning {1} knife positions: [{2}]", readHoldingInputRegistersRequest.TransactionId, numMeasuredLanes - knifeIndex, s);
                }
                // Clears leftover positions from earlier reads and also fills the whole range when
                // no lanes were written.
                while (register_address <= end_address)
                    s_modbusSlave.DataStore.HoldingRegisters[register_address++] = 0;

                // No lanes found while we are measuring?
                if ((LaneService.State == LaneServiceState.Confirmed) && !hasAnyLanes)
                    fault |= 8; // No Tubes fault

                // Any fault bit forces the reported state back to WaitingForReference, even when
                // measuring is confirmed.
                if (fault != 0)
                    current_state = GarroVanState.WaitingForReference;

                s_modbusSlave.DataStore.HoldingRegisters[1] = (ushort)current_state;
                s_modbusSlave.DataStore.HoldingRegisters[2] = (ushort)fault;
                log.Trace("ReadHoldingRegisters #{0}: State={1}={2}, Fault={3}", readHoldingInputRegistersRequest.TransactionId, s_modbusSlave.DataStore.HoldingRegisters[1], current_state, s_modbusSlave.DataStore.HoldingRegisters[2]);
            }
        }

        /// <summary>
        /// Only WaitingForConfirmation and Confirmed have their own states; every other value,
        /// including unknown ones, maps to WaitingForReference.
        /// </summary>
        private static GarroVanState GetState(LaneServiceState state)
        {
            switch (state)
            {
                case LaneServiceState.WaitingForStart:
                case LaneServiceState.WaitingForReference:
                case LaneServiceState.Canceled:
                default:
                    return GarroVanState.WaitingForReference;
                case LaneServiceState.WaitingForConfirmation:
                    return GarroVanState.WaitingForConfirmation;
                case LaneServiceState.Confirmed:
                    return GarroVanState.Done;
            }
        }

        /// <summary>
        /// Any failure, such as a missing file or malformed JSON, falls back to the default
        /// settings instead of throwing during type initialization.
        /// </summary>
        private static GarroVanSettings ReadSettings()
		{
			try
			{
				using (var reader = new System.IO.StreamReader(System.IO.File.Open(ConfigFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
				{
					return Newtonsoft.Json.JsonConvert.DeserializeObject<GarroVanSettings>(reader.ReadToEnd());
				}
			}
			catch
			{
				return new GarroVanSettings();
			}
		}	

		private static string ConfigFileName
		{
			get
			{
				// Example: an assembly at C:/App/Plugin.dll reads C:/App/Plugin.dll.json.
				// Unescaping turns URI escapes such as %20 back into spaces.
				var uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
				return Uri.UnescapeDataString(uri.Path) + ".json";
			}
		}

        /// <summary>
        /// Looked up in the registry on every access; the cast yields null if the registered
        /// service is not an IMeasuredLanesService.
        /// </summary>
        private static IMeasuredLanesService LaneService => ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.MeasureLane] as IMeasuredLanesService;
    }
}
