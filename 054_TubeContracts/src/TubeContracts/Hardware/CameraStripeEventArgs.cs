/*
 * Carries one CameraStripeInfo value as the payload of a camera stripe event.
 */
using System;

namespace TubeContracts.Hardware
{
    public class CameraStripeEventArgs : EventArgs
    {
        public CameraStripeInfo Info { get; }

        public CameraStripeEventArgs(CameraStripeInfo info) => Info = info;
    }
}
