/*
 * Turns a view model into a newly created view for binding. The view type is looked up from the
 * view model's runtime type through the MVVM service, which is read from the service registry when
 * the converter is constructed.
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
    public class VMToViewConverter : IValueConverter
    {
        private IMVVMService m_MVVMService = ServiceExtensions.Services[ServiceType.MVVM] as IMVVMService;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Creates a fresh view on every conversion; the result is null when no mapping was
                // registered for this type.
                var viewObj = m_MVVMService.GetGenericViewByVM(value.GetType());

                if(viewObj is FrameworkElement element)
                {
                    // The data context is set only when the view is a FrameworkElement and the
                    // value implements IViewModelBase; otherwise the view is returned without one.
                    if (value is IViewModelBase viewModel)
                        element.DataContext = value;
                }

                return viewObj;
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
