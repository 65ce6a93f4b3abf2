namespace DraveBex.ArrangeWidgets
{
	// Determines what interaction the widget performs on touch down
	public enum TouchHandle
	{
		None,

		Delete,

		// hanldes on each corner
		Rotate,
		Scale,
		Copy,

		// Hanlde on the side center for flipping. The value determines the side. This way the widgets doesn't need knowledge of the layout.
		StretchUp,
		StretchRight,
		StretchDown,
		StretchLeft,

		// handle to use for dragging the element
		Move
	}
}
