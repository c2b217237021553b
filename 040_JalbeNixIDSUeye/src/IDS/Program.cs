/*
 * Console smoke test that opens uEye camera id 0 with an empty serial, no driver version and new
 * proxy settings, then waits for Enter. An open failure ends the program with a
 * UeyeCameraException.
 */
using System;
using uEye;
using uEye.Defines;
using uEye.Types;
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using JalbeNix.IDS.Ueye;
using JalbeNix.Vision.Settings;

namespace IDS
{
    public class Program
    {
        public static void Main()
        {
            Console.WriteLine("IDS Test Console");
            Console.WriteLine("----------------");

            ICameraSettingsProxy proxySettings = new ProxySettings();
            new JalbeNix.IDS.Ueye.Camera(0, "", null, ref proxySettings);
                Console.ReadLine();
        }
    }
}
