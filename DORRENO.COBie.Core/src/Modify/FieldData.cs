/*
 * Holds one sheet column's update choice as a single FieldSettings value. The choice is exposed
 * directly and also as three bool properties suited to radio-button binding. Every change goes
 * through the shared field and raises all four properties. As a result, at most one flag reads
 * true, and the UI refreshes them together.
 */
using System.Diagnostics;
using static DORRENO.COBie.Core.Enums;

namespace DORRENO.COBie.Core.Modify
{
    [DebuggerDisplay("{SheetType} : {FieldType} : {FieldSetting}")]
    public class FieldData : NotifyBase
    {
        public CobieSheets SheetType { get; }
        public ColumnTypes FieldType { get; }

        public string SheetName => SheetType.GetDisplayValue();
        public string FieldName => FieldType.GetDisplayValue();

        /// <summary>
        /// Starts as All, whereas SetToDefault switches it to Blank.
        /// </summary>
        private FieldSettings _stgs = FieldSettings.All;
        public FieldSettings FieldSetting => _stgs;

        private bool _enable = true;
        public bool IsEnabled
        {
            get { return _enable; }
            set
            {
                if (_enable == value) return;
                _enable = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool SetBlank
        {
            get { return _stgs == FieldSettings.Blank; }
            set
            {
                // Assigning false is ignored, so a bound radio button that unchecks itself when a
                // sibling is chosen leaves the setting alone. Assigning true when the setting is
                // already Blank returns early without notifications.
                if (!value || _stgs == FieldSettings.Blank) return;
                _stgs = FieldSettings.Blank;
                // All three flags are raised, not just this one, so the flag that lost its true
                // value also refreshes.
                OnPropertyChanged(nameof(FieldSetting));
                OnPropertyChanged(nameof(SetBlank));
                OnPropertyChanged(nameof(SetAll));
                OnPropertyChanged(nameof(SetNone));
            }
        }
        public bool SetAll
        {
            get { return _stgs == FieldSettings.All; }
            set
            {
                if (!value || _stgs == FieldSettings.All) return;
                _stgs = FieldSettings.All;
                OnPropertyChanged(nameof(FieldSetting));
                OnPropertyChanged(nameof(SetBlank));
                OnPropertyChanged(nameof(SetAll));
                OnPropertyChanged(nameof(SetNone));
            }
        }
        public bool SetNone
        {
            get { return _stgs == FieldSettings.None; }
            set
            {
                if (!value || _stgs == FieldSettings.None) return;
                _stgs = FieldSettings.None;
                OnPropertyChanged(nameof(FieldSetting));
                OnPropertyChanged(nameof(SetBlank));
                OnPropertyChanged(nameof(SetAll));
                OnPropertyChanged(nameof(SetNone));
            }
        }

        [System.ComponentModel.Localizable(false)]
        public string RootParameterName { get; set; }
        [System.ComponentModel.Localizable(false)]
        public string SecondRootParameter { get; set; }

        public FieldData(CobieSheets sheet, ColumnTypes field)
        {
            this.FieldType = field;
            this.SheetType = sheet;
        }
        /// <summary>
        /// Unlike the setters, this always raises all four notifications, even when the setting is
        /// already Blank.
        /// </summary>
        public void SetToDefault()
        {
            _stgs = FieldSettings.Blank;
            OnPropertyChanged(nameof(FieldSetting));
            OnPropertyChanged(nameof(SetBlank));
            OnPropertyChanged(nameof(SetAll));
            OnPropertyChanged(nameof(SetNone));
        }
    }
}
