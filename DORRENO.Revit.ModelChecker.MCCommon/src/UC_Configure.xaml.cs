/*
 * Builds the configuration panel's tree behaviour on top of a ConfigurationVM taken from
 * DataContext. The constructor binds six private routed commands to handlers. The context menu
 * later attaches those commands to its items by Tag. Global expand and collapse are only available
 * once the view model reports HasRead. Branch commands act on whatever heading or section is
 * currently the view model's SelectedObject. Mouse presses on the tree are cancelled while any
 * bound detail text box holds a validation error, so the user must correct the fields before
 * moving elsewhere.
 */
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace DORRENO.Revit.ModelChecker.MCCommon {
    /// <summary>
    /// Interaction logic for UC_Configure.xaml
    /// </summary>
    public partial class UC_Configure : UserControl {
        public UC_Configure() {
            InitializeComponent();

            // Only the two global commands get an availability handler. The branch commands have
            // none and rely on their handlers ignoring a missing view model or an unsupported
            // selection.
            CommandBinding cb_ExpandAll = new CommandBinding(_cmdExpandAll, exec_ExpandAll, avail_HasFile);
            CommandBinding cb_CollapseAll = new CommandBinding(_cmdCollapseAll, exec_CollapseAll, avail_HasFile);

            CommandBinding cb_CheckBranch = new CommandBinding(_cmdCheckBranch, exec_CheckBranch);
            CommandBinding cb_UncheckBranch = new CommandBinding(_cmdUncheckBranch, exec_UncheckBranch);
            CommandBinding cb_ExpandBranch = new CommandBinding(_cmdExpandBranch, exec_ExpandBranch);
            CommandBinding cb_CollapseBranch = new CommandBinding(_cmdCollapseBranch, exec_CollapseBranch);

            CommandBindings.Add(cb_ExpandAll);
            CommandBindings.Add(cb_CollapseAll);

            CommandBindings.Add(cb_CheckBranch);
            CommandBindings.Add(cb_UncheckBranch);
            CommandBindings.Add(cb_ExpandBranch);
            CommandBindings.Add(cb_CollapseBranch);
        }


        /// <summary>
        /// Defaults to true. Being a dependency property, it can be bound or styled from XAML.
        /// </summary>
        public static readonly DependencyProperty EnableChecksProperty = DependencyProperty.Register(
            "EnableChecks", typeof(bool), typeof(UC_Configure), new PropertyMetadata(true));
        public bool EnableChecks {
            get { return (bool)GetValue(EnableChecksProperty); }
            set { SetValue(EnableChecksProperty, value); }
        }


        /// <summary>
        /// Walks the whole visual subtree of IcConfigDetail and asks each TextBox's Text binding
        /// whether validation failed. Text boxes without a Text binding yield null and are skipped.
        /// Any single error shows the invalid-fields message box and returns false; otherwise the
        /// result is true.
        /// </summary>
        public bool ValidateDetails() {
            var tbList = FindVisualChildren<TextBox>(IcConfigDetail);
            // Null only when IcConfigDetail itself is null, in which case there is nothing to
            // validate.
            if (tbList == null) return true;

            if (!tbList.OfType<TextBox>().Select(tb => tb.GetBindingExpression(TextBox.TextProperty)).Any(be => be != null && be.HasError))
                return true;

            AutodeskMessagebox.Show(Localization.MCResources.Application_Title_Short, Localization.MCResources.Warning_InvalidFieldsTitle, Localization.MCResources.Warning_InvalidFields, AutodeskMessagebox.AutodeskMessageboxImages.Error, null, AutodeskMessagebox.AutodeskMessageboxResults.Yes);
            return false;
        }


        private void TV_Sections_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
        }


        private void TV_Sections_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            if (!(DataContext is ConfigurationVM))
                return;

            // This is a tunnelling preview event, so setting Handled stops the press before the
            // tree items see it. That keeps the selection from changing while details are invalid.
            e.Handled = !ValidateDetails();
        }


        private readonly RoutedCommand _cmdExpandAll = new RoutedCommand();
        private void exec_ExpandAll(object sender, ExecutedRoutedEventArgs e) {
            var vm = DataContext as ConfigurationVM;
            if (vm == null) return;

            // Reached only when avail_HasFile allowed the command, i.e. the view model has read
            // its data.
            vm.SetGlobalExpansion(true);
        }


        private readonly RoutedCommand _cmdCollapseAll = new RoutedCommand();
        private void exec_CollapseAll(object sender, ExecutedRoutedEventArgs e) {
            var vm = DataContext as ConfigurationVM;
            if (vm == null) return;

            vm.SetGlobalExpansion(false);
        }



        private readonly RoutedCommand _cmdCheckBranch = new RoutedCommand();
        private void exec_CheckBranch(object sender, ExecutedRoutedEventArgs e) {
            var vm = DataContext as ConfigurationVM;
            if (vm == null) return;

            // Only HeadingVM and SectionVM have branches. A selected CheckVM, or no selection,
            // makes the command do nothing.
            switch (vm.SelectedObject) {
                case HeadingVM hvm:
                    hvm.SetBranchCheckState(true, false);
                    break;
                case SectionVM svm:
                    svm.SetBranchCheckState(true, false);
                    break;
            }
        }


        private readonly RoutedCommand _cmdUncheckBranch = new RoutedCommand();
        private void exec_UncheckBranch(object sender, ExecutedRoutedEventArgs e) {
            var vm = DataContext as ConfigurationVM;
            if (vm == null) return;

            switch (vm.SelectedObject) {
                case HeadingVM hvm:
                    hvm.SetBranchCheckState(false, false);
                    break;
                case SectionVM svm:
                    svm.SetBranchCheckState(false, false);
                    break;
            }
        }


        private readonly RoutedCommand _cmdExpandBranch = new RoutedCommand();
        private void exec_ExpandBranch(object sender, ExecutedRoutedEventArgs e) {
            var vm = DataContext as ConfigurationVM;
            if (vm == null) return;

            switch (vm.SelectedObject) {
                case HeadingVM hvm:
                    hvm.SetBranchExpandState(true);
                    break;
                case SectionVM svm:
                    svm.SetBranchExpandState(true);
                    break;
            }
        }


        private readonly RoutedCommand _cmdCollapseBranch = new RoutedCommand();
        private void exec_CollapseBranch(object sender, ExecutedRoutedEventArgs e) {
            var vm = DataContext as ConfigurationVM;
            if (vm == null) return;

            switch (vm.SelectedObject) {
                case HeadingVM hvm:
                    hvm.SetBranchExpandState(false);
                    break;
                case SectionVM svm:
                    svm.SetBranchExpandState(false);
                    break;
            }
        }



        /// <summary>
        /// Handled is set so that no ancestor binding for the same command can override this answer
        /// while it routes upward.
        /// </summary>
        private void avail_HasFile(object sender, CanExecuteRoutedEventArgs e) {
            var vm = DataContext as ConfigurationVM;
            e.CanExecute = (vm != null && vm.HasRead);
            e.Handled = true;
        }


        /// <summary>
        /// Obter todas as variantes filho do nosso objeto.
        /// </summary>
        List<DependencyObject> FindVisualChildren<T>(DependencyObject parent) {
            // Depth-first collection. Each child is tested against T and is still descended into,
            // so matches nested inside other matches are returned too. A leaf gives an empty list,
            // not null. For example, a panel holding a border that wraps one TextBox returns just
            // that TextBox. Items are typed DependencyObject, which is why callers filter with
            // OfType.
            if (parent == null) return null;

            var lstChildren = new List<DependencyObject>();
            for (var i = 0; i <= VisualTreeHelper.GetChildrenCount(parent) - 1; i++) {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T) lstChildren.Add(child);

                var lst = FindVisualChildren<T>(child);
                if (lst != null)
                    lstChildren.AddRange(lst);
            }
            return lstChildren;
        }



        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            // Runs only when the sender carries its own ContextMenu and the control's DataContext
            // is a ConfigurationVM.
            if (!(sender is FrameworkElement sdr && sdr.ContextMenu != null && DataContext is ConfigurationVM)) return;

            // Selecting the clicked row first means the branch commands, which read
            // vm.SelectedObject, target the row whose menu is opening rather than a previously
            // selected one.
            switch (sdr.DataContext) {
                case HeadingVM hvm:
                    hvm.IsSelected = true;
                    break;
                case SectionVM svm:
                    svm.IsSelected = true;
                    break;
                case CheckVM cvm:
                    cvm.IsSelected = true;
                    break;
            }

            // Menu items are matched by exact, case-sensitive Tag string. The "expandAll" and
            // "collapseAll" tags get the global commands, while "checkAll" and "uncheckAll" get
            // the branch check commands. Items with other tags keep whatever Command they already
            // had.
            foreach (var mInext in sdr.ContextMenu.Items.OfType<MenuItem>()) {
                switch (mInext.Tag as string) {
                    case "checkAll": mInext.Command = _cmdCheckBranch; break;
                    case "uncheckAll": mInext.Command = _cmdUncheckBranch; break;
                    case "expandAll": mInext.Command = _cmdExpandAll; break;
                    case "collapseAll": mInext.Command = _cmdCollapseAll; break;
                    case "expandBranch": mInext.Command = _cmdExpandBranch; break;
                    case "collapseBranch": mInext.Command = _cmdCollapseBranch; break;
                }
            }
        }



        private void TVI_MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            if (!(sender is TreeViewItem tvi)) return;

            switch (tvi.DataContext) {
                case HeadingVM hvm:
                    hvm.IsSelected = true;
                    break;
                case SectionVM svm:
                    svm.IsSelected = true;
                    break;
                case CheckVM cvm:
                    cvm.IsSelected = true;
                    break;
            }

            // Stops the bubbling right-click here, so an enclosing TreeViewItem handled by this
            // same method cannot replace the selection with its own item.
            e.Handled = true;
        }


        private void TvStructure_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            if (!(sender is TreeView tv)) return;
            // Hands the wheel event, with the MouseWheelEvent routed-event identifier, to the
            // shared helper so the tree does not keep the scroll to itself.
            SharedData.PassScrollingEventToParent(tv, MouseWheelEvent, e);
        }
    }
}
