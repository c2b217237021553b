using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using TubeContracts.MVVM;

namespace JalbeNix.RollMap.UI.Settings.Filter
{
    public class AutoDataTemplateItemsControl : ItemsControl
    {
        public AutoDataTemplateItemsControl() : base()
        {
        }



        /// <summary>
        /// A DataTemplate is registered for the item type when ItemsSource is a generic collection
        /// with exactly one type argument and the MVVM service knows a view for that type.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (ItemsSource == null)
            {
                return;
            }


            //Do some reflection to determine the data type of IEnumerable
            Type[] genericArguments = ItemsSource.GetType().GetGenericArguments();
            Type viewModelType = genericArguments.Length == 1 ? genericArguments[0] : null;

            if (viewModelType != null)
            {
                object viewType = m_MVVMService.GetDataTemplateByVMType(viewModelType);

                if (viewType != null)
                {
                    DataTemplate dataTemplate = new DataTemplate();
                    dataTemplate.DataType = viewModelType;

                    // A FrameworkElementFactory needs a Type, so the runtime type of the returned
                    // object is used.
                    FrameworkElementFactory viewFactory = new FrameworkElementFactory(viewType.GetType());
                    dataTemplate.VisualTree = viewFactory;

                    DataTemplateKey dataTemplateKey = new DataTemplateKey(viewModelType);
                    // The indexer replaces any template already registered for the same item type,
                    // so assigning a second source with that item type to the same control works.
                    Resources[dataTemplateKey] = dataTemplate;

                }
            }
        }

        static IMVVMService m_MVVMService => ServiceExtensions.Services[ServiceType.MVVM] as IMVVMService;
    }
}
