using System;
using mv.impact.acquire;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Camera models of a TubeScan (MATRIX VISION) and their sensor widths (TS_Cameras.CameraDetails).
    /// </summary>
    public static class Base_Camera
    {
        public enum CameraModel
        {
            M2032aC,
            M2032C,
            M2089aC,
            M2051C,
            M_UNDEFINED
        }

        public class TubeScanCamera
        {
            private readonly TS_Cameras.CameraDetails m_Details;

            public TubeScanCamera(CameraModel model)
            {
                switch (model)
                {
                    case CameraModel.M2032aC: m_Details = new TS_Cameras.M2032aC(); break;
                    case CameraModel.M2032C: m_Details = new TS_Cameras.M2032C(); break;
                    case CameraModel.M2089aC: m_Details = new TS_Cameras.M2089aC(); break;
                    case CameraModel.M2051C: m_Details = new TS_Cameras.M2051C(); break;
                }
            }

            /// <summary>
            /// 0 for an undefined model.
            /// </summary>
            public int PixelWidth => m_Details?.Width ?? 0;
        }

        /// <summary>
        /// The model whose name the text contains, e.g. "mvBlueCOUGAR-M2032C" gives M2032C; the
        /// longer names are tested first so "M2032aC" is not read as "M2032C".
        /// </summary>
        public static CameraModel GetCameraModelFromString(string model)
        {
            foreach (CameraModel m in new[] { CameraModel.M2032aC, CameraModel.M2089aC, CameraModel.M2032C, CameraModel.M2051C })
            {
                if (model != null && model.IndexOf(m.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                    return m;
            }
            return CameraModel.M_UNDEFINED;
        }

        /// <summary>
        /// The model of the connected MATRIX VISION camera with this serial number.
        /// </summary>
        public static CameraModel GetCameraModelFromSerialNumber(string serialNumber)
        {
            Device dev = DeviceManager.getDeviceBySerial(serialNumber);
            return dev == null ? CameraModel.M_UNDEFINED : GetCameraModelFromString(dev.product.readS());
        }
    }
}
