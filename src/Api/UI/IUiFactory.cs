using System;

namespace Eltador.Sketchup.SketchupApi.UI
{
	public interface IUiFactory
	{
		IToolbar CreateToolbar(string name);
		ICommand CreateCommand(string menuText);
		IMenu GetMenu(string name);
		void AddContextMenuHandler(Action<IMenu> contextFunction);
		/// <summary>Gives the host's code of the button that closed the box.</summary>
		int CreateMessagebox(string message);
	}

	public interface IToolbar
	{
		void AddItem(ICommand command);
		void AddSeparator();
		void Show();
		void Hide();
		void Restore();
		bool IsVisible { get; }
	}

	public interface ICommand
	{
		event EventHandler Executed;
		event EventHandler<CommandAvailabilityEventArgs> CheckAvailability;
		string MenuText { get; set; }
		string StatusBarText { get; set; }
		string ToolTip { get; set; }
		string SmallIconPath { get; set; }
		string LargeIconPath { get; set; }
	}

	/// <summary>
	/// Filled in by CheckAvailability handlers; a command is enabled unless a handler says otherwise.
	/// </summary>
	public class CommandAvailabilityEventArgs : EventArgs
	{
		public bool IsEnabled { get; set; }
		public bool IsChecked { get; set; }
	}

	public interface IMenu
	{
		void AddItem(ICommand command);
		void AddSeparator();
		IMenu AddSubmenu(string title);
	}

	public interface ICursorUtility
	{
		/// <summary>One host cursor a path.</summary>
		int CreateCursor(string cursorPath);
		void SetCursor(int cursorId);
	}
}
