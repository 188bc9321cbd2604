using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Interop;
using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Contacts;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Settings;
using static DORRENO.COBie.Core.Enums;

namespace DORRENO.COBie.Revit.Shell
{
    /// <summary>
    /// Reads a settings file chosen in Wnd_Open and applies the parts chosen in Dlg_ImportOptions to the project's COBie data.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdImportSettings : IExternalCommand
    {
        /// <summary>
        /// Validates the document, lets the user pick a settings file, offers the parts it holds,
        /// then applies the chosen ones. Both dialogs cancelling leave the project unchanged.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document revDoc = commandData.Application.ActiveUIDocument.Document;
            if (!SharedRevit.ValidateDocument(revDoc))
            {
                return Result.Failed;
            }

            // Runs before the map is read because GetParameterMap and ImportSettings both go
            // through SharedRevit.MyXS.
            SharedRevit.SetXsDocument(revDoc);
            SharedRevit.ParamMap = SharedRevit.GetParameterMap(revDoc, SharedRevit.MyXS);
            Wnd_Open wnd = new Wnd_Open();
            new WindowInteropHelper(wnd).Owner = Process.GetCurrentProcess().MainWindowHandle;
            if (wnd.ShowDialog() != true)
            {
                return Result.Cancelled;
            }

            // xml carries the whole file text so ImportSettings can parse each part again without
            // reopening the file. Null means a warning has already been shown.
            ImportVM options = GetImportOptions(wnd.MyVm.SelectedDb.FilePath, out string xml);
            if (options == null)
            {
                return Result.Failed;
            }

            Dlg_ImportOptions dlg = new Dlg_ImportOptions(options);
            new WindowInteropHelper(dlg).Owner = Process.GetCurrentProcess().MainWindowHandle;
            if (dlg.ShowDialog() != true)
            {
                return Result.Cancelled;
            }

            ImportSettings(revDoc, xml, options);
            return Result.Succeeded;
        }

        /// <summary>
        /// Reads the settings file; the options offer the parts it holds. Null when it is not a COBie settings file.
        /// </summary>
        internal static ImportVM GetImportOptions(string filePath, out string xml)
        {
            // xml stays null on every path that returns null.
            xml = null;
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(filePath);
                // Each part is found by element name anywhere in the file, and any one of the
                // three is enough to accept it.
                bool contacts = xDoc.GetElementsByTagName("ContactList").Count > 0;
                bool settings = xDoc.GetElementsByTagName("COBieSettings").Count > 0;
                bool mapping = xDoc.GetElementsByTagName("ParameterMap").Count > 0;
                if (contacts || settings || mapping)
                {
                    xml = xDoc.OuterXml;
                    // Every part found starts out selected, and the options dialog can clear them.
                    return new ImportVM { HasContacts = contacts, ImportContacts = contacts, HasSettings = settings, ImportSettings = settings, HasParameterMap = mapping, ImportMapping = mapping };
                }
            }
            catch (Exception e)
            {
                // A file that cannot be loaded gets the same warning as a file holding none of the
                // three parts.
                SharedData.Log.AddLine("Exception reading settings file:\r\n" + e, "SD", true);
            }

            AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_InvalidFileTitle, CobieResources.Warning_FileReadFailed + "\r\n\r\n" + filePath,
                AutodeskMessagebox.AutodeskMessageboxImages.Warning, null, AutodeskMessagebox.AutodeskMessageboxResults.Cancel, AutodeskMessagebox.AutodeskMessageboxResults.Cancel);
            return null;
        }

        /// <summary>
        /// Applies the chosen parts of the settings file to the document's COBie data and stores it.
        /// </summary>
        internal static void ImportSettings(Document revDoc, string xml, ImportVM options)
        {
            if (options.ImportContacts)
            {
                ContactDialogVM imported = SharedRevit.GetContactDialogVMFromXml(xml);
                // A contact load error ends the whole import before the map or settings are
                // touched and before SaveData, so nothing is stored.
                if (imported.LoadError != null)
                {
                    AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_ImportFailedTitle, CobieResources.Warning_FileReadFailed + "\r\n\r\n" + imported.LoadError.Message,
                        AutodeskMessagebox.AutodeskMessageboxImages.Warning, null, AutodeskMessagebox.AutodeskMessageboxResults.Cancel, AutodeskMessagebox.AutodeskMessageboxResults.Cancel);
                    return;
                }

                ContactDialogVM contacts = imported;
                // Replace keeps only the file's contacts. The other modes merge them into the
                // stored list, or into an empty one when nothing is stored.
                if (options.ContactImportMode != ImportMode.Replace)
                {
                    // a contact is known by its email, as ContactDialogVM.ValidateContacts does
                    contacts = SharedRevit.MyXS.GetContactVM(SharedRevit.ParamMap) ?? new ContactDialogVM();
                    foreach (Contact contact in imported.Contacts)
                    {
                        // Only the first stored contact with the same email is matched. In
                        // add-only mode it stays and the imported one is dropped.
                        Contact existing = contacts.Contacts.FirstOrDefault(x => x.EmailText == contact.EmailText);
                        if (existing == null)
                        {
                            contacts.Contacts.Add(contact);
                        }
                        else if (options.ContactImportMode == ImportMode.AddOverwrite)
                        {
                            // Overwriting in place keeps the contact's position in the list.
                            contacts.Contacts[contacts.Contacts.IndexOf(existing)] = contact;
                        }
                    }
                }

                SharedRevit.MyXS.SetContactVM(contacts);
            }

            // the map first: GetSettingVM lists the settings' attributes by the map's categories
            if (options.ImportMapping)
            {
                // The new map is built from the file against the project's current category
                // values, and it replaces the shared map before the settings are read.
                SharedRevit.ParamMap = SharedRevit.GetParameterMap(xml, SharedRevit.MyXS.GetCategoryValues());
            }

            if (options.ImportSettings)
            {
                SharedRevit.SetSettingsFromXml(revDoc, SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap), xml);
            }

            // Saved once after all chosen parts, and even when none was chosen.
            SharedRevit.SaveData();
        }
    }
}
