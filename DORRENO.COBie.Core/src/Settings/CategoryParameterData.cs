/*
 * Groups one category's parameters into lists keyed by parameter kind, Instance or Type. The
 * category's check, dirty and "has parameters" state is derived from those lists rather than
 * stored. Each list added to ParamLists gets a handler that relays its IsChecked changes upward,
 * so a parent bound to this object refreshes when a child is toggled. The file also holds WPF
 * value converters that map unit and measurement-standard enums to display strings and back. In
 * design mode they return a fixed default.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DORRENO.COBie.Core.Settings
{
    [System.Diagnostics.DebuggerDisplay("{CatName} : {BicValue}")]
    public class CategoryParameterData : NotifyBase
    {
        bool _exp;

        /// <summary>
        /// Only the collection created in the constructor has the ColChange handler attached;
        /// assigning a different collection attaches none.
        /// </summary>
        public ObservableCollection<ParamList> ParamLists{ get; set; }

        public int BicId { get; }
        public string BicValue { get; }

        public string CatName { get; set; }

        public bool IsExpanded
        {
            get => _exp;
            set
            {
                if (_exp == value) return;
                _exp = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// False when there are no lists; true as soon as any list reports HasParams.
        /// </summary>
        public bool HasParameters => ParamLists.FirstOrDefault(x => x.HasParams) != null;

        public bool IsChecked
        {
            // Reads true if any list is checked, so it is false when there are no lists. Setting
            // it pushes the same value into every list.
            get => ParamLists.FirstOrDefault(x => x.IsChecked) != null;
            set
            {
                foreach (ParamList pl in ParamLists)
                    pl.IsChecked = value;
            }
        }

        public bool IsDirty
        {
            // Aggregated the same way as IsChecked: any dirty list makes the category dirty, and
            // setting it clears or marks every list.
            get => ParamLists.FirstOrDefault(x => x.IsDirty) != null;
            set
            {
                foreach (ParamList pl in ParamLists)
                    pl.IsDirty = value;
            }
        }

        public CategoryParameterData(int bicId, string bicValue)
        {
            BicId = bicId;
            BicValue = bicValue;

            ParamLists = new ObservableCollection<ParamList>();
            // Subscribing before any list is added ensures every ParamList added later, including
            // by Clone and AddParameter, gets the PropChange relay.
            ParamLists.CollectionChanged += ColChange;
        }

        public CategoryParameterData Clone()
        {
            // The copy is built through the constructor, so it gets its own collection and
            // handler. Each list is cloned rather than shared. IsExpanded is not carried over.
            CategoryParameterData copy = new CategoryParameterData(this.BicId, this.BicValue);
            copy.CatName = this.CatName;

            foreach (ParamList item in ParamLists)
            {
                copy.ParamLists.Add(item.Clone());
            }

            return copy;
        }

        public void AddParameter(string paramName, bool isInstance, int typeId, int bipId)
        {
            // Picks the Instance or Type list and creates it on first use, so at most one list per
            // kind exists. A name already present in that list is ignored. For example, adding
            // "Mark" as an instance parameter twice leaves one entry, while adding it once as
            // instance and once as type gives one entry in each list.
            Enums.ParameterTypes targetType = isInstance ? Enums.ParameterTypes.Instance : Enums.ParameterTypes.Type;

            ParamList list = ParamLists.FirstOrDefault(x => x.ParamType == targetType);
            if (list == null)
            {
                list = new ParamList(targetType);
                ParamLists.Add(list);
            }

            string searchName = paramName;
            ParameterData existing = list.Params.FirstOrDefault(x => x.ParamName == searchName);
            if (existing == null)
            {
                list.Params.Add(new ParameterData(paramName, isInstance, typeId, bipId));
            }
        }

        /// <summary>
        /// Opens or closes this node and every child list in one call.
        /// </summary>
        public void ExpandBranch(bool expand)
        {
            IsExpanded = expand;

            foreach (ParamList pl in ParamLists)
                pl.IsExpanded = expand;
        }

        void ColChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for removals and resets, so only additions attach handlers.
            if (e.NewItems == null) return;

            foreach (object obj in e.NewItems)
            {
                ParamList item = obj as ParamList;
                item.PropertyChanged += PropChange;                
            }
        }

        void PropChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsChecked is relayed; other list property changes are not forwarded.
            if (e.PropertyName == "IsChecked")
                OnPropertyChanged("IsChecked");
        }
    }

    public class ConvLinear : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Designer previews get a fixed default display string instead of converting the bound
            // value. GetIsInDesignMode needs a DependencyObject to inspect, hence the throwaway
            // instance.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return Enums.GetDisplayValue(Enums.LinearUnit.Default);
            }
            
            return Enums.GetDisplayValue(value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Scans every LinearUnit value for one whose display string equals the incoming text.
            // When none matches, FirstOrDefault yields the enum's zero value, which is then
            // returned.
            Enums.LinearUnit? tempVal = System.Enum.GetValues(typeof(Enums.LinearUnit)).Cast<Enums.LinearUnit>().FirstOrDefault(x => Enums.GetDisplayValue(x)==value?.ToString());
            return tempVal.Value;
        }
    }

    public class ConvArea : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return Enums.GetDisplayValue(Enums.AreaUnit.Default);
            }

            return Enums.GetDisplayValue(value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same reverse lookup as the linear converter, over AreaUnit.
            Enums.AreaUnit? tempVal = System.Enum.GetValues(typeof(Enums.AreaUnit)).Cast<Enums.AreaUnit>().FirstOrDefault(x => Enums.GetDisplayValue(x) == value?.ToString());
            return tempVal.Value;
        }
    }

    public class ConvVolume : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return Enums.GetDisplayValue(Enums.VolumeUnit.Default);
            }

            return Enums.GetDisplayValue(value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same reverse lookup as the linear converter, over VolumeUnit.
            Enums.VolumeUnit? tempVal = System.Enum.GetValues(typeof(Enums.VolumeUnit)).Cast<Enums.VolumeUnit>().FirstOrDefault(x => Enums.GetDisplayValue(x) == value?.ToString());
            return tempVal.Value;
        }
    }

    public class ConvMeasurementStandard : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                // This converter has no Default member to fall back on, so design mode shows
                // BOMAGross.
                return Enums.GetDisplayValue(Enums.MeasurementStandards.BOMAGross);
            }

            return Enums.GetDisplayValue(value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same reverse lookup as the linear converter, over MeasurementStandards.
            Enums.MeasurementStandards? tempVal = System.Enum.GetValues(typeof(Enums.MeasurementStandards)).Cast<Enums.MeasurementStandards>().FirstOrDefault(x => Enums.GetDisplayValue(x) == value?.ToString());
            return tempVal.Value;
        }
    }
}
