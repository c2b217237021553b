using TubeContracts.Enums;
using JalbeNix.ServiceRegistry;
using TubeContracts.Inspection;


namespace JalbeNix.DefectQueue
{
    public class Defect : IDefect
    {
        /// <summary>
        /// Repeat index and line are copied from the registered repeat, so it must not be null.
        /// </summary>
        public Defect(IRegisteredRepeat registeredRepeat, IInspectionResult  inspectionResult, long signalLine, InspectionDefectType type)
            : this(registeredRepeat.RepeatIndex, registeredRepeat.Line, signalLine, type)
        {
            this.RegisteredRepeat = registeredRepeat;
            this.InspectionResult = inspectionResult;
        }

        /// <summary>
        /// Starts true because a new defect is assumed to be held in the ring buffer until it is
        /// taken out.
        /// </summary>
        public bool InRingbuffer { get; set; } = true;

        /// <summary>
        /// Leaves RegisteredRepeat and InspectionResult null.
        /// </summary>
        public Defect(int repeat, long processedLines, long signalLine, InspectionDefectType type)
        {
            this.RepeatID = repeat;
            this.ProcessedLines = processedLines;
            this.SignalLine = signalLine;
            this.InspectionDefectType = type;
        }

        public IRegisteredRepeat RegisteredRepeat { get; }

        public IInspectionResult InspectionResult { get; }

        public long ProcessedLines { get; }

        public long SignalLine { get; }

        public int RepeatID { get; }



        /// <summary>
        /// indicates that the tape has been rewound to before this defect and it needs to be removed if it is still in the buffer
        /// </summary>
        public bool Rewound { get; private set; }


        /// <summary>
        /// Indicates that this defect was skipped due to rewind, etc. and should not be sent out anymore
        /// </summary>
        public bool Skipped { get; set; }


        public InspectionDefectType InspectionDefectType { get; set; }


        public bool Remove { get; set; }


        public override string ToString()
        {
            return $"RepeatID {RepeatID}; SignalLine: {SignalLine}; Rewound: {Rewound}; InRingbuffer: {InRingbuffer}";
        }

        public void SetRewound(long cameraSignalLine)
        {
           // Only defects strictly after the camera's current signal line count as rewound; a
           // defect at the same line is kept. Once set, the flag is never cleared.
           if (this.SignalLine > cameraSignalLine)
            {
                Rewound = true;
            }
        } 
    }
}
