/*
 * Static Revit helpers for the model checker. CheckConditionMatch tests one filter against an
 * element by resolving the named parameter through GetParameter (element, then its type, then the
 * symbol's family) and turning it into text with GetParamValue. Other methods format element and
 * view names, map names to BuiltInCategory, load the configuration stored with the document and
 * restore its run state, and select and zoom to elements. RevitApp is shared state that
 * ShowElement and ShowElems need set beforehand.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DORRENO.Revit.ModelChecker.MCCommands;

public static class SharedRevit
{
	/// <summary>
	/// RunStateManager and GetConfigurationWithLocalChecks use the same literals, "ConfigPath" and
	/// "CheckData", as field names.
	/// </summary>
	public const string XsNameConfigPath = "ConfigPath";

	public const string XsNameLastReport = "LastReport";

	public const string XsNameCheckData = "CheckData";

	/// <summary>
	/// Must be assigned before ShowElement is called; that method reads the active UI document from
	/// it.
	/// </summary>
	public static UIApplication RevitApp { get; set; }

	/// <summary>
	/// Walks every BuiltInCategory value, keeps those the document has a category for, and writes
	/// one "EnumName,Name" or "EnumName,Parent : Name" line for each; values whose lookup throws
	/// are skipped silently.
	/// </summary>
	public static void GetAllCategories(Document doc)
	{
		List<string> list = new List<string>();
		foreach (BuiltInCategory value in Enum.GetValues(typeof(BuiltInCategory)))
		{
			try
			{
				Category category;
				if ((category = doc.Settings.Categories[value]) != null)
				{
					list.Add(string.Join(",", value.ToString(), (category.Parent == null) ? category.Name : (category.Parent.Name + " : " + category.Name)));
				}
			}
			catch
			{
			}
		}
		File.WriteAllLines("C:\\Users\\jdoe\\Desktop\\CategoryReference.csv", list);
	}

	/// <summary>
	/// With hostParameter, the parameter is read from the host of a FamilyInstance, and any other
	/// element, or one without a host, fails at once. A missing parameter gives an empty
	/// paramValue. ElementId parameters become element display names, so doc must not be null.
	/// </summary>
	public static bool CheckConditionMatch(Element e, FilterVM flt, Document doc, bool hostParameter = false)
	{
		Parameter parameter;
		if (hostParameter)
		{
			if (!(e is FamilyInstance { Host: not null } familyInstance))
			{
				return false;
			}
			parameter = GetParameter(flt.Property, familyInstance.Host);
		}
		else
		{
			parameter = GetParameter(flt.Property, e);
		}
		List<string> trueLabels = new List<string> { MCResources.Label_Yes.ToLower(), MCResources.Label_True.ToLower(), "1" };
		List<string> falseLabels = new List<string> { MCResources.Label_No.ToLower(), MCResources.Label_False.ToLower(), "0" };
		string paramValue = GetParamValue(parameter, getElemNameForIdParams: true, returnValueStringIfAvailable: false, doc);
		// Yes/No parameters are stored as 1/0, so for example a value "1" matches a filter value
		// "YES" when the localized yes label is "yes" once lowercased.
		bool matchesBooleanLabel = (paramValue == "1" && trueLabels.Contains(flt.Value.ToLower())) || (paramValue == "0" && falseLabels.Contains(flt.Value.ToLower()));
		switch (flt.Condition)
		{
		case FilterVM.Conditions.Equal:
			if (parameter != null)
			{
				// Doubles compare after both are rounded to 5 decimals, using invariant parsing:
				// 2.0000001 and 2 both become 2.00000 and are equal. A filter value that is not a
				// number makes double.Parse throw.
				if (parameter.StorageType == StorageType.Double && Math.Round(double.Parse(paramValue, CultureInfo.InvariantCulture), 5) == Math.Round(double.Parse(flt.Value, CultureInfo.InvariantCulture), 5))
				{
					return true;
				}
				if (parameter.StorageType != StorageType.Double)
				{
					if (!flt.CaseInsensitive)
					{
						return paramValue == flt.Value || matchesBooleanLabel;
					}
					return paramValue.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) || matchesBooleanLabel;
				}
				return false;
			}
			return false;
		case FilterVM.Conditions.NotEqual:
			if (parameter != null)
			{
				if (parameter.StorageType == StorageType.Double)
				{
					return Math.Round(double.Parse(paramValue, CultureInfo.InvariantCulture), 5) != Math.Round(double.Parse(flt.Value, CultureInfo.InvariantCulture), 5);
				}
				// Case-insensitive inequality still treats a matching yes/no label as equal, so
				// "1" against "true" is not unequal.
				if (parameter.StorageType != StorageType.Double && flt.CaseInsensitive)
				{
					return !paramValue.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) && !matchesBooleanLabel;
				}
				return paramValue != flt.Value && !matchesBooleanLabel;
			}
			return false;
		case FilterVM.Conditions.GreaterThan:
			if (parameter != null)
			{
				// The ordered comparisons parse both sides as numbers for every storage type, so
				// they need numeric text; a text or element-name value makes double.Parse throw.
				return Math.Round(double.Parse(paramValue, CultureInfo.InvariantCulture), 5) > Math.Round(double.Parse(flt.Value, CultureInfo.InvariantCulture), 5);
			}
			return false;
		case FilterVM.Conditions.LessThan:
			if (parameter != null)
			{
				return Math.Round(double.Parse(paramValue, CultureInfo.InvariantCulture), 5) < Math.Round(double.Parse(flt.Value, CultureInfo.InvariantCulture), 5);
			}
			return false;
		case FilterVM.Conditions.GreaterOrEqual:
			if (parameter != null)
			{
				return Math.Round(double.Parse(paramValue, CultureInfo.InvariantCulture), 5) >= Math.Round(double.Parse(flt.Value, CultureInfo.InvariantCulture), 5);
			}
			return false;
		case FilterVM.Conditions.LessOrEqual:
			if (parameter != null)
			{
				return Math.Round(double.Parse(paramValue, CultureInfo.InvariantCulture), 5) <= Math.Round(double.Parse(flt.Value, CultureInfo.InvariantCulture), 5);
			}
			return false;
		case FilterVM.Conditions.Contains:
			// A missing parameter leaves paramValue empty, so Contains is true only for an empty
			// filter value. Case-insensitive matching uses the current UI culture.
			if (parameter == null || !flt.CaseInsensitive)
			{
				return paramValue.Contains(flt.Value);
			}
			return CultureInfo.CurrentUICulture.CompareInfo.IndexOf(paramValue, flt.Value, CompareOptions.IgnoreCase) >= 0;
		case FilterVM.Conditions.DoesNotContain:
			if (parameter == null || !flt.CaseInsensitive)
			{
				return !paramValue.Contains(flt.Value);
			}
			return CultureInfo.CurrentUICulture.CompareInfo.IndexOf(paramValue, flt.Value, CompareOptions.IgnoreCase) < 0;
		case FilterVM.Conditions.Defined:
			// Here flt.Value is the localized true/false label: "True" matches an existing
			// parameter, "False" a missing one, and any other text never matches.
			if (parameter == null || !string.Equals(flt.Value, MCResources.Label_True, StringComparison.CurrentCultureIgnoreCase))
			{
				if (parameter == null)
				{
					return string.Equals(flt.Value, MCResources.Label_False, StringComparison.CurrentCultureIgnoreCase);
				}
				return false;
			}
			return true;
		case FilterVM.Conditions.Undefined:
			if (parameter == null)
			{
				return string.Equals(flt.Value, MCResources.Label_True, StringComparison.CurrentCultureIgnoreCase);
			}
			return string.Equals(flt.Value, MCResources.Label_False, StringComparison.CurrentCultureIgnoreCase);
		case FilterVM.Conditions.HasValue:
			// The raw value is used here, so an ElementId parameter set to InvalidElementId counts
			// as empty. A missing parameter fails for both "True" and "False".
			if (parameter != null && string.Equals(flt.Value, MCResources.Label_True, StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(GetParamValue(parameter, getElemNameForIdParams: false, returnValueStringIfAvailable: false, doc)))
			{
				return true;
			}
			if (parameter != null)
			{
				if (string.Equals(flt.Value, MCResources.Label_False, StringComparison.CurrentCultureIgnoreCase))
				{
					return string.IsNullOrEmpty(GetParamValue(parameter, getElemNameForIdParams: false, returnValueStringIfAvailable: false, doc));
				}
				return false;
			}
			return false;
		case FilterVM.Conditions.HasNoValue:
			// Mirror of HasValue: "True" needs an empty raw value, "False" a non-empty one, and a
			// missing parameter never matches.
			if (parameter != null && string.Equals(flt.Value, MCResources.Label_True, StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrEmpty(GetParamValue(parameter, getElemNameForIdParams: false, returnValueStringIfAvailable: false, doc)))
			{
				return true;
			}
			if (parameter != null)
			{
				if (string.Equals(flt.Value, MCResources.Label_False, StringComparison.CurrentCultureIgnoreCase))
				{
					return !string.IsNullOrEmpty(GetParamValue(parameter, getElemNameForIdParams: false, returnValueStringIfAvailable: false, doc));
				}
				return false;
			}
			return false;
		case FilterVM.Conditions.MatchesRegex:
		case FilterVM.Conditions.DoesNotMatchRegex:
		{
			// The pattern is compiled on every call, and an invalid pattern throws. For
			// DoesNotMatchRegex a missing parameter is tested as the empty string, so the pattern
			// "^A" gives true.
			Regex regex = new Regex(flt.Value);
			if (flt.Condition == FilterVM.Conditions.MatchesRegex)
			{
				return parameter != null && regex.IsMatch(paramValue);
			}
			return !regex.IsMatch(paramValue);
		}
		case FilterVM.Conditions.MatchesParameter:
		{
			// flt.Value names a second parameter, looked up on e itself even when hostParameter is
			// set. Both parameters must exist, and their raw values, such as id numbers for
			// ElementId parameters, are compared as text.
			Parameter otherParameter = GetParameter(flt.Value, e);
			return parameter != null && otherParameter != null && GetParamValue(parameter, getElemNameForIdParams: false, returnValueStringIfAvailable: false, doc) == GetParamValue(otherParameter, getElemNameForIdParams: false, returnValueStringIfAvailable: false, doc);
		}
		case FilterVM.Conditions.DoesNotMatchParameter:
		{
			Parameter otherParameter = GetParameter(flt.Value, e);
			return parameter != null && otherParameter != null && GetParamValue(parameter, getElemNameForIdParams: false, returnValueStringIfAvailable: false, doc) != GetParamValue(otherParameter, getElemNameForIdParams: false, returnValueStringIfAvailable: false, doc);
		}
		default:
			return false;
		}
	}

	/// <summary>
	/// Reads a public .NET property of the element by reflection. It returns null when no property
	/// has that name, and an empty string when the lookup throws or the property value is null.
	/// </summary>
	public static string GetApiParameterValue(Element e, string apiProperty)
	{
		PropertyInfo property;
		try
		{
			property = e.GetType().GetProperty(apiProperty);
		}
		catch (NullReferenceException)
		{
			return string.Empty;
		}
		catch
		{
			return string.Empty;
		}
		if (property == null)
		{
			return null;
		}
		return property.GetValue(e, null)?.ToString() ?? string.Empty;
	}

	/// <summary>
	/// An exact enum name such as "OST_Walls" is parsed directly; any other text is taken as a
	/// category name in the document, and a failing lookup gives INVALID. Enum.IsDefined is
	/// case-sensitive.
	/// </summary>
	public static BuiltInCategory GetBic(string filterValue, Document revDoc)
	{
		if (Enum.IsDefined(typeof(BuiltInCategory), filterValue))
		{
			return (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), filterValue);
		}
		try
		{
			return (BuiltInCategory)revDoc.Settings.Categories[filterValue].Id.IntegerValue;
		}
		catch
		{
			return BuiltInCategory.INVALID;
		}
	}

	/// <summary>
	/// A name equal to a BuiltInParameter enum name is read with get_Parameter; any other name goes
	/// through LookupParameter. If the element lacks it, the search repeats on the element's type.
	/// When the element has no type and is a FamilySymbol, it continues on that symbol's Family, so
	/// an instance can fall through to its family.
	/// </summary>
	public static Parameter GetParameter(string filterValue, Element e)
	{
		Parameter parameter = (Enum.IsDefined(typeof(BuiltInParameter), filterValue) ? e.get_Parameter((BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), filterValue)) : e.LookupParameter(filterValue));
		if (parameter != null)
		{
			return parameter;
		}
		Element element = e.Document.GetElement(e.GetTypeId());
		if (element != null)
		{
			return GetParameter(filterValue, element);
		}
		if (e is FamilySymbol familySymbol)
		{
			return GetParameter(filterValue, familySymbol.Family);
		}
		return null;
	}

	/// <summary>
	/// A parameter that is not found and one holding an empty value both come back as an empty
	/// string.
	/// </summary>
	public static string GetParamValue(Element e, string paramName, bool getElemNameForIdParams, bool returnValueStringIfAvailable, Document doc = null)
	{
		Parameter parameter = GetParameter(paramName, e);
		if (parameter != null)
		{
			return GetParamValue(parameter, getElemNameForIdParams, returnValueStringIfAvailable, doc);
		}
		return string.Empty;
	}

	/// <summary>
	/// Turns a parameter into text by storage type. Doubles give the formatted value string only
	/// when asked and available, otherwise the raw number in invariant culture. ElementIds give the
	/// referenced element's display name (doc required) or the id integer, with empty text for a
	/// missing element or InvalidElementId. Null strings become empty.
	/// </summary>
	public static string GetParamValue(Parameter p, bool getElemNameForIdParams, bool returnValueStringIfAvailable, Document doc = null)
	{
		if (p == null)
		{
			return string.Empty;
		}
		switch (p.StorageType)
		{
		case StorageType.Double:
			if (returnValueStringIfAvailable && !string.IsNullOrEmpty(p.AsValueString()))
			{
				return p.AsValueString();
			}
			return p.AsDouble().ToString(CultureInfo.InvariantCulture);
		case StorageType.ElementId:
			if (getElemNameForIdParams)
			{
				if (doc == null)
				{
					throw new InvalidOperationException(MCResources.Warning_NoDocument);
				}
				Element element = doc.GetElement(p.AsElementId());
				if (element != null)
				{
					return GetElementDisplayName(element);
				}
				return string.Empty;
			}
			if (!(p.AsElementId() == ElementId.InvalidElementId))
			{
				return p.AsElementId().IntegerValue.ToString();
			}
			return string.Empty;
		case StorageType.Integer:
			return p.AsInteger().ToString();
		case StorageType.None:
			return string.Empty;
		case StorageType.String:
			return p.AsString() ?? string.Empty;
		default:
			return string.Empty;
		}
	}

	public static bool CompareCategory(Category c, BuiltInCategory bic)
	{
		// The id goes through its decimal text because Enum.Parse accepts numeric strings, so the
		// result is the enum value with that number even when no named member has it.
		return (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), c.Id.IntegerValue.ToString()) == bic;
	}

	/// <summary>
	/// Builds "Category : Name" for elements; types insert the localized type label, and family
	/// symbols and family instances show "Family : Symbol", e.g. "Doors : Type : Single :
	/// 900x2100". Elements without a category return just their name.
	/// </summary>
	public static string GetElementDisplayName(Element e)
	{
		if (e.Category == null)
		{
			return e.Name;
		}
		string text = e.Category.Name + " : ";
		if (e is ElementType)
		{
			text = text + MCResources.Label_Type + " : ";
		}
		if (e is FamilySymbol familySymbol)
		{
			text = text + familySymbol.Family.Name + " : " + familySymbol.Name;
		}
		else if (e.GetTypeId().IntegerValue == ElementId.InvalidElementId.IntegerValue)
		{
			text += e.Name;
		}
		else
		{
			Element element = e.Document.GetElement(e.GetTypeId());
			text += (element is FamilySymbol { Family: var family } familySymbol2 ? (family.Name + " : " + ((Element)familySymbol2).Name) : element.Name);
		}
		return text;
	}

	public static string GetViewName(View v)
	{
		// Non-3D views are prefixed with their ViewType name passed through
		// SharedData.ExpandByCapitals; 3D views use the localized 3D label.
		if (v.ViewType != ViewType.ThreeD)
		{
			return SharedData.ExpandByCapitals(v.ViewType.ToString()) + " - " + ((Element)v).Name;
		}
		return MCResources.Label_3DView + " - " + ((Element)v).Name;
	}

	public static string GetRevitVersion(string appFull)
	{
		// Returns the first run of four digits, e.g. "Build 12345" gives "1234", or an empty
		// string when there is none.
		return new Regex("[0-9]{4}").Match(appFull).Value;
	}

	/// <summary>
	/// Uses the configuration path stored in the document. If that file no longer exists the user
	/// chooses: No cancels, Yes falls back to the default config. An empty stored path also uses
	/// the default.
	/// </summary>
	public static ConfigurationVM GetConfigurationWithLocalChecks(Document doc, out Result result)
	{
		XSManager xSManager = new XSManager(doc);
		if (xSManager.StartupError)
		{
			AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_FailedTitle, MCResources.Warning_ExtensibleError, AutodeskMessagebox.AutodeskMessageboxImages.Critical);
			result = Result.Failed;
			return null;
		}
		string configPath = xSManager.GetFieldData("ConfigPath");
		if (!string.IsNullOrEmpty(configPath) && !SharedData.DoesFileExist(configPath))
		{
			if (AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_NoConfigTitle, string.Format(MCResources.Warning_PreviousConfigNotFound, configPath), AutodeskMessagebox.AutodeskMessageboxImages.Warning, new List<AutodeskMessagebox.AutodeskMessageboxResults>
			{
				AutodeskMessagebox.AutodeskMessageboxResults.Yes,
				AutodeskMessagebox.AutodeskMessageboxResults.No
			}) == AutodeskMessagebox.AutodeskMessageboxResults.No)
			{
				result = Result.Cancelled;
				return null;
			}
			configPath = SharedData.SetupInfo.DefaultConfig;
		}
		if (string.IsNullOrEmpty(configPath))
		{
			configPath = SharedData.SetupInfo.DefaultConfig;
		}
		// The result is Succeeded even when no default exists either, in which case null is
		// returned.
		result = Result.Succeeded;
		if (string.IsNullOrEmpty(configPath))
		{
			return null;
		}
		ConfigurationVM configurationVM = new ConfigurationVM(configPath);
		// The stored run state is applied before CleanAll, so CleanAll acts on the restored state.
		RunStateManager.SetRunState(doc, configurationVM);
		configurationVM.CleanAll();
		return configurationVM;
	}

	/// <summary>
	/// Looks the id up in the active document. A type selects all placed instances of its category
	/// that use it, a family selects its instances, a view becomes active, and any other element is
	/// selected alone.
	/// </summary>
	public static void ShowElement(int elemId)
	{
		if (RevitApp == null)
		{
			AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_FailedTitle, MCResources.Warning_ShowFailed, AutodeskMessagebox.AutodeskMessageboxImages.Error);
			return;
		}
		ElementId elementId = new ElementId(elemId);
		Element element = RevitApp.ActiveUIDocument.Document.GetElement(elementId);
		if (element == null)
		{
			AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_ElementNotFoundTitle, string.Format(MCResources.Warning_ElementNotFound, elemId), AutodeskMessagebox.AutodeskMessageboxImages.Error);
			return;
		}
		if (element is ElementType elemType)
		{
			ShowElems((from x in new FilteredElementCollector(RevitApp.ActiveUIDocument.Document).WhereElementIsNotElementType().OfCategoryId(elemType.Category.Id)
				where x.GetTypeId() != null && x.GetTypeId().IntegerValue == elemType.Id.IntegerValue
				select x).ToList());
		}
		else if (element is Family family)
		{
			ShowElems(ObjectRetrieval.GetAllInstances(family, RevitApp.ActiveUIDocument));
		}
		else if (element is View activeView)
		{
			try
			{
				RevitApp.ActiveUIDocument.ActiveView = activeView;
			}
			catch (Exception ex)
			{
				AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_ViewOpenFailed, ex.Message, AutodeskMessagebox.AutodeskMessageboxImages.Error);
			}
		}
		else
		{
			ShowElems(new List<Element> { element });
		}
	}

	/// <summary>
	/// An empty or null list only shows a warning; otherwise the elements are selected and then
	/// shown in the active UI document.
	/// </summary>
	private static void ShowElems(List<Element> elems)
	{
		if (elems == null || elems.Count == 0)
		{
			AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_NoPlacedInstancesTitle, MCResources.Warning_NoPlacedInstances, AutodeskMessagebox.AutodeskMessageboxImages.Warning);
			return;
		}
		List<ElementId> list = elems.Select((Element x) => x.Id).ToList();
		RevitApp.ActiveUIDocument.Selection.SetElementIds(list);
		RevitApp.ActiveUIDocument.ShowElements(list);
	}
}
