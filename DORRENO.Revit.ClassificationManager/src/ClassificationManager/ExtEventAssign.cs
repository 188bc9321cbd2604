/*
 * Writes a chosen classification value into Revit parameters or type names, as a Revit external
 * event handler that the caller raises after filling the static ApplyManager. Execute opens one
 * transaction and walks either the selected system or every system of the selected group, mapping
 * the selected entry to each other system. SetEntry and SetCobie pick the targets: the family
 * types in a family document, otherwise the project information or the current selection.
 * SetElementParameter and SetFamilyData find the named parameter, and SetParameter and
 * SetFamilyParameter convert the text and write it. Errors are gathered into one list and shown in
 * a dialog before the commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using JetBrains.Annotations;
using Cmel = DORRENO.Revit.ClassificationManager.Common.Localization.CMResources;
using CmEnum = DORRENO.Revit.ClassificationManager.Common.Enums;
using ElementType = Autodesk.Revit.DB.ElementType;
using MechSys = Autodesk.Revit.DB.MEPSystem;

namespace DORRENO.Revit.ClassificationManager
{
  using Common;

  public class ExtEventAssign : IExternalEventHandler
  {
    /// <summary>
    /// Read at the start of Execute without a null check and reset to null at its end, so it must
    /// be assigned again before each raise of the event.
    /// </summary>
    public static ManagerVM ApplyManager { get; set; }
    // Set each time the event has fired.
    public static DateTime LastApplyTime { get; set; } = DateTime.MinValue;

    public void Execute(UIApplication app)
    {
      ClassificationSystem selectedSystem;
      selectedSystem = ApplyManager.SelectedSystem;
      // The selected entry is dereferenced later for its mappings and result lists, so the
      // selected system must have a selected value.
      ValueEntry selectedEntry = selectedSystem.SelectedValue;
      // Returning here opens no transaction and leaves LastApplyTime and ApplyManager unchanged.
      if (ApplyManager.SelectedGroup == null)
      {
        return;
      }

      using (Transaction t = new Transaction(app.ActiveUIDocument.Document, Cmel.TransactionName_SetClassifications))
      {
        // A transaction that fails to start gives a warning and nothing is written; ApplyManager
        // stays set.
        if (t.Start() != TransactionStatus.Started)
        {
          AutodeskMessagebox.Show(
              Cmel.Application_Title_Short, Cmel.Warning_SetParameterFailedMainText,
              Cmel.Warning_SetParameterFailed);
          return;
        }
        List<Exception> setErrors = new List<Exception>();
        List<string> noInstanceTypes = new List<string>();
        List<string> appliedSystems = new List<string>();
        List<string> unappliedSystems = new List<string>();
        List<ClassificationSystem> classificationSystems;
        // With ApplyAll off only the selected system is written; with it on, every system in the
        // selected group is visited in the group's order.
        if (!ApplyManager.ApplyAll)
        {
          classificationSystems = new List<ClassificationSystem> { selectedSystem };
        }
        else
        {
          classificationSystems = ApplyManager.SelectedGroup.ClassificationSystems.ToList();
        }
        foreach (ClassificationSystem sysCurrent in classificationSystems)
        {
          ValueEntry currentEntry = selectedEntry;
          // The selected system uses the selected entry directly; any other system needs a
          // mapping. If no mapping points at that system, currentEntry stays null and the system
          // is skipped without a message. A multiple mapping, or a mapped value that FindEntry
          // cannot resolve, is recorded as unapplied instead. For example, a mapping to system B
          // with value X applies B's entry X only if B.FindEntry finds it.
          if (sysCurrent != selectedSystem)
          {
            currentEntry = null;
            ValueMapping mapped = selectedEntry.MappedValues.FirstOrDefault(x
            => x.MappedSystem == sysCurrent);
            if (mapped != null)
            {
              if (mapped.MultipleMapping)
              {
                unappliedSystems.Add(
                    string.Format(Cmel.Warning_MultipleValues, sysCurrent.Title));
              }
              else
              {
                currentEntry = sysCurrent.FindEntry(mapped.Value);
                if (currentEntry == null)
                {
                  unappliedSystems.Add(string.Format(
                      Cmel.Warning_MissingEntry, sysCurrent.Title, mapped.Value));
                }
              }
            }

          }

          if (currentEntry != null)
          {
            // The selection is read again for each system, so each system works on the same
            // current selection.
            List<ElementId> selectionIds
            = new List<ElementId>(new UIDocument(app.ActiveUIDocument.Document)
            .Selection.GetElementIds());
            SetEntry(app.ActiveUIDocument.Document, sysCurrent, currentEntry,
                ApplyManager.BlankOnly, selectionIds, ref setErrors, ref noInstanceTypes);
            // COBie values are written only for the selected system, and only when both COBie
            // flags are on.
            if (sysCurrent == selectedSystem && ApplyManager.ShowCOBieOptions
            && ApplyManager.SetCOBieParameters)
            {
              SetCobie(app.ActiveUIDocument.Document, selectedSystem, currentEntry,
                  ApplyManager.BlankOnly, selectionIds, ref setErrors);
            }
            // Only mapped systems are listed as applied; the selected system itself is never
            // added.
            if (sysCurrent != selectedSystem)
            {
              appliedSystems.Add(sysCurrent.Title);
            }
          }
        }

        // The lists on the entry are replaced, not appended to, so they show only this run's
        // results.
        selectedEntry.AppliedValues.Clear();
        selectedEntry.UnappliedValues.Clear();
        appliedSystems.ForEach
            (x =>
            {
              selectedEntry.AppliedValues.Add(x);
            });
        unappliedSystems.ForEach(x =>
        {
          selectedEntry.UnappliedValues.Add(x);
        });
        selectedEntry.ShowApplied = true;

        // Types without instances are reported as one combined warning, sorted by name and one per
        // line, rather than as one error each.
        if (noInstanceTypes.Count > 0)
        {
          string noInstanceTypeWarning = string.Format(Cmel.Warning_NoInstances,
              string.Join("\r\n", noInstanceTypes.OrderBy(x => x)));
          setErrors.Add(new Exception(noInstanceTypeWarning));
        }

        if (setErrors.Count > 0)
        {
          // The dialog is modal and opens while the transaction is still open; everything that was
          // set is committed even when errors are reported.
          ShowErrors(setErrors);
        }
        t.Commit();
      }

      // Reached only after the commit; the early returns above leave both static properties as
      // they were.
      LastApplyTime = DateTime.Now;
      ApplyManager = null;
    }

    public string GetName() => Cmel.Name_ExternalEvent_Assign;

    // The error window on its own, so that the assignment runs where no window can.
    private static void ShowErrors(List<Exception> setErrors)
    {
      Wnd_Errors wnd_Errors = new Wnd_Errors(Cmel.Label_ParameterSetErrors, setErrors);
      wnd_Errors.ShowDialog();
    }

    private void SetEntry(Document doc, ClassificationSystem sysCurrent, ValueEntry currentEntry,
        bool blankOnly, List<ElementId> selectionIds, ref List<Exception> setErrors,
        ref List<string> noInstanceTypes)
    {
      // In a family document only Type systems apply: the number and description go either to
      // family parameters on every family type or into the name of the current type.
      if (doc.IsFamilyDocument)
      {
        if (sysCurrent.Function == CmEnum.SystemFunctions.Type)
        {
          if (sysCurrent.NumberIsTypeName)
          {
            Rename(() => doc.FamilyManager.RenameCurrentType(currentEntry.Key), setErrors);
          }
          else
          {
            Exception err = SetFamilyData(doc, sysCurrent.ParameterNameNumber,
                currentEntry.Key, blankOnly);
            if (err != null)
            {
              setErrors.Add(err);
            }
          }

          // When both flags are set, the current type is renamed twice and ends up named after the
          // description.
          if (sysCurrent.DescriptionIsTypeName)
          {
            Rename(() => doc.FamilyManager.RenameCurrentType(currentEntry.Description), setErrors);
          }
          else
          {
            Exception err = SetFamilyData(doc, sysCurrent.ParameterNameDescription,
                currentEntry.Description, blankOnly);
            if (err != null)
            {
              setErrors.Add(err);
            }
          }
        }
        else
        {
          // Any non-Type system in a family document yields only this error, and nothing is
          // written.
          setErrors.Add(new Exception(string.Format(
              Cmel.Warning_IncorrectSystemTypeFamily,
              CmEnum.DisplayNames.GetDisplayFunction(sysCurrent.Function))));
        }
      }
      else
      {
        List<Element> elements = new List<Element>();
        // None and InternalError add an error and leave the list empty, so nothing is written.
        // Project targets only the project information and ignores the selection. Zone keeps
        // selected spatial elements and zones, and every other function keeps the rest of the
        // selection.
        switch (sysCurrent.Function)
        {
          case CmEnum.SystemFunctions.None:
            setErrors.Add(new Exception(Cmel.Warning_InvalidAccess_Contacts));
            break;
          case CmEnum.SystemFunctions.InternalError:
            setErrors.Add(new Exception(Cmel.Warning_InternalError));
            break;
          case CmEnum.SystemFunctions.Project:
            elements.Add(doc.ProjectInformation);
            break;
          case CmEnum.SystemFunctions.Zone:
            // The type tests also drop ids that resolve to no element, since a null reference
            // matches neither type.
            elements = selectionIds.Select(doc.GetElement)
                .Where(x =>
                    x is SpatialElement ||
                    x is Zone
                ).ToList();
            break;
          default:
            elements = selectionIds.Select(doc.GetElement)
                .Where(x =>
                    x != null &&
                    !(x is SpatialElement) &&
                    !(x is Zone)
                ).ToList();
            break;
        }
        foreach (Element instance in elements)
        {
          // For elements other than zones and spatial elements, a number that is the type name
          // renames the type: the element itself if it is a type, otherwise the type of the
          // instance. Two selected instances of one type rename that type twice to the same name.
          if (!(instance is Zone) && !(instance is SpatialElement) && sysCurrent.NumberIsTypeName)
          {
            Element numberType = (instance as ElementType) ?? doc.GetElement(instance.GetTypeId());
            if (numberType == null)
            {
              setErrors.Add(new Exception(Cmel.Warning_ElementTypeMissing));
            }
            else
            {
              Rename(() => numberType.Name = currentEntry.Key, setErrors);
            }
          }
          else
          {
            Exception err = SetElementParameter(
                doc, instance, sysCurrent.ParameterNameNumber, currentEntry.Key,
                    blankOnly, out string noInstancesType);
            if (err != null)
            {
              setErrors.Add(err);
            }
            // Each type without instances is collected once, even when several selected elements
            // or both values report it.
            if (!string.IsNullOrEmpty(noInstancesType) &&
                !noInstanceTypes.Contains(noInstancesType))
            {
              noInstanceTypes.Add(noInstancesType);
            }
          }

          if (!(instance is Zone) && !(instance is SpatialElement)
          && sysCurrent.DescriptionIsTypeName)
          {
            Element descriptionType = (instance as ElementType) ?? doc.GetElement(instance.GetTypeId());
            if (descriptionType == null)
            {
              setErrors.Add(new Exception(Cmel.Warning_ElementTypeMissing));
            }
            else
            {
              Rename(() => descriptionType.Name = currentEntry.Description, setErrors);
            }
          }
          else
          {
            Exception err = SetElementParameter(doc, instance,
                sysCurrent.ParameterNameDescription, currentEntry.Description,
                blankOnly, out string noInstancesType);
            if (err != null)
            {
              setErrors.Add(err);
            }
            if (!string.IsNullOrEmpty(noInstancesType) &&
                !noInstanceTypes.Contains(noInstancesType))
            {
              noInstanceTypes.Add(noInstancesType);
            }
          }
        }
      }
    }

    // A type renamed to a name that another type has throws; that is reported, and the other values are still set.
    private static void Rename(Action rename, List<Exception> setErrors)
    {
      try
      {
        rename();
      }
      catch (Autodesk.Revit.Exceptions.ArgumentException e)
      {
        setErrors.Add(new Exception(e.Message, e));
      }
    }

    private void SetCobie(Document doc, ClassificationSystem sysCurrent,
        ValueEntry currentEntry, bool blankOnly, List<ElementId> selectionIds,
            ref List<Exception> setErrors)
    {
      if (doc.IsFamilyDocument)
      {
        if (sysCurrent.Function == CmEnum.SystemFunctions.Type)
        {
          // Only the COBie Type parameter applies to families, and it takes the value "Key :
          // Description", e.g. key 21-02 and description Walls give "21-02 : Walls".
          string cobieTypeName = COBieBridge.GetCobieParameterName(
              CmEnum.CobieParameterType.Type, doc, out Exception err);
          if (string.IsNullOrEmpty(cobieTypeName))
          {
            // Errors are compared by their ToString text, so the same lookup error is listed once.
            if (setErrors.FirstOrDefault(x => x.ToString() == err.ToString()) == null)
            {
              setErrors.Add(err);
            }
          }
          else
          {
            Exception familyError = SetFamilyData(
                doc, cobieTypeName, currentEntry.Key + " : " + currentEntry.Description,
                    blankOnly);
            if (familyError != null)
            {
              setErrors.Add(familyError);
            }
          }
        }
        else
        {
          setErrors.Add(new Exception(string.Format(Cmel.Warning_IncorrectSystemTypeFamily,
                CmEnum.DisplayNames.GetDisplayFunction(sysCurrent.Function))));
        }
      }
      else
      {
        List<Element> elements = new List<Element>();
        switch (sysCurrent.Function)
        {
          case CmEnum.SystemFunctions.None:
            setErrors.Add(new Exception(Cmel.Warning_InvalidAccess_Contacts));
            break;
          case CmEnum.SystemFunctions.InternalError:
            setErrors.Add(new Exception(Cmel.Warning_InternalError));
            break;
          case CmEnum.SystemFunctions.Project:
            elements.Add(doc.ProjectInformation);
            break;
          // Unlike SetEntry, the Zone case keeps only spatial elements here, and the default case
          // excludes only spatial elements, so selected zones fall through to the default case.
          case CmEnum.SystemFunctions.Zone:
            elements = selectionIds.Select(doc.GetElement)
                .Where(x =>
                    x is SpatialElement
                ).ToList();
            break;
          default:
            elements = selectionIds.Select(doc.GetElement)
                .Where(x =>
                    x != null &&
                    !(x is SpatialElement)
                ).ToList();
            break;
        }

        // All four COBie parameter names are looked up once per call, before the element loop;
        // each lookup error is added unless an identical one is already listed.
        string cobieTypeName = COBieBridge.GetCobieParameterName(
            CmEnum.CobieParameterType.Type, doc, out Exception err);
        if (err != null && setErrors.FirstOrDefault(x => x.ToString() == err.ToString()) == null)
        {
          setErrors.Add(err);
        }
        string cobieCategoryName = COBieBridge.GetCobieParameterName(
            CmEnum.CobieParameterType.Category, doc, out err);
        if (err != null && setErrors.FirstOrDefault(x => x.ToString() == err.ToString()) == null)
        {
          setErrors.Add(err);
        }
        string cobieComponentName = COBieBridge.GetCobieParameterName(
            CmEnum.CobieParameterType.ComponentDescription, doc, out err);
        if (err != null && setErrors.FirstOrDefault(x => x.ToString() == err.ToString()) == null)
        {
          setErrors.Add(err);
        }
        string cobieSystemName = COBieBridge.GetCobieParameterName(
            CmEnum.CobieParameterType.SystemDescription, doc, out err);
        if (err != null && setErrors.FirstOrDefault(x => x.ToString() == err.ToString()) == null)
        {
          setErrors.Add(err);
        }

        foreach (Element instance in elements)
        {
          // MEP systems and their types get the category parameter, spatial elements the system
          // description, project information the component description, and everything else the
          // type parameter.
          string cobieName = instance switch
          {
            MechSys _ or MEPSystemType _ => cobieCategoryName,
            SpatialElement _ => cobieSystemName,
            ProjectInfo _ => cobieComponentName,
            _ => cobieTypeName
          };

          // A name that could not be found is skipped for every element of that kind; types
          // without instances are not reported for COBie because noInstancesType is discarded.
          if (!string.IsNullOrEmpty(cobieName))
          {
            Exception cobieError = SetElementParameter(
                doc, instance, cobieName,
                    currentEntry.Key + " : " + currentEntry.Description,
                        blankOnly, out string noInstancesType);
            if (cobieError != null)
            {
              setErrors.Add(cobieError);
            }
          }
        }
      }
    }

    /// <summary>
    /// Tries the element's own parameter first. For a type, it then tries every instance of that
    /// type, and for an instance, the instance's type. It returns an error instead of throwing, and
    /// wraps any exception with the parameter name and element id.
    /// </summary>
    private Exception SetElementParameter(Document revDoc, Element instance,
        string paramName, string paramValue, bool blankOnly, out string noInstancesType)
    {
      noInstancesType = string.Empty;
      // An empty parameter name counts as success and writes nothing.
      if (string.IsNullOrEmpty(paramName))
      {
        return null;
      }
      try
      {
        Element elem = instance;
        Parameter p = elem.LookupParameter(paramName);
        if (p != null)
        {
          // if a parameter is found, set the value and get out
          SetParameter(p, paramValue, blankOnly);
          return null;
        }
        if (elem is ElementType)
        {
          // walk all of the instances of the type to see if they have a parameter
          List<Element> elems = new FilteredElementCollector(revDoc)
              .WhereElementIsNotElementType()
              .OfCategoryId(elem.Category.Id)
              .Where(x => x.GetTypeId().IntegerValue == elem.Id.IntegerValue)
              .ToList();
          // A type with no instances returns no error, only its display name, which the caller
          // turns into the combined warning.
          if (elems.Count == 0)
          {
            noInstancesType = SharedRevit.GetElementDisplayName(elem);
            return null;
          }
          bool paramFound = false;
          elems.ForEach(x =>
          {
            p = x.LookupParameter(paramName);
            if (p == null)
            {
              return;
            }
            paramFound = true;
            SetParameter(p, paramValue, blankOnly);
          });
          // When no instance has the parameter, control falls through to the parameter-not-found
          // error below.
          if (paramFound)
          {
            return null;
          }
        }
        else
        {
          // look for the parameter on the element's type
          Element elemtype = revDoc.GetElement(elem.GetTypeId());
          // An instance with neither its own parameter nor one on its type yields a not-found
          // error naming the element and its id.
          if (elemtype?.LookupParameter(paramName) == null)
          {
            return new Exception(string.Format(Cmel.Warning_ParameterNotFound, paramName,
                SharedRevit.GetElementDisplayName(elem), instance.Id.IntegerValue));
          }
          p = elemtype.LookupParameter(paramName);
          SetParameter(p, paramValue, blankOnly);
          return null;
        }
        return new Exception(string.Format(
            Cmel.Warning_ParameterNotFound, paramName, SharedRevit.GetElementDisplayName(elem),
                instance.Id.IntegerValue));
      }
      catch (Exception e)
      {
        return new Exception(string.Format(
            Cmel.Warning_ParameterSetFailed, paramName, instance.Id) + " : " + e.Message, e);
      }
    }

    /// <summary>
    /// Returns an error for a parameter missing from the family, or wraps whatever
    /// SetFamilyParameter throws; an empty name writes nothing.
    /// </summary>
    private Exception SetFamilyData(Document doc, string paramName, string val, bool blankOnly)
    {
      if (String.IsNullOrEmpty(paramName))
        return null;
      FamilyParameter p = doc.FamilyManager.get_Parameter(paramName);
      if (p == null)
        return new Exception(String.Format(Cmel.Warning_ParameterNotInFamily, paramName));
      try
      {
        SetFamilyParameter(doc.FamilyManager, p, val, blankOnly);
      }
      catch (Exception e)
      {
        return new Exception(
            String.Format(Cmel.Warning_ErrorSettingParameterInFamily, paramName), e);
      }
      return null;
    }

    private void SetParameter
        (
            [NotNull] Parameter p,
            [CanBeNull] string value,
            bool blankOnly
        )
    {
      // Blank-only protects only string parameters that already hold non-whitespace text; integer,
      // yes/no and double parameters are always overwritten.
      if (blankOnly && p.StorageType == StorageType.String && !String.IsNullOrWhiteSpace(p.AsString()))
        return;
      switch (p.StorageType)
      {
        case StorageType.Integer:
          // Yes/no parameters are stored as integers, so their text is converted to 1 or 0 first.
          if (p.Definition.ParameterType == ParameterType.YesNo)
            p.Set(GetYesNoParameterValue(value));
          else
          {
            Int32 val;
            // Empty or non-numeric text throws, and SetElementParameter reports this as a set
            // failure for that element.
            if (String.IsNullOrWhiteSpace(value) || !Int32.TryParse(value, out val))
              throw new InvalidCastException(Cmel.Error_Conversion_Integer);
            p.Set(val);
          }
          break;
        case StorageType.Double:
          {
            Double val;
            // Parsing uses the current culture's number format, and the parsed number is passed to
            // Set without any unit conversion.
            if (String.IsNullOrWhiteSpace(value) || !Double.TryParse(value, out val))
              throw new InvalidCastException(Cmel.Error_Conversion_Double);
            p.Set(val);
          }
          break;
        case StorageType.String:
          p.Set(value);
          break;
        default:
          // Any other storage type, such as an element id, throws and is reported as a set
          // failure.
          throw new ArgumentOutOfRangeException();
      }
    }

    private void SetFamilyParameter
        (
            [NotNull] FamilyManager familyManager,
            [NotNull] FamilyParameter p,
            [CanBeNull] string value,
            bool blankOnly
        )
    {
      // FamilyManager.Set writes to the current type, so the loop makes each type current in turn
      // and restores the starting type at the end. An exception in the loop skips that restore,
      // leaving the failing type current, and reaches SetFamilyData.
      FamilyType startType = familyManager.CurrentType;
      foreach (FamilyType type in familyManager.Types)
      {
        // Blank-only is checked per family type, so types that already have text keep it while
        // blank ones receive the value.
        if (blankOnly && p.StorageType == StorageType.String &&
            !String.IsNullOrWhiteSpace(type.AsString(p)))
          continue;
        familyManager.CurrentType = type;
        switch (p.StorageType)
        {
          case StorageType.Integer:
            if (p.Definition.ParameterType == ParameterType.YesNo)
              familyManager.Set(p, GetYesNoParameterValue(value));
            else
            {
              Int32 val;
              if (String.IsNullOrWhiteSpace(value) || !Int32.TryParse(value, out val))
                throw new InvalidCastException(Cmel.Error_Conversion_Integer);
              familyManager.Set(p, val);
            }
            break;
          case StorageType.Double:
            {
              Double val;
              if (String.IsNullOrWhiteSpace(value) || !Double.TryParse(value, out val))
                throw new InvalidCastException(Cmel.Error_Conversion_Double);
              familyManager.Set(p, val);
            }
            break;
          case StorageType.String:
            familyManager.Set(p, value);
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
      familyManager.CurrentType = startType;
    }

    /// <summary>
    /// Comparison ignores case and surrounding spaces, so " Yes " or "TRUE" gives 1 and "no" or "0"
    /// gives 0; null, empty or any other text throws.
    /// </summary>
    private Int32 GetYesNoParameterValue([CanBeNull] string value)
    {
      if (value == null)
        throw new InvalidCastException(Cmel.Error_Conversion_YesNo);
      switch (value.ToLower().Trim())
      {
        case "yes":
        case "true":
        case "1":
          return 1;
        case "no":
        case "false":
        case "0":
          return 0;
      }
      throw new InvalidCastException(Cmel.Error_Conversion_YesNo);
    }
  }
}
