using System;
using System.Windows;

namespace DORRENO.Revit.ClassificationManager.Common
{
    /// <summary>
    ///     The classification browser: shown modeless by the manager command, and modal (closing with the dialog
    ///     result the manager's CloseDialog gives) when a classification is picked for a COBie contact.
    /// </summary>
    public partial class Wnd_Manager : Window
    {
        public Wnd_Manager(ManagerVM vm)
        {
            InitializeComponent();
            // Hooked before DataContext is set so the initial view model's CloseDialog is wired
            // too.
            DataContextChanged += Wnd_Manager_DataContextChanged;
            Closed += Wnd_Manager_Closed;
            DataContext = vm;
        }

        public ManagerVM MyVm => DataContext as ManagerVM;

        void Wnd_Manager_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ManagerVM oldVm) { oldVm.CloseDialog -= Vm_CloseDialog; }
            if (e.NewValue is ManagerVM newVm) { newVm.CloseDialog += Vm_CloseDialog; }
        }

        void Wnd_Manager_Closed(object sender, EventArgs e)
        {
            // Unhooks so a later CloseDialog never reaches this closed window.
            if (MyVm != null) { MyVm.CloseDialog -= Vm_CloseDialog; }
        }

        void Vm_CloseDialog(bool dialogResult)
        {
            // This closes a modal window; WPF throws if the window was not opened with ShowDialog.
            DialogResult = dialogResult;
        }
    }
}
