/*
 * Runs a window where the user builds zones and assigns spaces to them, on top of a view model
 * passed into the constructor that holds zones, spaces, selection, filters and dirty state. Zones
 * are created and edited through a single edit control: the new-zone and edit handlers load a
 * detached ZoneData into it, and the edit control's validate, save and cancel events decide
 * whether that object is written back into the zone list. Spaces move into zones by drag and drop:
 * a press records its source and point, a move past a small threshold starts the drag, and the
 * drag-over, enter, leave and drop handlers on zone borders accept only spaces the zone does not
 * hold yet. Closing passes through a dirty check that can save, discard or keep the window open.
 */
using BIT.GraphicElements;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Zone_Manager;
using static DORRENO.COBie.Core.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DORRENO.COBie.Core.Zone_Manager
{
    public partial class Wnd_ZoneManager : Window
    {
        /// <summary>
        /// Element the left button was pressed on, set by Grid_MouseLeftButtonDown; Grid_MouseMove
        /// starts a drag only when the move happens over this same element.
        /// </summary>
        private FrameworkElement _mouseDownSource = null;
        /// <summary>
        /// Window-relative press position that GetMouseDistance measures against to decide when a
        /// press becomes a drag.
        /// </summary>
        private Point _initialClickPoint;

        /// <summary>
        /// CreatedBy of the last zone saved through the edit control, reused as the default for the
        /// next new zone when it is still among the contact options.
        /// </summary>
        private string _lastCreatedBySetting = null;

        /// <summary>
        /// Commands bound to their handlers and availability checks in the constructor; Delete is
        /// the one that is only available with at least one zone selected.
        /// </summary>
        private readonly RoutedCommand _cmdNewZone = new RoutedCommand();
        private readonly RoutedCommand _cmdRename = new RoutedCommand();
        private readonly RoutedCommand _cmdDelete = new RoutedCommand();
        private readonly RoutedCommand _cmdAll = new RoutedCommand();
        private readonly RoutedCommand _cmdCatBrowse = new RoutedCommand();
        private readonly RoutedCommand _cmdCancel = new RoutedCommand();
        private readonly RoutedCommand _cmdSave = new RoutedCommand();
        private readonly RoutedCommand _cmdSaveFinish = new RoutedCommand();
        public RoutedCommand _cmdRemoveFromZone = new RoutedCommand();

        private readonly ZoneManagerVM _vm;

        /// <summary>
        /// Sets up the view model, the optional preview pane and the command bindings; the preview
        /// decision must be made before the preview is built, since the warning can turn it off.
        /// </summary>
        public Wnd_ZoneManager(ZoneManagerVM vm)
        {
            InitializeComponent();
            _vm = vm;

            // check for Space Data changes
            this._vm.PropertyChanged += MyVM_PropertyChanged;
            this.DataContext = _vm;

            // give warning on large number of spaces about performance
            if (_vm.AllSpaces.Count > 100)
            {
                // With more than 100 spaces the user is asked about performance, and answering Yes
                // turns the preview off, so, for example, 150 spaces plus Yes leaves a window with
                // no preview pane.
                if (AutodeskMessagebox.Show(
                    CobieResources.Application_Title_Short,
                    CobieResources.Warning_ZoneManager_ManySpacesMainText,
                    CobieResources.Warning_ZoneManager_ManySpaces,
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning,
                    new List<AutodeskMessagebox.AutodeskMessageboxResults>() {
                        AutodeskMessagebox.AutodeskMessageboxResults.Yes,
                        AutodeskMessagebox.AutodeskMessageboxResults.No
                    },
                    AutodeskMessagebox.AutodeskMessageboxResults.Yes,
                    AutodeskMessagebox.AutodeskMessageboxResults.No) == AutodeskMessagebox.AutodeskMessageboxResults.Yes)
                {
                    _vm.ShowPreview = false;
                }
            }

            // preview control
            if (_vm.ShowPreview)
            {
                // The preview is built from all spaces, not just the filtered ones, and is hosted
                // in the preview grid.
                FrameworkElement preview = _vm.ZoneConnector.GetModelPreview(_vm.AllSpaces);
                gd_PreviewControl.Children.Add(preview);
            }
            else
            {
                // Without a preview, the preview parts are collapsed and its column is forced to
                // zero width with no minimum, so the standard column takes all the star space.
                PortalPreview.Visibility = Visibility.Collapsed;
                gs_Preview.Visibility = Visibility.Collapsed;
                col_Standard.Width = new GridLength(1, GridUnitType.Star);
                col_Preview.Width = new GridLength(0);
                col_Preview.MinWidth = 0.0;
            }

            // events for commands
            CommandBinding cbNewZone = new CommandBinding(_cmdNewZone, exec_NewZone, avail_Always);
            CommandBinding cbRename = new CommandBinding(_cmdRename, exec_Rename, avail_Always);
            CommandBinding cbDelete = new CommandBinding(_cmdDelete, exec_Delete, avail_ZoneSelected);
            CommandBinding cbAll = new CommandBinding(_cmdAll, exec_All, avail_Always);
            CommandBinding cbCatBrowse = new CommandBinding(_cmdCatBrowse, exec_CatBrowse, avail_Always);
            CommandBinding cbCancel = new CommandBinding(_cmdCancel, exec_Cancel, avail_Always);
            CommandBinding cbSave = new CommandBinding(_cmdSave, exec_Save, avail_Always);
            CommandBinding cbSaveFinish = new CommandBinding(_cmdSaveFinish, exec_SaveFinish, avail_Always);

            CommandBindings.Add(cbNewZone);
            CommandBindings.Add(cbRename);
            CommandBindings.Add(cbDelete);
            CommandBindings.Add(cbAll);
            CommandBindings.Add(cbCatBrowse);
            CommandBindings.Add(cbCancel);
            CommandBindings.Add(cbSave);
            CommandBindings.Add(cbSaveFinish);

            // assign commands
            btn_NewZone.Command = _cmdNewZone;
            btn_Cancel.Command = _cmdCancel;
            btn_Save.Command = _cmdSave;
            btn_SaveFinish.Command = _cmdSaveFinish;
        }

        private void MyVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        #region event handlers

        /// <summary>
        /// Opens the edit control on a new, unsaved zone with the first free default name; the zone
        /// reaches the list only when UcZoneEdit_SaveZone runs.
        /// </summary>
        private void exec_NewZone(object sender, ExecutedRoutedEventArgs e)
        {
            // get default new name
            int iIndex = 1;
            ZoneData zdNew;
            // Tries the zone label followed by 1, 2, 3 and so on, stopping at the first name no
            // existing zone uses; with label+1 and label+2 taken the new zone gets label+3.
            while (true)
            {
                string zName = CobieResources.Label_Zone + iIndex;
                if (_vm.Zones.FirstOrDefault(x => x.Name == zName) == null)
                {
                    zdNew = new ZoneData(zName, string.Empty);
                    // Stores local time as text with a literal T between date and time, for
                    // example a time of 14:05:09 ends the string with T14:05:09.
                    zdNew.CreatedOn = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    break;
                }
                iIndex++;
            }

            // set created by
            if (zdNew.ContactOptions.Contains(_lastCreatedBySetting))
            {
                zdNew.CreatedBy = _lastCreatedBySetting;
            }
            else if (zdNew.ContactOptions.Any())
            {
                zdNew.CreatedBy = zdNew.ContactOptions.First();
            }

            zdNew.ShowExternalId = _vm.ShowExternalID;
            // Cleared last so that setting the defaults above does not count as a user edit when
            // Cancel checks Dirty.
            zdNew.Dirty = false;

            // set data context
            UcZoneEdit.DataContext = zdNew;

            // reposition
            PositionEditControl();

            // and show
            _vm.ShowEditControl = true;
        }

        private void exec_Rename(object sender, ExecutedRoutedEventArgs e)
        {
            AutodeskMessagebox.Show(CobieResources.Application_Title_Short, "Rename");
        }

        /// <summary>
        /// After a Yes confirmation, removes every zone in the view model's selected zones from the
        /// zone list; any other answer leaves the list unchanged.
        /// </summary>
        private void exec_Delete(object sender, ExecutedRoutedEventArgs e)
        {
            if (AutodeskMessagebox.Show(
                CobieResources.Application_Title_Short,
                CobieResources.Warning_DeleteTitle,
                CobieResources.Warning_DeleteZone,
                AutodeskMessagebox.AutodeskMessageboxImages.Warning,
                new List<AutodeskMessagebox.AutodeskMessageboxResults>() {
                    AutodeskMessagebox.AutodeskMessageboxResults.Yes,
                    AutodeskMessagebox.AutodeskMessageboxResults.No
                }) != AutodeskMessagebox.AutodeskMessageboxResults.Yes)
            {
                return;
            } 
            else
            {
                foreach (var selZone in _vm.SelectedZones)
                {
                    _vm.Zones.Remove(selZone);  
                }
            }
        }

        /// <summary>
        /// Resets the room filter to all and clears level grouping and the unassigned-only filter.
        /// </summary>
        private void exec_All(object sender, ExecutedRoutedEventArgs e)
        {
            _vm.RoomOptionValue = RoomOption.All;
            _vm.GroupByLevel = false;
            _vm.UnassignedOnly = false;
        }

        public void exec_CatBrowse(object sender, ExecutedRoutedEventArgs e)
        {
            AutodeskMessagebox.Show(CobieResources.Application_Title_Short, "Category Browse");
        }

        /// <summary>
        /// Cancel first closes an open edit control through the same path as its own cancel, with
        /// the lost-changes prompt; only with no editor showing does it close the window.
        /// </summary>
        private void exec_Cancel(object sender, ExecutedRoutedEventArgs e)
        {
            if (_vm.ShowEditControl)
            {
                UcZoneEdit_Cancel(UcZoneEdit.DataContext as ZoneData);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Saves the view model's data and reports success; CheckDirty also calls this with null
        /// arguments, which it does not read.
        /// </summary>
        private void exec_Save(object sender, ExecutedRoutedEventArgs e)
        {
            _vm.SaveTempData();
            AutodeskMessagebox.Show(
                CobieResources.Application_Title_Short,
                CobieResources.Label_SuccessTitle,
                CobieResources.Info_ZonesSaved
                );
        }

        /// <summary>
        /// Saves and then closes; the close still passes through Window_Closing and its dirty
        /// check.
        /// </summary>
        private void exec_SaveFinish(object sender, ExecutedRoutedEventArgs e)
        {
            _vm.SaveTempData();
            Close();
        }

        private void avail_Always(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void avail_ZoneSelected(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _vm.SelectedZones.Count > 0;
            e.Handled = true;
        }

        /// <summary>
        /// Returns whether closing may go on; when the view model is dirty, Yes saves first and
        /// then allows the close, No allows it without saving, and Cancel blocks it.
        /// </summary>
        private bool CheckDirty()
        {
            if (_vm.Dirty)
            {
                switch (AutodeskMessagebox.Show(
                    CobieResources.Application_Title_Short,
                    CobieResources.Label_SaveChangesTitle,
                    CobieResources.Warning_Zones_UnsavedChanges,
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning,
                    new List<AutodeskMessagebox.AutodeskMessageboxResults>() {
                        AutodeskMessagebox.AutodeskMessageboxResults.Yes,
                        AutodeskMessagebox.AutodeskMessageboxResults.No,
                        AutodeskMessagebox.AutodeskMessageboxResults.Cancel
                    }
                    ))
                {
                    case AutodeskMessagebox.AutodeskMessageboxResults.Yes:
                        exec_Save(null, null);
                        return true;
                    case AutodeskMessagebox.AutodeskMessageboxResults.No:
                        return true;
                    case AutodeskMessagebox.AutodeskMessageboxResults.Cancel:
                        return false;
                }
            }
            // A view model that is not dirty, or any answer other than the three listed, allows
            // the close.
            return true;
        }

        /// <summary>
        /// A false result from CheckDirty cancels the close, keeping the window and its edits open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!CheckDirty())
                e.Cancel = true;
        }

        /// <summary>
        /// Starts a copy drag of spaces once the left button, pressed on this same element, has
        /// moved more than 5 units from the press point.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                FrameworkElement fwe = sender as FrameworkElement;
                if (fwe != null && _mouseDownSource == fwe)
                {
                    // For example, a press at (10,10) and a move to (13,14) is exactly 5 away and
                    // does not start a drag, while (14,14) is about 5.66 away and does.
                    if (GetMouseDistance(e.GetPosition(this)) > 5.0)
                    {
                        // replace all selected items in list
                        if (!_vm.SelectedItems.Contains(fwe.DataContext))
                        {
                            _vm.SelectedItems.Clear();
                            _vm.SelectedItems.Add(fwe.DataContext);
                        }
                        List<SpaceData> dragDropText = _vm.SelectedSpaces;
                        // A level group adds its own spaces to the payload, skipping IDs already
                        // in it, so a space selected on its own and inside the level is sent once.
                        if (fwe.DataContext is LevelGrouping levelGroup)
                        {
                            List<string> uniqueSpaceIds = dragDropText.Select(x => x.ID).ToList();
                            dragDropText.AddRange(levelGroup.Spaces.Where(x => !uniqueSpaceIds.Contains(x.ID)));
                        }
                        // The payload type, a list of SpaceData, is the type the drag-over, enter
                        // and drop handlers check for.
                        DragDrop.DoDragDrop(fwe, dragDropText, DragDropEffects.Copy);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from no effect and allows Copy only over a zone whose data is a dragged list
        /// holding at least one space ID the zone lacks.
        /// </summary>
        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;

            FrameworkElement fwe = sender as FrameworkElement;
            if (fwe != null)
            {
                ZoneData zdTarget = fwe.DataContext as ZoneData;
                if (zdTarget != null)
                {
                    if (e.Data.GetDataPresent(typeof(List<SpaceData>)))
                    {
                        List<SpaceData> dragged = (List<SpaceData>)e.Data.GetData(typeof(List<SpaceData>));
                        List<string> targetSpaces = zdTarget.Spaces.Select(x => x.ID).ToList();
                        // For example, dragging spaces A and B onto a zone that has A allows Copy
                        // because B is new, while dragging only A shows no effect.
                        e.Effects = dragged?.FirstOrDefault(x => !targetSpaces.Contains(x.ID)) != null ? DragDropEffects.Copy : DragDropEffects.None;
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Handles drops only on a Border whose data context is a zone, adding dragged spaces whose
        /// IDs the zone does not hold yet.
        /// </summary>
        private void Grid_Drop(object sender, DragEventArgs e)
        {
            Border brdTarget = sender as Border;
            if (brdTarget != null)
            {
                object dataContext = brdTarget.DataContext;
                if (dataContext is ZoneData zdTarget)
                {
                    if (e.Data.GetDataPresent(typeof(List<SpaceData>)))
                    {
                        List<SpaceData> dragged = (List<SpaceData>)e.Data.GetData(typeof(List<SpaceData>));
                        List<string> targetSpaces = zdTarget.Spaces.Select(x => x.ID).ToList();

                        dragged?.Where(x => !targetSpaces.Contains(x.ID)).ToList().ForEach(x => zdTarget.Spaces.Add(x));

                        // Tells the view model that zone membership changed, then clears the
                        // left-edge highlight set on drag enter, since the drop ends the drag over
                        // this border.
                        _vm.ZoneSpacesChanged();
                        brdTarget.BorderThickness = new Thickness(0);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the same effect rule as Grid_DragOver and, when at least one dragged space is new
        /// to the zone, draws a 3-wide left border as a drop highlight.
        /// </summary>
        private void Border_DragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;

            Border brdTarget = sender as Border;
            if (brdTarget != null)
            {
                ZoneData zdTarget = brdTarget.DataContext as ZoneData;
                if (zdTarget != null)
                {
                    if (e.Data.GetDataPresent(typeof(List<SpaceData>)))
                    {
                        List<SpaceData> dragged = (List<SpaceData>)e.Data.GetData(typeof(List<SpaceData>));
                        List<string> targetSpaces = zdTarget.Spaces.Select(x => x.ID).ToList();
                        e.Effects = dragged?.FirstOrDefault(x => !targetSpaces.Contains(x.ID)) != null ? DragDropEffects.Copy : DragDropEffects.None;
                        if (dragged?.FirstOrDefault(x => !targetSpaces.Contains(x.ID)) != null)
                        {
                            brdTarget.BorderThickness = new Thickness(3, 0, 0, 0);
                        }
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the highlight when the drag leaves the border without dropping.
        /// </summary>
        private void Border_DragLeave(object sender, DragEventArgs e)
        {
            Border brdTarget = sender as Border;
            if (brdTarget == null) return;
            brdTarget.BorderThickness = new Thickness(0);
        }

        /// <summary>
        /// Finds the zone that owns an element by climbing TreeViewItem ancestors until one's data
        /// context is a ZoneData, skipping items such as the space's own row; returns null when no
        /// such ancestor exists.
        /// </summary>
        private ZoneData FindZoneData(Visual child)
        {
            Visual parent = child;
            ZoneData zdParent;
            do
            {
                parent = FindParent(parent, typeof(TreeViewItem));
                if (parent == null)
                {
                    return null;
                }
                zdParent = ((TreeViewItem)parent).DataContext as ZoneData;
            } while (zdParent == null);
            return zdParent;
        }

        /// <summary>
        /// Walks the visual tree upward from the child's parent, so the child itself is never
        /// returned; gives null when the root is reached without a match.
        /// </summary>
        private Visual FindParent(Visual child, Type typeOfParent)
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            // Check if the parent matches the type we're looking for
            while (parentObject != null && !typeOfParent.IsInstanceOfType(parentObject))
            {
                parentObject = VisualTreeHelper.GetParent(parentObject);
            }
            return parentObject as Visual;
        }

        /// <summary>
        /// Records where and on which element a left press began, the state Grid_MouseMove and
        /// GetMouseDistance read.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mouseDownSource = sender as FrameworkElement;
            _initialClickPoint = e.GetPosition(this);
        }

        /// <summary>
        /// Straight-line distance from the recorded press point to the given point, in the same
        /// window-relative coordinates.
        /// </summary>
        private double GetMouseDistance(Point currentLocation)
        {
            double dX = currentLocation.X - _initialClickPoint.X;
            double dY = currentLocation.Y - _initialClickPoint.Y;
            return System.Math.Sqrt(dX * dX + dY * dY);
        }

        /// <summary>
        /// Keeps the view model's selection to the single item selected in the tree, or empty when
        /// the selection is cleared.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            _vm.SelectedItems.Clear();
            if (e.NewValue != null) _vm.SelectedItems.Add(e.NewValue);
        }

        /// <summary>
        /// Marking the tunneling press handled stops it, and the paired bubbling press, from
        /// reaching elements inside this border, so presses on it do nothing.
        /// </summary>
        private void BrdBlackout_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Sets ValidForReturn on the edited zone: false after a warning for missing fields or a
        /// duplicate name, true otherwise.
        /// </summary>
        private void UcZoneEdit_ValidateZone(ZoneData sender)
        {
            ZoneData existing = _vm.Zones.FirstOrDefault(x => x.ID == sender.ID);

            // check for missing data
            List<string> lstMissingFields = new List<string>();
            // Name, category, description, created-by and created-on are all required; the warning
            // lists every missing one on its own line.
            if (string.IsNullOrEmpty(sender.Name)) lstMissingFields.Add(CobieResources.Label_Name);
            if (string.IsNullOrEmpty(sender.Category)) lstMissingFields.Add(CobieResources.Label_Category);
            if (string.IsNullOrEmpty(sender.Description)) lstMissingFields.Add(CobieResources.Label_Description);
            if (string.IsNullOrEmpty(sender.CreatedBy)) lstMissingFields.Add(CobieResources.Label_CreatedBy);
            if (string.IsNullOrEmpty(sender.CreatedOn)) lstMissingFields.Add(CobieResources.Label_CreatedOn);
            if (lstMissingFields.Any())
            {
                AutodeskMessagebox.Show(
                    CobieResources.Application_Title_Short,
                    CobieResources.Warning_ZoneFieldsMissingTitle,
                    string.Format(CobieResources.Warning_ZoneFieldsMissingText, string.Join("\r\n", lstMissingFields)),
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning);

                sender.ValidForReturn = false;
                return;
            }

            // check name doesn't exist
            if (_vm.Zones.FirstOrDefault(x => x.Name == sender.Name && (existing == null || x.ID != sender.ID)) != null)
            {
                AutodeskMessagebox.Show(
                    CobieResources.Application_Title_Short,
                    CobieResources.Warning_ZoneNameUsedTitle,
                    CobieResources.Warning_ZoneNameUsedText,
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning);

                sender.ValidForReturn = false;
                return;
            }

            sender.ValidForReturn = true;
        }

        /// <summary>
        /// Writes the edited zone back and hides the editor: a zone whose ID is not in the list is
        /// added as is, while a match has only its five text fields copied over, so its spaces are
        /// kept.
        /// </summary>
        private void UcZoneEdit_SaveZone(ZoneData sender)
        {
            ZoneData existing = _vm.Zones.FirstOrDefault(x => x.ID == sender.ID);
            if (existing == null)
            {
                _vm.Zones.Add(sender);
            }
            else
            {
                existing.Name = sender.Name;
                existing.Category = sender.Category;
                existing.Description = sender.Description;
                existing.CreatedBy = sender.CreatedBy;
                existing.CreatedOn = sender.CreatedOn;
            }

            // save for default values in new zones
            _lastCreatedBySetting = sender.CreatedBy;

            // hide edit control
            _vm.ShowEditControl = false;
        }

        /// <summary>
        /// Hides the editor, discarding the detached edit object; with unsaved edits the user must
        /// confirm, and Cancel keeps the editor open.
        /// </summary>
        private void UcZoneEdit_Cancel(ZoneData sender)
        {
            if (sender.Dirty)
            {
                AutodeskMessagebox.AutodeskMessageboxResults result = AutodeskMessagebox.Show(
                    CobieResources.Application_Title_Short,
                    CobieResources.Warning_LoseChangesTitle,
                    CobieResources.Warning_LoseZoneChanges,
                    AutodeskMessagebox.AutodeskMessageboxImages.Question,
                    new List<AutodeskMessagebox.AutodeskMessageboxResults>() {
                    AutodeskMessagebox.AutodeskMessageboxResults.OK,
                    AutodeskMessagebox.AutodeskMessageboxResults.Cancel
                    }
                    );
                if (result == AutodeskMessagebox.AutodeskMessageboxResults.Cancel)
                {
                    return;
                }
            }

            // clear control
            _vm.ShowEditControl = false;
        }

        /// <summary>
        /// Deletes the zone bound to the clicked row button after a Yes confirmation.
        /// </summary>
        private void BtnZoneDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button btnZoneDelete = sender as Button;
            if (btnZoneDelete != null)
            {
                ZoneData zdRemove = btnZoneDelete.DataContext as ZoneData;
                if (zdRemove != null)
                {
                    if (AutodeskMessagebox.Show(
                        CobieResources.Application_Title_Short,
                        CobieResources.Warning_DeleteTitle,
                        CobieResources.Warning_DeleteZone,
                        AutodeskMessagebox.AutodeskMessageboxImages.Warning,
                        new List<AutodeskMessagebox.AutodeskMessageboxResults>() {
                            AutodeskMessagebox.AutodeskMessageboxResults.Yes,
                            AutodeskMessagebox.AutodeskMessageboxResults.No}
                        ) != AutodeskMessagebox.AutodeskMessageboxResults.Yes
                        )
                        return;

                    _vm.Zones.Remove(zdRemove);
                }
            }
        }

        /// <summary>
        /// Opens the editor on a detached copy of the clicked zone, so edits reach the real zone
        /// only when UcZoneEdit_SaveZone copies them back.
        /// </summary>
        private void BtnZoneEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button btnZoneEdit = sender as Button;
            if (btnZoneEdit != null)
            {
                ZoneData zdEdit = btnZoneEdit.DataContext as ZoneData;
                if (zdEdit != null)
                {
                    // create new non-reference type
                    ZoneData zdNew = new ZoneData(zdEdit.Name, zdEdit.ID.ToString())
                    {
                        Category = zdEdit.Category,
                        Description = zdEdit.Description,
                        CreatedOn = zdEdit.CreatedOn,
                        CreatedBy = zdEdit.CreatedBy,
                        ShowExternalId = _vm.ShowExternalID,
                        Dirty = false
                    };
                    // set data context
                    UcZoneEdit.DataContext = zdNew;

                    // reposition
                    PositionEditControl();

                    // and show
                    _vm.ShowEditControl = true;
                }
            }
        }

        /// <summary>
        /// Removes the clicked space from the zone that contains it in the tree and tells the view
        /// model that membership changed; nothing happens when no owning zone is found.
        /// </summary>
        private void BtnSpaceRemove_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement feSender = sender as FrameworkElement;
            if (feSender != null)
            {
                SpaceData sdRemove = feSender.DataContext as SpaceData;
                if (sdRemove != null)
                {
                    ZoneData zdSource = FindZoneData(feSender);
                    if (zdSource == null) return;

                    zdSource.Spaces.Remove(sdRemove);
                    _vm.ZoneSpacesChanged();
                }
            }
        }

        /// <summary>
        /// Places the editor just right of the preview column and scrolls it to the top; for
        /// example, a preview 400 wide gives a left margin of 425, and with the preview hidden the
        /// margin is 25.
        /// </summary>
        private void PositionEditControl()
        {
            GdEditControl.Margin = new Thickness(col_Preview.ActualWidth + 25, 106, 0, 85);
            UcZoneEdit.ScrollToTop();
        }


        #endregion
    }
}
