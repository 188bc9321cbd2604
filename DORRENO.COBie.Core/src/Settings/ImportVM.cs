/*
 * View model for the import options dialog. Three flags choose whether contacts, settings and the
 * parameter mapping are imported, and all start true; Dlg_ImportOptions enables its Import command
 * only while at least one of them is set. The Has flags also start true and each raises its own
 * change notification. ContactImportMode holds the chosen Enums.ImportMode, and
 * ContactImportOptions lists the display text of every ImportMode member, text that
 * ConvImportOption maps back to enum values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORRENO.COBie.Core.Settings
{
    public class ImportVM : NotifyBase
    {
        private bool _contacts = true;
        public bool ImportContacts
        {
            get { return _contacts; }
            set
            {
                // Each setter returns early on an equal value, so PropertyChanged fires only on a
                // real change.
                if (_contacts == value) return;
                _contacts = value;
                OnPropertyChanged("ImportContacts");
            }
        }

        private bool _settings = true;
        public bool ImportSettings
        {
            get { return _settings; }
            set
            {
                if (_settings == value) return;
                _settings = value;
                OnPropertyChanged("ImportSettings");
            }
        }
        private bool _mappings = true;
        public bool ImportMapping
        {
            get { return _mappings; }
            set
            {
                if (_mappings == value) return;
                _mappings = value;
                OnPropertyChanged("ImportMapping");
            }
        }

        /// <summary>
        /// Defaults to AddIgnore, the same value ConvImportOption.ConvertBack returns for a null
        /// input.
        /// </summary>
        private Enums.ImportMode _import = Enums.ImportMode.AddIgnore;
        public Enums.ImportMode ContactImportMode
        {
            get { return _import; }
            set
            {
                if (_import == value) return;
                _import = value;
                OnPropertyChanged("ContactImportMode");
            }
        }

        private bool _hasContacts = true;
        public bool HasContacts
        {
            get { return _hasContacts; }
            set
            {
                if (_hasContacts == value) return;
                _hasContacts = value;
                OnPropertyChanged("HasContacts");
            }
        }

        private bool _hasSettings = true;
        public bool HasSettings
        {
            get { return _hasSettings; }
            set
            {
                if (_hasSettings == value) return;
                _hasSettings = value;
                OnPropertyChanged("HasSettings");
            }
        }

        private bool _hasParameterMap = true;
        public bool HasParameterMap
        {
            get { return _hasParameterMap; }
            set
            {
                if (_hasParameterMap == value) return;
                _hasParameterMap = value;
                OnPropertyChanged("HasParameterMap");
            }
        }

        public List<string> ContactImportOptions
        {
            // Builds a new list on every read, in enum declaration order, with one display string
            // per ImportMode member.
            get { return Enum.GetValues(typeof(Enums.ImportMode)).Cast<Enums.ImportMode>().Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }
    }
}
