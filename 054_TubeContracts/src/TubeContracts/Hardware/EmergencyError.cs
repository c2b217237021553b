/*
 * Records one emergency error: its kind, start and stop tick counts, current speed and message.
 * Duration, lost meters and lost repeats are derived from these fields. ToString relates Start to
 * the current system tick count to print a wall-clock time. BinaryRead and BinaryWrite use a
 * record that starts with its size and a version, so a reader can skip trailing bytes it does not
 * parse.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using TubeContracts.Rollmap;

namespace TubeContracts.Hardware
{

    public struct EmergencyError : IBinarySerializable
    {
        public enum ErrorType
        {
            None,
            Active,
            CameraResetOrOverload
        }
        public string ErrorMessage;
        public ErrorType Type;
        public UInt64 Start;
        public UInt64 Stop;
        public double CurrentSpeed_MperS;
        public double RepeatHeight;

        /// <summary>
        /// Milliseconds since system start; Start and Stop are readings of this same counter.
        /// </summary>
        [DllImport("kernel32")]
        static extern UInt64 GetTickCount64();

        public bool Active => Type == ErrorType.Active;
        /// <summary>
        /// Speed times duration, e.g. 2 m/s over 2.5 s gives 5 m.
        /// </summary>
        public double LostMeters => CurrentSpeed_MperS * Duration.TotalSeconds;
        /// <summary>
        /// Scales meters by 1000 before dividing by RepeatHeight, e.g. 5 m with RepeatHeight 500
        /// gives 5000 / 500 = 10 repeats.
        /// </summary>
        public double LostRepeats => 1000.0 * LostMeters / RepeatHeight;
        public double CurrentSpeed_MperMin => CurrentSpeed_MperS * 60.0;
        public TimeSpan Duration
        {
            get
            {
                // Zero marks an unset tick, so Duration stays zero until both ends are recorded;
                // Start 1000 and Stop 3500 give 2.5 s.
                if (Stop != 0 && Start != 0)
                    return TimeSpan.FromMilliseconds(Stop - Start);
                return TimeSpan.FromMilliseconds(0);
            }
        }

        public override string ToString()
        {
            string overload = string.Empty;    
            if (Type == ErrorType.CameraResetOrOverload)
                overload = "Overload ";


            // Milliseconds elapsed since the error began, subtracted from the current time to
            // recover when it started.
            var start = GetTickCount64() - Start;
            var dur = Stop - Start;

            var start2 = DateTime.Now.Subtract(TimeSpan.FromMilliseconds(start));
            return overload + $"at {start2.ToShortTimeString()}: Duration: {dur}ms, Speed: {CurrentSpeed_MperMin:0.00}m/min, " +
                $"Lost: {LostMeters:0.00}m equals {LostRepeats:0.0} repeats, ErrorMessage: '{ErrorMessage}'";
        }


        /// <summary>
        /// Fixed part of the record: size, version and type as Int32 (12 bytes), Start and Stop
        /// (16), speed (8) and message length (4).
        /// </summary>
        private const int Version0Size = 40;
        public void BinaryRead(BinaryReader reader)
        {
            var start_pos = reader.BaseStream.Position;

            var size = reader.ReadInt32();
            var ver = reader.ReadInt32();
            Type = (ErrorType)reader.ReadInt32();
            Start = reader.ReadUInt64();
            Stop = reader.ReadUInt64();
            CurrentSpeed_MperS = reader.ReadDouble();
            int count = reader.ReadInt32();
            ErrorMessage = Encoding.UTF8.GetString(reader.ReadBytes(count));

            // The size prefix counts from the start of the record, so any bytes beyond the fields
            // read here are skipped, leaving the stream at the next record.
            var curr_pos = (int)(reader.BaseStream.Position - start_pos);
            if (curr_pos < size)
                reader.BaseStream.Seek(size - curr_pos, SeekOrigin.Current);
        }

        /// <summary>
        /// Writes fields in the order BinaryRead expects; RepeatHeight is not part of the record.
        /// </summary>
        public void BinaryWrite(BinaryWriter writer)
        {
            var ver = 0;
            // A null message is written as empty. The size prefix is the fixed part plus the UTF-8
            // byte count.
            byte[] buffer = Encoding.UTF8.GetBytes(ErrorMessage ?? string.Empty);

            writer.Write(Version0Size + buffer.Length);
            writer.Write(ver);
            writer.Write((Int32)Type);
            writer.Write(Start);
            writer.Write(Stop);
            writer.Write(CurrentSpeed_MperS);

            writer.Write(buffer.Length);
            writer.Write(buffer);
        }
    }
}
