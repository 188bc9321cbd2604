using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using DORRENO.Common.TextTools;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    /// This class provides initialization and configuration functions for the tool's execution
    /// </summary>
    public class SetupData
    {
        /// <summary>
        /// Lookups match section and parameter with exact, case-sensitive equality, and the first
        /// duplicate wins. A missing key yields an empty string, never null.
        /// </summary>
        private readonly List<Setting> _allSettings;

        //=================================================================
        /// <summary>
        /// Initializes a new instance of the <see cref="SetupData"/> class.
        /// </summary>
        public SetupData()
        {
            // read the settings from the ini beside the assembly
            string iniFile = Path.Combine(Path.GetDirectoryName(typeof(SetupData).Assembly.Location) ?? throw new InvalidOperationException("Could not get executing location when setting up SetupData"), "ModelChecker.ini");
            // A missing ini file is not an error. The list stays empty and every property falls
            // back to its default.
            if (File.Exists(iniFile))
                _allSettings = IniManager.ReadAllSettings(iniFile);
            else
                _allSettings = new List<Setting>();

            // check that SharedData has been set up
            if (SharedData.Log == null)
                SharedData.InitializeLogging(false);
        }

        //=================================================================
        /// <summary>
        /// Gets the product name.
        /// </summary>
        /// <value>The product name.</value>
        public string ProductName => GetSetting(MCResources.Ini_SectionName_Configuration, MCResources.Ini_SettingName_ProductName);
        /// <summary>
        /// Unlike the other settings, this has no fallback and may be empty.
        /// </summary>
        public string Description => GetSetting(MCResources.Ini_SectionName_Configuration, MCResources.Ini_SettingName_Description);

        //=================================================================
        /// <summary>
        /// Gets a value indicating whether or not to show sample templates in Config Manager
        /// </summary>
        /// <value><c>true</c> if [include sample templates]; otherwise, <c>false</c>.</value>
        public bool ShowSampleTemplates
        {
            get
            {
                string tmp = GetSetting(MCResources.Ini_SectionName_Defaults, MCResources.Ini_SettingName_ShowSampleTemplates);
                // bool.TryParse ignores case, so "False" gives false. Anything unparsable, such as
                // "yes", gives true.
                if (!string.IsNullOrEmpty(tmp) && bool.TryParse(tmp, out bool res))
                    return res;

                // else
                return true;
            }
        }

        //=================================================================
        /// <summary>
        /// Gets the template folder.
        /// </summary>
        /// <value>The template folder.</value>
        public string TemplateFolder
        {
            get
            {
                // The default folder under Documents is neither checked nor created here.
                string tmp = GetSetting(MCResources.Ini_SectionName_Defaults, MCResources.Ini_SettingName_TemplateFolder);
                if (!string.IsNullOrEmpty(tmp))
                    return tmp;

                // else
                return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Model Checker Templates");
            }
        }

        //=================================================================
        /// <summary>
        /// Gets the help file.
        /// </summary>
        /// <value>The help file.</value>
        public string HelpFile
        {
            get
            {
                // Only the built-in default goes through AddLanguageArgument. A configured value
                // is returned unchanged.
                string hindex = GetSetting(MCResources.Ini_SectionName_Defaults, MCResources.Ini_SettingName_HelpIndex);
                if (string.IsNullOrEmpty(hindex))
                    return BIT.GraphicElements.Utility.AddLanguageArgument("https://knowledge.autodesk.com/community/collection/model-checker-for-revit");

                return hindex;
            }
        }

        public string DefaultConfig
        {
            get
            {
                string config = GetSetting(MCResources.Ini_SectionName_Defaults, MCResources.Ini_SettingName_DefaultConfig);
                // A missing setting makes the combined path the folder itself, which File.Exists
                // rejects, so the result is empty. A rooted setting replaces the folder, so
                // "C:\X\a.xml" is used as given.
                if (System.IO.File.Exists(Path.Combine(TemplateFolder, config)))
                    return System.IO.Path.Combine(TemplateFolder, config);
                else
                    return string.Empty;
            }
        }
        //=================================================================
        /// <summary>
        /// Gets a value indicating whether [show configurator].
        /// </summary>
        /// <value><c>true</c> if [show configurator]; otherwise, <c>false</c>.</value>
        public bool ShowConfigurator
        {
            get
            {
                // Unlike the other settings, the key is a literal. An empty or unparsable value
                // gives true.
                if (!bool.TryParse(GetSetting(MCResources.Ini_SectionName_Configuration, "ShowConfigurator"), out bool res))
                    return true;

                return res;
            }
        }

        #region Utility Functions
        //=================================================================
        private string GetSetting([Localizable(false)] string sectName, [Localizable(false)] string paramName) => _allSettings.FirstOrDefault(x => x.Section == sectName && x.Parameter == paramName)?.Value ?? string.Empty;
        #endregion
    }
}
