using System;
using System.Collections.Generic;
using System.Linq;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using System.Security;
using System.Xml.Linq;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

/// <summary> Class for grouping filters </summary>
public class FilterGrouping {
    /// <summary> The subGroups of this Group </summary>
    public List<FilterGrouping> SubGroups { get; }

    /// <summary> Filter in this Group </summary>
    public List<FilterVM> Filters { get; }

    /// <summary> How to Append subGroups with current logic </summary>
    public FilterVM.Operators Operator { get; }

    /// <summary> Display for Styling </summary>
    public string Display => GetDisplay();

    /// <summary> Initialize a new Group with the Operator </summary>
    public FilterGrouping(FilterVM.Operators op) {
        SubGroups = [];
        Filters = [];
        Operator = op;
    }

    /// <summary>
    /// Builds XAML inline markup: nested groups in parentheses, the filters of a leaf group joined
    /// by a bold "And" label. A group with neither subgroups nor filters gives an empty string.
    /// </summary>
    private string GetDisplay() {
        var display = string.Empty;
        if (SubGroups.Count > 0) {
            // A lone subgroup is wrapped without its operator, even when that operator is Exclude.
            if (SubGroups.Count == 1)
                // if only one subGroup -> display only this group
                return $"({SubGroups[0].Display})";
            // Display as XAML
            display += '(';
            foreach (var subGrp in SubGroups) {
                // Only Exclude subgroups get a visible operator. Other subgroups follow each other
                // with no separator.
                if (subGrp.Operator == FilterVM.Operators.Exclude)
                    // if this is an excluding group -> display the operator
                    display +=
                        $"  <Bold>{SecurityElement.Escape(SharedData.GetOperatorDisplay(subGrp.Operator).ToUpper())}</Bold>  ";

                // Recursion, so the nesting of parentheses follows the nesting of the groups.
                display += $"({subGrp.Display})";
            }

            display += ')';
        }
        else {
            // Convert to XAML
            var items = Filters.Select(x => GetFilterSpans(x).Replace("\r\n", string.Empty)).ToList();
            // Display only filters
            display += string.Join(
                $"  {new XElement("Bold", SecurityElement.Escape(MCResources.Label_Condition_And))}  ",
                items);
        }

        return display;
    }

    /// <summary>
    /// One filter as four Spans (category, property, condition, value), colored by role. ToString
    /// on each XElement turns it into markup text, joined by spaces.
    /// </summary>
    private string GetFilterSpans(FilterVM f) {
        var ca = new XElement("Span") { Value = SecurityElement.Escape(SharedData.GetCategoryDisplay(f.Category)) ??
                                               throw new InvalidOperationException(
                                                   "Security element returned null for category") };
        ca.Add(new XAttribute("Foreground", "DarkRed"));

        var p = new XElement("Span") { Value = SecurityElement.Escape(f.Property) ??
                                               throw new InvalidOperationException(
                                                   "Security element returned null for foreground") };
        p.Add(new XAttribute("Foreground", "Green"));

        var c = new XElement("Span", SecurityElement.Escape(SharedData.GetConditionDisplay(f.Condition)));

        var v = new XElement("Span") { Value = f.DisplayText ??
            throw new InvalidOperationException("Security element returned null for Condition") };
        v.Add(new XAttribute("Foreground", "Blue"));
        return string.Join(" ", ca, p, c, v);
    }
}
