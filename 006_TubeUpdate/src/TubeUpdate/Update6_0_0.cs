/*
 * Migration to 6.0.0 that only maps legacy TubeBase type names in old XML to the current waste
 * configuration and lane struct types. Apply does nothing, so the mappings affect only reads made
 * while UpdatePool keeps the type map set.
 */
using System;
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using Brilato.Core;
using Brilato.Core.SystemSettings;
using JalbeNix.Serialization;
using JalbeNix.Serialization.Xml;
using TubeContracts.Structs;

namespace TubeUpdate
{
    internal class Update6_0_0 : Update
    {
        public Update6_0_0()
            : base(new Version(6, 0, 0))
        {
        }

        internal override void Prepare(CompatibilityInfo info)
        {
            CustomXmlDeserializer.typeMap.Add("TubeBase.nqSystemSettingWasteConfiguration", typeof(WasteConfiguration));
            CustomXmlDeserializer.typeMap.Add("TubeBase.LANEstruc[]", typeof(LANEstruc[]));
            CustomXmlDeserializer.typeMap.Add("TubeBase.LANEstruc", typeof(LANEstruc));
        }

        internal override void Apply(CompatibilityInfo info)
        {

        }
    }
}
