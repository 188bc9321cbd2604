using System.Collections.Generic;
using System.Runtime.Serialization;
using DORRENO.COBie.Core.ADSKContacts;
using Xunit;

namespace DORRENO.Tests.COBieCore
{
	public class ToolkitContactsTests
	{
		[Fact]
		public void BinderMapsToolkitTypesAndReadsTheirMembers()
		{
			var binder = new SimpleSerializationBinder();
			Assert.Equal(typeof(StoredCOBieContacts), binder.BindToType("AcCOBie, Version=1.0.0.0", "Autodesk.COBie.StoredCOBieContacts"));
			Assert.Equal(typeof(COBieContact), binder.BindToType("AcCOBie", "Autodesk.COBie.COBieContact"));
			Assert.Equal(typeof(Dictionary<string, COBieContact>), binder.BindToType("mscorlib",
				"System.Collections.Generic.Dictionary`2[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[Autodesk.COBie.COBieContact, AcCOBie, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]"));

#pragma warning disable SYSLIB0050
			var info = new SerializationInfo(typeof(COBieContact), new FormatterConverter());
#pragma warning restore SYSLIB0050
			info.AddValue("<Email>k__BackingField", "jane@example.com");
			info.AddValue("_company", "ACME");
			info.AddValue("Unknown", 3);
			var contact = (COBieContact)System.Activator.CreateInstance(typeof(COBieContact), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
				null, new object[] { info, new StreamingContext() }, null);
			Assert.Equal(("jane@example.com", "ACME"), (contact.Email, contact.Company));
		}
	}
}
