using static DORRENO.COBie.Core.Enums;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DORRENO.COBie.Core.Contacts
{
	[System.Diagnostics.DebuggerDisplay("Contact {EmailText}")]
	public class Contact : NotifyBase
	{
		bool _hasError;
		string _validationText = string.Empty;

		public delegate void ValidationRequestedDelegate(Contact sender);
		public event ValidationRequestedDelegate ValidationRequested;

		public Guid ID { get; }
		public ObservableCollection<ContactField> AllFields { get; }

		public ContactField Creator => GetField(ColumnTypes.CreatedBy);
		public ContactField Email => GetField(ColumnTypes.Email);
		public ContactField Classification => GetField(ColumnTypes.Category);
		public string EmailText => Email?.Value;
		public DateTime? CreationTime => GetField(ColumnTypes.CreatedOn)?.ValueAsDate;

		public bool Dirty => AllFields.Any(x => x.Dirty);
		public bool HasValidationError
		{
			get
			{
				return _hasError;
			}
			set
			{
				if (_hasError != value)
				{
					_hasError = value;
					OnPropertyChanged(nameof(HasValidationError));
				}
			}
		}
		public string ValidationText
		{
			get
			{
				return _validationText;
			}
			set
			{
				if (_validationText != value)
				{
					_validationText = value;
					OnPropertyChanged(nameof(ValidationText));
				}
			}
		}

		public Contact(string createdBy, string email, string company, string phone, DateTime? createdOn, string givenName, string familyName, string department,
			string organizationCode, string street, string postalBox, string town, string stateRegion, string postalCode, string country, string externalId, string category)
			: this(Guid.TryParse(externalId, out Guid id) ? id : Guid.NewGuid())
		{
			AddField(ColumnTypes.Email, email);
			AddField(ColumnTypes.CreatedBy, createdBy);
			AddField(ColumnTypes.CreatedOn, createdOn?.ToString("yyyy-MM-ddTHH:mm:ss"));
			AddField(ColumnTypes.Category, category);
			AddField(ColumnTypes.Company, company);
			AddField(ColumnTypes.Phone, phone);
			AddField(ColumnTypes.ExternalId, string.IsNullOrEmpty(externalId) ? ID.ToString() : externalId);
			AddField(ColumnTypes.Department, department);
			AddField(ColumnTypes.OrganizationCode, organizationCode);
			AddField(ColumnTypes.FirstName, givenName);
			AddField(ColumnTypes.LastName, familyName);
			AddField(ColumnTypes.Street, street);
			AddField(ColumnTypes.PoBox, postalBox);
			AddField(ColumnTypes.Town, town);
			AddField(ColumnTypes.State, stateRegion);
			AddField(ColumnTypes.Zip, postalCode);
			AddField(ColumnTypes.Country, country);
		}

		Contact(Guid id)
		{
			ID = id;
			AllFields = new ObservableCollection<ContactField>();
			AllFields.CollectionChanged += FieldsChanged;
		}

		public void Clean()
		{
			foreach (ContactField field in AllFields)
				field.Dirty = false;
		}

		public Contact Clone()
		{
			Contact result = new Contact(ID) { HasValidationError = HasValidationError, ValidationText = ValidationText };
			foreach (ContactField field in AllFields)
				result.AllFields.Add(new ContactField(field.DataType, field.Value) { Dirty = field.Dirty });
			return result;
		}

		void AddField(ColumnTypes dataType, string value)
		{
			AllFields.Add(new ContactField(dataType, value ?? string.Empty));
		}

		ContactField GetField(ColumnTypes dataType)
		{
			return AllFields.FirstOrDefault(x => x.DataType == dataType);
		}

		void FieldsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems == null)
				return;
			foreach (ContactField field in e.NewItems.OfType<ContactField>())
				field.ValueChanged += Field_ValueChanged;
		}

		void Field_ValueChanged(ContactField sender, string oldValue, string newValue)
		{
			if (sender.DataType == ColumnTypes.Email)
				OnPropertyChanged(nameof(EmailText));
			ValidationRequested?.Invoke(this);
		}
	}
}
