/*
 * Keeps two kinds of view/view-model bookkeeping and shows views through one shared window.
 * Registered pairs are built on the dispatcher thread, stored under integer-based window handles
 * and looked up by handle or view model; type mappings, keyed by full type name, let callers
 * create a fresh view for a view-model type or the reverse. Registration calls made off the
 * dispatcher thread are queued with BeginInvoke, so they complete later. Every ShowView,
 * ShowDialog and OneTimeShow call goes through the single GenericWindow field.
 */
using Microsoft.Xaml.Behaviors.Core;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using TubeContracts.Infrastructure;
using TubeContracts.MVVM;

namespace TubeWpfControls.MVVM
{
    public class MVVMService : IService, IMVVMService
    {
        /// <summary>
        /// Starting each event with an empty handler lets the code raise it without a null check.
        /// </summary>
        public event Action<IViewModelBase> ViewModelRegistered = (d) => { };
        public event Action<IViewModelBase> ViewModelUnregistered = (d) => { };

        private readonly Dispatcher m_Dispatcher;
        /// <summary>
        /// Handles start at 1, so a handle of 0 never names a registered pair; UnregisterViewModel
        /// relies on this.
        /// </summary>
        private int m_NextHandle = 1;
        private readonly object m_Lock = new object();
        private readonly GenericWindow m_GenWin = new GenericWindow();
        /// <summary>
        /// Registered pairs by handle; each entry holds the view model and the view created for it,
        /// with the view's DataContext set to that view model.
        /// </summary>
        private readonly Dictionary<WindowHandle, (IViewModelBase, IViewBase)> m_GenericWindows = new Dictionary<WindowHandle, (IViewModelBase, IViewBase)>();
        
        /// <summary>
        /// The three type maps keep the first type registered for a name; later registrations with
        /// the same full name are ignored.
        /// </summary>
        private readonly Dictionary<string, Type> m_ViewToVMMap = new Dictionary<string, Type>();
        private readonly Dictionary<string, Type> m_VMToViewMap = new Dictionary<string, Type>();
        private readonly Dictionary<string, Type> m_VMToDataTemplateMap = new Dictionary<string, Type>();

        public MVVMService(Dispatcher dispatcher)
        {
            // Register is called before the dispatcher field is assigned.
            this.Register();
            m_Dispatcher = dispatcher;
        }

        /// <summary>
        /// MVVM is the key the converters use to fetch this service from
        /// ServiceExtensions.Services.
        /// </summary>
        public ServiceType ServiceType => ServiceType.MVVM;

        ///////////////////////////////////////////////
        /// service methods
        ///////////////////////////////////////////////
        public IEnumerable<IViewModelBase> GetRegisteredViewModels()
        {
            // Because this is an iterator, the lock is held from the first MoveNext until
            // enumeration ends or the enumerator is disposed, blocking registration on other
            // threads meanwhile.
            lock (m_Lock)
            {
                foreach (var genWin in m_GenericWindows.Values)
                {
                    yield return genWin.Item1;
                }
            }
        }

        public object GetGenericViewByVM(Type vmType)
        {
            if (!m_VMToViewMap.TryGetValue(vmType.FullName, out Type viewType))
                return null;

            // Returns a new view instance on each call, or null when the view-model type was never
            // mapped through RegisterTypeMapping.
            return Activator.CreateInstance(viewType);
        }

        public object GetGenericVMByView<ViewType>()
            where ViewType : IViewModelBase
        {
            if (!m_ViewToVMMap.TryGetValue(typeof(ViewType).FullName, out Type viewModelType))
                return null;

            return Activator.CreateInstance(viewModelType);
        }

        public IViewBase GetRegisteredViewByVM(IViewModelBase vm)
        {
            lock (m_Lock)
            {
                if (vm != null)
                {
                    // Matches by hash code, not reference. With no match, FirstOrDefault yields a
                    // default tuple whose Item2 is null, so the method falls through to return
                    // null.
                    var rt = m_GenericWindows.Values.FirstOrDefault(p => p.Item1.GetHashCode() == vm.GetHashCode()).Item2;
                    if (rt != null)
                        return rt;
                }
            }
            
            return null;
        }

        public IViewBase GetRegisteredViewByID(WindowHandle handle)
        {
            lock (m_Lock)
            {
                if (m_GenericWindows.ContainsKey(handle))
                {
                    var rt = m_GenericWindows[handle].Item2;
                if (rt != null)
                    return rt;
                }
            }
            return null;
        }

        public object GetDataTemplateByVMType(Type viewModelType)
        {
            if (!m_VMToDataTemplateMap.TryGetValue(viewModelType.FullName, out Type viewType))
                return null;

            return Activator.CreateInstance(viewType);
        }

        public void RegisterViewableContentWithConcreteVM<ViewType>(IViewModelBase vm)
            where ViewType : FrameworkElement, IViewBase, new()
        {
            // Views are WPF elements and must be created on the dispatcher's thread; off that
            // thread the work is queued and this method returns before the pair exists.
            if (!m_Dispatcher.CheckAccess())
            {
                m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    this.RegisterViewableContentWithConcreteVM<ViewType>(vm, GetNextHandle());
                }));
            }
            else
            {
                this.RegisterViewableContentWithConcreteVM<ViewType>(vm, GetNextHandle());
            }
        }

        private void RegisterViewableContentWithConcreteVM<ViewType>(IViewModelBase vm, WindowHandle handle)
            where ViewType : FrameworkElement, IViewBase, new()
        {
            lock (m_Lock)
            {
                var view = new ViewType();
                view.DataContext = vm;
                // Dictionary.Add throws on a repeated key; GetNextHandle hands out each number
                // once, so keys stay distinct. The Registered event is raised while the lock is
                // still held.
                m_GenericWindows.Add(handle, (vm, view));
                this.ViewModelRegistered(vm);
            }
        }

        public WindowHandle RegisterViewableContent<TView, TViewModel>()
               where TView : FrameworkElement, IViewBase, new()
               where TViewModel : IViewModelBase, new()
        {
            if (!m_Dispatcher.CheckAccess())
            {
                // The handle is taken now so it can be returned at once; until the dispatcher runs
                // the queued action, lookups by this handle return null.
                var id = GetNextHandle();
                m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    this.RegisterViewableContent<TView, TViewModel>(id);
                }));
                return id;
            }
            else
            {
                return this.RegisterViewableContent<TView, TViewModel>(GetNextHandle());
            }
        }

        private WindowHandle RegisterViewableContent<TView, TViewModel>(WindowHandle handle)
            where TView : FrameworkElement, IViewBase, new()
            where TViewModel : IViewModelBase, new()
        {
            lock (m_Lock)
            {
                var view = new TView();
                var viewModel = new TViewModel();
                view.DataContext = viewModel;
                m_GenericWindows.Add(handle, (viewModel, view));
                this.ViewModelRegistered(viewModel);
                return handle;
            }
        }

        public void RegisterTypeMapping<TView, TViewModel>()
               where TView : FrameworkElement, IViewBase, new()
               where TViewModel : IViewModelBase, new()
        {
            // Off the dispatcher thread the call re-enters itself on the dispatcher, where
            // CheckAccess is true and the mapping is added.
            if (!m_Dispatcher.CheckAccess())
            {
                m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    this.RegisterTypeMapping<TView, TViewModel>();
                }));
            }
            else
            {
                this.AddTypeMappings(typeof(TViewModel), typeof(TView));
            }
        }

        /// <summary>
        /// Unlike RegisterTypeMapping, this runs on the calling thread with no dispatcher hand-off
        /// and no lock.
        /// </summary>
        public void RegisterDataTemplateTypeMapping<TView, TViewModel>()
            where TView : FrameworkElement, IViewBase, new()
            where TViewModel : IViewModelBase
        {
            var viewModel = typeof(TViewModel);

            if (!m_VMToDataTemplateMap.TryGetValue(viewModel.FullName, out Type viewType))
            {
                m_VMToDataTemplateMap.Add(typeof(TViewModel).FullName, typeof(TView));
            }
        }

        public void UnregisterViewModel(IViewModelBase vm)
        {
            lock (m_Lock)
            {
                // FirstOrDefault returns a pair with key 0 when nothing matches; since handles
                // start at 1, the key > 0 test separates a real entry from no match.
                var kvp = m_GenericWindows.FirstOrDefault(p => p.Value.Item1 == vm);
                if (kvp.Key > 0)
                {
                    // Subscribers are told before the entry is removed, while it can still be
                    // found by handle.
                    this.ViewModelUnregistered(m_GenericWindows[kvp.Key].Item1);
                    m_GenericWindows.Remove(kvp.Key);
                }
            }
        }

        public void ShowView(IViewModelBase viewModel, bool showOKButton = true, bool showCancelButton = false, bool modal = true)
        {
            // Looks the view up by view model; an unregistered view model passes null to the
            // window.
            m_GenWin.Show(GetRegisteredViewByVM(viewModel), showOKButton, showCancelButton, modal);
        }

        public void ShowView(WindowHandle handle, bool showOKButton = true, bool showCancelButton = false)
        {
            // Unlike the view-model overload, this one always shows modally.
            m_GenWin.Show(GetRegisteredViewByID(handle), showOKButton, showCancelButton, true);
        }

        public void ShowDialog(WindowHandle handle)
        {
            m_GenWin.ShowDialog(GetRegisteredViewByID(handle), false);
        }

        public void ShowDialog(IViewModelBase model)
        {
            m_GenWin.ShowDialog(GetRegisteredViewByVM(model), false);
        }

        public void OneTimeShow<ViewType>(IViewModelBase vm, bool showCancel)
            where ViewType : FrameworkElement, IViewBase, new()
        {
            // The view made here is never added to the registered pairs, so it cannot be found
            // later by handle or view model.
            var v = Activator.CreateInstance(typeof(ViewType)) as IViewBase;
            (v as FrameworkElement).DataContext = vm;
            m_GenWin.ShowDialog(v, showCancel);
        }


        public void HideView(IViewModelBase vm)
        {
            // The view model argument is not used; whatever the shared window is showing is
            // closed.
            if(m_GenWin.IsVisible)
                m_GenWin.Close();
        }

        public void HideView(WindowHandle handle)
        {
            throw new NotSupportedException();
        }


        /////////////////////////////////////////////
        /// Type Map Helper
        /////////////////////////////////////////////
        private void AddTypeMappings(Type vm, Type view)
        {
            // A mapping is stored only when both types have a public parameterless constructor,
            // since Activator.CreateInstance later builds them that way.
            if (vm.GetConstructor(Type.EmptyTypes) == null || view.GetConstructor(Type.EmptyTypes) == null)
                return;

            this.AddViewToVMMapping(vm, view);
            this.AddVMToViewMapping(vm, view);
        }

        private void AddViewToVMMapping(Type vm, Type view)
        {
            if (!m_ViewToVMMap.TryGetValue(view.FullName, out Type viewModel))
            {
                m_ViewToVMMap.Add(view.FullName, vm);
            }
        }

        private void AddVMToViewMapping(Type vm, Type view)
        {
            if (!m_VMToViewMap.TryGetValue(vm.FullName, out Type viewType))
            {
                m_VMToViewMap.Add(vm.FullName, view);
            }
        }


        private WindowHandle GetNextHandle()
        {
            lock (m_Lock)
            {
                // Post-increment returns the current value and then advances it: the first call
                // yields 1, the next 2.
                return (WindowHandle)m_NextHandle++;
            }
        }

    }
}
