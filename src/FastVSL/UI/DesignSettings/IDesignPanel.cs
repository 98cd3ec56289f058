namespace FastVSL.UI.DesignSettings
{
	/// <summary>
	/// A panel of the design step that lists template cells; the window opens the one for the
	/// project's mode and reads the chosen cell.
	/// </summary>
	public interface IDesignPanel
	{
		BaseDesignCell SelectedCell { get; }

		void Open();

		void Close();
	}

	/// <summary>
	/// Marks a cell that stands for one design template.
	/// </summary>
	public interface IDesignCell
	{
	}

	/// <summary>
	/// Marks a window that shows its content as a grid.
	/// </summary>
	public interface IGridWindow
	{
	}
}
