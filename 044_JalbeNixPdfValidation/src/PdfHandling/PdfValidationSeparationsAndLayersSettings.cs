/*
 * A job-scoped settings record of type ValidationSeparationsAndLayers that carries a
 * DocumentStorage snapshot. AssignAs copies layers, separations and die-cut state from another
 * DocumentStorage only for the Job scope; other scopes are ignored.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.IO;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.PdfValidation.PdfHandling
{
    [JalbeNix.ServiceRegistry.StoreIn(StoreIn.Job)]
    [ObsoleteFileName("PDFValidation_ValidationSeparationsAndLayers_DocumentStorage.xml")]
    public class PdfValidationSeparationsAndLayersSettings : DocumentStorage, ISettings, INotifyPropertyChanged, IAssignableSetting
    {
        public IEnumerable<SettingsType> Types { get { return new[] { SettingsType.ValidationSeparationsAndLayers }; } }

        public void AssignAs(object other, TubeContracts.IO.StoreIn storeIn)
        {
            if(StoreIn.Job == storeIn)
            {
                Set(other);
            }
        }
    }
}
