// Stand-in for the Revit host (not Autodesk's code): the application, attributes, exceptions and events the add-ins use.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit
{
    public class AddInId
    {
        private readonly Guid guid;

        public AddInId(Guid guid)
        {
            this.guid = guid;
        }

        public Guid GetGUID() => guid;
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message)
        {
        }
    }

    public class ModificationOutsideTransactionException : System.InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message)
        {
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    public enum RegenerationOption { Manual }

    public enum JournalingMode { UsingCommandData, NoCommandData }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
            Option = option;
        }

        public RegenerationOption Option { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode)
        {
            Mode = mode;
        }

        public JournalingMode Mode { get; }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        internal void RaiseOpened(object sender, Document doc) => DocumentOpened?.Invoke(sender, new DocumentOpenedEventArgs(doc));

        internal void RaiseClosing(object sender, Document doc) => DocumentClosing?.Invoke(sender, new DocumentClosingEventArgs(doc));

        /// <summary>
        /// The closed event carries nothing here, whereas Revit's DocumentClosedEventArgs gives the
        /// id of the closed document.
        /// </summary>
        internal void RaiseClosed(object sender, Document doc) => DocumentClosed?.Invoke(sender, new DocumentClosedEventArgs());

        // Stand-in: a test raises DocumentCreated for a document it built.
        public void RaiseDocumentCreated(Application sender, Document doc) => DocumentCreated?.Invoke(sender, new DocumentCreatedEventArgs(doc));
    }

    public class Application
    {
        internal readonly ControlledApplication Controlled = new ControlledApplication();
        internal readonly Dictionary<string, Document> Files = new Dictionary<string, Document>(StringComparer.OrdinalIgnoreCase);
        internal UI.UIDocument ActiveUIDocument;

        public Creation.Application Create { get; } = new Creation.Application();

        public DocumentSet Documents { get; } = new DocumentSet();

        public AddInId ActiveAddInId { get; set; } = new AddInId(Guid.NewGuid());

        /// <summary>
        /// Revit reports the running version through a read-only property. Here it is a fixed value
        /// that a test may overwrite.
        /// </summary>
        public string VersionNumber { get; set; } = "2024";

        public string VersionName { get; set; } = "Autodesk Revit 2024";

        public string VersionBuild { get; set; } = "20240101_1515(x64)";

        public string SharedParametersFilename { get; set; } = string.Empty;

        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;

        internal void RaiseFailuresProcessing(FailuresProcessingEventArgs args) => FailuresProcessing?.Invoke(this, args);

        // Reads (and from then on writes) the shared parameter file named by SharedParametersFilename; null when it does not exist.
        public DefinitionFile OpenSharedParameterFile()
        {
            return string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)
                ? null
                : new DefinitionFile(SharedParametersFilename);
        }

        // Opens the stand-in document created (or saved) under that path; there is no file format of its own.
        public Document OpenDocumentFile(string fileName)
        {
            if (fileName == null || !Files.TryGetValue(fileName, out Document doc))
            {
                throw new FileNotFoundException("No document was created under this path.", fileName);
            }

            if (!Documents.Contains(doc))
            {
                doc.IsValidObject = true;
                Documents.Insert(doc);
                Controlled.RaiseOpened(this, doc);
            }

            return doc;
        }

        internal void Close(Document doc)
        {
            Controlled.RaiseClosing(this, doc);
            Documents.Erase(doc);
            doc.IsValidObject = false;
            Controlled.RaiseClosed(this, doc);
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);

        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
    }

    public class Document
    {
        private readonly DB.Document doc;

        internal Document(DB.Document doc)
        {
            this.doc = doc;
        }

        public Floor NewFloor(CurveArray profile, FloorType floorType, Level level, bool structural)
        {
            if (profile == null || profile.Size == 0 || floorType == null || level == null)
            {
                throw new ArgumentException("A floor needs a profile, a floor type and a level.");
            }

            Floor floor = new Floor { Name = floorType.Name, TypeId = floorType.Id, LevelId = level.Id, Profile = profile };
            floor.AddParameter("Height Offset From Level", 0d, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, ParameterType.Length);
            floor.AddParameter("Structural", structural ? 1 : 0, BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL, ParameterType.YesNo);
            return doc.Add(floor, BuiltInCategory.OST_Floors);
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        internal DocumentOpenedEventArgs(Document doc)
        {
            Document = doc;
        }

        public Document Document { get; }
    }

    public class DocumentCreatedEventArgs : EventArgs
    {
        internal DocumentCreatedEventArgs(Document doc)
        {
            Document = doc;
        }

        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        internal DocumentClosingEventArgs(Document doc)
        {
            Document = doc;
        }

        public Document Document { get; }
    }

    public class DocumentClosedEventArgs : EventArgs
    {
    }

    public class FailuresProcessingEventArgs : EventArgs
    {
        private readonly FailuresAccessor accessor;
        private FailureProcessingResult result = FailureProcessingResult.Continue;

        internal FailuresProcessingEventArgs(FailuresAccessor accessor)
        {
            this.accessor = accessor;
        }

        public FailuresAccessor GetFailuresAccessor() => accessor;

        public void SetProcessingResult(FailureProcessingResult processingResult) => result = processingResult;

        public FailureProcessingResult GetProcessingResult() => result;
    }
}
