namespace TubeWpfControls
{
    /// <summary>
    /// Click on the button in row x, column y of an nqUniformButtonsGrid.
    /// </summary>
    public delegate void ButtonXYClickDelegate(int x, int y);
}
