using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BIT.GraphicElements
{
	/// <summary>Attached behavior: a list box item is selected when the mouse button is released over it, not when it is pressed.</summary>
	public static class BehaviorSelectOnMouseUp
	{
		public static readonly DependencyProperty ShouldSelectItemOnMouseUpProperty =
			DependencyProperty.RegisterAttached("ShouldSelectItemOnMouseUp", typeof(bool), typeof(BehaviorSelectOnMouseUp),
				new PropertyMetadata(false, OnChanged));

		public static bool GetShouldSelectItemOnMouseUp(DependencyObject obj) => (bool)obj.GetValue(ShouldSelectItemOnMouseUpProperty);

		public static void SetShouldSelectItemOnMouseUp(DependencyObject obj, bool value) => obj.SetValue(ShouldSelectItemOnMouseUpProperty, value);

		static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is ListBox listBox)) return;
			listBox.PreviewMouseLeftButtonDown -= OnDown;
			listBox.PreviewMouseLeftButtonUp -= OnUp;
			if (!(bool)e.NewValue) return;
			listBox.PreviewMouseLeftButtonDown += OnDown;
			listBox.PreviewMouseLeftButtonUp += OnUp;
		}

		static void OnDown(object sender, MouseButtonEventArgs e)
		{
			if (ItemUnder(e.OriginalSource) != null) e.Handled = true;
		}

		static void OnUp(object sender, MouseButtonEventArgs e)
		{
			var item = ItemUnder(e.OriginalSource);
			if (item == null) return;
			item.IsSelected = true;
			item.Focus();
		}

		static ListBoxItem ItemUnder(object source)
		{
			var current = source as DependencyObject;
			while (current != null && !(current is ListBoxItem))
				current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
			return current as ListBoxItem;
		}
	}
}
