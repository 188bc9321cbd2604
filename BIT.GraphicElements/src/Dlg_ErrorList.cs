using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BIT.GraphicElements
{
	/// <summary>A description and the list of errors it is about.</summary>
	public class ErrorDialogVM
	{
		public string Description { get; set; }
		public ObservableCollection<string> Errors { get; } = new ObservableCollection<string>();
	}

	/// <summary>A modal list of error messages under a description.</summary>
	public class Dlg_ErrorList : Window
	{
		public Dlg_ErrorList(ErrorDialogVM vm)
		{
			DataContext = vm;
			Width = 520;
			Height = 360;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			var root = new DockPanel { Margin = new Thickness(12) };
			var description = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
			description.SetBinding(TextBlock.TextProperty, new Binding(nameof(ErrorDialogVM.Description)));
			DockPanel.SetDock(description, Dock.Top);
			var close = new BitButton { Content = "OK", MinWidth = 75, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
			close.Click += (s, e) => Close();
			DockPanel.SetDock(close, Dock.Bottom);
			var list = new ListBox();
			list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ErrorDialogVM.Errors)));
			root.Children.Add(description);
			root.Children.Add(close);
			root.Children.Add(list);
			Content = root;
		}
	}
}
