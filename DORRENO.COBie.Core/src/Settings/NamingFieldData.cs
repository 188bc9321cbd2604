/*
 * One slot in a NamingConfiguration: the chosen NameFields value, optional text for Manual or
 * Custom entries, the list of values it may choose from, and move flags. The owning configuration
 * sets the options and move flags, and listens to PropertyChanged to keep later slots free of
 * duplicates.
 */
using DORRENO.COBie.Core.Localization;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DORRENO.COBie.Core.Settings
{
    [DebuggerDisplay("{FieldValue} : Text={FieldText}")]
    public class NamingFieldData : NotifyBase
    {
        private Enums.NameFields _value;
        /// <summary>
        /// Starts with NA only, until SetAvailableFields supplies the real list.
        /// </summary>
        private readonly List<Enums.NameFields> _options = new List<Enums.NameFields> { Enums.NameFields.NA };

        public NamingFieldData()
        {
        }

        public Enums.NameFields FieldValue
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                // IsManual is derived from the value, so it is raised together with it.
                OnPropertyChanged("FieldValue");
                OnPropertyChanged("IsManual");
            }
        }

        private string _text = string.Empty;
        public string FieldText
        {
            get { return _text; }
            set
            {
                if (_text == value) return;
                _text = value;
                OnPropertyChanged("FieldText");
            }
        }

        public List<string> FieldOptions
        {
            get
            {
                // Display strings for binding, rebuilt from the enum options on every read.
                return _options.Select(x => Enums.GetDisplayValue(x)).ToList();
            }
        }

        internal List<Enums.NameFields> FieldOptionsEnumValues
        {
            get
            {
                // Returns the live internal list, not a copy; Clone passes it to another instance.
                return this._options;
            }
        }

        public bool IsManual
        {
            get { return _value == Enums.NameFields.Manual || _value == Enums.NameFields.Custom; }
        }

        /// <summary>
        /// Default true; NamingConfiguration recomputes both move flags whenever its collection
        /// changes.
        /// </summary>
        private bool _up = true;
        public bool CanMoveUp
        {
            get { return _up; }
            set
            {
                if (_up == value) return;
                _up = value;
                OnPropertyChanged("CanMoveUp");
            }
        }

        private bool _down = true;
        public bool CanMoveDown
        {
            get { return _down; }
            set
            {
                if (_down == value) return;
                _down = value;
                OnPropertyChanged("CanMoveDown");
            }
        }

        public void SetAvailableFields(List<Enums.NameFields> availableFields)
        {
            // Clear runs before AddRange, so the argument must be a different list from this
            // field's own options.
            _options.Clear();
            _options.AddRange(availableFields);
            OnPropertyChanged("FieldOptions");
        }

        public NamingFieldData Clone()
        {
            // FieldValue is set without options being filtered; the option list is copied into the
            // clone's own list.
            var clone = new NamingFieldData { FieldValue = this.FieldValue, FieldText = this.FieldText, CanMoveUp = this.CanMoveUp, CanMoveDown = this.CanMoveDown };
            clone.SetAvailableFields(this.FieldOptionsEnumValues);
            return clone;
        }
    }
}
