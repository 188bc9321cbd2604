/*
 * Holds the choices made before execution: which field mappings apply, which contact is selected,
 * and a handful of switches. The main constructor fills AllFields with one FieldData per sheet and
 * column, each tied to a "COBie.*" parameter name, and seeds ContactOptions with a "None" entry
 * followed by the given contacts sorted by email. ShowContacts lets a subscriber of
 * GetContactDialog prepare ContactsVM, opens the contacts window, and on confirmation rebuilds the
 * options and the selection. ValidateClose is the last check: it blocks closing while a CreatedBy
 * field is in use and no contact is selected.
 */
using BIT.GraphicElements;
using DORRENO.COBie.Core.Contacts;
using static DORRENO.COBie.Core.Enums;
using DORRENO.COBie.Core.Localization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
namespace DORRENO.COBie.Core.Modify
{
    /// <summary>
    /// All data needed to show and modify settings before execution.
    /// </summary>
    public class FieldsVM : NotifyBase
    {
        /// <summary>
        /// Override the ContactDialogVM with revit data.
        /// </summary>
        public delegate void GetContactDialogDelegate(FieldsVM sender);
        /// <summary>
        /// Raised at the start of ShowContacts, before the window is built, so a handler can assign
        /// ContactsVM; with no handler, the window receives whatever ContactsVM already holds.
        /// </summary>
        public event GetContactDialogDelegate GetContactDialog;

        /// <summary>
        /// The "None" option, built with empty strings and a null fifth argument; it is kept as a
        /// field so ShowContacts can put the same instance back at the head of ContactOptions after
        /// clearing it.
        /// </summary>
        private readonly Contact _nullContact;

        /// <summary>
        /// Starts true, so a new instance limits work to COBie elements until the user turns it
        /// off.
        /// </summary>
        private bool _COBieOnly = true;
        public ObservableCollection<FieldData> AllFields { get; }
        public ObservableCollection<Contact> ContactOptions { get; }
        private Contact _contact;
        public Contact SelectedContact
        {
            get => _contact;
            set
            {
                if (_contact == value)
                {
                    return;
                }

                _contact = value;
                OnPropertyChanged(nameof(SelectedContact));
            }
        }
        public bool COBieElementsOnly
        {
            get => _COBieOnly;
            set
            {
                if (_COBieOnly == value)
                {
                    return;
                }

                _COBieOnly = value;
                OnPropertyChanged(nameof(COBieElementsOnly));
            }
        }
        private bool _setBlankToNa;
        public bool SetBlankToNa
        {
            get => _setBlankToNa;
            set
            {
                if (_setBlankToNa == value)
                {
                    return;
                }

                _setBlankToNa = value;
                OnPropertyChanged(nameof(SetBlankToNa));
            }
        }
        private bool _ungroup;
        /// <summary>
        /// Inverse view of _ungroup: SkipGrouped is !_ungroup, so the early return fires when
        /// _ungroup != value, which means SkipGrouped already equals value; otherwise both this and
        /// Ungroup are notified so paired controls stay in sync.
        /// </summary>
        public bool SkipGrouped
        {
            get => !_ungroup;
            set
            {
                if (_ungroup != value)
                {
                    return;
                }

                _ungroup = !value;
                OnPropertyChanged(nameof(SkipGrouped));
                OnPropertyChanged(nameof(Ungroup));
            }
        }
        /// <summary>
        /// Same backing field as SkipGrouped; setting Ungroup = true makes SkipGrouped read false,
        /// and both names are raised.
        /// </summary>
        public bool Ungroup
        {
            get => _ungroup;
            set
            {
                if (_ungroup == value)
                {
                    return;
                }

                _ungroup = value;
                OnPropertyChanged(nameof(Ungroup));
                OnPropertyChanged(nameof(SkipGrouped));
            }
        }

        /// <summary>
        /// Starts true, so element IDs are used and UseGUID reads false until changed.
        /// </summary>
        private bool _elemId = true;
        public bool UseElementID
        {
            get => _elemId;
            set
            {
                if (_elemId == value)
                {
                    return;
                }

                _elemId = value;
                OnPropertyChanged(nameof(UseElementID));
                OnPropertyChanged(nameof(UseGUID));
            }
        }
        /// <summary>
        /// Inverse of UseElementID over _elemId: setting UseGUID = true when _elemId is true passes
        /// the guard, stores false, and raises both properties.
        /// </summary>
        public bool UseGUID
        {
            get => !_elemId;
            set
            {
                if (_elemId != value)
                {
                    return;
                }

                _elemId = !value;
                OnPropertyChanged(nameof(UseElementID));
                OnPropertyChanged(nameof(UseGUID));
            }
        }
        /// <summary>
        /// Fixed at construction; when false the ExternalId field is never added to AllFields.
        /// </summary>
        public bool ShowExternalIdentifier { get; }
        public ContactDialogVM ContactsVM { get; set; }

        /// <summary>
        /// Builds the full field list; showExternalId adds the ExternalId field and
        /// showSystemCategory adds the System Category field, so AllFields ends up with between 17
        /// and 19 entries.
        /// </summary>
        public FieldsVM(IEnumerable<Contact> allContacts, bool showExternalId, bool showSystemCategory)
        {
            ShowExternalIdentifier = showExternalId;
            AllFields = new ObservableCollection<FieldData>();
            _nullContact = new Contact(string.Empty, CobieResources.DefaultText_None, string.Empty, string.Empty, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
            ContactOptions = new ObservableCollection<Contact>
            {
                _nullContact
            };
            // Materialised once so the sort and the selection below read the same sequence.
            var contactsList = allContacts.ToList();
            foreach (var item in contactsList.OrderBy(x => x.EmailText))
            {
                ContactOptions.Add(item);
            }

            // The selection comes from the input order, not the email-sorted options, and is set
            // through the field, so no change is raised. With no contacts it stays null rather
            // than the "None" entry, which makes ValidateClose fail while CreatedBy is in use.
            _contact = contactsList.FirstOrDefault();

            if (_contact == null && contactsList.Any())
            {
                _contact = contactsList[0];
            }

            // Fields for the All sheet also carry a SecondRootParameter under the COBie.Type
            // prefix, next to the main parameter name.
            AllFields.Add(new FieldData(CobieSheets.All, ColumnTypes.CreatedBy)
            {
                RootParameterName = "COBie.CreatedBy",
                SecondRootParameter = "COBie.Type.CreatedBy",
            });
            AllFields.Add(new FieldData(CobieSheets.All, ColumnTypes.CreatedOn)
            {
                RootParameterName = "COBie.CreatedOn",
                SecondRootParameter = "COBie.Type.CreatedOn",
            });
            if (showExternalId)
            {
                AllFields.Add(new FieldData(CobieSheets.All, ColumnTypes.ExternalId)
                {
                    RootParameterName = "COBie.ExternalIdentifier",
                    SecondRootParameter = "COBie.Type.ExternalIdentifier",
                });
            }

            AllFields.Add(new FieldData(CobieSheets.Facility, ColumnTypes.Name)
            {
                RootParameterName = "COBie.Facility.Name"
            });
            AllFields.Add(new FieldData(CobieSheets.Facility, ColumnTypes.ProjectName)
            {
                RootParameterName = "COBie.Facility.ProjectName"
            });
            AllFields.Add(new FieldData(CobieSheets.Floor, ColumnTypes.Elevation)
            {
                RootParameterName = "COBie.Floor.Elevation"
            });
            AllFields.Add(new FieldData(CobieSheets.Floor, ColumnTypes.Name)
            {
                RootParameterName = "COBie.Floor.Name"
            });
            AllFields.Add(new FieldData(CobieSheets.Space, ColumnTypes.Name)
            {
                RootParameterName = "COBie.Space.Name"
            });
            AllFields.Add(new FieldData(CobieSheets.Space, ColumnTypes.GrossArea)
            {
                RootParameterName = "COBie.Space.GrossArea"
            });
            AllFields.Add(new FieldData(CobieSheets.Space, ColumnTypes.NetArea)
            {
                RootParameterName = "COBie.Space.NetArea"
            });
            AllFields.Add(new FieldData(CobieSheets.Type, ColumnTypes.Name)
            {
                RootParameterName = "COBie.Type.Name"
            });
            AllFields.Add(new FieldData(CobieSheets.Type, ColumnTypes.Category)
            {
                RootParameterName = "COBie.Type.Category"
            });
            AllFields.Add(new FieldData(CobieSheets.Type, ColumnTypes.Description)
            {
                RootParameterName = "COBie.Type.Description"
            });
            AllFields.Add(new FieldData(CobieSheets.Type, ColumnTypes.Manufacturer)
            {
                RootParameterName = "COBie.Type.Manufacturer"
            });
            AllFields.Add(new FieldData(CobieSheets.Type, ColumnTypes.ModelNumber)
            {
                RootParameterName = "COBie.Type.ModelNumber"
            });
            AllFields.Add(new FieldData(CobieSheets.Type, ColumnTypes.ReplacementCost)
            {
                RootParameterName = "COBie.Type.ReplacementCost"
            });
            AllFields.Add(new FieldData(CobieSheets.Component, ColumnTypes.Name)
            {
                RootParameterName = "COBie.Component.Name"
            });
            AllFields.Add(new FieldData(CobieSheets.Component, ColumnTypes.Space)
            {
                RootParameterName = "COBie.Component.Space"
            });
            AllFields.Add(new FieldData(CobieSheets.System, ColumnTypes.Name)
            {
                RootParameterName = "COBie.System.Name"
            });

            // System Category is optional like ExternalId; every other field is always added.
            if (showSystemCategory)
            {
                AllFields.Add(new FieldData(CobieSheets.System, ColumnTypes.Category)
                {
                    RootParameterName = "COBie.System.Category"
                });
            }
        }

        /// <summary>
        /// Reduced setup with only the six Type-sheet fields, no contacts besides "None", and no
        /// selection.
        /// </summary>
        public FieldsVM()
        {
            ShowExternalIdentifier = false;
            AllFields = new ObservableCollection<FieldData>();
            _nullContact = new Contact(string.Empty, CobieResources.DefaultText_None, string.Empty, string.Empty, null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
            ContactOptions = new ObservableCollection<Contact>
            {
                _nullContact
            };
            _contact = null;

            AllFields.Add(new FieldData(CobieSheets.Type, ColumnTypes.Name)
            {
                RootParameterName = "COBie.Type.Name"
            });
            AllFields.Add(new FieldData(CobieSheets.Type, ColumnTypes.Category)
            {
                RootParameterName = "COBie.Type.Category"
            });
            AllFields.Add(new FieldData(CobieSheets.Type, ColumnTypes.Description)
            {
                RootParameterName = "COBie.Type.Description"
            });
            AllFields.Add(new FieldData(CobieSheets.Type, ColumnTypes.Manufacturer)
            {
                RootParameterName = "COBie.Type.Manufacturer"
            });
            AllFields.Add(new FieldData(CobieSheets.Type, ColumnTypes.ModelNumber)
            {
                RootParameterName = "COBie.Type.ModelNumber"
            });
            AllFields.Add(new FieldData(CobieSheets.Type, ColumnTypes.ReplacementCost)
            {
                RootParameterName = "COBie.Type.ReplacementCost"
            });
        }

        /// <summary>
        /// Fill the dialog VM with data for when a contact is picked by button.
        /// </summary>
        public void ShowContacts()
        {
            // Handlers run first so ContactsVM holds current data before the window reads it.
            GetContactDialog?.Invoke(this);
            var wnd = new Wnd_Contacts(ContactsVM);
            // Only a true dialog result applies changes; cancelling or closing leaves
            // ContactOptions and SelectedContact untouched.
            if (wnd.ShowDialog() == true)
            {
                // Rebuilt from scratch so contacts removed in the window also disappear here;
                // "None" goes back at index 0, followed by the rest in email order.
                ContactOptions.Clear();
                ContactOptions.Add(_nullContact);
                foreach (var item in ContactsVM.Contacts.OrderBy(x => x.EmailText))
                {
                    ContactOptions.Add(item);
                }

                // Unlike the constructor, an empty contact list here falls back to the "None"
                // entry, so SelectedContact is not left null after a confirmed dialog.
                var defaultContact = ContactsVM.Contacts.FirstOrDefault();
                SelectedContact = defaultContact ?? _nullContact;
            }
        }

        /// <summary>
        /// Check contact requirements before closing if needed.
        /// </summary>
        public bool ValidateClose()
        {
            // Returns true when no CreatedBy field exists, its setting is None, or any contact is
            // selected; the "None" entry is a real object, so choosing it also passes. Otherwise
            // an information box is shown and false keeps the window open.
            var first = AllFields.FirstOrDefault(x => x.FieldType == ColumnTypes.CreatedBy);
            if (first == null || first.FieldSetting == FieldSettings.None || SelectedContact != null)
            {
                return true;
            }

            AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Validation_NoContactTitle, CobieResources.Validation_NoContact, AutodeskMessagebox.AutodeskMessageboxImages.Information);
            return false;
        }
    }
}
