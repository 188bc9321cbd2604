/*
 * Describes one built-in check kind for a picker. Its title and description come from localized
 * resources chosen by the check type, and an image path can be set from outside. The two static
 * lookups are public, so other code can get the text for a check type without building an
 * instance. A new check type needs a case in both switches, or it shows the invalid-check-type
 * text.
 */
using DORRENO.Revit.ModelChecker.MCCommon.Localization;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel
{
    public class PrebuiltCheckVM : NotifyBase
    {
        /// <summary>
        /// The constructor only records the type; CheckImagePath stays null until it is set.
        /// </summary>
        public PrebuiltCheckVM(CheckVM.CheckTypes typ)
        {
            CheckType = typ;
        }

        /// <summary>
        /// Setting CheckType raises no change notification. CheckTitle and CheckDescription are
        /// computed from it on every read, so bound views show a new value only when the binding
        /// reads them again.
        /// </summary>
        public CheckVM.CheckTypes CheckType { get; set; }

        /// <summary>
        /// For example, an item built with TenLargestFamilies shows
        /// MCResources.CheckTitle_LargestFamilies as its title and
        /// MCResources.CheckDescription_LargestFamilies as its description.
        /// </summary>
        public string CheckTitle => GetTitle(CheckType);

        public string CheckImagePath { get; set; }

        public string CheckDescription => GetDescription(CheckType);
        
        /// <summary>
        /// Maps a check type to its localized description with one case per type. A value without a
        /// case returns the invalid-check-type warning text instead of throwing, so the UI shows
        /// that text rather than failing.
        /// </summary>
        public static string GetDescription(CheckVM.CheckTypes checkType)
        {
            switch (checkType)
            {
                // Resource keys do not always match the enum member names. ProjectInformation uses
                // ProjectInfo, UnusedElements uses Unused, ViewsNotOnSheets uses ViewNotOnSheets,
                // ViewsWithHiddenElements uses ViewsHiddenElements, SharedParametersFile uses
                // SharedParameters, and TenLargestFamilies uses LargestFamilies, so search by key
                // when editing the text.
                case CheckVM.CheckTypes.AreaSpaceSchemes:
                    return MCResources.CheckDescription_AreaSpaceSchemes;
                case CheckVM.CheckTypes.Custom:
                    return MCResources.CheckDescription_Custom;
                case CheckVM.CheckTypes.DesignOptions:
                    return MCResources.CheckDescription_DesignOptions;
                case CheckVM.CheckTypes.FileSize:
                    return MCResources.CheckDescription_FileSize;
                case CheckVM.CheckTypes.LineStyles:
                    return MCResources.CheckDescription_LineStyles;
                case CheckVM.CheckTypes.ObjectStyles:
                    return MCResources.CheckDescription_ObjectStyles;
                case CheckVM.CheckTypes.ProjectInformation:
                    return MCResources.CheckDescription_ProjectInfo;
                case CheckVM.CheckTypes.RasterImages:
                    return MCResources.CheckDescription_RasterImages;
                case CheckVM.CheckTypes.UnusedElements:
                    return MCResources.CheckDescription_Unused;
                case CheckVM.CheckTypes.ViewsNotOnSheets:
                    return MCResources.CheckDescription_ViewNotOnSheets;
                case CheckVM.CheckTypes.ViewsWithHiddenElements:
                    return MCResources.CheckDescription_ViewsHiddenElements;
                case CheckVM.CheckTypes.VolumeComputations:
                    return MCResources.CheckDescription_VolumeComputations;
                case CheckVM.CheckTypes.WarningCount:
                    return MCResources.CheckDescription_WarningCount;
                case CheckVM.CheckTypes.WorksetPlacement:
                    return MCResources.CheckDescription_WorksetPlacement;
                case CheckVM.CheckTypes.Worksets:
                    return MCResources.CheckDescription_Worksets;
                case CheckVM.CheckTypes.FileName:
                    return MCResources.CheckDescription_FileName;
                case CheckVM.CheckTypes.LinkedCad:
                    return MCResources.CheckDescription_LinkedCad;
                case CheckVM.CheckTypes.PinnedLinks:
                    return MCResources.CheckDescription_PinnedLinks;
                case CheckVM.CheckTypes.LinkMethod:
                    return MCResources.CheckDescription_LinkMethod;
                case CheckVM.CheckTypes.BrowserOrganization:
                    return MCResources.CheckDescription_BrowserOrganization;
                case CheckVM.CheckTypes.PhaseElements:
                    return MCResources.CheckDescription_PhaseElements;
                case CheckVM.CheckTypes.Keynotes:
                    return MCResources.CheckDescription_Keynotes;
                case CheckVM.CheckTypes.Legends:
                    return MCResources.CheckDescription_Legends;
                case CheckVM.CheckTypes.RevitVersion:
                    return MCResources.CheckDescription_RevitVersion;
                case CheckVM.CheckTypes.SharedParametersFile:
                    return MCResources.CheckDescription_SharedParameters;
                case CheckVM.CheckTypes.ProjectCoordinates:
                    return MCResources.CheckDescription_ProjectCoordinates;
                case CheckVM.CheckTypes.ImportedSkp:
                    return MCResources.CheckDescription_ImportedSkp;
                case CheckVM.CheckTypes.TenLargestFamilies:
                    return MCResources.CheckDescription_LargestFamilies;
                // GetTitle falls back to the same warning text, so an unhandled type shows it as
                // both its title and its description.
                default:
                    return MCResources.Warning_InvalidCheckType;
            }
        }

        /// <summary>
        /// Maps a check type to its localized title, in parallel with GetDescription. The cases are
        /// listed in a different order, so compare the two switches by member name rather than by
        /// position.
        /// </summary>
        public static string GetTitle(CheckVM.CheckTypes checkType)
        {
            switch (checkType)
            {
                // Title keys shorten AreaSpaceSchemes to AreaSpace, which its description key does
                // not. ViewsNotOnSheets keeps the enum name here but becomes ViewNotOnSheets in
                // its description key; the other shortened keys are the same as in the
                // descriptions.
                case CheckVM.CheckTypes.Custom:
                    return MCResources.CheckTitle_Custom;
                case CheckVM.CheckTypes.FileSize:
                    return MCResources.CheckTitle_FileSize;
                case CheckVM.CheckTypes.UnusedElements:
                    return MCResources.CheckTitle_Unused;
                case CheckVM.CheckTypes.AreaSpaceSchemes:
                    return MCResources.CheckTitle_AreaSpace;
                case CheckVM.CheckTypes.VolumeComputations:
                    return MCResources.CheckTitle_VolumeComputations;
                case CheckVM.CheckTypes.LineStyles:
                    return MCResources.CheckTitle_LineStyles;
                case CheckVM.CheckTypes.ObjectStyles:
                    return MCResources.CheckTitle_ObjectStyles;
                case CheckVM.CheckTypes.ProjectInformation:
                    return MCResources.CheckTitle_ProjectInfo;
                case CheckVM.CheckTypes.WarningCount:
                    return MCResources.CheckTitle_WarningCount;
                case CheckVM.CheckTypes.DesignOptions:
                    return MCResources.CheckTitle_DesignOptions;
                case CheckVM.CheckTypes.RasterImages:
                    return MCResources.CheckTitle_RasterImages;
                case CheckVM.CheckTypes.ViewsNotOnSheets:
                    return MCResources.CheckTitle_ViewsNotOnSheets;
                case CheckVM.CheckTypes.ViewsWithHiddenElements:
                    return MCResources.CheckTitle_ViewsHiddenElements;
                case CheckVM.CheckTypes.Worksets:
                    return MCResources.CheckTitle_Worksets;
                case CheckVM.CheckTypes.WorksetPlacement:
                    return MCResources.CheckTitle_WorksetPlacement;
                case CheckVM.CheckTypes.FileName:
                    return MCResources.CheckTitle_FileName;
                case CheckVM.CheckTypes.LinkedCad:
                    return MCResources.CheckTitle_LinkedCad;
                case CheckVM.CheckTypes.PinnedLinks:
                    return MCResources.CheckTitle_PinnedLinks;
                case CheckVM.CheckTypes.LinkMethod:
                    return MCResources.CheckTitle_LinkMethod;
                case CheckVM.CheckTypes.BrowserOrganization:
                    return MCResources.CheckTitle_BrowserOrganization;
                case CheckVM.CheckTypes.PhaseElements:
                    return MCResources.CheckTitle_PhaseElements;
                case CheckVM.CheckTypes.Keynotes:
                    return MCResources.CheckTitle_Keynotes;
                case CheckVM.CheckTypes.Legends:
                    return MCResources.CheckTitle_Legends;
                case CheckVM.CheckTypes.RevitVersion:
                    return MCResources.CheckTitle_RevitVersion;
                case CheckVM.CheckTypes.SharedParametersFile:
                    return MCResources.CheckTitle_SharedParameters;
                case CheckVM.CheckTypes.ProjectCoordinates:
                    return MCResources.CheckTitle_ProjectCoordinates;
                case CheckVM.CheckTypes.ImportedSkp:
                    return MCResources.CheckTitle_ImportedSkp;
                case CheckVM.CheckTypes.TenLargestFamilies:
                    return MCResources.CheckTitle_LargestFamilies;
                default:
                    return MCResources.Warning_InvalidCheckType;
            }
        }
    }
}
