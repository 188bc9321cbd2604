/*
 * Holds the outcome of running one check: the matched elements, an error text or custom value, and
 * display flags derived from the host check's result condition and check type. Result turns these
 * into NotRun, Error, Fail, Pass or Report, and ReportResultTooltip turns that into an upper-case
 * label. ListItemsView wraps ListItems in a sorted collection view that is built on first access.
 * After that, every change to a sort direction, the count column or the list mode rebuilds its
 * sort descriptions. Clone copies the result onto another host check.
 */
using System;
using System.Collections.ObjectModel;
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using Binding = System.Windows.Data.Binding;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel
{
    public class CheckResultVM : NotifyBase
    {
        private string _errorMessage;
        private CollectionViewSource _itemsSource;
        private bool _hasItemsView;
        private bool _showCountColumn;
        private ListSortDirection _valueSort = ListSortDirection.Descending;
        private ListSortDirection _countSort = ListSortDirection.Descending;
        private bool _showValues;
        private string _resultValue;
        private ListMode _listMode;
        private ListSortDirection _nameSort;

        public CheckResultVM(CheckVM check)
        {
            ListItems = new ObservableCollection<ElementData>();
            HostCheck = check;
            CheckWasRun = false;
        }

        public CheckVM HostCheck { get; }
        public ObservableCollection<ElementData> ListItems { get; }

        public string ResultCustomValue
        {
            get => _resultValue;
            set
            {
                if (_resultValue == value) return;
                _resultValue = value;
                OnPropertyChanged("ResultCustomValue");
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public bool ShowCountColumn
        {
            get => _showCountColumn;
            set
            {
                _showCountColumn = value;
                OnPropertyChanged("ShowCountColumn");
                UpdateSortDescriptions();
            }
        }

        public ListSortDirection ValueSorting
        {
            get => _valueSort;
            set
            {
                if (_valueSort == value) return;
                _valueSort = value;
                OnPropertyChanged(nameof(ValueSorting));
                UpdateSortDescriptions();
            }
        }

        public ListSortDirection NameSorting
        {
            get => _nameSort;
            set
            {
                if (_nameSort == value) return;
                _nameSort = value;
                OnPropertyChanged(nameof(NameSorting));
                UpdateSortDescriptions();
            }
        }

        public ListSortDirection CountSorting
        {
            get => _countSort;
            set
            {
                if (_countSort == value) return;
                _countSort = value;
                OnPropertyChanged(nameof(CountSorting));
                UpdateSortDescriptions();
            }
        }

        public bool ShowValues
        {
            get => _showValues;
            set
            {
                _showValues = value;
                OnPropertyChanged(nameof(ShowValues));
            }
        }

        public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

        public bool ShowList
        {
            get
            {
                // The list is shown only for CountAndList or FailMatchingElements conditions, only
                // when there is at least one item, and never for FileName checks.
                if (HostCheck.ResultCondition == CheckVM.ResultConditions.CountAndList ||
                    HostCheck.ResultCondition == CheckVM.ResultConditions.FailMatchingElements)
                {
                    return ListItems != null && ListItems.Any() &&
                           HostCheck.CheckType != CheckVM.CheckTypes.FileName;
                }

                return false;
            }
        }

        public SharedData.CheckResults Result
        {
            get
            {
                // The order matters. A check that was never run reports NotRun even if an error is
                // set, and an error outranks any items. A non-reporting check fails when it has
                // any item and passes when it has none; a reporting check always gives Report.
                if (!CheckWasRun) return SharedData.CheckResults.NotRun;
                if (HasError) return SharedData.CheckResults.Error;
                return !HostCheck.IsReporting
                    ? ListItems.Any() ? SharedData.CheckResults.Fail : SharedData.CheckResults.Pass
                    : SharedData.CheckResults.Report;
            }
        }

        public string ReportResultTooltip
        {
            get
            {
                switch (Result)
                {
                    case SharedData.CheckResults.Pass:
                        return MCResources.Label_Pass.ToUpper();
                    case SharedData.CheckResults.Fail:
                        return MCResources.Label_Fail.ToUpper();
                    case SharedData.CheckResults.Error:
                        return MCResources.Label_Error.ToUpper();
                    case SharedData.CheckResults.NotRun:
                        return MCResources.Label_NotRun.ToUpper();
                    case SharedData.CheckResults.Report:
                    {
                        // For reporting checks, these check types get the custom-result label
                        // whatever their result condition is. The rest fall through to the
                        // condition switch, where any condition other than CountOnly or
                        // CountAndList gives the unknown label.
                        switch (HostCheck.CheckType)
                        {
                            case CheckVM.CheckTypes.FileSize:
                            case CheckVM.CheckTypes.VolumeComputations:
                            case CheckVM.CheckTypes.ProjectCoordinates:
                            case CheckVM.CheckTypes.TenLargestFamilies:
                                return MCResources.Label_CustomResult.ToUpper();
                        }

                        switch (HostCheck.ResultCondition)
                        {
                            case CheckVM.ResultConditions.CountOnly:
                                return MCResources.Label_Count.ToUpper();
                            case CheckVM.ResultConditions.CountAndList:
                                return MCResources.Label_CountAndList.ToUpper();
                            default:
                                return MCResources.DefaultText_Unknown.ToUpper();
                        }
                    }

                    default:
                        // Reached only for a Result value outside the five handled above.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// The first read creates the view and applies sorting; later reads return that same view.
        /// </summary>
        public ICollectionView ListItemsView => (_hasItemsView ? _itemsSource : CreateItemsSource()).View;

        public string FailureMessage => HostCheck.FailureMessage;
        /// <summary>
        /// Sums ItemsCount over all items and formats it with group separators and up to two
        /// decimals. For example, 1234 becomes "1,234" and 1234.5 becomes "1,234.5" under an
        /// English culture; an empty list gives "0".
        /// </summary>
        public string TotalDisplay => ListItems.Sum(x => x.ItemsCount).ToString("#,##0.##");
        public bool HasCustomValue => !string.IsNullOrEmpty(ResultCustomValue);
        public bool ShowTotalCount => !HasCustomValue && HostCheck.ResultCondition != CheckVM.ResultConditions.CountOnly &&
            HostCheck.CheckType != CheckVM.CheckTypes.FileName;

        public bool ShowFailureMessage
        {
            get
            {
                // The failure message appears only for non-reporting checks with a
                // FailMatchingElements or CountOnly condition, and only once at least one item
                // exists.
                if (!HostCheck.IsReporting && 
                    (HostCheck.ResultCondition == CheckVM.ResultConditions.FailMatchingElements ||
                     HostCheck.ResultCondition == CheckVM.ResultConditions.CountOnly))
                {
                    return ListItems.Any();
                }
                return false;
            }
        }
        public ListMode NonCountedItemsListMode
        {
            get => _listMode;
            set
            {
                if (_listMode == value) return;
                _listMode = value;
                OnPropertyChanged(nameof(NonCountedItemsListMode));
                UpdateSortDescriptions();
            }
        }

        public bool CheckWasRun { get; set; }

        // the sorted view is made when a window or report first lists the items
        private CollectionViewSource CreateItemsSource()
        {
            _itemsSource = new CollectionViewSource {Source = ListItems};
            // The flag is set before UpdateSortDescriptions so that the sort is actually applied
            // to the new source.
            _hasItemsView = true;
            UpdateSortDescriptions();
            return _itemsSource;
        }

        private void UpdateSortDescriptions()
        {
            // Before the view exists there is nothing to sort; the current settings are picked up
            // when CreateItemsSource runs.
            if (_hasItemsView) SortItemsSource();
        }

        private void SortItemsSource()
        {
            // Rebuilds the sort from scratch. When the count column is shown, ItemsCount is the
            // primary key and Name or Value the secondary one. With the count column on and other
            // settings at their defaults, items sort by ItemsCount descending, then Name
            // ascending, because the name direction starts at Ascending.
            _itemsSource.SortDescriptions.Clear();
            if (ShowCountColumn)
            {
                _itemsSource.SortDescriptions.Add(new SortDescription(nameof(ElementData.ItemsCount), _countSort));
            }

            switch (NonCountedItemsListMode)
            {
                case ListMode.Name:
                    _itemsSource.SortDescriptions.Add(new SortDescription(nameof(ElementData.Name), _nameSort));
                    break;
                case ListMode.Value:
                    _itemsSource.SortDescriptions.Add(new SortDescription(nameof(ElementData.Value), _valueSort));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public CheckResultVM Clone(CheckVM newHost)
        {
            // Copies the run flag, error, custom value and display flags. The copy's sort
            // directions and list mode start at their defaults, and the copy builds its own view
            // when that view is first read.
            var o = new CheckResultVM(newHost)
            {
                CheckWasRun = CheckWasRun,
                ErrorMessage = ErrorMessage,
                ResultCustomValue = ResultCustomValue,
                ShowCountColumn = ShowCountColumn,
                ShowValues = ShowValues
            };

            // Each item goes through its Clone method before it is added to the copy's own
            // collection.
            foreach (var item in ListItems)
            {
                o.ListItems.Add(item.Clone());
            }

            return o;
        }

        /// <summary>
        /// Picks the secondary sort key for the items view, either Name or Value.
        /// </summary>
        public enum ListMode
        {
            Name,
            Value
        }
    }
}
