/*
 * Checks that ContactDialogVM's save validates every contact, shows a single warning and leaves
 * IsDirty set on failure, and clears IsDirty and raises SaveContacts once all contacts pass.
 */
using System.Linq;
using DORRENO.COBie.Core.Contacts;
using DORRENO.COBie.Core.Localization;
using DORRENO.Tests.COBieAddin;
using Xunit;
using static DORRENO.COBie.Core.Enums;

namespace DORRENO.Tests.COBieCore
{
	[Collection("MessageBox")]
	public class ContactDialogVMTests
	{
		/// <summary>
		/// Fills email, creator and exactly the fields that the missing-fields message names, so a
		/// filled contact passes validation.
		/// </summary>
		static void Fill(Contact c, string email)
		{
			c.Email.Value = email;
			c.Creator.Value = email;
			foreach (var f in c.AllFields.Where(x => x.DataType == ColumnTypes.Company || x.DataType == ColumnTypes.Phone || x.DataType == ColumnTypes.Category))
				f.Value = "x";
		}

		[Fact]
		public void CreatesRefusesIncompleteContactAndSavesItOnceComplete()
		{
			var vm = new ContactDialogVM();
			ContactDialogVM savedVm = null;
			vm.SaveContacts += s => savedVm = s;
			vm.CreateNewContact();
			var contact = vm.EditingContact;
			Assert.Same(contact, vm.Contacts.Single());

			contact.Email.Value = "jane@example.com";
			var shown = CobieProject.Messages(() => Assert.False(vm.SaveCurrent()));

			Assert.Equal(new[] { CobieResources.Warning_InvalidContactsTitle }, shown);
			Assert.Null(savedVm);
			Assert.True(contact.HasValidationError);
			// The missing fields are listed by display name, joined with commas in this order.
			var missing = new[] { ColumnTypes.Category, ColumnTypes.Company, ColumnTypes.Phone, ColumnTypes.CreatedBy }.Select(x => x.GetDisplayValue());
			Assert.Equal(string.Format(CobieResources.Validation_Contact_MissingFields, string.Join(", ", missing)), contact.ValidationText);
			// A typed email becomes a CreatedBy option at once.
			Assert.Contains("jane@example.com", contact.Creator.CreatedByOptions);

			Fill(contact, "jane@example.com");
			Assert.True(vm.IsDirty);
			Assert.Empty(CobieProject.Messages(() => Assert.True(vm.SaveCurrent())));
			Assert.Same(vm, savedVm);
			Assert.False(contact.HasValidationError);
			Assert.False(vm.IsDirty);

			// a removal after the save is a change to save too, and the next save takes it
			vm.RemoveContact(contact);
			Assert.True(vm.IsDirty);
			Assert.True(vm.SaveCurrent());
			Assert.False(vm.IsDirty);
		}

		[Fact]
		public void RefusesDuplicateEmailAndInvalidEmail()
		{
			var vm = new ContactDialogVM();
			vm.CreateNewContact();
			Fill(vm.EditingContact, "same@example.com");
			vm.CreateNewContact();
			Fill(vm.EditingContact, "same@example.com");

			var shown = CobieProject.Messages(() => Assert.False(vm.SaveCurrent()));

			// Two invalid contacts still produce one message box for the whole save.
			Assert.Single(shown);
			Assert.All(vm.Contacts, c => Assert.Equal(CobieResources.Validation_Contacts_EmailExists, c.ValidationText));

			// Changing the second email to one without an @ gives it the invalid-email text, and
			// the first contact's duplicate error clears at once, without saving.
			vm.EditingContact.Email.Value = "no-at-sign";
			Assert.Equal(CobieResources.Warning_Contact_InvalidEmail, vm.EditingContact.ValidationText);
			Assert.False(vm.Contacts.First().HasValidationError);
		}
	}
}
