/*
 * Adds serial-port handling to the BlueFox camera for this camera type. It records the port's baud
 * rate at construction and hands out a serial I2C bridge for a device address. On exit it returns
 * that bridge's chip to its start rate before the base shutdown.
 */
using mv.impact.acquire;
using mv.impact.acquire.GenICam;
using JalbeNix.Vision.Contracts;
using System;
using TubeContracts.Hardware;

namespace JalbeNix.MV.BlueCougar {
    /// <summary>
    /// Class for accessing cameras of type "GenICam" e.g. "VirtualDevice", "mvBlueCOUGAR-HB".
    /// </summary>
    public class Camera : BlueFox.Camera {
        private RS232 m_rs232;

        public Camera(
            string serialNumber, 
            Version currentDriverVersion, 
            ICameraSettingsProxy proxySettings )
            : base( serialNumber, currentDriverVersion, proxySettings ) {
            InitialCameraBaudRate = (int)SerialInterfaceControl.mvSerialInterfaceBaudRate.read();
        }

        internal int InitialCameraBaudRate { get; set; }
        public override bool UseUsb => false;

        public override II2C CreateI2cObject( byte i2cDeviceAddress ) {
            // Each call replaces the stored bridge, so ExitCamera resets only the latest one.
            m_rs232 = new RS232( this, i2cDeviceAddress );
            return m_rs232;
        }

        public override void ExitCamera() {
            // The null check covers a camera that never created a bridge.
            m_rs232?.ResetBaudRate();
            base.ExitCamera();
        }
    }
}
