using System;
using System.Windows;
using System.Windows.Input;
using TubeContracts.MVVM;
using TubeContracts;
using TubeContracts.Infrastructure;
using JalbeNix.ServiceRegistry;
using TubeWpfControls.Commands;
using AuxiliaryFunctions;
using System.Diagnostics;
using System.ComponentModel;

namespace TubeWpfControls.MVVM
{
    /// <summary>
    /// A generic version of the Cleanwindow that handles VMs that are purely just Views overlayed in a window
    /// and displayed via IMVVMService.  
    /// </summary>
    public partial class GenericWindow : CleanWindow
    {
        ICommand m_OkCmd = null;
        ICommand m_CancelCmd = null;

        public GenericWindow()
        {
            // The buttons bind to these wrappers, which forward to the view model's Ok and Cancel
            // commands once Show copies them; until then Ok and Cancel only close the window.
            CommandOk = new ActionCommand(p =>
            {
                Ok(p);
            }, p =>
            {
                return CanOk(p);
            }
            );

            CommandCancel = new ActionCommand(p =>
            {
                Cancel(p);
            }, p =>
            {
                return CanCancel(p);
            }
            );

            DataContext = this;
            InitializeComponent();
            
            // Topmost unless a debugger is attached; the command line switch /Topmost forces it on.
            Topmost = !Debugger.IsAttached || AuxiliaryFunctions.CommandLineParser.Arguments.Instance["Topmost"].IsSet;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (ContentControl.Content is FrameworkElement fe)
            {
                if (fe is IViewEvents vm)
                {
                    vm.OnActivated();
                }
            }
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing is always cancelled and the window is hidden instead, so the same instance
            // can be shown again.
            e.Cancel = true;
            Hide();
            if (ContentControl.Content is FrameworkElement fe)
            {
                if (fe.DataContext is IViewModelBase vm)
                {
                    // Unsubscribes so a hidden window is not closed again by a later RequestClose
                    // from the same view model.
                    vm.RequestClose -= Close;
                }
                if( ContentControl.Content is IViewEvents ev)
                {
                    ev.OnClosing();
                }
            }
        }

        public ActionCommand CommandOk { get; private set; }

        public ActionCommand CommandCancel { get; private set; }


        internal void Show(IViewBase view, bool showOKButton, bool showCancelButton, bool modal)
        {
            if ( view == null)
            {
                return;
            }
            // The call is repeated on the UI thread synchronously, so the caller waits for
            // non-modal Show; for modal display it waits until the dialog ends.
            if (!Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the right thread
            {
                Dispatcher.Invoke(() =>
                {
                    Show(view, showOKButton, showCancelButton, modal);
                });

                return;
            }
            Title = view.Title;
            ContentControl.Content = view;
            m_CancelCmd = m_OkCmd = null;
            if(view is FrameworkElement fe)
            {
                if(fe.DataContext is IViewModelBase vm)
                {
                    vm.RequestClose += Close;
                    //Handle Topmost
                    Topmost = false;
                    Topmost = vm.Topmost | modal ;
                    // Getter exceptions from the view model are swallowed, leaving the command
                    // cleared; Show clears m_OkCmd and m_CancelCmd first.
                    try
                    {
                        m_OkCmd = vm.Ok;
                    }
                    catch { }
                    try
                    {
                        m_CancelCmd = vm.Cancel;
                    }
                    catch { }
                }
            }
            btnOK.Visibility = showOKButton ? Visibility.Visible : Visibility.Collapsed;
            btnCancel.Visibility = showCancelButton ? Visibility.Visible : Visibility.Collapsed;
            if (modal)
            {
                ShowDialog();
            }
            else
            {
                Show();
            }
        }

        internal void ShowDialog(IViewBase view, bool showCancel=false)
        {
            if (view == null)
            {
                return;
            }
            if(!Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the right thread
            {
                // Unlike Show, this posts asynchronously and returns before the window appears.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    ShowDialog(view, showCancel);
                }));

                return;
            }
            Title = view.Title;
            ContentControl.Content = view;
            // Cleared so commands from a previously hosted view are not reused.
            m_CancelCmd = m_OkCmd = null;
            if (view is FrameworkElement fe)
            {
                if (fe.DataContext is IViewModelBase vm)
                {
                    Topmost = vm.Topmost;
                    try
                    {
                        m_OkCmd = vm.Ok;
                    }
                    catch { }
                    try
                    {
                        m_CancelCmd = vm.Cancel;
                    }
                    catch { }
                }
            }

            // Hidden keeps the button's layout space, unlike Collapsed in Show; otherwise it is
            // made visible again here.
            if(m_CancelCmd == null && !showCancel)
            {
                btnCancel.Visibility = Visibility.Hidden;
            }
            else
            {
                btnCancel.Visibility = Visibility.Visible;
            }
            btnOK.Visibility = Visibility.Visible;
            // Despite the method name, the window is shown modelessly.
            Show();
        }

        void Ok(object p)
        {
            m_OkCmd?.Execute(p);
            // Close runs after Execute, so the view model's command sees the window still open;
            // Close is cancelled by OnClosing and only hides the window.
            Close();
        }
        bool CanOk(object p)
        {
            // With no view model command the button stays enabled and just closes.
            if (m_OkCmd == null) return true;
            return m_OkCmd.CanExecute(p);
        }

        void Cancel(object p)
        {
            m_CancelCmd?.Execute(p);
            Close();
        }
        bool CanCancel(object p)
        {
            if (m_CancelCmd == null) return true;
            return m_CancelCmd.CanExecute(p);
        }

    }

    /// <summary>
    /// Registers View/VM combinations with the MVVMService.
    /// In our current ecosystem, massive number of captured or near-captured Views exist 
    /// that don't require virtualization - the entire View lives >= lifetime of the VM, which is >= lifetime of the app.
    /// We use this most prominently in the Manual Test config dlgs.
    /// </summary>
    public static class IViewModelBaseExtensions
    {
        /// <summary>
        /// Generic method to register a concretely instantiated viewmodel with the MVVM service.
        /// </summary>
        /// <typeparam name="T">Type of the View</typeparam>
        /// <param name="me">The ViewModelBase being registered</param>
        public static void RegisterViewModel<T>(this IViewModelBase me) where T : FrameworkElement, IViewBase, new()
        {
            if (ServiceExtensions.Services[ServiceType.MVVM] is IMVVMService m)
            {
                m.RegisterViewableContentWithConcreteVM<T>(me);
            }
        }
    }
}
