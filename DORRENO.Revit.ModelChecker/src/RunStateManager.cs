/*
 * Saves and restores the checker's run state in the document through XSManager, under the fields
 * "CheckData" (run-state XML) and "ConfigPath" (configuration file path). StoreRunState writes
 * both fields, and SetRunState reads back only "CheckData" and applies it to a ConfigurationVM
 * that already exists. If XSManager reports a startup error, both methods show a critical message
 * and stop before touching any field.
 */
using Autodesk.Revit.DB;
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using System.Xml;

namespace DORRENO.Revit.ModelChecker.MCCommands;

public static class RunStateManager
{
	public static bool StoreRunState(Document doc, ConfigurationVM config)
	{
		XSManager xSManager = new XSManager(doc);
		if (xSManager.StartupError)
		{
			AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_FailedTitle, MCResources.Warning_ExtensibleError, AutodeskMessagebox.AutodeskMessageboxImages.Critical);
			return false;
		}
		xSManager.SetFieldData("CheckData", config.GetRunStateDocument().OuterXml);
		xSManager.SetFieldData("ConfigPath", config.FilePath);
		return true;
	}

	public static void SetRunState(Document doc, ConfigurationVM config)
	{
		XSManager xSManager = new XSManager(doc);
		if (xSManager.StartupError)
		{
			AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_FailedTitle, MCResources.Warning_ExtensibleError, AutodeskMessagebox.AutodeskMessageboxImages.Critical);
			return;
		}
		// An empty or absent field leaves the configuration as loaded; text that is not
		// well-formed XML makes LoadXml throw.
		string fieldData = xSManager.GetFieldData("CheckData");
		if (!string.IsNullOrEmpty(fieldData))
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(fieldData);
			config.SetRunStateFromXml(xmlDocument);
		}
	}
}
