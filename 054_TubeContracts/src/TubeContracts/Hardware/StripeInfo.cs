/*
 * Records an event for one camera over a range of lines, such as a pause, a machine stop or an
 * error, and writes it to and reads it from a binary log. Lines is Stop minus Start, and IsError
 * is true for every info type except None and MachineWasStopped. Data carries the payload for the
 * type: an end time for pauses and stops, or an EmergencyError for errors. Start, Stop, Processed
 * and CameraIndex are not part of the binary form.
 */
using System;
using System.IO;
using TubeContracts.Enums.Extensions;
using TubeContracts.Rollmap;

namespace TubeContracts.Hardware
{
    public class StripeInfo : IBinarySerializable
    {
        public long Start;
        public long Stop;
        public long Lines { get { return Stop - Start; } }

        /// <summary>
        /// Creation defaults to the local time of construction; both the ToString text and the
        /// pause duration are measured from it.
        /// </summary>
        public DateTime Creation = DateTime.Now;
        public StripeInfoType InfoType;
        public bool Processed;
        public int CameraIndex;
        public bool IsError {get {return InfoType!= StripeInfoType.None && InfoType != StripeInfoType.MachineWasStopped;}}

        public object Data;

        public StripeInfo()
        {
        }
        public StripeInfo(StripeInfoType info, int cameraIndex)
        {
            InfoType = info;
            this.CameraIndex = cameraIndex;
        }

        public StripeInfo(StripeInfoType info, int cameraIndex, object data)
        {
            InfoType = info;
            Data = data;
            this.CameraIndex = cameraIndex;
        }

        public override string ToString()
        {
            // The default location is the start line, so Start 1200 gives the location 1200 line.
            return ToString(String.Format("{0} line", Start));
        }

        public string ToString(string location)
        {
            string info = InfoType.GetDescription() + " at " + location + " at " + Creation.ToShortTimeString();
            switch (InfoType)
            {
                case StripeInfoType.CameraWasPaused:
                case StripeInfoType.MachineWasStopped:
                    // For a pause or stop that has a DateTime end in Data, the minutes since
                    // Creation are appended: an end 90 seconds after Creation adds for 1.5
                    // minutes.
                    if (Data is DateTime)
                        return info + String.Format(" for {0:0.0} minutes", ((DateTime)Data).Subtract(Creation).TotalMinutes);
                    break;
                case StripeInfoType.Error:
                    // The error text leaves out the creation time and appends the EmergencyError's
                    // own string form.
                    if (Data is EmergencyError)
                        return InfoType.GetDescription() + " at " + location + " " + ((EmergencyError)Data);
                    break;
                case StripeInfoType.MissedTrigger: 
                    break;
            }
            // Other types, and a pause or stop without a DateTime end, return only the base text.
            return info;
        }

        #region SAVE LOGGER

        /// <summary>
        /// Size of the fixed header: three ints for size, version and type plus a long for
        /// Creation, 3 × 4 + 8 = 20 bytes, with the size field counting itself.
        /// </summary>
        const int Version0Size = sizeof (int)*3 + sizeof (long);
 
        public void BinaryRead(BinaryReader reader)
        {
            // Remembers where the header starts so that the bytes consumed can be compared with
            // the stored size.
            long startPos = reader.BaseStream.Position;
            int size = reader.ReadInt32();
            int version = reader.ReadInt32();
            InfoType = (StripeInfoType)reader.ReadInt32();
            Creation = DateTime.FromBinary(reader.ReadInt64());
            // After the version-0 fields 20 bytes have been read; a larger stored size means there
            // are extra header bytes, and the seek skips them so that the payload is read from the
            // right position.
            int bytesRead  = (int)(reader.BaseStream.Position - startPos);
            if (bytesRead < size)
                reader.BaseStream.Seek(size - bytesRead, SeekOrigin.Current);
            // The payload follows the header and depends on the type, as in BinaryWrite: an
            // eight-byte end time for pauses and stops, an EmergencyError for errors, and nothing
            // for any other type.
            switch (InfoType)
            {
                case StripeInfoType.CameraWasPaused:
                case StripeInfoType.MachineWasStopped:
                    // The writer always emits an end time. BinaryWrite uses Creation when Data
                    // was not a DateTime.
                    Data = DateTime.FromBinary(reader.ReadInt64());
                    break;
                case StripeInfoType.Error:
                    EmergencyError emerg = new EmergencyError();
                    emerg.BinaryRead(reader);
                    Data = emerg;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The field order and the payload switch must stay in step with BinaryRead, otherwise logs
        /// that were already saved can no longer be read.
        /// </summary>
        public void BinaryWrite(BinaryWriter writer)
        {
            const int version = 0;
            // The stored size covers the header only and never the payload, which lets BinaryRead
            // skip unknown header bytes and then read the payload.
            writer.Write(Version0Size);
            writer.Write(version);
            writer.Write((int)InfoType);
            writer.Write(Creation.ToBinary());
            switch (InfoType)
            {
                case StripeInfoType.CameraWasPaused:
                case StripeInfoType.MachineWasStopped:
                    // Without a DateTime end, Creation is written in its place, so the end read
                    // back equals the start and ToString reports 0.0 minutes.
                    if (Data is DateTime)
                    {
                        DateTime date = (DateTime)Data;
                        writer.Write(date.ToBinary());
                    }
                    else
                        writer.Write(Creation.ToBinary());
                    break;
                case StripeInfoType.Error:
                    if (Data is EmergencyError)
                    {
                        EmergencyError error = (EmergencyError)Data;
                        error.BinaryWrite(writer);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
