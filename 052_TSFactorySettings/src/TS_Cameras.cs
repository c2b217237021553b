/*
 * Queries Matrix Vision cameras by serial number through the mvIMPACT Acquire DeviceManager. It
 * lists connected serials, reads firmware version and temperature, and holds fixed details per
 * camera model. Lookups by serial return an empty string when no device matches.
 */
using System;
using System.Collections.Generic;
using mv.impact.acquire;
using mv.impact.acquire.GenICam;
using System.Windows.Forms;

namespace TS_Factory_Settings
{
    public class TS_Cameras
    {
        /// <summary>
        /// Serials come in deviceList order; the list is empty when no camera is connected.
        /// </summary>
        public static List<string> GetSN_AllMatrixVisionCamerasConnected()
        {
            List<string> ListSN = new List<string>();
            for (int i = 0; i < DeviceManager.deviceList.Count; i++)
            {
                ListSN.Add(DeviceManager.deviceList[i].serial.readS());
            }
            return ListSN;
        }
        public static string GetCameraFirmwareMatrixVision(string SN)
        {
            string FirmwareStr = "";
            Device pDev = DeviceManager.getDeviceBySerial(SN);
            if (pDev != null)
            {
                FirmwareStr = pDev.firmwareVersion.readS();
            }
            return FirmwareStr;
        }
        /// <summary>
        /// Returns the serial of the first device in the list. It returns an empty string when the
        /// list is empty or when reading throws, since any exception is swallowed.
        /// </summary>
        public static string GetMasterCameraSN()
        {
            try 
            {
                int i = 0; 
                while(DeviceManager.deviceList.Count>0)
                    return DeviceManager.deviceList[i].serial.readS();
            }
            catch { }
            return "";
        }
        public bool MVFirmwareUpdate(string SN)
        {
            bool success = false;
            Device pDev = DeviceManager.getDeviceBySerial(SN);
            if (pDev != null)
            {
                pDev = DeviceManager.getDeviceBySerial(SN);
                
            }
            return success;
        }

        /// <summary>
        /// The selector must be written before reading, because deviceTemperature reports whichever
        /// sensor is currently selected; BoardTemperature differs only in the selector value.
        /// </summary>
        public double SensorTemperature(mv.impact.acquire.GenICam.DeviceControl camera)
        {
            camera.deviceTemperatureSelector.writeS("Sensor");
            double Temperature = (double)camera.deviceTemperature;
            return Temperature;
        }

        public double BoardTemperature(mv.impact.acquire.GenICam.DeviceControl camera)
        {
            camera.deviceTemperatureSelector.writeS("Mainboard");
            double Temperature = (double)camera.deviceTemperature;
            return Temperature;
        }
        public void getStat(string SN)
        {
            Statistics stat = new Statistics(DeviceManager.getDeviceBySerial(SN));
        }
        /// <summary>
        /// Reads only a device that is not already in use; for a device in use it shows a message
        /// box and returns an empty string. The value is rounded to whole degrees with .NET's
        /// default round-half-to-even, so 41.6 gives "42 °C" and 42.5 also gives "42 °C". The
        /// device is closed after the read.
        /// </summary>
        public static string MVGetCameraTemperature(string SN)
        {
            string TemperatureStr = "";
            Device pDev = DeviceManager.getDeviceBySerial(SN);
            if (pDev != null)
            {
                if (!(pDev.isInUse))
                {
                    mv.impact.acquire.GenICam.DeviceControl devCtrl = new mv.impact.acquire.GenICam.DeviceControl(pDev);
                    if (devCtrl != null)
                    {
                        double Temperature = devCtrl.deviceTemperature.read();
                        Temperature = Math.Round(Temperature, 0);
                        TemperatureStr = Temperature.ToString() + " °C";
                        pDev.close();
                    }
                }
                else
                {
                    MessageBox.Show("Device is in use");
                }
            }
            return TemperatureStr;
            }

        /// <summary>
        /// Constant per-model data: each subclass returns fixed values for model name, width and
        /// black level.
        /// </summary>
        public abstract class CameraDetails
        {
            public abstract string Model { get; }
            public abstract int Width { get; }
            public abstract int BlackLevel { get; }
        }

        public class M2032aC : CameraDetails
        {
            public override string Model => "M2032aC";
            public override int Width => 2064;
            public override int BlackLevel => 0;
        }

        public class M2032C : CameraDetails
        {
            public override string Model => "M2032C";
            public override int Width => 2064; 
            public override int BlackLevel => 0;
        }

        public class M2089aC : CameraDetails
        {
            public override string Model => "M2089aC";
            public override int Width => 4096; 
            public override int BlackLevel => 0;
        }

        public class M2051C : CameraDetails
        {
            public override string Model => "M2051C";
            public override int Width => 2464; 
            public override int BlackLevel => 0;
        }
    }
}
