// Stand-in for the Revit host (not Autodesk's code): element collectors and the filters the add-ins use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document doc;
        private readonly List<Func<Element, bool>> tests = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            doc = document;
        }

        // The elements that show in the view.
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            View view = document.GetElement(viewId) as View ?? throw new ArgumentException("The id is not a view of the document.");
            tests.Add(view.Shows);
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) : this(document)
        {
            HashSet<ElementId> ids = new HashSet<ElementId>(elementIds);
            tests.Add(x => ids.Contains(x.Id));
        }

        private FilteredElementCollector Where(Func<Element, bool> test)
        {
            tests.Add(test);
            return this;
        }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);

        public FilteredElementCollector OfCategory(BuiltInCategory category) => OfCategoryId(new ElementId(category));

        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(x => x.Category?.Id == categoryId);

        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);

        public FilteredElementCollector WhereElementIsElementType() => Where(x => x is ElementType);

        public FilteredElementCollector WhereElementIsNotElementType() => Where(x => !(x is ElementType));

        public FilteredElementCollector WhereElementIsViewIndependent() => Where(x => !x.ViewSpecific);

        public FilteredElementCollector WhereElementIsCurveDriven() => Where(x => x.Location is LocationCurve);

        public FilteredElementCollector Excluding(ICollection<ElementId> idsToExclude) => Where(x => !idsToExclude.Contains(x.Id));

        public ICollection<Element> ToElements() => this.ToList();

        public ICollection<ElementId> ToElementIds() => this.Select(x => x.Id).ToList();

        public Element FirstElement() => this.FirstOrDefault();

        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;

        public int GetElementCount() => this.Count();

        /// <summary>
        /// With no filter applied, this stub yields every element of the document. Revit throws
        /// InvalidOperationException when a collector is iterated or its elements extracted before
        /// any filter is applied. Each enumeration runs the stored tests again and returns a new
        /// snapshot list.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => doc.AllElements.Where(x => tests.All(t => t(x))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class FilteredWorksetCollector : IEnumerable<Workset>
    {
        private readonly Document doc;

        public FilteredWorksetCollector(Document document)
        {
            doc = document;
        }

        private WorksetKind? kind;

        public FilteredWorksetCollector OfKind(WorksetKind worksetKind)
        {
            kind = worksetKind;
            return this;
        }

        public IEnumerator<Workset> GetEnumerator() => doc.Worksets.Where(x => kind == null || x.Kind == kind).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ElementFilter
    {
        private readonly Func<Element, bool> test;

        internal ElementFilter(Func<Element, bool> test, bool inverted)
        {
            this.test = test;
            Inverted = inverted;
        }

        public bool Inverted { get; }

        public bool PassesFilter(Element element) => test(element) != Inverted;
    }

    public abstract class ElementQuickFilter : ElementFilter
    {
        internal ElementQuickFilter(Func<Element, bool> test, bool inverted) : base(test, inverted)
        {
        }
    }

    public abstract class ElementSlowFilter : ElementFilter
    {
        internal ElementSlowFilter(Func<Element, bool> test, bool inverted) : base(test, inverted)
        {
        }
    }

    public abstract class ElementLogicalFilter : ElementFilter
    {
        internal ElementLogicalFilter(Func<Element, bool> test) : base(test, false)
        {
        }
    }

    public class LogicalAndFilter : ElementLogicalFilter
    {
        public LogicalAndFilter(IList<ElementFilter> filters) : base(x => filters.All(f => f.PassesFilter(x)))
        {
        }

        public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) : this(new[] { filter1, filter2 })
        {
        }
    }

    public class LogicalOrFilter : ElementLogicalFilter
    {
        public LogicalOrFilter(IList<ElementFilter> filters) : base(x => filters.Any(f => f.PassesFilter(x)))
        {
        }

        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : this(new[] { filter1, filter2 })
        {
        }
    }

    public class ElementCategoryFilter : ElementQuickFilter
    {
        public ElementCategoryFilter(ElementId categoryId, bool inverted = false) : base(x => x.Category?.Id == categoryId, inverted)
        {
        }

        public ElementCategoryFilter(BuiltInCategory category, bool inverted = false) : this(new ElementId(category), inverted)
        {
        }
    }

    public class ElementMulticategoryFilter : ElementQuickFilter
    {
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds, bool inverted = false) : base(x => x.Category != null && categoryIds.Contains(x.Category.Id), inverted)
        {
        }

        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted = false) : this(categories.Select(x => new ElementId(x)).ToList(), inverted)
        {
        }
    }

    public class ElementClassFilter : ElementQuickFilter
    {
        public ElementClassFilter(Type type, bool inverted = false) : base(type.IsInstanceOfType, inverted)
        {
        }
    }

    public class ElementMulticlassFilter : ElementQuickFilter
    {
        public ElementMulticlassFilter(IList<Type> typeList, bool inverted = false) : base(x => typeList.Any(t => t.IsInstanceOfType(x)), inverted)
        {
        }
    }

    public class ElementIsElementTypeFilter : ElementQuickFilter
    {
        public ElementIsElementTypeFilter(bool inverted = false) : base(x => x is ElementType, inverted)
        {
        }
    }

    public class ElementIsCurveDrivenFilter : ElementQuickFilter
    {
        public ElementIsCurveDrivenFilter(bool inverted = false) : base(x => x.Location is LocationCurve, inverted)
        {
        }
    }

    public class ElementOwnerViewFilter : ElementQuickFilter
    {
        public ElementOwnerViewFilter(ElementId viewId, bool inverted = false) : base(x => x.OwnerViewId == viewId, inverted)
        {
        }
    }

    public class ElementDesignOptionFilter : ElementQuickFilter
    {
        public ElementDesignOptionFilter(ElementId designOptionId, bool inverted = false) : base(x => (x.DesignOption?.Id ?? ElementId.InvalidElementId) == designOptionId, inverted)
        {
        }
    }

    public class ElementWorksetFilter : ElementQuickFilter
    {
        public ElementWorksetFilter(WorksetId worksetId, bool inverted = false) : base(x => x.WorksetId == worksetId, inverted)
        {
        }
    }

    public class ElementStructuralTypeFilter : ElementQuickFilter
    {
        public ElementStructuralTypeFilter(StructuralType structuralType, bool inverted = false) : base(x => x is FamilyInstance fi && fi.StructuralType == structuralType, inverted)
        {
        }
    }

    public class FamilySymbolFilter : ElementQuickFilter
    {
        public FamilySymbolFilter(ElementId familyId) : base(x => x is FamilySymbol s && s.Family?.Id == familyId, false)
        {
        }
    }

    public class FamilyInstanceFilter : ElementSlowFilter
    {
        public FamilyInstanceFilter(Document document, ElementId familySymbolId) : base(x => x is FamilyInstance && x.GetTypeId() == familySymbolId, false)
        {
        }
    }

    public class ElementLevelFilter : ElementSlowFilter
    {
        public ElementLevelFilter(ElementId levelId, bool inverted = false) : base(x => x.LevelId == levelId, inverted)
        {
        }
    }

    public class ElementPhaseStatusFilter : ElementSlowFilter
    {
        public ElementPhaseStatusFilter(ElementId phaseId, ElementOnPhaseStatus phaseStatus, bool inverted = false) : base(x => x.GetPhaseStatus(phaseId) == phaseStatus, inverted)
        {
        }
    }

    public class ElementParameterFilter : ElementSlowFilter
    {
        public ElementParameterFilter(FilterRule rule, bool inverted = false) : base(rule.Passes, inverted)
        {
        }

        public ElementParameterFilter(IList<FilterRule> rules, bool inverted = false) : base(x => rules.All(r => r.Passes(x)), inverted)
        {
        }
    }

    public abstract class FilterableValueProvider
    {
        internal abstract Parameter GetParameter(Element e);
    }

    public class ParameterValueProvider : FilterableValueProvider
    {
        public ParameterValueProvider(ElementId parameter)
        {
            Parameter = parameter;
        }

        public ElementId Parameter { get; }

        internal override Parameter GetParameter(Element e) => e.AllParameters().FirstOrDefault(x => x.Id == Parameter);
    }

    public abstract class FilterNumericRuleEvaluator
    {
        internal abstract bool Accepts(int comparison);
    }

    public class FilterNumericEquals : FilterNumericRuleEvaluator
    {
        internal override bool Accepts(int comparison) => comparison == 0;
    }

    public abstract class FilterStringRuleEvaluator
    {
        internal abstract bool Accepts(string value, string ruleString, StringComparison comparison);
    }

    public class FilterStringEquals : FilterStringRuleEvaluator
    {
        internal override bool Accepts(string value, string ruleString, StringComparison comparison) => string.Equals(value, ruleString, comparison);
    }

    public abstract class FilterRule
    {
        internal abstract bool Passes(Element e);
    }

    public class FilterStringRule : FilterRule
    {
        private readonly FilterableValueProvider provider;
        private readonly FilterStringRuleEvaluator evaluator;
        private readonly string ruleString;
        private readonly bool caseSensitive;

        public FilterStringRule(FilterableValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString, bool caseSensitive)
        {
            provider = valueProvider;
            this.evaluator = evaluator;
            this.ruleString = ruleString;
            this.caseSensitive = caseSensitive;
        }

        internal override bool Passes(Element e) => provider.GetParameter(e) is Parameter p && p.StorageType == StorageType.String
            && evaluator.Accepts(p.AsString() ?? string.Empty, ruleString, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    public abstract class FilterNumericValueRule : FilterRule
    {
    }

    public class FilterElementIdRule : FilterNumericValueRule
    {
        private readonly FilterableValueProvider provider;
        private readonly FilterNumericRuleEvaluator evaluator;
        private readonly ElementId ruleValue;

        public FilterElementIdRule(FilterableValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue)
        {
            provider = valueProvider;
            this.evaluator = evaluator;
            this.ruleValue = ruleValue;
        }

        internal override bool Passes(Element e) => provider.GetParameter(e) is Parameter p && p.StorageType == StorageType.ElementId
            && evaluator.Accepts(p.AsElementId().IntegerValue.CompareTo(ruleValue.IntegerValue));
    }
}
