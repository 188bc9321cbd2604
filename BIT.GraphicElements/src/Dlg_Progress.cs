using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BIT.GraphicElements
{
	/// <summary>A modeless progress window with the step and, optionally, the overall progress.</summary>
	public class Dlg_Progress : Window
	{
		readonly ProgressBar _step = new ProgressBar { Height = 18, Maximum = 100 };
		readonly TextBlock _stepText = new TextBlock { Margin = new Thickness(0, 0, 0, 4) };
		readonly ProgressBar _overall = new ProgressBar { Height = 18, Maximum = 100 };
		readonly TextBlock _overallText = new TextBlock { Margin = new Thickness(0, 8, 0, 4) };
		readonly StackPanel _overallPanel = new StackPanel { Visibility = Visibility.Collapsed };

		public Dlg_Progress()
		{
			Width = 420;
			SizeToContent = SizeToContent.Height;
			ResizeMode = ResizeMode.NoResize;
			WindowStyle = WindowStyle.ToolWindow;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			ShowInTaskbar = false;
			var root = new StackPanel { Margin = new Thickness(12) };
			_overallPanel.Children.Add(_overallText);
			_overallPanel.Children.Add(_overall);
			root.Children.Add(_overallPanel);
			root.Children.Add(_stepText);
			root.Children.Add(_step);
			Content = root;
		}

		/// <summary>Sets the step's percentage and text.</summary>
		public void UpdateProgress(double percent, string step)
		{
			_step.Value = percent;
			_stepText.Text = step;
			Refresh();
		}

		/// <summary>Sets the step and the overall progress; an overall percentage below 0 leaves the overall part as it is.</summary>
		public void UpdateProgress(double percent, string step, double overallPercent, string overallStep)
		{
			if (overallPercent >= 0)
			{
				_overallPanel.Visibility = Visibility.Visible;
				_overall.Value = overallPercent;
				_overallText.Text = overallStep;
			}
			UpdateProgress(percent, step);
		}

		void Refresh()
		{
			Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
		}
	}
}
