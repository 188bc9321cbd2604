/*
 * Holds the ordered naming fields for one naming type plus separator settings, and builds a sample
 * Preview string from them. The constructor seeds default fields and derives the pool of allowed
 * NameFields values from numeric ranges. Each field's option list is that pool minus the values
 * already chosen by fields before it. Fields_CollectionChanged and fld_PropertyChanged keep those
 * lists, the move flags and the dirty flag current as fields are added or changed, and raise
 * Preview so views refresh.
 */
using DORRENO.COBie.Core.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace DORRENO.COBie.Core.Settings
{
    [DebuggerDisplay("{Preview}")]
    public class NamingConfiguration : NotifyBase
    {
        /// <summary>
        /// Static, so one flag is shared by every instance; while it is true, fld_PropertyChanged
        /// ignores field changes.
        /// </summary>
        private static bool _disableChange = false;

        private bool _allowIds = false;
        private bool _dirty = false;
        private readonly Enums.NamingTypes _type;
        /// <summary>
        /// Full pool for this naming type; per-field option lists are always derived from it, never
        /// stored back into it.
        /// </summary>
        private readonly List<Enums.NameFields> _availableFields;

        public NamingConfiguration(Enums.NamingTypes typ, bool allowIdentifiers = true)
        {
            _allowIds = allowIdentifiers;
            _disableChange = true;
            Fields = new ObservableCollection<NamingFieldData> { new NamingFieldData { FieldValue = Enums.NameFields.RevitCategory } };

            _type = typ;
            int max = 0;
            int min = 0;
            // min and max pick the block of NameFields values belonging to the type: 100–199
            // Spaces, 200–299 Types, 300–399 Systems, 400–499 Components. Any other type keeps 0
            // and 0, so only NA and values below 100 qualify.
            switch (typ)
            {
                case Enums.NamingTypes.Spaces:
                    {
                        min = 100;
                        max = 199;
                        Fields.Add(new NamingFieldData { FieldValue = Enums.NameFields.Number });
                        break;
                    }
                case Enums.NamingTypes.Types:
                    {
                        min = 200;
                        max = 299;
                        Fields.Add(new NamingFieldData { FieldValue = Enums.NameFields.Family });
                        Fields.Add(new NamingFieldData { FieldValue = Enums.NameFields.TypeMark });
                        break;
                    }
                case Enums.NamingTypes.Systems:
                    {
                        min = 300;
                        max = 399;
                        Fields.Add(new NamingFieldData { FieldValue = Enums.NameFields.SystemName });
                        break;
                    }
                case Enums.NamingTypes.Components:
                    {
                        min = 400;
                        max = 499;
                        Fields.Add(new NamingFieldData { FieldValue = Enums.NameFields.Mark });
                        break;
                    }
            }

            // The pool holds NA, every value below 100, and the values in [min, max]. For Types, a
            // member numbered 250 is kept, while 150 and 350 are dropped.
            _availableFields = Enum.GetValues(typeof(Enums.NameFields)).Cast<Enums.NameFields>().Where(x => x == Enums.NameFields.NA || (int)x < 100 || ((int)x >= min && (int)x <= max)).ToList();
            if (!allowIdentifiers)
            {
                //remove uneeded fields
                _availableFields.Remove(Enums.NameFields.GUID);
                _availableFields.Remove(Enums.NameFields.ElementId);

            }

            // Components also get four fields from outside their own range, appended at the end of
            // the pool.
            if (typ == Enums.NamingTypes.Components)
            {
                _availableFields.Add(Enums.NameFields.TypeMark);
                _availableFields.Add(Enums.NameFields.Type);
                _availableFields.Add(Enums.NameFields.Family);
                _availableFields.Add(Enums.NameFields.Level);
            }

            // Each initial field gets the pool minus the values of the fields before it; Manual
            // and NA are not excluded. For Spaces, field 0 (RevitCategory) gets the whole pool and
            // field 1 (Number) gets the pool without RevitCategory.
            var exepted = new List<Enums.NameFields>();
            foreach (var fld in Fields)
            {
                fld.SetAvailableFields(_availableFields.Except(exepted).ToList());
                if (fld.FieldValue != Enums.NameFields.Manual && fld.FieldValue != Enums.NameFields.NA) exepted.Add(fld.FieldValue);
                fld.PropertyChanged += fld_PropertyChanged;
            }

            // Subscribed only after the defaults were added, so those Add calls bypass
            // Fields_CollectionChanged.
            Fields.CollectionChanged += Fields_CollectionChanged;

            _disableChange = false;
            // Setup is not a user edit, so the configuration starts clean.
            _dirty = false;
        }

        /// <summary>
        /// Set by separator changes and by any unsuppressed field property change; cleared by Clean
        /// and by construction.
        /// </summary>
        public bool IsDirty
        {
            get { return _dirty; }
        }

        private bool _useSeparator = true;
        public bool UseSeparator
        {
            get { return _useSeparator; }
            set
            {
                if (_useSeparator == value) return;
                _useSeparator = value;
                _dirty = true;
                OnPropertyChanged("UseSeparator");
                OnPropertyChanged("Preview");
            }
        }

        private string _separator = "_";
        public string Separator
        {
            get { return _separator; }
            set
            {
                if (_separator == value) return;
                _separator = value;
                _dirty = true;
                OnPropertyChanged("Separator");
                OnPropertyChanged("Preview");
            }
        }

        public ObservableCollection<NamingFieldData> Fields { get; set; }

        public string Preview
        {
            get { return GetPreview(); }
        }

        public void Clean()
        {
            _dirty = false;
        }

        /// <summary>
        /// Builds a fresh configuration with its own subscriptions, then swaps its defaults for
        /// clones of these fields. The initializer runs after the constructor, so separator values
        /// that differ from the defaults leave the clone dirty.
        /// </summary>
        public NamingConfiguration Clone()
        {
            var newConfig = new NamingConfiguration(this._type, this._allowIds) { UseSeparator = this.UseSeparator, Separator = this.Separator };
            // Clear raises a reset with no NewItems, so only the move flags are recomputed; each
            // Add then rebuilds the clone's options from the fields before it.
            newConfig.Fields.Clear();
            foreach (var field in this.Fields)
            {
                var clone = field.Clone();
                newConfig.Fields.Add(clone);
            }
            return newConfig;
        }

        private void Fields_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (NamingFieldData field in e.NewItems)
                {
                    var index = Fields.IndexOf(field);
                    // NA, Custom and Manual may repeat, so they are not excluded; only values of
                    // fields at lower indexes are removed.
                    var excluded = this.Fields.Where(x => x.FieldValue != Enums.NameFields.NA && x.FieldValue != Enums.NameFields.Custom && x.FieldValue != Enums.NameFields.Manual && Fields.IndexOf(x) < index).Select(x => x.FieldValue).ToList();
                    field.SetAvailableFields((_availableFields.Except(excluded)).ToList());
                    field.PropertyChanged += fld_PropertyChanged;
                }
            }

            // Runs on every collection change, including removals: the first field cannot move up
            // and the last cannot move down, so a lone field gets both false.
            for (int i = 0; i < Fields.Count; i++)
            {
                Fields[i].CanMoveDown = i < Fields.Count - 1;
                Fields[i].CanMoveUp = i > 0;
            }
        }

        private void fld_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Resets made inside the loop below return here, so they neither recurse nor mark the
            // configuration dirty separately.
            if (_disableChange) return;
            if (e.PropertyName == "FieldValue")
            {
                var field = sender as NamingFieldData;
                if (field != null)
                {
                    _disableChange = true;
                    var i = Fields.IndexOf(field);
                    if (i < Fields.Count - 1)
                    {
                        for (int j = i + 1; j < Fields.Count; j++)
                        {
                            // A later duplicate is reset to NA, then that field's options are
                            // rebuilt. Example: fields RevitCategory, Family and TypeMark; setting
                            // field 0 to Family resets field 1 to NA, and fields 1 and 2 both lose
                            // Family from their options.
                            if (Fields[j].FieldValue == field.FieldValue) Fields[j].FieldValue = Enums.NameFields.NA;
                            var excluded = Fields.Where(x => x.FieldValue != Enums.NameFields.NA && x.FieldValue != Enums.NameFields.Manual && Fields.IndexOf(x) < j).Select(x => x.FieldValue).ToList();
                            var av = _availableFields.Except(excluded);
                            Fields[j].SetAvailableFields(av.ToList());
                        }
                    }
                    _disableChange = false;
                }
            }
            // Reached for every property name, so a FieldText edit also dirties the configuration
            // and refreshes Preview.
            _dirty = true;
            OnPropertyChanged("Preview");
        }

        /// <summary>
        /// Appends one sample value per field, each followed by the separator when UseSeparator is
        /// on.
        /// </summary>
        private string GetPreview()
        {
            string output = string.Empty;
            string val;
            foreach (NamingFieldData fld in this.Fields)
            {
                val = string.Empty;
                switch (fld.FieldValue)
                {
                    case Enums.NameFields.ElementId:
                        {
                            val = "12345";
                            break;
                        }
                    case Enums.NameFields.Family:
                        {
                            val = CobieResources.Label_NamingPreview_Family;
                            break;
                        }
                    case Enums.NameFields.GUID:
                        {
                            val = "102c65ad-ab47-45cc-81a9-4da8e582596f";
                            break;
                        }
                    case Enums.NameFields.Level:
                        {
                            val += CobieResources.Label_NamingPreview_Level;
                            break;
                        }
                    case Enums.NameFields.Manual:
                        {
                            val = fld.FieldText;
                            break;
                        }
                    case Enums.NameFields.Mark:
                        {
                            val = "123";
                            break;
                        }
                    case Enums.NameFields.Name:
                        {
                            val = CobieResources.Label_NamingPreview_Name;
                            break;
                        }
                    case Enums.NameFields.Number:
                        {
                            val = "123";
                            break;
                        }
                    case Enums.NameFields.RevitCategory:
                        {
                            val = CobieResources.Label_NamingPreview_Category;
                            break;
                        }
                    case Enums.NameFields.SystemClassification:
                        {
                            val = CobieResources.Label_NamingPreview_SystemClassification;
                            break;
                        }
                    case Enums.NameFields.SystemType:
                        {
                            val = CobieResources.Label_NamingPreview_SystemType;
                            break;
                        }
                    case Enums.NameFields.SystemName:
                        {
                            val = CobieResources.Label_NamingPreview_SystemName;
                            break;
                        }
                    case Enums.NameFields.Type:
                        {
                            val = CobieResources.Label_NamingPreview_Type;
                            break;
                        }
                    case Enums.NameFields.TypeDescription:
                        {
                            val = CobieResources.Label_NamingPreview_Description;
                            break;
                        }
                    case Enums.NameFields.TypeMark:
                        {
                            val = "123";
                            break;
                        }
                    case Enums.NameFields.Custom:
                        {
                            val = fld.FieldText + " " + CobieResources.Label_Value;
                            break;
                        }
                }
                // Fields that yield an empty string, such as NA or a Manual field with no text,
                // are skipped, so no doubled separator appears.
                if (!string.IsNullOrEmpty(val))
                {
                    output += this.UseSeparator ? val + this.Separator : val;
                }
            }
            // Drops the one trailing separator: with "_", the Spaces defaults build the category
            // label plus "_123_", which is trimmed to end in "_123".
            if (this.UseSeparator && !string.IsNullOrEmpty(this.Separator) && output.EndsWith(this.Separator))
            {
                output = output.Substring(0, (output.Length - this.Separator.Length));
            }
            return output;
        }
    }
}
