/*
 * Models one contact value whose column type decides its label, whether it is required, and
 * whether the UI shows it as a combobox or a classification picker. Setting Value marks the field
 * dirty and raises ValueChanged before the property notifications.
 */
using static DORRENO.COBie.Core.Enums;
using System;
using System.Collections.ObjectModel;

namespace DORRENO.COBie.Core.Contacts
{
	[System.Diagnostics.DebuggerDisplay("{DataType} : {FieldName}")]
	public class ContactField : NotifyBase
	{
		public delegate void ValueChangeHandler(ContactField sender, string oldValue, string newValue);
		public event ValueChangeHandler ValueChanged;

		public ColumnTypes DataType { get; }
		public string FieldName
		{
			get
			{
				return Enums.GetDisplayValue(DataType);
			}
		}
		public string DisplayText
		{
			get
			{
				if (Required == true)
					return FieldName + " *";
				return FieldName;
			}
		}
		public bool? Required
		{
			get
			{
				return GetRequirement(DataType);
			}
		}
		public string Value
		{
			get
			{
				return _val;
			}
			set
			{
				if (value != _val)
				{
					string old = _val;
					_val = value;
					Dirty = true;
					ValueChanged?.Invoke(this, old, _val);
					OnPropertyChanged(nameof(Value));
					OnPropertyChanged(nameof(ValueAsDate));
				}
			}
		}
		private string _val = string.Empty;
		public DateTime? ValueAsDate
		{
			get
			{
				// Parsed with the current culture; any unparsable text, including the empty
				// default, yields null.
				try { return DateTime.Parse(_val); }
				catch { return null; }
			}
		}
		public bool Dirty { get; set; }
		public bool ShowClassificationSelection
		{
			get
			{
				return DataType == ColumnTypes.Category && SharedData.IsCmEnabled;
			}
		}
		public bool ShowAsCombobox
		{
			get
			{
				return DataType == ColumnTypes.CreatedBy;
			}
		}
		public bool ShowStandardField
		{
			get
			{
				return !ShowAsCombobox;
			}
		}

		public ObservableCollection<string> CreatedByOptions { get; set; }

		public bool AllowCMSelection => DataType == ColumnTypes.Category && SharedData.IsCmEnabled;
		public string CMTooltip => SharedData.CmFeedback;
		public bool ShowCMTooltip => !AllowCMSelection;

		public ContactField(ColumnTypes typ, string val = "")
		{
			CreatedByOptions = new ObservableCollection<string>();
			DataType = typ;
			// Value is set through the property, which marks the field dirty; Dirty is reset below
			// so a new field starts clean.
			Value = val;
			if (string.IsNullOrEmpty(val) && DataType == ColumnTypes.CreatedBy)
				Value = Localization.CobieResources.Label_NotSet;
			Dirty = false;
		}

		/// <summary>
		/// Tri-state: true for five types, false for ExternalId, null for all others; callers
		/// compare with == true, so null counts as not required.
		/// </summary>
		public static bool? GetRequirement(ColumnTypes typ)
		{
			switch (typ)
			{
				case ColumnTypes.CreatedBy:
				case ColumnTypes.Email:
				case ColumnTypes.Phone:
				case ColumnTypes.Company:
				case ColumnTypes.Category:
					return true;
				case ColumnTypes.ExternalId:
					return false;
				default:
					return null;
			}
		}
	}
}
