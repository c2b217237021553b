/*
 * Resolves a view model to the view instance already registered for it with the MVVM service,
 * returning the stored instance rather than creating one; anything that is not an IViewModelBase,
 * including null, converts to null.
 */
using JalbeNix.ServiceRegistry;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using TubeContracts.Infrastructure;
using TubeContracts.MVVM;

namespace TubeWpfControls.MVVM.Converter
{
    public class ViewModelNameToViewConverter : IValueConverter
    {
        private IMVVMService m_MVVMService = ServiceExtensions.Services[ServiceType.MVVM] as IMVVMService;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {           
            if (value is IViewModelBase viewModelBase)
            {
                return m_MVVMService.GetRegisteredViewByVM(viewModelBase);
            }
            else
            {
                return null;
            }
            
        }

        /// <summary>
        /// Conversion works one way only; binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
