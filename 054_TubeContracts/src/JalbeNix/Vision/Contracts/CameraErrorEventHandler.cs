/*
 * Declares the handler signature for camera error events, pairing the sender with
 * CameraErrorEventArgs; IDeviceLoader exposes its CameraError event with this type.
 */
using JalbeNix.Vision.Enums;

namespace JalbeNix.Vision.Contracts
{
    public delegate void CameraErrorEventHandler(object sender, CameraErrorEventArgs e);
}
