using System.Diagnostics;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.COBie.Core.Contacts;

namespace DORRENO.COBie.Revit.Shell
{
    /// <summary>
    /// Edits the COBie contacts of the project in Wnd_Contacts; its Save stores them in the document.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdContacts : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document revDoc = commandData.Application.ActiveUIDocument.Document;
            if (!SharedRevit.ValidateDocument(revDoc))
            {
                return Result.Failed;
            }

            // Storage and the parameter map are set first because GetContactVM reads both.
            SharedRevit.SetXsDocument(revDoc);
            SharedRevit.ParamMap = SharedRevit.GetParameterMap(revDoc, SharedRevit.MyXS);
            ContactDialogVM vm = GetContactVM(commandData.Application);
            if (vm == null)
            {
                return Result.Failed; // the stored contacts could not be read, GetContactVM said so
            }

            Wnd_Contacts wnd = new Wnd_Contacts(vm);
            // The owner is the Revit main window, so the dialog stays in front of it.
            new WindowInteropHelper(wnd).Owner = Process.GetCurrentProcess().MainWindowHandle;
            wnd.ShowDialog();
            return Result.Succeeded;
        }

        /// <summary>
        /// A copy of the document's contacts, saved through SharedRevit.SaveContacts and classified through the Classification Manager.
        /// </summary>
        internal static ContactDialogVM GetContactVM(UIApplication app)
        {
            // The dialog edits a clone. Nothing reaches the document unless the dialog raises
            // SaveContacts. If storage returns no contacts, the result is null.
            ContactDialogVM vm = SharedRevit.MyXS.GetContactVM(SharedRevit.ParamMap)?.Clone();
            if (vm != null)
            {
                vm.SaveContacts += SharedRevit.SaveContacts;
                // The handler captures app so that classification can reach the Classification
                // Manager through the running Revit.
                vm.GetContactClassification += (sender, contact) => SharedRevit.GetContactClassification(contact, app);
            }

            return vm;
        }
    }
}
