using System;
using System.Diagnostics;
using System.Windows.Input;

namespace BIT.GraphicElements
{
	/// <summary>What a Help dialog shows of a product: its title and the help page it opens.</summary>
	public class HelpVM
	{
		public HelpVM(string title, string helpUrl)
		{
			Title = title;
			HelpUrl = helpUrl;
			OpenHelpCommand = new OpenUrlCommand(helpUrl);
		}

		public string Title { get; }
		public string HelpUrl { get; }
		public ICommand OpenHelpCommand { get; }

		class OpenUrlCommand : ICommand
		{
			readonly string _url;
			public OpenUrlCommand(string url) { _url = url; }
			public event EventHandler CanExecuteChanged { add { } remove { } }
			public bool CanExecute(object parameter) => !string.IsNullOrEmpty(_url);
			public void Execute(object parameter) => Process.Start(_url);
		}
	}
}
