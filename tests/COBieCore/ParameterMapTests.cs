/*
 * Checks the COBie parameter map in two ways. For each embedded map it loads the XML and checks
 * every mapping group. Each mapping must name defined sheet, column and data type values, and each
 * category must come from the base category list. Root parameters must be unique across all groups
 * and drawn from a fixed list of names. It then builds a map in memory and checks how Clean, field
 * edits and category ticks change its dirty state and the names it reports.
 */
using System;
using System.Linq;
using System.Xml;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Settings;
using Xunit;
using static DORRENO.COBie.Core.Enums;

namespace DORRENO.Tests.COBieCore
{
	public class ParameterMapTests
	{
		/// <summary>
		/// Embedded resource names are the namespace followed by the file name, so every resource
		/// path here is this prefix plus a file name.
		/// </summary>
		static readonly string Prefix = typeof(SharedData).Namespace + ".Resources.";

		[Theory]
		[InlineData("COBieParameterMap.xml", false)]
		[InlineData("ToolkitParameterMap.xml", true)]
		public void EmbeddedMapHoldsTheMappingsAndCategoriesTheAddInReads(string file, bool toolkit)
		{
			var baseCategories = SharedData.GetValuesFromEmbeddedText(Prefix + "BaseCategories.txt");
			var doc = new XmlDocument();
			doc.LoadXml(SharedData.GetXmlFromEmbeddedFile(Prefix + file));

			var groups = doc.GetElementsByTagName("MappingGroup").Cast<XmlNode>().ToList();
			Assert.NotEmpty(groups);
			var roots = new System.Collections.Generic.List<string>();
			foreach (var group in groups)
			{
				// as SharedRevit.LoadMappingData reads it: the first child holds the mappings, the last the categories
				Assert.Equal("Mappings", group.FirstChild.Name);
				var categories = group.LastChild.ChildNodes.Cast<XmlNode>().Select(x => x.Attributes["BICValue"].Value).ToList();
				Assert.NotEmpty(categories);
				// Except returns the map's categories that are missing from BaseCategories.txt, so
				// an empty result means every category is a known base category.
				Assert.Empty(categories.Except(baseCategories));
				foreach (XmlNode map in group.FirstChild.ChildNodes)
				{
					var root = map.Attributes["RootParameter"].Value;
					roots.Add(root);
					// The root name is passed as the failure message, so a failing check names the
					// mapping it came from.
					Assert.True(Enum.IsDefined(typeof(CobieSheets), map.Attributes["COBieSheet"].Value), root);
					Assert.True(Enum.IsDefined(typeof(ColumnTypes), map.Attributes["COBieColumn"].Value), root);
					Assert.True(Enum.IsDefined(typeof(DataTypes), map.Attributes["DataType"].Value), root);
					// Parsed only: a value other than true or false throws FormatException and
					// fails the test.
					bool.Parse(map.Attributes["IsInstance"].Value);
					var field = map.SelectSingleNode("Field");
					Assert.True(bool.Parse(field.Attributes["IsParameter"].Value));
					// In the toolkit map every field's text must differ from its root except for
					// the root "COBie", so for "COBie.Type" the test expects true. In the other
					// map the expected result is false for every root, so text and root must
					// match.
					Assert.Equal(toolkit && root != "COBie", field.Attributes["Text"].Value != root);
				}
			}
			// A root may occur in only one mapping across all groups: the distinct count equals
			// the full count only when there are no duplicates.
			Assert.Equal(roots.Count, roots.Distinct().Count());
			// xUnit's Subset passes when the second set lies within the first, so every root found
			// must be one of these names.
			Assert.Subset(roots.ToHashSet(), new[] { "COBie", "COBie.Type", "COBie.CreatedBy", "COBie.ExternalIdentifier", "COBie.Type.ExternalIdentifier", "COBie.Type.Category",
				"COBie.Component.Space", "COBie.Space.NetArea", "COBie.Floor.Elevation", "COBie.System.Category", "COBie.Facility.LinearUnits", "COBie.Facility.AreaMeasurement" }.ToHashSet());
		}

		[Fact]
		public void MappingRulesForBindingNamesAndDirtyState()
		{
			var map = new ParameterMap();
			var pm = new ParameterMapping("COBie.Type.Name", false, CobieSheets.Type, ColumnTypes.Name, DataTypes.Text);
			pm.Fields.Add(new ParameterMappingField { Text = "COBie.Type.Name" });
			pm.CategoryChecks.Add(new CategoryCheckData(-2000023, "Doors", true));
			pm.CategoryChecks.Add(new CategoryCheckData(-2000014, "Windows"));
			map.Mappings.Add(pm);
			// Clean after setup makes the new map start clean, so the dirty checks below measure
			// only later edits.
			map.Clean();

			Assert.False(map.IsDirty);
			// A mapping whose only field is its own root name counts as not custom.
			Assert.False(map.ParameterHasCustomMapping("COBie.Type.Name"));
			// The first check was created ticked and the second not, so only the ticked category
			// reaches BICategories.
			Assert.Equal(new[] { -2000023 }, pm.BICategories);
			// A name with no mapping comes back unchanged.
			Assert.Equal("COBie.Floor.Name", map.GetSingleParamName("COBie.Floor.Name"));

			// Editing the mapping's field list alone, with no call on the map, must mark the map
			// dirty and make the mapping custom.
			pm.Fields.Insert(0, new ParameterMappingField { Text = "Type-", IsPlainText = true });
			pm.Fields.Add(new ParameterMappingField { Text = "Type Mark" });
			Assert.True(map.IsDirty);
			Assert.True(map.ParameterHasCustomMapping("COBie.Type.Name"));
			// Even with several fields the reported name is still the root name.
			Assert.Equal("COBie.Type.Name", map.GetSingleParamName("COBie.Type.Name"));

			map.Clean();
			// After a fresh Clean, ticking one category check is enough to make the map dirty
			// again.
			pm.CategoryChecks[1].IsChecked = true;
			Assert.True(map.IsDirty);
		}
	}
}
