// Stand-in for the Revit host (not Autodesk's code): the document, its ids, categories, sets and transactions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;
using ArgumentException = Autodesk.Revit.Exceptions.ArgumentException;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public ElementId(BuiltInParameter parameterId) : this((int)parameterId)
        {
        }

        public ElementId(BuiltInCategory categoryId) : this((int)categoryId)
        {
        }

        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public int IntegerValue { get; }

        public static bool operator ==(ElementId a, ElementId b) => a?.IntegerValue == b?.IntegerValue;

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);

        public override bool Equals(object obj) => obj is ElementId id && id.IntegerValue == IntegerValue;

        public override int GetHashCode() => IntegerValue;

        public override string ToString() => IntegerValue.ToString();
    }

    public class Document
    {
        private readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        private readonly string title;
        private readonly Units units = new Units();
        private int nextId = 100000;
        internal readonly List<Action> Undo = new List<Action>();
        internal readonly List<FailureMessage> Pending = new List<FailureMessage>();
        internal readonly List<FailureMessage> Warnings = new List<FailureMessage>();
        internal Transaction OpenTransaction;
        internal int OpenSubTransactions;
        internal int OpenGroups;
        internal List<ElementId> SelectedIds = new List<ElementId>();
        internal View ActiveView;
        private ProjectLocation activeProjectLocation;

        // Stand-in: a new open document of the application (a new application when none is given), registered under
        // its path so that Application.OpenDocumentFile finds it again after Close. A project document holds its
        // ProjectInformation; a family document its OwnerFamily, FamilyManager and one current type.
        public Document(string pathName = "", Application application = null, bool isFamilyDocument = false, string title = null)
        {
            Application = application ?? new Application();
            PathName = pathName ?? string.Empty;
            IsFamilyDocument = isFamilyDocument;
            this.title = title ?? (PathName.Length > 0 ? Path.GetFileNameWithoutExtension(PathName) : isFamilyDocument ? "Family1" : "Project1");
            Settings = new Settings(this);
            Create = new Creation.Document(this);
            ParameterBindings = new BindingMap(this);
            if (isFamilyDocument)
            {
                OwnerFamily = AddElement(new Family { Name = Title });
                FamilyManager = new FamilyManager(this);
            }
            else
            {
                ProjectInformation = AddElement(new ProjectInfo { Name = "Project Name" }, BuiltInCategory.OST_ProjectInformation);
            }

            Application.Documents.Insert(this);
            if (PathName.Length > 0)
            {
                Application.Files[PathName] = this;
            }
        }

        public Application Application { get; }

        public Creation.Document Create { get; }

        public Settings Settings { get; }

        public BindingMap ParameterBindings { get; }

        public FamilyManager FamilyManager { get; }

        public Family OwnerFamily { get; }

        public ProjectInfo ProjectInformation { get; }

        public bool IsFamilyDocument { get; }

        public string PathName { get; private set; }

        public string Title => PathName.Length > 0 ? Path.GetFileNameWithoutExtension(PathName) : title;

        public bool IsValidObject { get; internal set; } = true;

        public bool IsModifiable => OpenTransaction != null;

        // Stand-in: set by a test for a document that is loaded as a link.
        public bool IsLinked { get; set; }

        public Guid WorksharingCentralGUID { get; set; } = Guid.Empty;

        // Stand-in: the user worksets (FilteredWorksetCollector reads them).
        public List<Workset> Worksets { get; } = new List<Workset>();

        /// <summary>
        /// Revit's IsWorkshared means worksharing is enabled. Here a document counts as workshared
        /// exactly when a test has added at least one workset, so an empty list makes the workset
        /// checks return at once.
        /// </summary>
        public bool IsWorkshared => Worksets.Count > 0;

        // Stand-in: the internal location until a test sets another.
        public ProjectLocation ActiveProjectLocation
        {
            get => activeProjectLocation ?? (activeProjectLocation = AddElement(new ProjectLocation { Name = "Internal" }));
            set => activeProjectLocation = value;
        }

        internal IEnumerable<Element> AllElements => elements.Values;

        // Stand-in: adds a built element (no transaction needed) and gives it its id, document and category.
        public T AddElement<T>(T element, BuiltInCategory category = BuiltInCategory.INVALID) where T : Element
        {
            if (category != BuiltInCategory.INVALID || element.Category == null)
            {
                element.Category = Settings.Categories.get_Item(category == BuiltInCategory.INVALID ? element.DefaultCategory : category);
            }
            else
            {
                element.Category = Settings.Categories.get_Item((BuiltInCategory)element.Category.Id.IntegerValue) ?? element.Category;
            }

            element.Document = this;
            element.Id = new ElementId(nextId++);
            element.UniqueId = Guid.NewGuid().ToString("D") + "-" + element.Id.IntegerValue.ToString("x8");
            elements[element.Id.IntegerValue] = element;
            return element;
        }

        // An element made by an API call (inside a transaction).
        internal T Add<T>(T element, BuiltInCategory category = BuiltInCategory.INVALID) where T : Element
        {
            Change(() => Remove(element));
            return AddElement(element, category);
        }

        internal void Remove(Element element) => elements.Remove(element.Id.IntegerValue);

        internal void Change(Action undo)
        {
            if (OpenTransaction == null)
            {
                throw new ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
            }

            Undo.Add(undo);
        }

        // Sets a value of the document (with its undo) in an open transaction.
        internal void Track<T>(T old, T value, Action<T> assign)
        {
            Change(() => assign(old));
            assign(value);
        }

        internal void UndoTo(int mark)
        {
            for (int i = Undo.Count - 1; i >= mark; i--)
            {
                Undo[i]();
            }

            Undo.RemoveRange(mark, Undo.Count - mark);
        }

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id.IntegerValue, out Element e) ? e : null;

        public Element GetElement(string uniqueId) => elements.Values.FirstOrDefault(x => x.UniqueId == uniqueId);

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            // Revit also deletes dependent elements and returns all of their ids. This stub
            // removes only the given element and returns just its id.
            Element e = GetElement(elementId) ?? throw new ArgumentException("The element does not exist in the document.");
            Change(() => elements[e.Id.IntegerValue] = e);
            Remove(e);
            return new List<ElementId> { elementId };
        }

        // The document's own units: a test may set their format options (the project units) on them.
        public Units GetUnits() => units;

        public IList<FailureMessage> GetWarnings() => Warnings.ToList();

        /// <summary>
        /// Revit's PostFailure returns a FailureMessageKey for the posted message. This stub
        /// returns nothing.
        /// </summary>
        public void PostFailure(FailureMessage message)
        {
            Change(() => Pending.Remove(message));
            Pending.Add(message);
        }

        /// <summary>
        /// Nothing is recomputed here. The only effect is the open-transaction check.
        /// </summary>
        public void Regenerate()
        {
            if (OpenTransaction == null)
            {
                throw new ModificationOutsideTransactionException("Regeneration needs an open transaction.");
            }
        }

        public void EraseSchemaAndAllEntities(Schema schema)
        {
            foreach (Element e in elements.Values.Where(x => x.Entities.ContainsKey(schema.GUID)).ToList())
            {
                e.Track(e.Entities, e.Entities.Where(x => x.Key != schema.GUID).ToDictionary(x => x.Key, x => x.Value), x => e.Entities = x);
            }

            Change(() => Schema.Registry[schema.GUID] = schema);
            Schema.Registry.TryRemove(schema.GUID, out _);
        }

        public Document EditFamily(Family family)
        {
            if (IsModifiable)
            {
                throw new InvalidOperationException("A family cannot be edited while a transaction is open.");
            }

            if (!family.IsEditable)
            {
                throw new ArgumentException("The family is not editable.");
            }

            return family.FamilyDocument ?? (family.FamilyDocument = new Document(string.Empty, Application, true, family.Name));
        }

        // Writes a plain list of the elements (the stand-in has no file format of its own).
        public void SaveAs(ModelPath path, SaveAsOptions options)
        {
            string file = path.UserVisiblePath;
            if (File.Exists(file) && !(options?.OverwriteExistingFile ?? false))
            {
                throw new InvalidOperationException("The file already exists.");
            }

            File.WriteAllLines(file, elements.Values.Select(x => x.Id + "\t" + x.GetType().FullName + "\t" + x.Name));
            PathName = file;
            Application.Files[file] = this;
        }

        /// <summary>
        /// saveModified is ignored and true is always returned, whereas Revit saves the document
        /// before closing when the argument is true.
        /// </summary>
        public bool Close(bool saveModified)
        {
            if (IsModifiable || OpenGroups > 0)
            {
                throw new InvalidOperationException("The document has an open transaction.");
            }

            Application.Close(this);
            return true;
        }
    }

    public class ModelPath
    {
        internal ModelPath(string path)
        {
            UserVisiblePath = path;
        }

        internal string UserVisiblePath { get; }
    }

    public static class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string path) => new ModelPath(path);
    }

    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    public class Settings
    {
        internal Settings(Document doc)
        {
            Categories = new Categories(doc);
        }

        public Categories Categories { get; }
    }

    public class Categories : IEnumerable<Category>
    {
        // Names that read differently from their BuiltInCategory, and subcategories with their parent.
        private static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_MEPSpaces, "Spaces" }, { BuiltInCategory.OST_HVAC_Zones, "HVAC Zones" }, { BuiltInCategory.OST_DuctCurves, "Ducts" },
            { BuiltInCategory.OST_PipeCurves, "Pipes" }, { BuiltInCategory.OST_FlexDuctCurves, "Flex Ducts" }, { BuiltInCategory.OST_FlexPipeCurves, "Flex Pipes" },
            { BuiltInCategory.OST_PlaceHolderDucts, "Duct Placeholders" }, { BuiltInCategory.OST_PlaceHolderPipes, "Pipe Placeholders" },
            { BuiltInCategory.OST_DuctTerminal, "Air Terminals" }, { BuiltInCategory.OST_SpecialityEquipment, "Specialty Equipment" },
            { BuiltInCategory.OST_GenericModel, "Generic Models" }, { BuiltInCategory.OST_CurtainWallPanels, "Curtain Panels" },
            { BuiltInCategory.OST_StairsRailing, "Railings" }, { BuiltInCategory.OST_StructuralFoundation, "Structural Foundations" },
            { BuiltInCategory.OST_IOSModelGroups, "Model Groups" }, { BuiltInCategory.OST_RvtLinks, "RVT Links" },
            { BuiltInCategory.OST_PathRein, "Path Reinforcement" }, { BuiltInCategory.OST_AreaRein, "Area Reinforcement" },
            { BuiltInCategory.OST_CurtaSystem, "Curtain Systems" }, { BuiltInCategory.OST_StructConnections, "Structural Connections" },
        };

        private static readonly Dictionary<BuiltInCategory, BuiltInCategory> Parents = new Dictionary<BuiltInCategory, BuiltInCategory>
        {
            { BuiltInCategory.OST_StairsRuns, BuiltInCategory.OST_Stairs }, { BuiltInCategory.OST_StairsLandings, BuiltInCategory.OST_Stairs },
            { BuiltInCategory.OST_StairsSupports, BuiltInCategory.OST_Stairs }, { BuiltInCategory.OST_RailingHandRail, BuiltInCategory.OST_StairsRailing },
            { BuiltInCategory.OST_RailingTopRail, BuiltInCategory.OST_StairsRailing }, { BuiltInCategory.OST_RailingSupport, BuiltInCategory.OST_StairsRailing },
            { BuiltInCategory.OST_RailingTermination, BuiltInCategory.OST_StairsRailing }, { BuiltInCategory.OST_RoofSoffit, BuiltInCategory.OST_Roofs },
            { BuiltInCategory.OST_Fascia, BuiltInCategory.OST_Roofs }, { BuiltInCategory.OST_Gutter, BuiltInCategory.OST_Roofs },
        };

        private readonly Dictionary<int, Category> all = new Dictionary<int, Category>();

        internal Categories(Document doc)
        {
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
            {
                if (bic != BuiltInCategory.INVALID)
                {
                    // Names not listed above come from the enum identifier. For example,
                    // OST_ElectricalEquipment becomes "Electrical Equipment", so any Revit name
                    // that reads otherwise will not match unless it is added to Names.
                    string name = Names.TryGetValue(bic, out string n) ? n : Regex.Replace(bic.ToString().Substring(4).Replace("_", " "), "(?<=[a-z])(?=[A-Z])", " ");
                    all[(int)bic] = new Category(new ElementId(bic), name);
                }
            }

            foreach (KeyValuePair<BuiltInCategory, BuiltInCategory> p in Parents)
            {
                all[(int)p.Key].Parent = all[(int)p.Value];
                all[(int)p.Value].SubCategories.Add(all[(int)p.Key]);
                all[(int)p.Key].AllowsBoundParameters = false;
            }
        }

        public int Size => this.Count();

        public Category get_Item(BuiltInCategory categoryId) => all.TryGetValue((int)categoryId, out Category c) ? c : null;

        public Category get_Item(string name) => this.FirstOrDefault(x => x.Name == name);

        [IndexerName("ItemByCategory")]
        public Category this[BuiltInCategory categoryId] => get_Item(categoryId);

        [IndexerName("ItemByCategory")]
        public Category this[string name] => get_Item(name);

        public IEnumerator<Category> GetEnumerator() => all.Values.Where(x => x.Parent == null).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Category
    {
        internal Category(ElementId id, string name)
        {
            Id = id;
            Name = name;
        }

        public ElementId Id { get; }

        public string Name { get; }

        public Category Parent { get; internal set; }

        public List<Category> SubCategories { get; } = new List<Category>();

        public bool AllowsBoundParameters { get; set; } = true;
    }

    // Stand-in base of the Revit sets (ElementSet, CategorySet, ...).
    public class APIObjectSet<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();

        public int Size => Items.Count;

        public bool IsEmpty => Items.Count == 0;

        public virtual bool Contains(T item) => Items.Contains(item);

        public bool Insert(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (Contains(item))
            {
                return false;
            }

            Items.Add(item);
            return true;
        }

        public int Erase(T item) => Items.Remove(item) ? 1 : 0;

        public void Clear() => Items.Clear();

        public IEnumerator<T> GetEnumerator() => Items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ElementSet : APIObjectSet<Element>
    {
    }

    public class CategorySet : APIObjectSet<Category>
    {
        public override bool Contains(Category item) => item != null && Items.Any(x => x.Id == item.Id);
    }

    public class DocumentSet : APIObjectSet<Document>
    {
    }

    public class ParameterSet : APIObjectSet<Parameter>
    {
    }

    public class FamilyTypeSet : APIObjectSet<FamilyType>
    {
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    public class Transaction : IDisposable
    {
        private readonly Document doc;
        private int mark;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions options = new FailureHandlingOptions();

        public Transaction(Document document) : this(document, string.Empty)
        {
        }

        public Transaction(Document document, string name)
        {
            doc = document;
            Name = name;
        }

        public string Name { get; set; }

        public TransactionStatus GetStatus() => status;

        public bool HasStarted() => status == TransactionStatus.Started;

        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        public FailureHandlingOptions GetFailureHandlingOptions() => options;

        public void SetFailureHandlingOptions(FailureHandlingOptions failureOptions) => options = failureOptions;

        public TransactionStatus Start()
        {
            if (doc.OpenTransaction != null || status == TransactionStatus.Started)
            {
                throw new InvalidOperationException("Starting a new transaction is not permitted: another transaction is open.");
            }

            doc.OpenTransaction = this;
            mark = doc.Undo.Count;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Start(string name)
        {
            Name = name;
            return Start();
        }

        public TransactionStatus Commit()
        {
            Check();
            if (doc.Pending.Count > 0)
            {
                FailuresAccessor accessor = new FailuresAccessor(doc, doc.Pending, options);
                doc.Pending.Clear();
                // The preprocessor and the FailuresProcessing event each run at most once. Any
                // result other than ProceedWithRollBack commits unless an error remains, whereas
                // Revit repeats processing after ProceedWithCommit and waits for the user on
                // WaitForUserInput.
                FailureProcessingResult result = options.Preprocessor?.PreprocessFailures(accessor) ?? FailureProcessingResult.Continue;
                if (result == FailureProcessingResult.Continue)
                {
                    FailuresProcessingEventArgs args = new FailuresProcessingEventArgs(accessor);
                    doc.Application.RaiseFailuresProcessing(args);
                    result = args.GetProcessingResult();
                }

                if (result == FailureProcessingResult.ProceedWithRollBack || accessor.Messages.Any(x => x.GetSeverity() > FailureSeverity.Warning))
                {
                    return RollBack();
                }

                doc.Warnings.AddRange(accessor.Messages.Select(x => x.Message));
            }

            End();
            if (doc.OpenGroups == 0)
            {
                doc.Undo.Clear();
            }

            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            Check();
            // The ClearAfterRollback option is stored but never consulted. Pending failures are
            // always discarded on rollback, whereas Revit's documented behaviour keeps them to be
            // shown afterwards unless that option is set.
            doc.Pending.Clear();
            doc.UndoTo(mark);
            End();
            return status = TransactionStatus.RolledBack;
        }

        private void Check()
        {
            if (status != TransactionStatus.Started)
            {
                throw new InvalidOperationException("The transaction has not been started.");
            }

            if (doc.OpenSubTransactions > 0)
            {
                throw new InvalidOperationException("A sub-transaction is still open.");
            }
        }

        private void End() => doc.OpenTransaction = null;

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
            {
                doc.OpenSubTransactions = 0;
                RollBack();
            }
        }
    }

    public class SubTransaction : IDisposable
    {
        private readonly Document doc;
        private int mark;
        private TransactionStatus status = TransactionStatus.Uninitialized;

        public SubTransaction(Document document)
        {
            doc = document;
        }

        public TransactionStatus GetStatus() => status;

        public bool HasStarted() => status == TransactionStatus.Started;

        public TransactionStatus Start()
        {
            if (doc.OpenTransaction == null || status == TransactionStatus.Started)
            {
                throw new InvalidOperationException("A sub-transaction can only be started inside an open transaction.");
            }

            doc.OpenSubTransactions++;
            mark = doc.Undo.Count;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            Check();
            doc.OpenSubTransactions--;
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            Check();
            doc.UndoTo(mark);
            doc.OpenSubTransactions--;
            return status = TransactionStatus.RolledBack;
        }

        private void Check()
        {
            if (status != TransactionStatus.Started)
            {
                throw new InvalidOperationException("The sub-transaction has not been started.");
            }
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started && doc.OpenTransaction != null)
            {
                RollBack();
            }
        }
    }

    public class TransactionGroup : IDisposable
    {
        private readonly Document doc;
        private int mark;
        private TransactionStatus status = TransactionStatus.Uninitialized;

        public TransactionGroup(Document document) : this(document, string.Empty)
        {
        }

        public TransactionGroup(Document document, string name)
        {
            doc = document;
            Name = name;
        }

        public string Name { get; set; }

        public TransactionStatus GetStatus() => status;

        public bool HasStarted() => status == TransactionStatus.Started;

        public TransactionStatus Start()
        {
            if (doc.OpenTransaction != null || status == TransactionStatus.Started)
            {
                throw new InvalidOperationException("A transaction group cannot be started inside an open transaction.");
            }

            doc.OpenGroups++;
            mark = doc.Undo.Count;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit() => End(false);

        /// <summary>
        /// Revit's Assimilate merges the group's transactions into one undo item. Here it does
        /// exactly what Commit does.
        /// </summary>
        public TransactionStatus Assimilate() => End(false);

        public TransactionStatus RollBack() => End(true);

        private TransactionStatus End(bool rollBack)
        {
            if (status != TransactionStatus.Started || doc.OpenTransaction != null)
            {
                throw new InvalidOperationException("The transaction group has not been started or a transaction is still open.");
            }

            if (rollBack)
            {
                doc.UndoTo(mark);
            }

            if (--doc.OpenGroups == 0)
            {
                doc.Undo.Clear();
            }

            return status = rollBack ? TransactionStatus.RolledBack : TransactionStatus.Committed;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started && doc.OpenTransaction == null)
            {
                RollBack();
            }
        }
    }

    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }

    public enum FailureProcessingResult { Continue, ProceedWithRollBack, ProceedWithCommit, WaitForUserInput }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureMessage
    {
        private readonly string description;
        private readonly FailureSeverity severity;

        // Stand-in: a failure with its text and severity, posted by a test with Document.PostFailure.
        public FailureMessage(string description, FailureSeverity severity = FailureSeverity.Warning)
        {
            this.description = description;
            this.severity = severity;
        }

        public string GetDescriptionText() => description;

        public FailureSeverity GetSeverity() => severity;
    }

    public class FailureMessageAccessor
    {
        internal FailureMessageAccessor(FailureMessage message)
        {
            Message = message;
        }

        internal FailureMessage Message { get; }

        public string GetDescriptionText() => Message.GetDescriptionText();

        public FailureSeverity GetSeverity() => Message.GetSeverity();
    }

    public class FailuresAccessor
    {
        private readonly Document doc;
        private FailureHandlingOptions options;
        internal readonly List<FailureMessageAccessor> Messages;

        internal FailuresAccessor(Document doc, IEnumerable<FailureMessage> messages, FailureHandlingOptions options)
        {
            this.doc = doc;
            this.options = options;
            Messages = messages.Select(x => new FailureMessageAccessor(x)).ToList();
        }

        public Document GetDocument() => doc;

        public IList<FailureMessageAccessor> GetFailureMessages() => Messages.ToList();

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure.GetSeverity() != FailureSeverity.Warning)
            {
                throw new ArgumentException("Only warnings can be deleted.");
            }

            Messages.Remove(failure);
        }

        public void DeleteAllWarnings() => Messages.RemoveAll(x => x.GetSeverity() == FailureSeverity.Warning);

        public FailureHandlingOptions GetFailureHandlingOptions() => options;

        public void SetFailureHandlingOptions(FailureHandlingOptions failureOptions) => options = failureOptions;
    }

    public class FailureHandlingOptions
    {
        private bool clearAfterRollback;

        internal IFailuresPreprocessor Preprocessor { get; private set; }

        public FailureHandlingOptions SetClearAfterRollback(bool clear)
        {
            clearAfterRollback = clear;
            return this;
        }

        public bool GetClearAfterRollback() => clearAfterRollback;

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            Preprocessor = preprocessor;
            return this;
        }
    }
}
