// Stand-in for Advantech DAQNavi's Automation.BDaq: only the DI-interrupt members the callers use
// (InstantDiCtrl with its interrupt channels, DeviceInformation, DiSnapEventArgs, ErrorCode,
// ActiveSignal; values as the SDK defines them). No call reaches a board or a driver: the control
// offers eight interrupt channels, snapping only flips a flag, and Interrupt is raised by no one.
using System;

namespace Automation.BDaq
{
    public enum ErrorCode
    {
        Success = 0,
        ErrorHandleNotValid = unchecked((int)0xE0000000)
    }

    public enum ActiveSignal
    {
        RisingEdge = 1,
        FallingEdge = 2,
        BothEdge = 3
    }

    public class DeviceInformation
    {
        public int DeviceNumber;

        public DeviceInformation(int deviceNumber)
        {
            DeviceNumber = deviceNumber;
        }
    }

    public class DiintChannel
    {
        public bool Enabled { get; set; }
        public ActiveSignal TrigEdge { get; set; } = ActiveSignal.RisingEdge;
    }

    public class DiSnapEventArgs : EventArgs
    {
        public DiSnapEventArgs(int srcNum, byte[] portData)
        {
            SrcNum = srcNum;
            PortData = portData;
        }

        public int SrcNum { get; }
        public byte[] PortData { get; }
    }

    public class InstantDiCtrl : IDisposable
    {
        private const int InterruptChannelCount = 8;
        private readonly DiintChannel[] m_Channels = new DiintChannel[InterruptChannelCount];

        public InstantDiCtrl()
        {
            for (int i = 0; i < m_Channels.Length; i++)
                m_Channels[i] = new DiintChannel();
        }

        public event EventHandler<DiSnapEventArgs> Interrupt;

        public DeviceInformation SelectedDevice { get; set; }

        public DiintChannel[] DiintChannels => m_Channels;

        public bool Snapping { get; private set; }

        public ErrorCode SnapStart()
        {
            Snapping = true;
            return ErrorCode.Success;
        }

        public ErrorCode SnapStop()
        {
            Snapping = false;
            return ErrorCode.Success;
        }

        public void Dispose()
        {
            Snapping = false;
        }
    }
}
