/*
 * Models one zone: editable text details, a collection of assigned spaces, and a Guid identity
 * that is either parsed from a given string or newly generated. Every change to a text detail or
 * to Spaces sets Dirty, and nothing in this class clears it; the owner resets it. Expansion state
 * and external-id display are view state and leave Dirty untouched. SortedSpaces is recomputed on
 * each read and re-announced whenever Spaces changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DORRENO.COBie.Core.Localization;

namespace DORRENO.COBie.Core.Zone_Manager
{
    [System.Diagnostics.DebuggerDisplay("{Name} : {ID}")]
    public class ZoneData : NotifyBase
    {
        string _name = string.Empty;
        /// <summary>
        /// New zones start in the localized circulation category.
        /// </summary>
        string _category = CobieResources.Label_ZoneCategory_Circulation;
        string _desc = string.Empty;
        string _createdby = string.Empty;
        string _createdon = string.Empty;
        bool _expanded = true;

        readonly Guid _id;
        string _extId;
        bool _showExternalId;

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value) return;
                _name = value;
                // Dirty is set before the notification and raises no notification of its own.
                Dirty = true;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Category
        {
            get => _category;
            set
            {
                if (_category == value) return;
                _category = value;
                Dirty = true;
                OnPropertyChanged(nameof(Category));
            }
        }

        public string Description
        {
            get => _desc;
            set
            {
                if (_desc == value) return;
                _desc = value;
                Dirty = true;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string CreatedBy
        {
            get => _createdby;
            set
            {
                if (_createdby == value) return;
                _createdby = value;
                Dirty = true;
                OnPropertyChanged(nameof(CreatedBy));
            }
        }

        public string CreatedOn
        {
            get => _createdon;
            set
            {
                if (_createdon == value) return;
                _createdon = value;
                Dirty = true;
                OnPropertyChanged(nameof(CreatedOn));
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _expanded;
            }

            set
            {
                if (_expanded == value) return;
                // View state only, so it does not set Dirty.
                _expanded = value; OnPropertyChanged(nameof(IsExpanded));
            }
        }
        public ObservableCollection<SpaceData> Spaces { get; }

        /// <summary>
        /// The sort key joins the IsSpace flag and Number as text. Rooms ("False…") therefore sort
        /// before spaces ("True…"), and numbers compare as strings, so "False10" comes before
        /// "False9".
        /// </summary>
        public List<SpaceData> SortedSpaces =>
            Spaces.OrderBy(x => x.IsSpace + x.Number).ToList();

        /// <summary>
        /// Every zone returns the same shared list.
        /// </summary>
        public List<string> ContactOptions => SharedData.ContactOptions;

        public Guid ID => _id;

        public string ExternalID
        {
            get => _extId;
            set
            {
                if (_extId == value)
                    return;

                // Unlike the detail fields, changing this does not set Dirty.
                _extId = value;
                OnPropertyChanged(nameof(ExternalID));
            }
        }

        public bool ShowExternalId
        {
            get => _showExternalId;
            set
            {
                if (_showExternalId == value)
                    return;

                _showExternalId = value;
                OnPropertyChanged(nameof(ShowExternalId));
            }
        }

        public bool Dirty { get; set; }
        public bool ValidForReturn { get; set; }

        public ZoneData(string zoneName, string idOverride = "")
        {
            Spaces = new ObservableCollection<SpaceData>();
            // Runs the Name setter, so a zone built with a non-empty name starts Dirty.
            Name = zoneName;
            Spaces.CollectionChanged += SpacesChanged;

            // A null or empty override gets a fresh Guid. Text that Guid cannot parse also falls
            // back to a fresh Guid instead of throwing.
            if (string.IsNullOrEmpty(idOverride))
            {
                _id = Guid.NewGuid();
            }
            else
            {
                try
                {
                    _id = new Guid(idOverride);
                }
                catch
                {
                    _id = Guid.NewGuid();
                }
            }

            // The external id starts as the Guid's text and can be changed later without affecting
            // ID.
            _extId = _id.ToString();
        }

        /// <summary>
        /// Any add, remove or replace in Spaces marks the zone dirty and tells bindings to re-read
        /// SortedSpaces.
        /// </summary>
        void SpacesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Dirty = true;
            OnPropertyChanged(nameof(SortedSpaces));
        }
    }
}
