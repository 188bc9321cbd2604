/*
 * Base for the items of a check configuration tree. It holds header and description text, checked
 * and expanded flags, the owning configuration, and selection. Derived items supply pass, fail,
 * count, skipped and error counts, from which PassPercent and FormattedSummary build a percentage
 * and a text summary. Selection goes through the configuration: selecting an item clears the
 * configuration's previous selection, and SetNewConfig moves an item to another configuration
 * without adding a second selection there.
 */
using BIT.GraphicElements;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel
{
    public abstract class StructureItemBase : NotifyBase
    {
        protected ConfigurationVM _config;
        private bool _selected;

        public Guid Id { get; protected set; }

        /// <summary>
        /// Many derived classes use this as a backing value.
        /// </summary>
        public virtual string HeaderValue { get; set; }
        public virtual string Description { get; set; }

        /// <summary>
        /// Double precision fraction of (Pass/Total) where total is pass + fail
        /// </summary>
        public double PassPercent
        {
            get
            {
                if (PassChecks == 0 && FailChecks == 0)
                {
                    // If no passing or failing checks (perhaps they were all 'Skipped' or 'Error') show 100% passed
                    return 100;
                }
                // For example, 3 passing and 1 failing check give 3 / 4 * 100 = 75. Skipped, error
                // and count checks are left out of the ratio, and the double cast keeps integer
                // division from truncating the result to 0.
                return ((double) PassChecks / ((PassChecks + FailChecks))) * 100;
            }
        }

        public string FormattedSummary
        {
            get
            {
                // The pass brush comes from the pass-range converter; if the result is not a
                // SolidColorBrush, the summary throws.
                var converter = new ConvPassRange();
                var brush =
                    converter.Convert(PassPercent, typeof(SolidColorBrush), null, CultureInfo.CurrentUICulture) as
                        SolidColorBrush;
                if (brush == null) throw new InvalidOperationException("Failed to convert brush");

                // With no passing or failing checks, the percentage and fail parts are left out,
                // even though PassPercent reports 100. The parts come in a fixed order (total
                // checks, pass, fail, count, not run, errors) and are joined by ", ". Any part
                // whose count is zero is dropped.
                var showPercent = PassChecks > 0 || FailChecks > 0;
                var messages = new List<string> {string.Format(MCResources.ResultBreakdown_File_Checks, TotalChecks)};

                if (showPercent)
                {
                    messages.Add(
                        string.Format(MCResources.ResultBreakdown_File_PassPercent, PassChecks, brush,
                            Math.Round(PassPercent, 0)));
                    messages.Add(string.Format(MCResources.ResultBreakdown_File_Fail, FailChecks));
                }

                if (CountChecks > 0) messages.Add(string.Format(MCResources.ResultBreakdown_File_CountList, CountChecks));

                if (SkippedChecks > 0)
                    messages.Add(string.Format(MCResources.ResultBreakdown_File_NotRun, SkippedChecks));

                if (ErrorChecks > 0)
                {
                    // The error colour is the converter's output for a null value, written as a
                    // colour string.
                    messages.Add(string.Format(MCResources.ResultBreakdown_File_Errors, ErrorChecks,
                        (converter.Convert(null, null, null, null) as SolidColorBrush)?.Color.ToString()));
                }

                return string.Join(", ", messages);
            }
        }

        public abstract bool IsChecked { get; set; }

        public bool IsSelected
        {
            get => _selected;
            set
            {
                if (_selected == value) return;

                // Selecting an item clears the configuration's current selection first. That
                // item's own setter runs and notifies the configuration before this item marks
                // itself selected.
                if (value)
                {
                    if (_config?.SelectedObject != null)
                    {
                        _config.SelectedObject.IsSelected = false;
                    }
                }

                _selected = value;
                OnPropertyChanged(nameof(IsSelected));
                _config?.NotifySelectionChanged();
            }
        }

        public abstract bool IsCheckedDefault { get; set; }

        protected bool _isExpanded;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }


        public bool IsDirty { get; protected set; }

        public ConfigurationVM Config => _config;

        public abstract int TotalChecks { get; }
        public abstract int PassChecks { get; }
        public abstract int FailChecks { get; }
        public abstract int CountChecks { get; }
        public abstract int SkippedChecks { get; }
        public abstract int ErrorChecks { get; }

        protected bool _isChecked = true;
        protected bool _isCheckedDefault = true;

        protected StructureItemBase()
        {
        }

        #region Methods

        /// <summary>
        /// Returns this item or children if selected. Null if not found.
        /// </summary>
        /// <returns></returns>
        public StructureItemBase GetSelectedItem()
        {
            // Searches depth-first. A selected item returns itself; a section asks its sub-items,
            // and a heading asks its sections, in order, and takes the first non-null answer.
            // Checks and other types give null.
            if (IsSelected) return this;

            switch (this)
            {
                case CheckVM _:
                    return null;
                case SectionVM section:
                    return section.SubItems.Select(x => x.GetSelectedItem()).FirstOrDefault(x => x != null);
                case HeadingVM heading:
                    return heading.Sections.Select(x => x.GetSelectedItem()).FirstOrDefault(x => x != null);
                default:
                    return null;
            }
        }

        public void SetNewConfig(ConfigurationVM config)
        {
            // When the new configuration already has a selection, this item is deselected while
            // _config still points at the old configuration, so the old configuration is the one
            // notified.
            var hadSelection = config.SelectedObject != null;
            if (hadSelection)
            {
                IsSelected = false;
            }

            _config = config;
            // If the new configuration had no selection and this item is selected, the new
            // configuration is told about it.
            if (!hadSelection && IsSelected)
            {
                _config.NotifySelectionChanged();
            }

            ConfigChanged();
        }

        /// <summary>
        /// Derived classes can override this to react to a configuration change; the base version
        /// raises the change for Config.
        /// </summary>
        protected virtual void ConfigChanged()
        {
            OnPropertyChanged(nameof(Config));
        }

        #endregion Methods
    }
}
