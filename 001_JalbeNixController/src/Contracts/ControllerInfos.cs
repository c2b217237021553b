/*
 * Holds firmware identity fields read from a controller and derives display strings and a
 * readiness flag from them. Both text properties return Error instead whenever it holds
 * non-whitespace text, and they and Ready are left out of JSON.
 */
using JalbeNix.Controller.V3;
using System;
using System.Linq;

namespace JalbeNix.Controller.Contracts
{
    public class ControllerInfos
    {
        public String Revision { get; set; }
        public String Date { get; set; }
        public String Branch { get; set; }
        public String Tag { get; set; }
        public int CommunicationVersion { get; set; }
        public String Error { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string Overview
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(Error)) return Error;
                String firmware = $"Git Tag {Tag}, Branch {Branch}, Revision {Revision}, Date {Date}; ";
                // Versions below 50 are shown unchanged as bootloader versions. From 50 up, 49 is
                // subtracted, so 52 prints as Application Communication Version: 3.
                if (CommunicationVersion < 50)
                    return firmware + $"Bootloader Communication Version: {CommunicationVersion}";
                else
                    return firmware + $"Application Communication Version: {CommunicationVersion - 49}";
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string ShortOverview
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(Error)) return Error;
                return $"Controller {(CommunicationVersion < 50 ? "Bootloader " : "")} Firmware {Tag} from {Date}";
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool Ready
        {
            get
            {
                // Empty strings still count as present here; only a null field or a zero version
                // keeps this false.
                return Revision != null &&
                       Date != null &&
                       Branch != null &&
                       Tag != null &&
                       CommunicationVersion != 0;
            }
        }
    }
}
