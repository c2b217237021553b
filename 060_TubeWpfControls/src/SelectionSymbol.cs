namespace TubeWpfControls
{
	/// <summary>
	/// Kind of marking a SelectionRectangle shows (fill and centre symbol).
	/// </summary>
	public enum SelectionSymbol
	{
		None,
		Waste,
		AutoWaste,
		AutoWasteScale,
		DisabledLane,
		Outside,
		Zoom,
		Outline,
		Solid,
	}

	/// <summary>
	/// How the symbol of a SelectionRectangle is drawn: alone, or as a cross.
	/// </summary>
	public enum SelectionSymbolMode
	{
		Single,
		Plus
	}
}
