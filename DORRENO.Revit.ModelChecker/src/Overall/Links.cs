/*
 * Runs link- and import-related checks on a Revit document, each filling the supplied CheckVM with
 * matching elements. Every check first sets ResultCondition to CountAndList, then appends one
 * ElementData per match, carrying the element's display name and integer id, to
 * CheckResult.ListItems. Each check catches its own exceptions, logs them and stores a localized
 * error message on the result, so items added before the failure stay in the list. The methods
 * share no state beyond the CheckVM passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using DORRENO.Revit.ModelChecker.MCCommon;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;


namespace DORRENO.Revit.ModelChecker.MCCommands.Overall
{
    public class Links
    {
        /// <summary>
        /// Gathers raster image instances through ObjectRetrieval rather than a direct collector,
        /// passing its flag and ViewOption arguments as they stand.
        /// </summary>
        public static void RasterImages(CheckVM ck, Document doc)
        {
            try
            {
                // Modyfy resukt condition
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;
                // get raster images
                IList<Element> rasteres = ObjectRetrieval.GetAllByCategory(BuiltInCategory.OST_RasterImages, ObjectRetrieval.ObjectHeirarchy.InstanceOnly, doc, false, true, ObjectRetrieval.ViewOption.Any);
                // add raster images to result list
                foreach (Element itm in rasteres)
                {
                    // AllowShow is true so each listed element can be selected from the result;
                    // the id is stored as the element id's integer value.
                    ElementData el = new ElementData { Name = SharedRevit.GetElementDisplayName(itm), ID = itm.Id.IntegerValue, AllowShow = true };
                    ck.CheckResult.ListItems.Add(el);
                }
            }
            catch (Exception ex)
            {
                SharedData.Log.AddLine(string.Format("Exception in raster images: {0}", ex), true);
                // The format arguments include the full exception, so the message carries its text
                // and stack trace.
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_RasterImageCheckFailed, ex);
            }
        }

        public static void LinkedCad(CheckVM ck, Document doc)
        {
            try
            {
                // Modyfy resukt condition
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;        
                // get cad links
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                // Collects CAD link types, not placed instances, so a CAD file placed three times
                // appears once in the list.
                collector.OfClass(typeof(CADLinkType));
                // add cad links to result list
                foreach (Element itm in collector)
                {
                    ElementData el = new ElementData { Name = SharedRevit.GetElementDisplayName(itm), ID = itm.Id.IntegerValue, AllowShow = true };
                    ck.CheckResult.ListItems.Add(el);
                }
            }
            catch (Exception ex)
            {
                SharedData.Log.AddLine(string.Format("Exception in CAD links: {0}", ex), true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_LinkedCadFailed, ex);
            }
        }

        public static void PinnedLinks(CheckVM ck, Document doc)
        {
            try
            {
                // Modyfy resukt condition
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;
                // get links and import cad links
                ElementMulticlassFilter filter = new ElementMulticlassFilter((new List<Type>() { typeof(RevitLinkInstance), typeof(ImportInstance) }));
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                // The multiclass filter returns both Revit link instances and import instances;
                // the Where below keeps only unpinned ones, so the list holds the offending links,
                // not the pinned ones.
                collector.WherePasses(filter);
                // add unpinned links to result list
                foreach (Element itm in collector.Where(x => !x.Pinned && (x is RevitLinkInstance || doc.GetElement(x.GetTypeId()) is CADLinkType)))
                {
                    // An ImportInstance reaches here only if its type element is a CADLinkType, so
                    // import instances whose type is of another class are never listed.
                    ElementData el = new ElementData { Name = SharedRevit.GetElementDisplayName(itm), ID = itm.Id.IntegerValue, AllowShow = true };
                    ck.CheckResult.ListItems.Add(el);
                }
            }
            catch (Exception ex)
            {
                SharedData.Log.AddLine(string.Format("Exception in pinned links: {0}", ex), true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_PinnedLinksFailed, ex);
            }
        }

        public static void LinkMethod(CheckVM ck, Document doc)
        {
            try
            {
                // Modyfy resukt condition
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;
                // get links 
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                collector.OfClass(typeof(RevitLinkType));
                // add links to result list
                foreach (RevitLinkType itm in collector.Cast<RevitLinkType>())
                {
                    // Any attachment type other than Attachment is labelled Overlay, and the label
                    // becomes the item's Value shown beside its name.
                    string attType = itm.AttachmentType == AttachmentType.Attachment ? MCResources.Lavel_Attachment : MCResources.Label_Overlay;
                    ElementData el = new ElementData { Name = SharedRevit.GetElementDisplayName(itm), ID = itm.Id.IntegerValue, AllowShow = true, Value = attType };
                    ck.CheckResult.ListItems.Add(el);
                }
                // Set only after the loop completes; if an exception is thrown, ShowValues keeps
                // its previous setting.
                ck.CheckResult.ShowValues = true;
            }
            catch (Exception ex)
            {
                SharedData.Log.AddLine(string.Format("Exception in link method: {0}", ex), true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_LinkMethodFailed, ex);
            }
        }

        public static void ImportedSkp(CheckVM ck, Document revDoc)
        {
            // Keeps import instances that are not linked and whose CADLinkType name ends in ".skp"
            // after lowering case, so "Site.SKP" matches while a linked SketchUp file or
            // "Site.dwg" does not.
            try
            {
                // Modyfy result condition
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;
                // get import instances
                foreach (ImportInstance itm in new FilteredElementCollector(revDoc).OfClass(typeof(ImportInstance)).Cast<ImportInstance>().Where(x => !x.IsLinked && (revDoc.GetElement(x.GetTypeId()) is CADLinkType cad) && cad.Name.ToLower().EndsWith(".skp")))
                {
                    // add imports to result list
                    ElementData el = new ElementData { Name = SharedRevit.GetElementDisplayName(itm), ID = itm.Id.IntegerValue, AllowShow = true };
                    // Each matching instance is listed separately, so one SketchUp file imported
                    // twice gives two entries.
                    ck.CheckResult.ListItems.Add(el);
                }
            }
            catch (Exception ex)
            {
                SharedData.Log.AddLine(string.Format("Exception in import sketchup: {0}", ex), true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_ImportedSketchupFailed, ex);
            }
        }
    }
}
