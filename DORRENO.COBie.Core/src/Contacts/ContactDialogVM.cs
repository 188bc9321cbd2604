/*
 * Holds the editable contact list behind a contact dialog and validates it before saving. Each
 * contact added to Contacts gets its property and validation events hooked through the
 * collection-changed handler. Every collection change or email edit rebuilds each contact's
 * created-by options from the current emails. SaveCurrent validates, raises SaveContacts for a
 * subscriber to persist the data, then resets dirty state.
 */
using DORRENO.COBie.Core.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace DORRENO.COBie.Core.Contacts
{
	[System.Diagnostics.DebuggerDisplay("ContactDialogVM, Dirty={IsDirty}")]
	public class ContactDialogVM : NotifyBase
	{
		/// <summary>
		/// Backing field for EditingContact; null means no contact is open for editing, which
		/// EditMode reports.
		/// </summary>
		Contact _editing;

		public delegate void SaveContactsDelegate(ContactDialogVM sender);
		public event SaveContactsDelegate SaveContacts;

		public delegate void GetContactClassificationDelegate(ContactDialogVM sender, Contact contact);
		public event GetContactClassificationDelegate GetContactClassification;

		public ObservableCollection<Contact> Contacts { get; set; }
		public bool EditMode
		{
			get
			{
				return EditingContact != null;
			}
		}
		public Contact EditingContact
		{
			get
			{
				return _editing;
			}
			set
			{
				if (_editing != value)
				{
					_editing = value;
					OnPropertyChanged(nameof(EditingContact));
					OnPropertyChanged(nameof(EditMode));
				}
			}
		}
		public bool IsDirty
		{
			get
			{
				// Dirty if any contact has unsaved field changes or any removal is still waiting
				// to be saved.
				return Contacts.Any(x => x.Dirty) || RemovedContacts.Count > 0;
			}
		}
		public Exception LoadError { get; set; }
		/// <summary>
		/// Email values of contacts removed since the last Clean, so the save handler can act on
		/// them; contacts without an email are not recorded.
		/// </summary>
		public List<string> RemovedContacts { get; }

		public ContactDialogVM()
		{
			Contacts = new ObservableCollection<Contact>();
			Contacts.CollectionChanged += ContChange;
			RemovedContacts = new List<string>();
		}

		public void Clean()
		{
			foreach (Contact c in Contacts)
			{
				c.Clean();
			}
			RemovedContacts.Clear();
		}

		public void CreateNewContact()
		{
			// Validation runs before the blank contact is added, so the new contact carries no
			// error text until the next validation pass.
			ValidateContacts();
			Contact c = new Contact(string.Empty, string.Empty, string.Empty, string.Empty, DateTime.Now, "", "", "", "", "", "", "", "", "", "", "", "");
			Contacts.Add(c);
			EditingContact = c;
		}

		public bool SaveCurrent()
		{
			ValidateContacts();
			if (Contacts.Any(x => x.HasValidationError))
			{
				BIT.GraphicElements.AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_InvalidContactsTitle, CobieResources.Warning_InvalidContactsText,
					BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxImages.Warning, null,
					BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxResults.Ok, BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxResults.Ok);
				return false;
			}

			SaveContacts?.Invoke(this);
			// Clean runs after the handler so the handler can still read the dirty flags and
			// RemovedContacts.
			Clean();
			return true;
		}

		public ContactDialogVM Clone()
		{
			ContactDialogVM result = new ContactDialogVM();
			foreach (var contact in Contacts)
				result.Contacts.Add(contact.Clone());
			result.EditingContact = EditingContact?.Clone();
			return result;
		}

		public void ValidateContacts()
		{
			foreach (var con in Contacts)
			{
				con.HasValidationError = false;
				con.ValidationText = String.Empty;
				List<string> errorTexts = new List<string>();
				// CreatedBy is left out here because its unset state is the NotSet label rather
				// than an empty value, and it is checked separately below.
				List<ContactField> missingFields = con.AllFields.Where(x => x.Required == true && String.IsNullOrEmpty(x.Value) && x.DataType != Enums.ColumnTypes.CreatedBy).ToList();
				ContactField creator = con.AllFields.FirstOrDefault(x => x.DataType == Enums.ColumnTypes.CreatedBy);
				if (creator == null || creator.Value == CobieResources.Label_NotSet || String.IsNullOrEmpty(creator.Value))
					missingFields.Add(creator);
				if (missingFields.Count > 0)
					errorTexts.Add(string.Format(CobieResources.Validation_Contact_MissingFields, string.Join(", ", missingFields.Select(x => x.FieldName))));
				// Only requires some text, an @, then more text: for example "a@b" passes and "ab"
				// fails.
				Regex reg = new Regex(".+@.+");
				if (!reg.IsMatch(con.Email.Value))
					errorTexts.Add(CobieResources.Warning_Contact_InvalidEmail);
				if (errorTexts.Any())
				{
					con.HasValidationError = true;
					con.ValidationText = String.Join("\r\n\r\n", errorTexts);
				}
			}
			// Example: two contacts with email x@y both get the exists message appended after any
			// earlier errors, separated by a blank line; contacts with an empty email are never
			// compared.
			var duplicates = Contacts.Where(x => !String.IsNullOrEmpty(x.Email?.Value)).GroupBy(x => x.EmailText).Where(x => x.Count() > 1);
			{
				foreach (var con in duplicates.SelectMany(x => x))
				{
					con.HasValidationError = true;
					con.ValidationText = con.ValidationText + (String.IsNullOrEmpty(con.ValidationText) ? String.Empty : "\r\n\r\n") + CobieResources.Validation_Contacts_EmailExists;
				}
			}
		}

		public void GetClassification(Contact contact)
		{
			GetContactClassification?.Invoke(this, contact);
		}

		public void RemoveContact(Contact contact)
		{
			if (EditingContact == contact)
				EditingContact = null;

			Contacts.Remove(contact);
			if (!String.IsNullOrEmpty(contact.Email?.Value))
				RemovedContacts.Add(contact.Email.Value);
			// After removal the first remaining contact is opened; if none remain, a fresh
			// placeholder is shown that is not added to Contacts.
			EditingContact = Contacts.FirstOrDefault() ?? new Contact(CobieResources.Label_NotSet, String.Empty, String.Empty, String.Empty, DateTime.Now, "", "", "", "", "", "", "", "", "", "", "", "");
			ValidateContacts();
		}

		private void ContChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			UpdateContactOptions();
			if (e.NewItems != null && e.NewItems.Count > 0)
			{
				foreach (Contact c in e.NewItems.OfType<Contact>())
				{
					c.PropertyChanged += C_PropertyChanged;
					c.ValidationRequested += C_ValidationRequested;
				}
			}
		}

		private void C_ValidationRequested(Contact sender)
		{
			ValidateContacts();
		}

		private void C_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Contact.EmailText))
				UpdateContactOptions();
		}

		private void UpdateContactOptions()
		{
			// Example: emails b@x and a@x give the options NotSet, a@x, b@x, with NotSet always
			// first.
			List<string> options = Contacts.Where(x => !String.IsNullOrEmpty(x.Email?.Value)).OrderBy(x => x.EmailText).Select(x => x.EmailText).ToList();
			options.Insert(0, CobieResources.Label_NotSet);
			foreach (Contact c in Contacts)
			{
				// The current selection is saved and restored so clearing the option list does not
				// lose it.
				string s = c.Creator.Value;
				c.Creator.CreatedByOptions.Clear();
				options.ForEach(x => c.Creator.CreatedByOptions.Add(x));
				c.Creator.Value = s;
			}
		}
	}
}
