using BIT.GraphicElements;
using DORRENO.COBie.Core.Localization;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DORRENO.COBie.Core.Contacts
{
	/// <summary>
	/// Interaction logic for Wnd_Contacts.xaml: edits the contact list; DialogResult is true once saved.
	/// </summary>
	public partial class Wnd_Contacts : Window
	{
		readonly ContactDialogVM _vm;
		bool _saved;

		public Wnd_Contacts(ContactDialogVM vm)
		{
			InitializeComponent();
			_vm = vm;
			DataContext = _vm;
		}

		void BtnNew_Click(object sender, RoutedEventArgs e)
		{
			_vm.CreateNewContact();
		}

		void BtnRemove_Click(object sender, RoutedEventArgs e)
		{
			if (_vm.EditingContact != null)
				_vm.RemoveContact(_vm.EditingContact);
		}

		void BtnClassification_Click(object sender, RoutedEventArgs e)
		{
			_vm.GetClassification(_vm.EditingContact);
		}

		void BtnSave_Click(object sender, RoutedEventArgs e)
		{
			_saved |= _vm.SaveCurrent();
		}

		void BtnSaveClose_Click(object sender, RoutedEventArgs e)
		{
			if (!_vm.SaveCurrent())
				return;
			_saved = true;
			Close();
		}

		void Window_Closing(object sender, CancelEventArgs e)
		{
			if ((_vm.IsDirty || _vm.RemovedContacts.Any() && !_saved) && AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_ContactsLoseChangesTitle,
				CobieResources.Warning_ContactsLoseChanges, AutodeskMessagebox.AutodeskMessageboxImages.Warning,
				new[] { AutodeskMessagebox.AutodeskMessageboxResults.OK, AutodeskMessagebox.AutodeskMessageboxResults.Cancel }) != AutodeskMessagebox.AutodeskMessageboxResults.OK)
			{
				e.Cancel = true;
				return;
			}
			if (_saved)
				DialogResult = true;
		}

		/// <summary>
		/// Binds the field value with the ContactValidator of its field.
		/// </summary>
		void TextBox_Loaded(object sender, RoutedEventArgs e)
		{
			var tb = (TextBox)sender;
			if (!(tb.DataContext is ContactField field) || BindingOperations.GetBinding(tb, TextBox.TextProperty) != null)
				return;
			var binding = new Binding(nameof(ContactField.Value)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
			binding.ValidationRules.Add(new ContactValidator { ValidatingField = field });
			tb.SetBinding(TextBox.TextProperty, binding);
		}
	}
}
