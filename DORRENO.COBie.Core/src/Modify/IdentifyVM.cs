/*
 * Forms the data tree for the element list: IdentifyVM holds categories, each TypeData holds
 * InstanceData rows, and check and expansion states flow between these levels. IdentifyVM and
 * TypeData re-raise their sorted views whenever their collections change, so bindings to the
 * sorted lists refresh. Checking a type writes the value down to each of its instances, and each
 * instance reports back, so the type's own checked state is always derived from its children.
 * Ungroup and SkipGrouped are two inverse views of a single flag, as in FieldsVM.
 */
using DORRENO.COBie.Core.Contacts;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
namespace DORRENO.COBie.Core.Modify
{
    /// <summary>
    /// Data used to show all elements and judge COBie status of all.
    /// </summary>
    public class IdentifyVM : NotifyBase
    {
        /// <summary>
        /// Set of all non-filtered Types/Instances.
        /// </summary>
        public ObservableCollection<CategoryDataModify> Categories { get; set; }

        /// <summary>
        /// Set of all non-filtered Types/Instances sorted by name.
        /// </summary>
        public List<CategoryDataModify> SortedCategories => Categories.OrderBy(x => x.CategoryName).ToList();
        private bool _ungroup;
        /// <summary>
        /// Reads !_ungroup; the guard returns when the value already matches, and otherwise both
        /// paired names are raised.
        /// </summary>
        public bool SkipGrouped
        {
            get => !_ungroup;
            set
            {
                if (_ungroup != value)
                {
                    return;
                }

                _ungroup = !value;
                OnPropertyChanged(nameof(SkipGrouped));
                OnPropertyChanged(nameof(Ungroup));
            }
        }
        public bool Ungroup
        {
            get => _ungroup;
            set
            {
                if (_ungroup == value)
                {
                    return;
                }

                _ungroup = value;
                OnPropertyChanged(nameof(Ungroup));
                OnPropertyChanged(nameof(SkipGrouped));
            }
        }

        public IdentifyVM()
        {
            Categories = new ObservableCollection<CategoryDataModify>();
            // Hooked here because Categories has a public setter and this handler is attached only
            // to the collection created in this constructor.
            Categories.CollectionChanged += ColChange;
        }


        private void ColChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SortedCategories));
        }
    }

    /// <summary>
    /// Class for every instance element within a <see cref="TypeData"/>.
    /// </summary>
    [DebuggerDisplay("{" + nameof(ElemName) + "} : {" + nameof(RoomDisplay) + "}")]
    public class InstanceData : NotifyBase
    {
        /// <summary>
        /// Methods to respond to check changes.
        /// </summary>
        public delegate void CheckChangeDelegate(bool newCheckState);
        /// <summary>
        /// Raised from the IsChecked setter before PropertyChanged, so TypeData updates its
        /// aggregate as soon as a row flips.
        /// </summary>
        public event CheckChangeDelegate CheckChange;

        /// <summary>
        /// New instances start checked, so a freshly filled type reads as checked.
        /// </summary>
        private bool _checked = true;
        public string ElemName
        {
            get => _name;
            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(nameof(ElemName));
            }
        }
        private string _name = string.Empty;

        public string Mark
        {
            get => _mark;
            set
            {
                if (_mark == value)
                {
                    return;
                }

                _mark = value;
                OnPropertyChanged(nameof(Mark));
            }
        }
        private string _mark = string.Empty;

        public int ElemID
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged(nameof(ElemID));
            }
        }
        /// <summary>
        /// -1 marks an instance whose element ID has not been assigned yet.
        /// </summary>
        private int _id = -1;

        public string RoomNumber
        {
            get => _rmNum;
            set
            {
                if (_rmNum == value)
                {
                    return;
                }

                _rmNum = value;
                OnPropertyChanged(nameof(RoomNumber));
            }
        }
        private string _rmNum = string.Empty;

        public string RoomName
        {
            get => _rmName;
            set
            {
                if (_rmName == value)
                {
                    return;
                }

                _rmName = value;
                OnPropertyChanged(nameof(RoomName));
            }
        }
        private string _rmName = string.Empty;

        /// <summary>
        /// Computed on each read: RoomNumber "101" with RoomName "Lobby" gives "(101) Lobby"; with
        /// no number it gives just the name, or an empty string when both are empty.
        /// </summary>
        public string RoomDisplay
        {
            get
            {
                if (!string.IsNullOrEmpty(RoomNumber))
                {
                    return "(" + RoomNumber + ") " + RoomName;
                }
                return !string.IsNullOrEmpty(RoomName) ? RoomName : string.Empty;
            }
        }

        public bool IsChecked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                {
                    return;
                }

                _checked = value;
                CheckChange?.Invoke(_checked);
                OnPropertyChanged(nameof(IsChecked));
            }
        }
        private bool _expand;
        public bool IsExpanded
        {
            get => _expand;
            set
            {
                if (_expand == value)
                {
                    return;
                }

                _expand = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
    }

    /// <summary>
    /// Class for every Type element in a <see cref="CategoryDataModify"/>.
    /// </summary>
    [DebuggerDisplay("{" + nameof(ElemName) + "} : Instances={" + nameof(HasInstances) + "}")]
    public class TypeData : NotifyBase
    {
        /// <summary>
        /// Handlers receive the type's aggregate checked state, not the value of the instance that
        /// changed.
        /// </summary>
        public delegate void CheckChangeDelegate(bool newCheckState);
        public event CheckChangeDelegate CheckChange;

        public ObservableCollection<InstanceData> Instances { get; set; }
        /// <summary>
        /// A fresh sorted copy on each read; ColChange raises it whenever Instances changes.
        /// </summary>
        public List<InstanceData> SortedInstances => Instances.OrderBy(x => x.ElemName).ToList();
        private string _name = string.Empty;
        public string ElemName
        {
            get => _name;
            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(nameof(ElemName));
            }
        }
        private int _id = -1;
        public int ElemID
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged(nameof(ElemID));
            }
        }

        /// <summary>
        /// Derived: true if any instance is checked, and false for an empty type. The setter raises
        /// nothing by itself; notifications come back through InstanceCheckChange for each instance
        /// whose value actually changed.
        /// </summary>
        public bool IsChecked
        {
            get => Instances.Any(x => x.IsChecked);
            set
            {
                foreach (var i in Instances)
                {
                    i.IsChecked = value;
                }
            }
        }
        private bool _expand;
        public bool IsExpanded
        {
            get => _expand;
            set
            {
                if (_expand == value)
                {
                    return;
                }

                _expand = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
        public bool HasInstances => Instances.Count > 0;

        public TypeData(string name, int typeID)
        {
            // Starts empty, so HasInstances is false and IsChecked is false until instances are
            // added.
            Instances = new ObservableCollection<InstanceData>();
            Instances.CollectionChanged += ColChange;
            ElemName = name;
            ElemID = typeID;
        }

        /// <summary>
        /// Track check changes for the group as well.
        /// </summary>
        public void AddInstance(InstanceData i)
        {
            // Only instances added this way feed the type's check state; adding straight to
            // Instances skips this subscription.
            i.CheckChange += InstanceCheckChange;
            Instances.Add(i);
        }

        /// <summary>
        /// Expands or collapses the type and every instance in one call.
        /// </summary>
        public void SetBranchExpansion(bool expand)
        {
            IsExpanded = expand;
            foreach (var i in Instances)
            {
                i.IsExpanded = expand;
            }
        }

        /// <summary>
        /// The argument is ignored and the aggregate is recomputed instead. Unchecking a type with
        /// three checked instances fires this three times, reporting true, true, and then false.
        /// </summary>
        private void InstanceCheckChange(bool newValue)
        {
            CheckChange?.Invoke(IsChecked);
            OnPropertyChanged(nameof(IsChecked));
        }

        /// <summary>
        /// Keeps HasInstances and SortedInstances current for bindings whenever an instance is
        /// added or removed.
        /// </summary>
        private void ColChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasInstances));
            OnPropertyChanged(nameof(SortedInstances));
        }
    }
}
