/*
 * A base markup extension that records which object and property it was applied to, so a derived
 * class can later push new values through UpdateValue. ProvideValue is sealed: it stores the
 * target from IProvideValueTarget and returns ProvideValueInternal's result, which for a
 * dependency property on a dependency object is UnsetValue, and otherwise the extension itself.
 */
namespace TubeWpfControls
{
    using System;
    using System.Windows;
    using System.Windows.Markup;

    public class nqUpdatableMarkupExtension : MarkupExtension
    {

        private object _targetObject;
        private object _targetProperty;
        protected object TargetObject => _targetObject;
        protected object TargetProperty => _targetProperty;

        public override sealed object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget service = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            // Without the service the previously recorded target is kept; with none recorded,
            // UpdateValue does nothing.
            if (service != null)
            {
                _targetObject = service.TargetObject;
                _targetProperty = service.TargetProperty;
            }

            // Returns the value for the target property; UpdateValue sets later values.
            return ProvideValueInternal(serviceProvider);
        }

        /// <summary>
        /// Works only after ProvideValue has recorded a target; a dependency property is set on the
        /// target's dispatcher thread, any other target property is set by reflection as a
        /// PropertyInfo.
        /// </summary>
        protected void UpdateValue(object value)
        {
            if (_targetObject != null)
            {
                if (_targetProperty is DependencyProperty)
                {
                    // Target is a DependencyObject we can use SetValue
                    DependencyObject dobj = _targetObject as DependencyObject;
                    DependencyProperty dpro = _targetProperty as DependencyProperty;

                    Action updateValue = new Action(() =>
                    {
                        dobj.SetValue(dpro, value);
                    });

                    // Dispatcher.Invoke is synchronous, so the value is set before UpdateValue
                    // returns even when called from a worker thread.
                    if (dobj.CheckAccess()) updateValue();
                    else dobj.Dispatcher.Invoke(updateValue);
                }
                else
                {
                    // We have a dirty reflection delivered PropertyInfo, just us it
                    (_targetProperty as System.Reflection.PropertyInfo).SetValue(_targetObject, value, null);
                }
            }
        }

        protected object ProvideValueInternal(IServiceProvider serviceProvider)
        {
            // normalize the target property
            IProvideValueTarget prtSrv = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            DependencyProperty dpro = prtSrv.TargetProperty as DependencyProperty;

            // Returning the extension itself when the target is not a dependency property on a
            // dependency object, as inside a template, follows the usual WPF convention so the
            // extension is applied again later to the real target.
            if (!(prtSrv.TargetObject is DependencyObject) || dpro == null)
                return this;

            object rawValue = null;

            // Provide value 
            if (rawValue is MarkupExtension)
            {
                return ((MarkupExtension)rawValue).ProvideValue(serviceProvider);
            }
            else
            {
                if (dpro.PropertyType.IsInstanceOfType(rawValue))
                {
                    return rawValue;
                }
                else if (rawValue == null)
                {
                    // No value is known yet: the property keeps its own value until UpdateValue sets one.
                    return DependencyProperty.UnsetValue;
                }
                else
                {
                    return System.ComponentModel.TypeDescriptor.GetConverter(dpro.PropertyType)
                                .ConvertFrom(rawValue);
                }
            }

        }
    }
}
