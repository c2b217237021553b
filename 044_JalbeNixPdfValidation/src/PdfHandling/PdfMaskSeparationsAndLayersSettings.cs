/*
 * A job-scoped settings record of type MaskSeparationsAndLayers that carries a DocumentStorage
 * snapshot. AssignAs copies layers, separations and die-cut state from another DocumentStorage
 * only when the storage scope is Job; any other scope leaves the settings unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.IO;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.PdfValidation.PdfHandling
{
    [JalbeNix.ServiceRegistry.StoreIn(StoreIn.Job)]
    [ObsoleteFileName("PDFValidation_MaskSeparationsAndLayers_DocumentStorage.xml")]
    public class PdfMaskSeparationsAndLayersSettings : DocumentStorage, ISettings, INotifyPropertyChanged, IAssignableSetting
    {
        public IEnumerable<SettingsType> Types { get { return new[] { SettingsType.MaskSeparationsAndLayers }; } }

        public void AssignAs(object other, TubeContracts.IO.StoreIn storeIn)
        {
            if (StoreIn.Job == storeIn)
            {
                Set(other);
            }
        }
    }
}
