/*
 * Driver callback that reads a component's status text and tells the Camera passed as pUserData
 * whenever its presence changes.
 */
using System;
using mv.impact.acquire;
using JalbeNix.Vision.Enums;

namespace JalbeNix.MV.BlueFox;

internal class DeviceStatusCallback(object pUserData) : ComponentCallback(pUserData)
{
    private bool? isPresent;

    public override void execute(Component c, object pUserData)
    {
        Property status = new(c.hObj);
        bool? previousIsPresent = isPresent;
        // isPresent starts null, so the first call always reports a status.
        isPresent = status.readS().ToLower() == "present";
        if (previousIsPresent != isPresent)
        {
            (pUserData as Camera).NotifyDeviceStatusChanged(isPresent.Value ? DeviceStatus.Ready : DeviceStatus.NotReady);
        }
    }
}
