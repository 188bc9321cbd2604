/*
 * Keeps the ParameterData entries of one parameter type in an observable collection, along with a
 * list of their distinct names that stays in step with it. Both constructors attach ColChange to
 * Params before any item goes in. Each added item then gets a change listener and has its name
 * recorded, and removals and resets adjust the names. IsChecked and IsDirty are worked out from
 * all the items when read and pushed to every item when set. Clone builds a separate copy by
 * cloning each item into a new collection with the same hooks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using DORRENO.COBie.Core.Localization;

namespace DORRENO.COBie.Core.Settings
{
    [DebuggerDisplay("{ParamType}")]
    public class ParamList : NotifyBase
    {
        public Enums.ParameterTypes ParamType { get; set; }
        private bool _exp;
        /// <summary>
        /// Distinct names of the items in Params, kept only by ColChange. paramNames hands out this
        /// same instance, so callers see later adds and removes, but a Reset swaps in a new list
        /// object.
        /// </summary>
        private List<string> _allParamNames = new List<string>();

        public ObservableCollection<ParameterData> Params { get; set; }

        public List<string> paramNames
        {
            get { return _allParamNames; }
        }

        public string ParamTypeText
        {
            get { return this.ParamType.ToString() + " " + CobieResources.Label_Parameters; }
        }

        public bool HasParams
        {
            get { return Params.Count > 0; }
        }

        /// <summary>
        /// Reads true as soon as any one item is checked, and false for an empty list. Setting it
        /// writes the value to every item in turn.
        /// </summary>
        public bool IsChecked { get { return Params.FirstOrDefault(x => x.IsChecked) != null; }
                                set { foreach (ParameterData param in Params)
                                    {
                                        param.IsChecked = value;
                                    }} }

        /// <summary>
        /// Same aggregate pattern as IsChecked, applied to the items' dirty flags. This property
        /// raises no notification of its own.
        /// </summary>
        public bool IsDirty { get { return Params.FirstOrDefault(x => x.IsDirty) != null; }
                                set { foreach (ParameterData param in Params)
                                    {
                                        param.IsDirty = value;
                                    }} }

        public bool IsExpanded
        {
            get { return _exp; }
            set
            {
                if (_exp == value) return;
                _exp = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public ParamList(Enums.ParameterTypes pType)
        {
            ParamType = pType;
            Params = new ObservableCollection<ParameterData>();
            // Must be attached before any Add; otherwise those items would get no listener and
            // their names would never reach _allParamNames.
            Params.CollectionChanged += ColChange;
        }

        private ParamList(ParamList cloneBase)
        {
            ParamType = cloneBase.ParamType;
            Params = new ObservableCollection<ParameterData>();
            Params.CollectionChanged += ColChange;
            foreach (ParameterData param in cloneBase.Params)
            {
                // Adding through Params fires ColChange for each clone, which rebuilds the name
                // list and wires listeners on the copies rather than the originals.
                Params.Add(param.Clone());
            }
        }

        public ParamList Clone()
        {
            return new ParamList(this);
        }

        private void ColChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // NewItems is read for any action that carries it. Each new item is listened to, and
            // its name is added once, so two items named "Cost" give a single "Cost" entry.
            if (e.NewItems != null)
                foreach (ParameterData pd in e.NewItems)
                {
                    pd.PropertyChanged += PropChange;
                    if (!_allParamNames.Contains(pd.ParamName))
                        _allParamNames.Add(pd.ParamName);
                }
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (ParameterData pd in e.OldItems)
                    {
                        // By the time this event fires, Params no longer holds the removed item. A
                        // name is dropped only when no remaining item uses it: with two "Cost"
                        // items, removing one keeps "Cost" and removing the second drops it.
                        if (_allParamNames.Contains(pd.ParamName) && Params.Where(x => x.ParamName == pd.ParamName).Count() == 0)
                            _allParamNames.Remove(pd.ParamName);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // A Reset (such as Clear) supplies no OldItems, so the names are rebuilt from
                    // whatever Params holds now.
                    _allParamNames = Params.Select(x => x.ParamName).ToList();
                    break;
            }
        }

        private void PropChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only item IsChecked changes are passed on, so a binding to the list's IsChecked
            // refreshes when a single item is toggled.
            if (e.PropertyName == "IsChecked")
                OnPropertyChanged("IsChecked");
        }
    }
}
