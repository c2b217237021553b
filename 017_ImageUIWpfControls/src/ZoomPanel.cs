namespace ImageUI.WpfControls
{
    /// <summary>
    /// Windows Forms panel of the traversing image adjust window that holds the AOI zoom
    /// controls; the traversing camera control keeps a reference to it as its detail zoom area
    /// panel.
    /// </summary>
    public class ZoomPanel : System.Windows.Forms.Panel
    {
    }
}
