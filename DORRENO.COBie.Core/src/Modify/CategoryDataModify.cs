/*
 * Groups the element types of one category for a checkable, expandable tree, and keeps
 * category-level properties in step with those types. The constructor hooks the Types collection.
 * Each added type's check event then raises AnyChecked, and every add or remove raises HasTypes
 * and SortedTypes, so bound views refresh these derived values.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;

namespace DORRENO.COBie.Core.Modify
{
    [DebuggerDisplay("{CategoryName} : {BicName}")]
    public class CategoryDataModify : NotifyBase
    {
        public string CategoryName { get; }
        public ObservableCollection<TypeData> Types { get; set; }
        /// <summary>
        /// Builds a new name-ordered list on each read; edits to that list don't reach Types.
        /// </summary>
        public List<TypeData> SortedTypes => Types.OrderBy(x => x.ElemName).ToList();

        /// <summary>
        /// Reads true if at least one type is checked; setting true or false pushes that value to
        /// every type.
        /// </summary>
        public bool AnyChecked
        {
            get { return Types.Any(x => x.IsChecked); }
            set { foreach (TypeData type in Types) type.IsChecked = value; }
        }
        public bool HasTypes => Types.Any(x => x.HasInstances);

        private bool _expand;
        public bool IsExpanded
        {
            get { return _expand; }
            set
            {
                if (_expand == value) return;
                _expand = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public string BicName { get; }
        public int BicId { get; }

        public CategoryDataModify(int bicId, string bicName, string categoryName)
        {
            Types = new ObservableCollection<TypeData>();
            Types.CollectionChanged += ColChange;

            BicId = bicId;
            BicName = bicName;
            CategoryName = categoryName;
        }

        /// <summary>
        /// Sets this node's own flag first, then passes the same value down each type's branch.
        /// </summary>
        public void SetBranchExpansion(bool expand)
        {
            IsExpanded = expand;
            foreach (TypeData tDat in Types)
                tDat.SetBranchExpansion(expand);
        }

        private void TypeCheck(bool newValue)
        {
            OnPropertyChanged(nameof(AnyChecked));
        }
        private void ColChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasTypes));
            OnPropertyChanged(nameof(SortedTypes));

            if (e.NewItems != null)
                foreach (TypeData instance in e.NewItems.OfType<TypeData>())
                    instance.CheckChange += TypeCheck;
        }
    }
}
