/*
 * A WPF control that connects wizard navigation commands to a WizardVM taken from its DataContext.
 * The constructor binds four routed commands, giving each an execute handler that forwards to a
 * WizardVM method and an availability handler that looks at the current page. When the DataContext
 * changes, the control moves its requery subscription to the new view model, so that view model
 * can ask WPF to re-evaluate button enablement. Measured widths are passed down to page view
 * models through FullWidth.
 */
namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;


    public partial class UC_Wizard : UserControl
    {
        readonly RoutedCommand _cmdCancel = new RoutedCommand();
        readonly RoutedCommand _cmdBack = new RoutedCommand();
        readonly RoutedCommand _cmdStartOver = new RoutedCommand();
        readonly RoutedCommand _cmdFinish = new RoutedCommand();


        public UC_Wizard()
        {
            this.InitializeComponent();

            // Each binding pairs an execute handler with a can-execute handler. The bindings sit
            // on this control, so a command raised from a button inside it bubbles up and is
            // handled here.
            var cbExecuteCancel = new CommandBinding(_cmdCancel, exec_Cancel, avail_Cancel );
            var cbExecuteBack = new CommandBinding(_cmdBack, exec_Back, avail_Back);
            var cbExecuteStartOver = new CommandBinding(_cmdStartOver, exec_StartOver, avail_StartOver);
            var cbExecuteFinish = new CommandBinding(_cmdFinish, exec_Finish, avail_Finish);

            this.CommandBindings.Add( cbExecuteCancel);
            this.CommandBindings.Add(cbExecuteBack);
            this.CommandBindings.Add(cbExecuteStartOver);
            this.CommandBindings.Add(cbExecuteFinish);

            this.btn_GoBack.Command = _cmdBack;
            this.btn_StartOver.Command = _cmdStartOver;
            this.btn_Finish.Command = _cmdFinish;

            this.DataContextChanged += UC_Wizard_DataContextChanged;
        }


        /// <summary>
        /// Unsubscribing from the old view model stops it from calling into this control after
        /// being replaced. The new view model's current page then gets the control's present width.
        /// </summary>
        void UC_Wizard_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldVM = e.OldValue as WizardVM;
            if ( oldVM != null )
            {
                oldVM.ForceCommandRequery -= UC_Wizard_ForceCommandRequery;
            }

            var newVM = e.NewValue as WizardVM;
            if ( newVM != null )
            {
                newVM.ForceCommandRequery += UC_Wizard_ForceCommandRequery;
            }

            this.PushSizeTo();
        }


        void UC_Wizard_ForceCommandRequery(WizardVM sender)
        {
            // Dispatcher.Invoke lets the view model raise the event from any thread.
            // InvalidateRequerySuggested makes WPF run the avail_ handlers again, which refreshes
            // whether each button is enabled.
            Dispatcher.Invoke((System.Action)CommandManager.InvalidateRequerySuggested);
        }





        /// <summary>
        /// This direct cast expects the DataContext to be a WizardVM whenever the command runs.
        /// </summary>
        void exec_Cancel(object sender, ExecutedRoutedEventArgs e)
        {
            WizardVM vm = (WizardVM)this.DataContext;
            vm.CancelWizard();
        }

        void exec_Back(object sender, ExecutedRoutedEventArgs e)
        {
            WizardVM vm = (WizardVM)this.DataContext;
            vm.GoBack();
        }


        void exec_StartOver(object sender, ExecutedRoutedEventArgs e)
        {
            WizardVM vm = (WizardVM)this.DataContext;
            vm.StartOver();
        }


        void exec_Finish(object sender, ExecutedRoutedEventArgs e)
        {
            WizardVM vm = (WizardVM)this.DataContext;
            vm.Finish();
        }




        void avail_Cancel(object sender, CanExecuteRoutedEventArgs e)
        {
            // Cancel is always offered.
            e.CanExecute = true;
            e.Handled = true;
        }

        void avail_Back(object sender, CanExecuteRoutedEventArgs e)
        {
            WizardVM vm = this.DataContext as WizardVM;
            // Back is disabled when there is no view model or page, or when the current PageId is
            // "START". For example, on "START" CanExecute is false; on any other id it is true.
            e.CanExecute = vm != null && vm.CurrentPage != null && vm.CurrentPage.PageId != "START";
            e.Handled = true;
        }


        void avail_StartOver(object sender, CanExecuteRoutedEventArgs e)
        {
            WizardVM vm = this.DataContext as WizardVM;
            e.CanExecute = vm != null && vm.CurrentPage != null && vm.CurrentPage.PageId != "START";
            e.Handled = true;
        }


        void avail_Finish(object sender, CanExecuteRoutedEventArgs e)
        {
            WizardVM vm = this.DataContext as WizardVM;
            // Finish is enabled only when the current page is a PageDone whose CanContinue is
            // true.
            e.CanExecute = vm != null && vm.CurrentPage is PageDone donePage && donePage.CanContinue;
            e.Handled = true;
        }




        private void ContentControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            ContentControl cc = sender as ContentControl;
            if ( cc != null )
            {
                OptionPageVM pg = cc.DataContext as OptionPageVM;
                // A zero ActualWidth, as before the first layout pass, is ignored so FullWidth
                // keeps its last usable value.
                if ( pg != null && cc.ActualWidth > 0 )
                {
                    pg.FullWidth = cc.ActualWidth;
                }
            }
        }



        // the Continue button of the data entry pages
        private void BtnContinue_Click(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as OptionPageVM)?.CompletePage();
        }
        /// <summary>
        /// This sends the control's width to the current page. It does nothing when the width is
        /// still 0 before layout, or when there is no view model or page.
        /// </summary>
        void PushSizeTo()
        {
            WizardVM vm = this.DataContext as WizardVM;
            if ( vm != null && vm.CurrentPage != null && this.ActualWidth != 0 )
            {
                vm.CurrentPage.FullWidth = this.ActualWidth;
            }
        }
    }
}
