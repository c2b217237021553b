namespace JalbeNix.ServiceRegistry
{
  using System;
  using  System.Collections.Generic;
  using TubeContracts.MVVM;

  /// <summary>
  /// Pairs WPF views with view models and shows them as windows.
  /// </summary>
  public interface IMVVMService
  {
    /// <summary>
    /// Raised when a view model is added to or removed from the registry.
    /// </summary>
    event Action<IViewModelBase> ViewModelRegistered;
    event Action<IViewModelBase> ViewModelUnregistered;

      /// <summary>
      /// Brings a (preconfigured) ViewModel into the view service
      /// </summary>
    void RegisterViewableContentWithConcreteVM<T>(IViewModelBase vm) where T : System.Windows.FrameworkElement, IViewBase, new();

    /// <summary>
    /// Generic registration which creates the view model on its own
    /// </summary>
    WindowHandle RegisterViewableContent<T, U>() where T : System.Windows.FrameworkElement, IViewBase, new() where U : IViewModelBase, new();

    /// <summary>
    /// Registers a Mapping of a concrete type to its Viewmodel. Whenever shown this type of view is associated with this VM type
    /// </summary>
    void RegisterTypeMapping<TView, TViewModel>() where TView : System.Windows.FrameworkElement, IViewBase, new() where TViewModel : IViewModelBase, new();

    /// <summary>
    /// Gets the Typed DataTemplate
    /// </summary>
    void RegisterDataTemplateTypeMapping<TView, TViewModel>()where TView : System.Windows.FrameworkElement, IViewBase, new() where TViewModel : IViewModelBase;

      /// <summary>
      /// Unregisters and removes View and Viewmodel from our collections
      /// </summary>
      void UnregisterViewModel(IViewModelBase vm);
      
      /// <summary>
      /// Gets all registered ViewsModels
      /// </summary>
      IEnumerable<IViewModelBase> GetRegisteredViewModels();

      /// <summary>
      /// Gets the typed, registered view
      /// </summary>
      IViewBase GetRegisteredViewByVM(IViewModelBase vm);

      /// <summary>
      /// Lookups by type that return untyped objects the caller has to cast.
      /// </summary>
      object GetGenericViewByVM(Type vmType);
      object GetGenericVMByView<TView>() where TView : IViewModelBase;

      /// <summary>
      /// Gets a typed DataTemplate by TypeOf<VM-Type>
      /// </summary>
      /// <returns>
      /// - DataTemplateWPF-ready.
      /// </returns>
      object GetDataTemplateByVMType(Type viewModelType);
    /// <summary>
    /// Non-modal use must be asked for with modal = false.
    /// </summary>
    void ShowView(IViewModelBase viewModel, bool showOKButton = true, bool showCancelButton = false, bool modal = true);
    void ShowView(WindowHandle handle, bool showOKButton = true, bool showCancelButton = false);
    /// <summary>
    /// ShowDialog blocks until the window closes.
    /// </summary>
    void ShowDialog(IViewModelBase viewModel);
    void ShowDialog(WindowHandle handle);

    /// <summary>
    /// Shows the view once, so it is not kept in the registry.
    /// </summary>
    void OneTimeShow<ViewType>(IViewModelBase vm, bool showCancel) where ViewType : System.Windows.FrameworkElement, IViewBase, new();
      /// <summary>
      /// Hides by view model or by handle.
      /// </summary>
      void HideView(IViewModelBase vm);
      void HideView(WindowHandle handle);
    }
}
