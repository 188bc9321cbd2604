/*
 * Code-behind for a WPF control that edits a tree of headings, sections, nested subsections and
 * checks, all taken from the ConfiguratorVM in its DataContext and acted on through its
 * ActiveConfiguration. The constructor binds two routed commands that add uniquely named headings
 * and sections; their CanExecute handlers enable them only when a configuration, or a heading or
 * section selection, exists. Tree items start drags on mouse move. DragEnter, DragOver and Drop
 * each pull the dragged view model out of the data object and run it through the same ValidateDrop
 * rules. DragEnter draws a 3-pixel top or bottom border as an insertion cue, and Drop rearranges
 * the collections and clears that border. Buttons, context-menu items and check previews all route
 * into the shared DeleteCheck and CopyCheck helpers.
 */
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using static BIT.GraphicElements.AutodeskMessagebox;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    /// <summary>
    /// Interaction logic for UC_Structure.xaml
    /// </summary>
    public partial class UC_Structure : UserControl
    {
        public UC_Structure()
        {
            // This must run before anything below, because the btn_AddHeading and btn_AddSection
            // fields are only set once the XAML is loaded.
            InitializeComponent();

            // Pairs each command with its execute and CanExecute handlers. The binding sits on
            // this control, so the commands are handled when they are raised from buttons inside
            // it.
            CommandBinding addhcommandBinding = new CommandBinding(_cmdAddHeading, exec_AddHeading, Avail_Heading);

            this.CommandBindings.Add(addhcommandBinding);

            CommandBinding addscommandBinding = new CommandBinding(_cmdAddSection, exec_AddSection, Avail_Section);

            this.CommandBindings.Add(addscommandBinding);

            // Assigning the commands to the buttons makes their enabled state follow Avail_Heading
            // and Avail_Section, so no separate enable logic is needed.
            btn_AddHeading.Command = _cmdAddHeading;
            btn_AddSection.Command = _cmdAddSection;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both commands already exist when
        /// they are bound and assigned.
        /// </summary>
        private readonly RoutedCommand _cmdAddHeading = new RoutedCommand();
        /// <summary>
        /// Counts up from 1 until the formatted default name is not used by any heading in the
        /// active configuration. For example, if the names for 1 and 3 exist, the new heading gets
        /// 2. It dereferences ActiveConfiguration without a null check and relies on Avail_Heading
        /// having disabled the command when it is null.
        /// </summary>
        private void exec_AddHeading(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(this.DataContext is ConfiguratorVM configurator))
                return;

            ConfigurationVM _cfg = configurator.ActiveConfiguration;

            int newHeadingNbr = 1;
            while (_cfg.Headings.FirstOrDefault(x => x.HeaderValue == string.Format(MCResources.DefaultText_NewHeadingFormat, newHeadingNbr)) != null)
                newHeadingNbr += 1;

            HeadingVM heading = new HeadingVM(string.Format(MCResources.DefaultText_NewHeadingFormat, newHeadingNbr), _cfg);

            _cfg.AddHeading(heading);
            // The new heading is marked selected after it has been added to the configuration.
            heading.IsSelected = true;
        }

        private readonly RoutedCommand _cmdAddSection = new RoutedCommand();
        /// <summary>
        /// If a heading is selected, this adds a top-level section to it with the lowest free
        /// default-format number. Otherwise it adds a subsection under the selected section, named
        /// after its parent plus a dot and the lowest free number among the parent's subsections.
        /// </summary>
        private void exec_AddSection(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(this.DataContext is ConfiguratorVM configurator))
                return;

            ConfigurationVM _cfg = configurator.ActiveConfiguration;

            if (_cfg.SelectedObject is HeadingVM heading)
            {
                // The name is unique only among this heading's own top-level sections, so another
                // heading can hold a section with the same name.
                int newHeadingNbr = 1;
                while (heading.Sections.FirstOrDefault(x => x.Name == string.Format(MCResources.DefaultText_NewSectionFormat, newHeadingNbr)) != null)
                    newHeadingNbr += 1;

                SectionVM section = new SectionVM(heading)
                {
                    Name = string.Format(MCResources.DefaultText_NewSectionFormat, newHeadingNbr)
                };

                heading.AddSection(section);
                // The new section's parent is expanded so that the selected new item is visible in
                // the tree.
                heading.IsExpanded = true;
                section.IsSelected = true;
            }
            else
            {
                // The direct cast depends on Avail_Section, which enables the command only when
                // the selection is a HeadingVM or a SectionVM. Any other selection would throw
                // InvalidCastException here.
                SectionVM parentsection = (SectionVM)_cfg.SelectedObject;
                int newSectionNbr = 1;
                // Example: a parent named "Walls" that already has "Walls.1" and "Walls.2" gets a
                // new subsection named "Walls.3".
                while (parentsection.SubSections.FirstOrDefault(x => x.Name == parentsection.Name + "." + newSectionNbr.ToString()) != null)
                    newSectionNbr += 1;

                // The subsection is built with the parent's Heading, so it stays under the same
                // heading as its parent.
                SectionVM section = new SectionVM(parentsection.Heading)
                {
                    Name = parentsection.Name + "." + newSectionNbr.ToString()
                };

                parentsection.AddSection(section);
                parentsection.IsExpanded = true;
                section.IsSelected= true;
            }
        }

        /// <summary>
        /// Enables Add Heading only when the DataContext is a ConfiguratorVM with a non-null
        /// ActiveConfiguration. Setting Handled stops the query from bubbling further.
        /// </summary>
        private void Avail_Heading(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext is ConfiguratorVM configurator &&
                             configurator.ActiveConfiguration != null;
            e.Handled = true;
        }

        private void Avail_Section(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null-conditional operator makes a missing ActiveConfiguration produce false, so
            // the command is disabled instead of throwing.
            e.CanExecute = this.DataContext is ConfiguratorVM configurator &&
                             (configurator.ActiveConfiguration?.SelectedObject is HeadingVM ||
                             configurator.ActiveConfiguration?.SelectedObject is SectionVM);
            e.Handled = true;
        }

        /// <summary>
        /// Starts a Move drag while the left button is held over an element bound to a check,
        /// section or heading. The view model itself is the drag payload, which is why the drag
        /// handlers look it up by type.
        /// </summary>
        private void TVI_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed ||
                !(sender is FrameworkElement element)) return;

            if (element.DataContext is CheckVM ||
                element.DataContext is SectionVM ||
                element.DataContext is HeadingVM)
            {
                // DoDragDrop blocks until the drag ends in a drop or is cancelled.
                DragDrop.DoDragDrop(element, element.DataContext, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Keeps the drop cursor in line with ValidateDrop while the pointer moves over an item. If
        /// several formats were present, the last check (CheckVM) would win.
        /// </summary>
        private void TVI_DragOver(object sender, DragEventArgs e)
        {
            if (!(sender is FrameworkElement element))
                return;

            var target_obj = element.DataContext;

            object source_obj = null;

            if (e.Data.GetDataPresent(typeof(HeadingVM)))
                source_obj = e.Data.GetData(typeof(HeadingVM));

            if (e.Data.GetDataPresent(typeof(SectionVM)))
                source_obj = e.Data.GetData(typeof(SectionVM));

            if (e.Data.GetDataPresent(typeof(CheckVM)))
                source_obj = e.Data.GetData(typeof(CheckVM));

            e.Effects = ValidateDrop(source_obj, target_obj) ? DragDropEffects.Move : DragDropEffects.None;
            // Tree items are nested, so DragOver bubbles to ancestor items that share this
            // handler. Marking it handled keeps an ancestor from overwriting the effect chosen for
            // the innermost item.
            e.Handled = true;
        }

        /// <summary>
        /// Runs validation again at drop time and then changes the view-model collections. The
        /// cases are: heading onto heading reorders headings; section onto heading appends the
        /// section; section onto section, with or without Ctrl, reorders, inserts as a sibling or
        /// nests; check onto section appends the check; check onto check reorders or inserts.
        /// </summary>
        private void TVI_Drop(object sender, DragEventArgs e)
        {
            if (!(sender is TreeViewItem element))
                return;

            var target_obj = element.DataContext;

            object source_obj = null;

            if (e.Data.GetDataPresent(typeof(HeadingVM)))
                source_obj = e.Data.GetData(typeof(HeadingVM));

            if (e.Data.GetDataPresent(typeof(SectionVM)))
                source_obj = e.Data.GetData(typeof(SectionVM));

            if (e.Data.GetDataPresent(typeof(CheckVM)))
                source_obj = e.Data.GetData(typeof(CheckVM));

            if (ValidateDrop(source_obj, target_obj))
            {
                if (target_obj is HeadingVM heading)
                {
                    // ObservableCollection.Move removes the item and reinserts it at the target's
                    // index. With headings A, B, C, dragging A onto C calls Move(0, 2) and gives
                    // B, C, A. Dragging upward places the source before the target.
                    if (source_obj is HeadingVM source_heading)
                        source_heading.Config.Headings.Move(source_heading.Config.Headings.IndexOf(source_heading), source_heading.Config.Headings.IndexOf(((HeadingVM)target_obj)));
                    else if (source_obj is SectionVM source_section)
                    {
                        // The section is detached from its current container first: its heading's
                        // top-level list if it has no Parent, otherwise the parent's SubSections.
                        // This keeps it from being listed twice. AddSection then attaches it to
                        // the target heading.
                        if (source_section.Parent == null)
                            source_section.Heading.Sections.Remove(source_section);
                        else
                            source_section.Parent.SubSections.Remove(source_section);
                        heading.IsExpanded = true;
                        heading.AddSection(source_section);
                    }
                }
                else if (target_obj is SectionVM target_section)
                {
                    if (source_obj is SectionVM source_section)
                    {
                        // Ctrl is read at drop time. With Ctrl held, the source becomes a sibling
                        // of the target. Without Ctrl, it becomes a child of the target.
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            // This branch covers the same container: both sections are top-level
                            // under the same heading, or both share the same non-null Parent. In
                            // that case only the order changes. With S1, S2, S3, dropping S3 onto
                            // S1 calls Move(2, 0) and gives S3, S1, S2.
                            if ((source_section.Parent == null && target_section.Parent == null && source_section.Heading == target_section.Heading) ||
                                (source_section.Parent != null && source_section.Parent == target_section.Parent))
                            {
                                if (source_section.Parent == null)
                                    source_section.Heading.Sections.Move(source_section.Heading.Sections.IndexOf(source_section), source_section.Heading.Sections.IndexOf(target_section));
                                else
                                    source_section.Parent.SubSections.Move(source_section.Parent.SubSections.IndexOf(source_section), source_section.Parent.SubSections.IndexOf(target_section));
                            }
                            else
                            {
                                //change structure
                                //1. remove from previous structural location
                                if (source_section.Parent == null)
                                    source_section.Heading.Sections.Remove(source_section);
                                else
                                    source_section.Parent.SubSections.Remove(source_section);

                                //2. add to new location
                                if (target_section.Parent == null)
                                {
                                    // Insert at the target's index places the source just before
                                    // the target, which matches the top-border cue. Heading and
                                    // Parent are set by hand here because Insert goes around
                                    // AddSection.
                                    target_section.Heading.Sections.Insert(target_section.Heading.Sections.IndexOf(target_section), source_section);
                                    source_section.Heading = target_section.Heading;
                                    source_section.Parent = null;
                                    target_section.Heading.IsExpanded = true;
                                }
                                else
                                {
                                    // The source becomes a sibling just before the target inside
                                    // the target's parent, and its Parent is repointed. Its
                                    // Heading is not changed in this branch.
                                    target_section.Parent.SubSections.Insert(target_section.Parent.SubSections.IndexOf(target_section), source_section);
                                    source_section.Parent = target_section.Parent;
                                    target_section.Parent.IsExpanded = true;
                                }
                            }
                        }
                        else
                        {
                            // A plain drop nests the source under the target. ValidateDrop has
                            // already rejected targets for which IsChildOf(source) is true.
                            if (source_section.Parent == null)
                                source_section.Heading.Sections.Remove(source_section);
                            else
                                source_section.Parent.SubSections.Remove(source_section);
                            target_section.AddSection(source_section);
                            target_section.IsExpanded = true;
                        }
                    }
                    else if (source_obj is CheckVM source_check)
                    {
                        // Moves the check out of its current section and appends it to the target
                        // section. ValidateDrop has already rejected drops onto the section that
                        // already holds it.
                        source_check.ParentSection.Checks.Remove(source_check);
                        target_section.AddCheck(source_check);
                        target_section.IsExpanded = true;
                    }
                }
                else if (target_obj is CheckVM target_check)
                {
                    if (source_obj is CheckVM source_check)
                    {
                        // Within one section the check is only reordered, using the same Move
                        // semantics as headings.
                        if (source_check.ParentSection == target_check.ParentSection)//rearrange order
                        {
                            source_check.ParentSection.Checks.Move(source_check.ParentSection.Checks.IndexOf(source_check), source_check.ParentSection.Checks.IndexOf(target_check));
                        }
                        else//move to different section
                        {
                            source_check.ParentSection.Checks.Remove(source_check);
                            // Inserts the check before the target check in the other section, then
                            // sets ParentSection by hand because Insert goes around AddCheck.
                            target_check.ParentSection.Checks.Insert(target_check.ParentSection.Checks.IndexOf(target_check), source_check);
                            source_check.ParentSection = target_check.ParentSection;
                            target_check.ParentSection.IsExpanded = true;
                        }
                    }
                }
            }

            // Clears the insertion cue from DragEnter whether or not anything moved. Handling the
            // event stops ancestor tree items from processing the same drop again.
            element.BorderThickness = new Thickness(0);
            e.Handled = true;
        }

        /// <summary>
        /// Draws the insertion cue once, when the pointer enters an item. A bottom border means
        /// "after" or "into", and a top border means "before", mirroring what Drop will do. Ctrl is
        /// checked only here, so pressing or releasing it while hovering does not update the cue
        /// until the pointer re-enters.
        /// </summary>
        private void TreeViewItem_DragEnter(object sender, DragEventArgs e)
        {
            // No cue is drawn unless the control is bound to a ConfiguratorVM.
            if (!(sender is TreeViewItem element) || !(this.DataContext is ConfiguratorVM))
                return;

            var target_obj = element.DataContext;

            object source_obj = null;

            if (e.Data.GetDataPresent(typeof(HeadingVM)))
                source_obj = e.Data.GetData(typeof(HeadingVM));

            if (e.Data.GetDataPresent(typeof(SectionVM)))
                source_obj = e.Data.GetData(typeof(SectionVM));

            if (e.Data.GetDataPresent(typeof(CheckVM)))
                source_obj = e.Data.GetData(typeof(CheckVM));

            e.Effects = ValidateDrop(source_obj, target_obj) ? DragDropEffects.Move : DragDropEffects.None;

            if (e.Effects== DragDropEffects.Move)
            {
                if (target_obj is HeadingVM heading)
                {
                    if (source_obj is HeadingVM source_heading)
                        element.BorderThickness = heading.Config.Headings.IndexOf(heading) > heading.Config.Headings.IndexOf(source_heading) ? new Thickness(0, 0, 0, 3) : new Thickness(0, 3, 0, 0);
                    else if (source_obj is SectionVM)
                        element.BorderThickness = new Thickness(0, 0, 0, 3);
                }
                else if (target_obj is SectionVM target_section)
                {
                    if (source_obj is SectionVM source_section)
                    {
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            if ((source_section.Parent == null && target_section.Parent == null && source_section.Heading == target_section.Heading) ||
                                (source_section.Parent != null && source_section.Parent == target_section.Parent))
                            {
                                // Both indices come from the source's container: Parent's
                                // SubSections, or the heading's Sections when Parent is null. The
                                // same-container test above makes this valid for the target too.
                                int sourceindex = source_section.Parent?.SubSections.IndexOf(source_section) ?? source_section.Heading.Sections.IndexOf(source_section);
                                int targetindex = source_section.Parent?.SubSections.IndexOf(target_section) ?? source_section.Heading.Sections.IndexOf(target_section);
                                element.BorderThickness = targetindex > sourceindex ? new Thickness(0, 0, 0, 3) : new Thickness(0, 3, 0, 0);
                            }
                            else
                                element.BorderThickness = new Thickness(0, 3, 0, 0);
                        }
                        else
                            element.BorderThickness = new Thickness(0, 0, 0, 3);
                    }
                    else if (source_obj is CheckVM)
                    {
                        element.BorderThickness = new Thickness(0, 0, 0, 3);
                    }
                }
                else if (target_obj is CheckVM target_check)
                {
                    if (source_obj is CheckVM source_check)
                    {
                        if (source_check.ParentSection == target_check.ParentSection)//rearrange order
                            element.BorderThickness = source_check.ParentSection.Checks.IndexOf(source_check) > source_check.ParentSection.Checks.IndexOf(target_check) ? new Thickness(0, 3, 0, 0) : new Thickness(0, 0, 0, 3);
                        else//move to different section
                            element.BorderThickness = new Thickness(0, 3, 0, 0);
                    }
                }
            }

            e.Handled = true;
        }

        private void TreeViewItem_DragLeave(object sender, DragEventArgs e)
        {
            if (!(sender is TreeViewItem element))
                return;

            // Removes the cue when the pointer leaves the item without dropping.
            element.BorderThickness = new Thickness(0);
        }

        /// <summary>
        /// Shared drop rules. A heading target accepts any other heading, or any section that is
        /// not already one of its top-level sections. A section target accepts checks it does not
        /// already hold, or sections for which target.IsChildOf(source) is false. A check target
        /// accepts only checks. A null source or any other pairing returns false.
        /// </summary>
        private bool ValidateDrop(object source, object target)
        {
            // Reference equality on object prevents dropping an item onto itself, which would
            // otherwise make Move and Insert act on a single item.
            if (source == target)
                return false;

            if (target is HeadingVM target_heading)
            {
                if (source is HeadingVM)
                    return true;
                else if (source is SectionVM)
                    return !target_heading.Sections.Contains(source);
                else
                    return false;
            }
            else if (target is SectionVM target_section)
            {
                if (source is CheckVM)
                    return !target_section.Checks.Contains(source);
                else if (source is SectionVM source_section)
                    return !target_section.IsChildOf(source_section);
                else
                    return false;
            }
            else if (target is CheckVM)
            {
                return source is CheckVM;
            }
            return false;
        }

        /// <summary>
        /// Duplicates the check bound to the clicked element, within its own section.
        /// </summary>
        private void btn_Duplicate_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement element))
                return;

            if (!(element.DataContext is CheckVM ck))
                return;

            CopyCheck(ck);
        }

        /// <summary>
        /// Headings and sections are removed only if the warning dialog returns Yes. Before that,
        /// their checks are passed to the configurator's MoveHeadingChecksToUnused or
        /// MoveSectionChecksToUnused. Checks go to DeleteCheck, which has its own prompt.
        /// </summary>
        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement element))
                return;

            if (!(this.DataContext is ConfiguratorVM configurator))
                return;


            switch (element.DataContext)
            {
                case HeadingVM heading:
                    if (AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_DeleteHeadingTitle, MCResources.Warning_DeleteHeadingText,
                            AutodeskMessageboxImages.Warning,
                            new List<AutodeskMessageboxResults> { AutodeskMessageboxResults.Yes, AutodeskMessageboxResults.No },
                            AutodeskMessageboxResults.Cancel, AutodeskMessageboxResults.Cancel) == AutodeskMessageboxResults.Yes)
                    {
                        configurator.MoveHeadingChecksToUnused(heading);
                        // Removal comes after the checks have been handed off, while the heading
                        // is still reachable through the configuration.
                        configurator.ActiveConfiguration.Headings.Remove(heading);
                    }
                    break;
                case SectionVM section:
                    if (AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_DeleteSectionTitle, MCResources.Warning_DeleteSectionText,
                            AutodeskMessageboxImages.Warning,
                            new List<AutodeskMessageboxResults> { AutodeskMessageboxResults.Yes, AutodeskMessageboxResults.No },
                            AutodeskMessageboxResults.Cancel, AutodeskMessageboxResults.Cancel) == AutodeskMessageboxResults.Yes)
                    {
                        configurator.MoveSectionChecksToUnused(section);
                        // The section is removed from whichever container holds it, using the same
                        // Parent test as the drag code.
                        if (section.Parent == null)
                            section.Heading.Sections.Remove(section);
                        else
                            section.Parent.SubSections.Remove(section);
                    }
                    break;
                case CheckVM ck:
                    DeleteCheck(ck);
                    break;
            }
        }

        /// <summary>
        /// Unlike the general remove handler, this one accepts only a Button sender.
        /// </summary>
        private void BtnRemoveCheckUnused_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button element))
                return;

            if (!(element.DataContext is CheckVM ck))
                return;

            DeleteCheck(ck);
        }

        private void BtnEditCheck_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button element))
                return;

            if (!(element.DataContext is CheckVM ck))
                return;

            if (!(this.DataContext is ConfiguratorVM configurator))
                return;

            // Editing is delegated to the configurator, so this control holds no edit state.
            configurator.EditCheck(ck);
        }

        private void MiExpandAll_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem) ||
                !(this.DataContext is ConfiguratorVM configurator))
                return;

            // Expands every node of the active configuration. ActiveConfiguration is not
            // null-checked here.
            configurator.ActiveConfiguration.SetGlobalExpansion(true);
        }

        private void MiCollapseAll_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem) ||
                !(this.DataContext is ConfiguratorVM configurator))
                return;

            configurator.ActiveConfiguration.SetGlobalExpansion(false);
        }

        /// <summary>
        /// Expands only the branch under the clicked heading or section. Items of any other type,
        /// such as checks, are ignored.
        /// </summary>
        private void MiExpandBranch_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem element))
                return;

            switch (element.DataContext)
            {
                case HeadingVM heading:
                    heading.SetBranchExpandState(true);
                    break;
                case SectionVM section:
                    section.SetBranchExpandState(true);
                    break;
            }
        }

        private void MiCollapseBranch_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem element))
                return;

            switch (element.DataContext)
            {
                case HeadingVM heading:
                    heading.SetBranchExpandState(false);
                    break;
                case SectionVM section:
                    section.SetBranchExpandState(false);
                    break;
            }
        }

        /// <summary>
        /// Selects the right-clicked item, so context-menu actions apply to the item under the
        /// pointer. Handling the event keeps it from bubbling to ancestor tree items, which would
        /// otherwise select themselves instead.
        /// </summary>
        private void TVI_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is TreeViewItem tvi))
                return;

			if (!tvi.IsSelected)
			{
				tvi.IsSelected = true;
			}

            e.Handled = true;
        }

        private void MiEditCheck_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement element))
                return;

            if (!(element.DataContext is CheckVM ck))
                return;

            if (!(this.DataContext is ConfiguratorVM configurator))
                return;

            configurator.EditCheck(ck);
        }

        private void MiCopyCheck_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement element))
                return;

            if (!(element.DataContext is CheckVM ck))
                return;

            CopyCheck(ck);
        }

        private void MiDeleteCheck_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem element))
                return;

            if (!(element.DataContext is CheckVM ck))
                return;

            DeleteCheck(ck);
        }

        /// <summary>
        /// Works in two stages. A check already in UnusedSection is removed for good after
        /// confirmation. Any other check, after confirmation, is moved into UnusedSection instead.
        /// NotifySelectionChanged runs at the end of the first path even when the user declines.
        /// </summary>
        private void DeleteCheck(CheckVM ck)
        {
            if (!(this.DataContext is ConfiguratorVM configurator))
                return;

            if (configurator.ActiveConfiguration.UnusedSection.Checks.Contains(ck))
            {
                if (AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_DeleteCheckTitle, MCResources.Warning_DeleteCheckText,
                        AutodeskMessageboxImages.Warning,
                        new List<AutodeskMessageboxResults> { AutodeskMessageboxResults.Yes, AutodeskMessageboxResults.No },
                        AutodeskMessageboxResults.Cancel, AutodeskMessageboxResults.Cancel) == AutodeskMessageboxResults.Yes)
                {
                    // The null-conditional operator skips removal for a check without a
                    // ParentSection.
                    ck.ParentSection?.Checks.Remove(ck);
                }
            }
            else
            {
                if (AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_DeleteCheckTitle, MCResources.Warning_MakeCheckUnusedText,
                        AutodeskMessageboxImages.Warning,
                        new List<AutodeskMessageboxResults> { AutodeskMessageboxResults.Yes, AutodeskMessageboxResults.No },
                        AutodeskMessageboxResults.Cancel, AutodeskMessageboxResults.Cancel) != AutodeskMessageboxResults.Yes)
                    return;
                // A check without a ParentSection has nowhere to be removed from, so the method
                // returns before any change or notification.
                if (ck.ParentSection == null)
                    return;
                ck.ParentSection.Checks.Remove(ck);
                configurator.ActiveConfiguration.UnusedSection.AddCheck(ck);
            }
            configurator.ActiveConfiguration.NotifySelectionChanged();
        }

        /// <summary>
        /// Clones the check into the same configuration and names the copy. If the source name
        /// matches "&lt;text&gt;_Copy &lt;digits&gt;", the base is everything before its last
        /// underscore, so "Walls_Copy 2" gives base "Walls". The suffix then counts up from 1 until
        /// the formatted name is unused in the section. The check must have a non-null
        /// ParentSection.
        /// </summary>
        private void CopyCheck(CheckVM ck)
        {
            CheckVM copiedCheck = ck.Clone(ck.Config);

            int sufxNbr = 1;
            // The pattern is not anchored, so it matches anywhere in the name.
            Regex regex = new Regex(@".+_Copy [0-9]+");
            string copyBaseName = ck.Name;
            if (regex.IsMatch(ck.Name))
                copyBaseName = ck.Name.Substring(0, ck.Name.LastIndexOf('_'));

            while (true)
            {
                string newName = string.Format(MCResources.DefaultText_CopiedCheckFormat, copyBaseName, sufxNbr);

                if (ck.ParentSection.Checks.FirstOrDefault(x => x.Name == newName) == null)
                {
                    copiedCheck.Name = newName;
                    break;
                }

                sufxNbr++;
            }

            // The copy is appended to the section that holds the original.
            ck.ParentSection.AddCheck(copiedCheck);
        }

        /// <summary>
        /// Handlers for the check preview control. Each one resolves the preview's CheckVM and
        /// reuses the same edit, delete and copy paths as the buttons and menu items.
        /// </summary>
        private void UC_CheckPreview_EditCheck(UC_CheckPreview sender)
        {
            if (!(sender.DataContext is CheckVM ck))
                return;

            if (!(this.DataContext is ConfiguratorVM configurator))
                return;

            configurator.EditCheck(ck);
        }

        private void UC_CheckPreview_DeleteCheck(UC_CheckPreview sender)
        {
            if (!(sender.DataContext is CheckVM ck))
                return;

            DeleteCheck(ck);
        }

        private void UC_CheckPreview_CopyCheck(UC_CheckPreview sender)
        {
            if (!(sender.DataContext is CheckVM ck))
                return;

            CopyCheck(ck);
        }

        /// <summary>
        /// Setting Search to an empty string clears the active configuration's search text. Nothing
        /// happens when no configuration is active.
        /// </summary>
        private void BtnClearSearch_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ConfiguratorVM configurator && configurator.ActiveConfiguration != null)
                configurator.ActiveConfiguration.Search = string.Empty;
        }

        /// <summary>
        /// Escape in the search box clears the search, the same as the clear button. Other keys
        /// pass through untouched.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (this.DataContext is ConfiguratorVM configurator && configurator.ActiveConfiguration != null)
                    configurator.ActiveConfiguration.Search = string.Empty;
            }
        }

    }
}
