namespace TubeScan {
    using TubeContracts.Infrastructure;
    using TubeContracts.Pattern;

    /// <summary>
    /// Event handler for tracking the view current selection
    /// </summary>
    public delegate void ViewSelectedEventHandler(object sender,
        TypedEventArgs<IStrobeView> eventArgs);
}
