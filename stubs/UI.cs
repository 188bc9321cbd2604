// Stand-in for the Revit host (not Autodesk's code): the RevitAPIUI part (commands, ribbon, UI documents, events, dialogs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);

        string GetName();
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication
    {
        internal static UIApplication Last;

        public UIApplication(Application application)
        {
            Application = application;
            Last = this;
        }

        public Application Application { get; }

        // Stand-in setter: the active document of the session (shared by every UIApplication of the application).
        public UIDocument ActiveUIDocument
        {
            get => Application.ActiveUIDocument;
            set => Application.ActiveUIDocument = value;
        }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        // The selection and the active view belong to the document, whichever UIDocument reads them.
        public Selection.Selection Selection => new Selection.Selection(Document);

        public View ActiveView
        {
            get => Document.ActiveView;
            set => Document.ActiveView = value;
        }

        /// <summary>
        /// The body is empty, so nothing is zoomed to or shown in this stub, unlike Revit, which
        /// brings the given elements into view.
        /// </summary>
        public void ShowElements(ICollection<ElementId> elementIds)
        {
        }

        /// <summary>
        /// The body is empty, so nothing is shown in this stub, unlike Revit, which brings the
        /// element into view.
        /// </summary>
        public void ShowElements(ElementId elementId)
        {
        }
    }

    // Records the ribbon that OnStartup creates: RibbonTabs, and the panels of a tab with GetRibbonPanels(tabName).
    public class UIControlledApplication
    {
        private readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        // Stand-in: the controlled application of a session (a new application when none is given).
        public UIControlledApplication(Application application = null)
        {
            Application = application ?? new Application();
        }

        internal Application Application { get; }

        public ApplicationServices.ControlledApplication ControlledApplication => Application.Controlled;

        public List<string> RibbonTabs { get; } = new List<string>();

        public event EventHandler<IdlingEventArgs> Idling;

        // Stand-in: Revit is idle (the handlers get the UIApplication as sender).
        public void RaiseIdling() => Idling?.Invoke(new UIApplication(Application), new IdlingEventArgs());

        public void CreateRibbonTab(string tabName)
        {
            if (RibbonTabs.Contains(tabName))
            {
                throw new ArgumentException("A tab with this name already exists.");
            }

            RibbonTabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel("Add-Ins", panelName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (tabName != "Add-Ins" && !RibbonTabs.Contains(tabName) || panels.Any(x => x.Tab == tabName && x.Name == panelName))
            {
                throw new ArgumentException("The tab does not exist or already has a panel with this name.");
            }

            RibbonPanel panel = new RibbonPanel(tabName, panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => panels.Where(x => x.Tab == tabName).ToList();
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string tab, string name)
        {
            Tab = tab;
            Name = name;
        }

        public string Tab { get; }

        public string Name { get; }

        public IList<RibbonItem> GetItems() => items.ToList();

        public RibbonItem AddItem(RibbonItemData item)
        {
            if (items.Any(x => x.Name == item.Name))
            {
                throw new ArgumentException("The panel already has an item with this name.");
            }

            RibbonItem added = item is PushButtonData b ? new PushButton(b) : new RibbonItem(item);
            items.Add(added);
            return added;
        }

        /// <summary>
        /// The two items are added to the panel one after the other, as AddItem would add them, so
        /// this stub does not stack them in one column as Revit does.
        /// </summary>
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) => new List<RibbonItem> { AddItem(item1), AddItem(item2) };

        /// <summary>
        /// The body is empty, so this stub adds no separator to the panel, unlike Revit.
        /// </summary>
        public void AddSeparator()
        {
        }
    }

    public abstract class RibbonItemData
    {
        private ContextualHelp help;

        protected RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Text { get; set; }

        public string ToolTip { get; set; }

        public void SetContextualHelp(ContextualHelp contextualHelp) => help = contextualHelp;

        public ContextualHelp GetContextualHelp() => help;
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name)
        {
            Text = text;
        }

        public ImageSource Image { get; set; }

        public ImageSource LargeImage { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }

        public string ClassName { get; set; }

        public string AvailabilityClassName { get; set; }
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            ItemText = data.Text;
            ToolTip = data.ToolTip;
            Help = data.GetContextualHelp();
        }

        public string Name { get; }

        public string ItemText { get; set; }

        public string ToolTip { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        internal ContextualHelp Help { get; }

        public ContextualHelp GetContextualHelp() => Help;
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
            Image = data.Image;
            LargeImage = data.LargeImage;
        }

        public string AssemblyName { get; }

        public string ClassName { get; }

        public string AvailabilityClassName { get; set; }

        public ImageSource Image { get; set; }

        public ImageSource LargeImage { get; set; }
    }

    public enum ContextualHelpType { None, Url, ChmFile, ContextId }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            HelpType = helpType;
            HelpPath = helpPath;
        }

        public ContextualHelpType HelpType { get; }

        public string HelpPath { get; }
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    public class ExternalEvent
    {
        private readonly IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler)
        {
            this.handler = handler;
        }

        // Stand-in: the session the handler runs in; by default the UIApplication made last.
        public UIApplication Application { get; set; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        // Runs the handler's Execute at once (Revit would run it at its next idle time).
        public ExternalEventRequest Raise()
        {
            handler.Execute(Application ?? UIApplication.Last);
            return ExternalEventRequest.Accepted;
        }
    }

    public enum TaskDialogResult { None, Close }

    public class TaskDialog
    {
        // Stand-in record: every dialog that TaskDialog.Show was asked to show, oldest first.
        public static List<TaskDialog> Shown { get; } = new List<TaskDialog>();

        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public string MainInstruction { get; set; }

        /// <summary>
        /// No dialog appears in this stub: the title and instruction are recorded in Shown and
        /// Close comes back at once, whereas Revit shows a modal dialog and returns the user's
        /// choice.
        /// </summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            lock (Shown)
            {
                Shown.Add(new TaskDialog(title) { MainInstruction = mainInstruction });
            }

            return TaskDialogResult.Close;
        }
    }

    public class PreviewControl : System.Windows.Controls.UserControl
    {
        public PreviewControl(Document document, ElementId viewId)
        {
            Document = document;
            ViewId = viewId;
        }

        public Document Document { get; }

        public ElementId ViewId { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private readonly Document doc;

        internal Selection(Document doc)
        {
            this.doc = doc;
        }

        public ICollection<ElementId> GetElementIds() => doc.SelectedIds.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => doc.SelectedIds = elementIds.ToList();
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
    }
}
