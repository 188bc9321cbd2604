/*
 * Turns a ReportRunVM into XML text and rebuilds one from such text, with no state kept between
 * calls. GenerateXml walks the run, then each file report, heading, section (recursively), check
 * and list item, and each level has its own Create*Node method that writes that object's values as
 * attributes. ReadXml reverses the walk through CreateFileResult, CreateSection and CreateCheck,
 * so attribute names on both sides must stay in step. The reader also accepts documents with no
 * FileReports root, Report children that are not Heading elements, and sections carrying a
 * SectionResult attribute; the last are rebuilt into checks by
 * CreateChecksFromPreviousVersionSection.
 */
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    /// Contains methods for converting the <see cref="ReportRunVM"/> to and from Xml
    /// </summary>
    public static class XmlInterface
    {
        /// <summary>
        /// Generates Xml for the imputed object
        /// </summary>
        public static string GenerateXml (ReportRunVM allResults)
        {
            // Builds the whole DOM in memory and serializes it once at the end, so the result is
            // produced only if every node is created without an exception.
            var xDoc = new XmlDocument ();

            // The declaration is appended before the root element so that it is the document's
            // first child, as XML requires.
            var dec = xDoc.CreateXmlDeclaration ("1.0", "UTF-8", "yes");
            _ = xDoc.AppendChild (dec);

            var fileReports = xDoc.CreateElement ("FileReports");

            var fileReportsDate = xDoc.CreateAttribute ("Date");
            // The run date is stored as a Windows file time (a UTC tick count) written with the
            // invariant culture; ReadXml turns it back into a local DateTime with
            // DateTime.FromFileTime.
            fileReportsDate.Value = allResults.RunDate.ToFileTime ().ToString (CultureInfo.InvariantCulture);
            _ = fileReports.Attributes.Append (fileReportsDate);

            // Each file report becomes one Report child of the root, in the order of FileResults.
            foreach (var report in allResults.FileResults)
            {
                var fileNode = CreateFileReportNode (xDoc, report);
                _ = fileReports.AppendChild (fileNode);
            }
            // The root is attached only after all of its children are built; InnerXml then yields
            // the declaration followed by the root.
            _ = xDoc.AppendChild (fileReports);

            return xDoc.InnerXml;
        }
        /// <summary>
        /// Creates a <see cref="ReportRunVM"/> from the imputed Xml text
        /// </summary>
        public static ReportRunVM ReadXml (string xmlText)
        {
            // Text that is not well-formed XML is reported to the caller as null rather than as an
            // exception.
            var xDoc = new XmlDocument ();
            try
            {
                xDoc.LoadXml (xmlText);
            }
            catch
            {
                return null;
            }
            // Only the first FileReports element is used. When there is none, the text is treated
            // as a single bare Report element and read as one file result.
            var reportNodes = xDoc.GetElementsByTagName ("FileReports")[0];
            var result = new ReportRunVM ();
            if (reportNodes == null)
            {
                reportNodes = xDoc.GetElementsByTagName ("Report")[0];
                result.FileResults.Add (CreateFileResult (reportNodes));
            }
            else
            {
                // The Date attribute is optional; when it is missing, RunDate keeps the value the
                // ReportRunVM constructor gave it.
                if (reportNodes.Attributes?["Date"] != null)
                {
                    result.RunDate = DateTime.FromFileTime (long.Parse (reportNodes.Attributes["Date"].Value));
                }

                // Every child of the root is read as a Report, whatever its element name.
                foreach (XmlNode fileReport in reportNodes.ChildNodes)
                {
                    result.FileResults.Add (CreateFileResult (fileReport));
                }
            }

            // The run configuration comes from the first file report when it has one; otherwise a
            // new ConfigurationVM is built from the shared default configuration, so Config is
            // always set on a returned result.
            if (result.FileResults.Count > 0 && result.FileResults[0].Configuration != null)
            {
                result.Config = result.FileResults[0].Configuration;
            }
            else
            {
                result.Config = new ConfigurationVM (SharedData.SetupInfo.DefaultConfig);
            }

            return result;
        }

        #region Private methods
        static SectionVM CreateSection (XmlNode n, HeadingVM h)
        {
            // The SectionName, Title and Description attributes are read through the indexer
            // without a null check, so they must be present; every section and subsection gets the
            // same heading passed in by the caller.
            var sect = new SectionVM (null, "")
            {
                Name = n.Attributes["SectionName"].Value,
                Title = n.Attributes["Title"].Value,
                Description = n.Attributes["Description"].Value,
                Heading = h
            };
            // A section with a SectionResult attribute is rebuilt from its Failures and
            // ReportingResults children; its Section and Check children are not read in that case.
            if (n.Attributes?["SectionResult"] != null)
            {
                var checks = CreateChecksFromPreviousVersionSection (n);
                if (checks != null && checks.Count > 0)
                {
                    checks.ForEach (x => sect.Checks.Add (x));
                }
            }
            else
            {
                foreach (XmlNode c in n.ChildNodes)
                {
                    // Children are dispatched by element name, so nested sections recurse with the
                    // same heading and any other element name is skipped.
                    switch (c.Name)
                    {
                        case "Section":
                            sect.SubSections.Add (CreateSection (c, h));
                            break;
                        case "Check":
                            sect.Checks.Add (CreateCheck (c));
                            break;
                    }
                }
            }
            return sect;
        }
        static FileReportVM CreateFileResult (XmlNode nd)
        {
            // RevitFile, RunDate and ConfigFile are required; how the run date text and
            // configuration file are resolved is left to the FileReportVM constructor.
            string file = nd.Attributes["RevitFile"].Value;
            string dateText = nd.Attributes["RunDate"].Value;
            string cfgFile = nd.Attributes["ConfigFile"].Value;
            var result = new FileReportVM (file, cfgFile, dateText);
            // When the constructor could not supply a Configuration, the values cached on the
            // Report element are used instead. Each text value that is missing falls back to a
            // resource label, and the image path stays null.
            if (result.Configuration == null)
            {
                // Using cached configuration info
                string cfgName = nd.Attributes["ConfigTitle"]?.Value ?? MCResources.Label_UnknownLastUpdateDate;
                DateTime cfgDate;
                // A missing or non-numeric ConfigDate gives DateTime.MinValue. For example, an
                // absent attribute makes TryParse receive null and return false.
                cfgDate = long.TryParse (nd.Attributes["ConfigDate"]?.Value, out long cfgDateValue) ? DateTime.FromFileTime (cfgDateValue) : DateTime.MinValue;
                string cfgAuthor = nd.Attributes["ConfigAuthor"]?.Value ?? MCResources.Label_UnknownLastUpdateDate;
                string cfgDesc = nd.Attributes["ConfigDescription"]?.Value ?? MCResources.Label_UnknownLastUpdateDate;
                string cfgImage = nd.Attributes["ConfigImage"]?.Value;
                result.SetCachedConfig (cfgName, cfgDate, cfgAuthor, cfgDesc, cfgImage);
            }
            // If the first child is a Heading, every child is read as a Heading. A Report with no
            // children also takes this branch and ends with an empty Headings list.
            if (nd.ChildNodes.Count == 0 || nd.ChildNodes[0].Name == "Heading")
            {
                foreach (XmlNode headerNode in nd.ChildNodes)
                {
                    // HeadingText is required, while the Description attribute is optional and may
                    // yield null.
                    var header = new HeadingVM (headerNode.Attributes["HeadingText"].Value, null, headerNode.Attributes?["Description"]?.Value, "");
                    foreach (XmlNode sectNode in headerNode.ChildNodes)
                    {
                        var sect = CreateSection (sectNode, header);
                        header.AddSection (sect);
                    }
                    result.Headings.Add (header);
                }
            }
            else
            {
                // Previous version return
                var header = new HeadingVM ("Attachment F Sections", null, "", "");
                foreach (XmlNode sectNode in nd.ChildNodes)
                {
                    var sect = CreateSection (sectNode, header);
                    header.AddSection (sect);
                }
                result.Headings.Add (header);
            }
            return result;
        }
        static CheckVM CreateCheck (XmlNode n)
        {
            // The ID attribute is optional and is passed as null when absent. Type and Condition
            // must be exact enum member names, or Enum.Parse throws.
            var check = new CheckVM (null, n.Attributes?["ID"]?.Value)
            {
                Name = n.Attributes["Name"].Value,
                Description = n.Attributes["Description"].Value,
                CheckType = (CheckVM.CheckTypes)Enum.Parse (typeof (CheckVM.CheckTypes), n.Attributes["Type"].Value),
                ResultCondition = (CheckVM.ResultConditions)Enum.Parse (typeof (CheckVM.ResultConditions), n.Attributes["Condition"].Value),
                FailureMessage = n.Attributes["FailureMessage"].Value,
                CheckResult =
                {
                    ErrorMessage = n.Attributes["ErrorMessage"].Value,
                    ShowCountColumn = bool.Parse (n.Attributes["ShowCount"].Value),
                    ShowValues = bool.Parse (n.Attributes["ShowValues"].Value),
                    CheckWasRun = bool.Parse (n.Attributes["WasRun"].Value),
                    ResultCustomValue = n.Attributes["ResultCustomValue"].Value,
                    NonCountedItemsListMode = (CheckResultVM.ListMode)(n.Attributes["ListOrder"]?.Value is string s && Enum.IsDefined (typeof (CheckResultVM.ListMode), s) ? Enum.Parse (typeof (CheckResultVM.ListMode), s) : CheckResultVM.ListMode.Name)
                }
            };
            // Every child node becomes one list item whatever its element name; the writer names
            // them Elements.
            foreach (XmlNode e in n.ChildNodes)
            {
                var item = new ElementData ()
                {
                    AllowShow = bool.Parse (e.Attributes["AllowShow"].Value),
                    Name = e.Attributes["Name"].Value,
                    ID = int.Parse (e.Attributes["ID"].Value, CultureInfo.InvariantCulture),
                    FamilyName = e.Attributes["Family"].Value,
                    TypeName = e.Attributes["Type"].Value,
                    CategoryName = e.Attributes["Category"].Value,
                    ItemsCount = int.Parse (e.Attributes["Count"].Value, CultureInfo.InvariantCulture),
                    Value = e.Attributes["Value"].Value
                };
                // An empty Name falls back to the optional GenericName attribute. CreateCheckNode
                // does not write that attribute, so the fallback only matters for documents from
                // other sources.
                if (string.IsNullOrEmpty (item.Name))
                {
                    item.Name = e.Attributes["GenericName"]?.Value;
                }
                check.CheckResult.ListItems.Add (item);
            }
            return check;
        }
        static List<CheckVM> CreateChecksFromPreviousVersionSection (XmlNode sectionNode)
        {
            var results = new List<CheckVM> ();
            // The section's ErrorText, which may be null, becomes the error message of every check
            // built from this section.
            string errorMessage = sectionNode.Attributes?["ErrorText"]?.Value;
            // Failure elements are grouped by their exact message text, so all Failures nodes that
            // report the same message end up in one check.
            var combineItemsList = new Dictionary<string, List<ElementData>> ();
            foreach (XmlNode node in sectionNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Failures":
                        // The element starts empty and takes an ID and name only when both ElemID
                        // and ElemName are present.
                        var elem = new ElementData ();
                        if (node.Attributes["ElemID"] != null && node.Attributes["ElemName"] != null)
                        {
                            elem = new ElementData
                            {
                                ID = int.Parse (node.Attributes["ElemID"].Value, CultureInfo.InvariantCulture),
                                Name = node.Attributes["ElemName"].Value
                            };
                        }
                        elem.AllowShow = bool.Parse (node.Attributes["AllowShow"].Value);
                        var messages = new List<string> ();
                        // Each Failure child adds one message. An ElementData child replaces elem
                        // with a new object, so the last ElementData child decides the element
                        // that is recorded.
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            switch (child.Name)
                            {
                                case "Failure":
                                    messages.Add (child.Attributes["Description"].Value);
                                    break;
                                case "ElementData":
                                    elem = new ElementData
                                    {
                                        ID = int.Parse (child.Attributes["ID"].Value, CultureInfo.InvariantCulture),
                                        FamilyName = child.Attributes["Family"].Value,
                                        CategoryName = child.Attributes["Category"].Value,
                                        TypeName = child.Attributes["Type"].Value,
                                        Name = child.Attributes["Name"].Value
                                    };
                                    if (string.IsNullOrEmpty (elem.Name))
                                    {
                                        elem.Name = child.Attributes["GenericName"]?.Value;
                                    }
                                    break;
                            }
                        }
                        // The same element object is added under each of its messages. For
                        // example, a node with the messages A and B adds the element to the lists
                        // for both A and B.
                        foreach (var message in messages)
                        {
                            if (combineItemsList.ContainsKey (message))
                            {
                                combineItemsList[message].Add (elem);
                            }
                            else
                            {
                                combineItemsList.Add (message, new List<ElementData> { elem });
                            }
                        }
                        break;
                    case "ReportingResults":
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            // Only children whose Type is "Primary" become checks. Name,
                            // Description and Override are read from the ReportingResults node
                            // itself, so several Primary children produce checks with the same
                            // name.
                            if (child.Attributes["Type"].Value == "Primary")
                            {
                                var upgraded = new CheckVM (null, "")
                                {
                                    Name = node.Attributes["Name"].Value,
                                    Description = node.Attributes["Description"].Value,
                                    ResultCondition = CheckVM.ResultConditions.CountAndList,
                                    CheckResult =
                                    {
                                        ResultCustomValue = node.Attributes["Override"].Value,
                                        ShowValues = bool.Parse(child.Attributes["ShowValues"].Value),
                                        ShowCountColumn = bool.Parse(child.Attributes["ShowCount"].Value),
                                        ErrorMessage = errorMessage,
                                        CheckWasRun = true
                                    }
                                };
                                // Each child of a Primary result becomes one list item, using the
                                // ElementName and ElementID attributes.
                                foreach (XmlNode element in child.ChildNodes)
                                {
                                    var item = new ElementData
                                    {
                                        Name = element.Attributes["ElementName"].Value,
                                        ID = int.Parse (element.Attributes["ElementID"].Value, CultureInfo.InvariantCulture),
                                        ItemsCount = int.Parse (element.Attributes["Count"].Value),
                                        AllowShow = bool.Parse (element.Attributes["AllowShow"].Value),
                                        Value = element.Attributes["Value"].Value
                                    };
                                    upgraded.CheckResult.ListItems.Add (item);
                                }
                                // Checks from ReportingResults are added in document order, before
                                // any of the grouped failure checks.
                                results.Add (upgraded);
                            }
                        }
                        break;
                }
            }
            // One Custom check is created per distinct message, with the message as its failure
            // text and its grouped elements as the list. For example, three Failures nodes sharing
            // one message produce one check with three items.
            foreach (var message in combineItemsList)
            {
                var check = new CheckVM (null, "")
                {
                    Name = MCResources.DefaultText_UpgradedCheckName,
                    Description = MCResources.DefaultText_UpgradedCheckDescription,
                    ResultCondition = (message.Value.Count > 0) ? CheckVM.ResultConditions.CountAndList : CheckVM.ResultConditions.CountOnly,
                    CheckType = CheckVM.CheckTypes.Custom,
                    FailureMessage = message.Key,
                    CheckResult =
                    {
                        ErrorMessage = errorMessage,
                        CheckWasRun = true
                    }
                };
                message.Value.ForEach (x => check.CheckResult.ListItems.Add (x));
                results.Add (check);
            }
            return results;
        }

        /// <summary>
        /// Writes the same attribute names that CreateCheck reads. Enums are written as their
        /// member names and booleans as "True" or "False", so the values parse back unchanged.
        /// </summary>
        static XmlNode CreateCheckNode (XmlDocument xDoc, CheckVM check)
        {
            var checkNode = xDoc.CreateElement ("Check");

            var chkNodeId = xDoc.CreateAttribute ("ID");
            // Id is written through ToString, and CreateCheck passes the text straight back to the
            // CheckVM constructor.
            chkNodeId.Value = check.Id.ToString ();
            _ = checkNode.Attributes.Append (chkNodeId);

            var chkName = xDoc.CreateAttribute ("Name");
            chkName.Value = check.Name;
            _ = checkNode.Attributes.Append (chkName);

            var chkDesc = xDoc.CreateAttribute ("Description");
            chkDesc.Value = check.Description;
            _ = checkNode.Attributes.Append (chkDesc);

            var chkType = xDoc.CreateAttribute ("Type");
            chkType.Value = check.CheckType.ToString ();
            _ = checkNode.Attributes.Append (chkType);

            var chkCond = xDoc.CreateAttribute ("Condition");
            chkCond.Value = check.ResultCondition.ToString ();
            _ = checkNode.Attributes.Append (chkCond);

            var chkFailureMessage = xDoc.CreateAttribute ("FailureMessage");
            chkFailureMessage.Value = check.FailureMessage;
            _ = checkNode.Attributes.Append (chkFailureMessage);

            var chkErrorMessage = xDoc.CreateAttribute ("ErrorMessage");
            chkErrorMessage.Value = check.CheckResult.ErrorMessage;
            _ = checkNode.Attributes.Append (chkErrorMessage);

            var chkShowColumn = xDoc.CreateAttribute ("ShowCount");
            chkShowColumn.Value = check.CheckResult.ShowCountColumn.ToString ();
            _ = checkNode.Attributes.Append (chkShowColumn);

            var chkShowValues = xDoc.CreateAttribute ("ShowValues");
            chkShowValues.Value = check.CheckResult.ShowValues.ToString ();
            _ = checkNode.Attributes.Append (chkShowValues);

            var chkResultCust = xDoc.CreateAttribute ("ResultCustomValue");
            chkResultCust.Value = check.CheckResult.ResultCustomValue;
            _ = checkNode.Attributes.Append (chkResultCust);

            var checkWasRun = xDoc.CreateAttribute ("WasRun");
            checkWasRun.Value = check.CheckResult.CheckWasRun.ToString ();
            _ = checkNode.Attributes.Append (checkWasRun);

            var sortMode = xDoc.CreateAttribute ("ListOrder");
            sortMode.Value = check.CheckResult.NonCountedItemsListMode.ToString ();
            _ = checkNode.Attributes.Append (sortMode);

            // Each list item becomes one Elements child. Its ID and Count are written with the
            // invariant culture so that CreateCheck's parsing agrees.
            foreach (var item in check.CheckResult.ListItems)
            {
                var chkElem = xDoc.CreateElement ("Elements");

                var elemAllowShow = xDoc.CreateAttribute ("AllowShow");
                elemAllowShow.Value = item.AllowShow.ToString ();
                _ = chkElem.Attributes.Append (elemAllowShow);

                var elemName = xDoc.CreateAttribute ("Name");
                elemName.Value = item.Name;
                _ = chkElem.Attributes.Append (elemName);

                var elemID = xDoc.CreateAttribute ("ID");
                elemID.Value = item.ID.ToString (CultureInfo.InvariantCulture);
                _ = chkElem.Attributes.Append (elemID);

                var elemFam = xDoc.CreateAttribute ("Family");
                elemFam.Value = item.FamilyName;
                _ = chkElem.Attributes.Append (elemFam);

                var elemType = xDoc.CreateAttribute ("Type");
                elemType.Value = item.TypeName;
                _ = chkElem.Attributes.Append (elemType);

                var elemCat = xDoc.CreateAttribute ("Category");
                elemCat.Value = item.CategoryName;
                _ = chkElem.Attributes.Append (elemCat);

                var elemCount = xDoc.CreateAttribute ("Count");
                elemCount.Value = item.ItemsCount.ToString (CultureInfo.InvariantCulture);
                _ = chkElem.Attributes.Append (elemCount);

                var elemValue = xDoc.CreateAttribute ("Value");
                elemValue.Value = item.Value;
                _ = chkElem.Attributes.Append (elemValue);

                _ = checkNode.AppendChild (chkElem);
            }

            return checkNode;
        }
        /// <summary>
        /// Subsections are written before the section's own checks. The reader dispatches on
        /// element names, so this order changes only the document layout, not what is read back.
        /// </summary>
        static XmlNode CreateSectionNode (XmlDocument xDoc, SectionVM section)
        {
            var sectionNode = xDoc.CreateElement ("Section");

            var sectionName = xDoc.CreateAttribute ("SectionName");
            sectionName.Value = section.Name;
            _ = sectionNode.Attributes.Append (sectionName);

            var sectionTitle = xDoc.CreateAttribute ("Title");
            sectionTitle.Value = section.Title;
            _ = sectionNode.Attributes.Append (sectionTitle);

            var sectionDesc = xDoc.CreateAttribute ("Description");
            sectionDesc.Value = section.Description;
            _ = sectionNode.Attributes.Append (sectionDesc);

            foreach (var subSect in section.SubSections)
            {
                // The method calls itself for each subsection, so nesting depth in the XML follows
                // the depth of the SectionVM tree.
                _ = sectionNode.AppendChild (CreateSectionNode (xDoc, subSect));
            }
            foreach (var chk in section.Checks)
            {
                _ = sectionNode.AppendChild (CreateCheckNode (xDoc, chk));
            }

            return sectionNode;
        }
        /// <summary>
        /// Writes the HeadingText and Description attributes that CreateFileResult reads, followed
        /// by one Section child for each section in order.
        /// </summary>
        static XmlNode CreateHeadingNode (XmlDocument xDoc, HeadingVM heading)
        {
            XmlNode headingNode = xDoc.CreateElement ("Heading");

            var headingText = xDoc.CreateAttribute ("HeadingText");
            headingText.Value = heading.HeaderValue;
            _ = headingNode.Attributes.Append (headingText);

            var headingDesc = xDoc.CreateAttribute ("Description");
            headingDesc.Value = heading.Description;
            _ = headingNode.Attributes.Append (headingDesc);

            foreach (var section in heading.Sections)
            {
                _ = headingNode.AppendChild (CreateSectionNode (xDoc, section));
            }
            return headingNode;
        }
        /// <summary>
        /// Configuration must not be null here, because its title, date, author, description and
        /// image path are copied onto the Report element. CreateFileResult uses these cached values
        /// when the configuration cannot be restored.
        /// </summary>
        static XmlNode CreateFileReportNode (XmlDocument xDoc, FileReportVM fileReport)
        {
            XmlNode report = xDoc.CreateElement ("Report");

            var revitFile = xDoc.CreateAttribute ("RevitFile");
            revitFile.Value = fileReport.RevitFile;
            _ = report.Attributes.Append (revitFile);

            var runDate = xDoc.CreateAttribute ("RunDate");
            // The run date is written in its display form, and CreateFileResult hands that text
            // unchanged to the FileReportVM constructor.
            runDate.Value = fileReport.DateDisplay;
            _ = report.Attributes.Append (runDate);

            var cfgFile = xDoc.CreateAttribute ("ConfigFile");
            cfgFile.Value = fileReport.ConfigFile;
            _ = report.Attributes.Append (cfgFile);

            var cfgName = xDoc.CreateAttribute ("ConfigTitle");
            cfgName.Value = fileReport.Configuration.Title;
            _ = report.Attributes.Append (cfgName);

            var cfgDate = xDoc.CreateAttribute ("ConfigDate");
            // The configuration date is written as an invariant-culture file time, which
            // CreateFileResult reads back with long.TryParse and DateTime.FromFileTime.
            cfgDate.Value = fileReport.Configuration.LastUpdate.ToFileTime ().ToString (CultureInfo.InvariantCulture);
            _ = report.Attributes.Append (cfgDate);

            var cfgAuthor = xDoc.CreateAttribute ("ConfigAuthor");
            cfgAuthor.Value = fileReport.Configuration.Author;
            _ = report.Attributes.Append (cfgAuthor);

            var cfgDesc = xDoc.CreateAttribute ("ConfigDescription");
            cfgDesc.Value = fileReport.Configuration.Description;
            _ = report.Attributes.Append (cfgDesc);

            var cfgImage = xDoc.CreateAttribute ("ConfigImage");
            cfgImage.Value = fileReport.Configuration.ImagePath;
            _ = report.Attributes.Append (cfgImage);

            // Heading children are written after all of the attributes, which gives the
            // Heading-first layout that CreateFileResult detects by checking the first child's
            // name.
            foreach (var heading in fileReport.Headings)
            {
                XmlNode headingNode = CreateHeadingNode (xDoc, heading);
                _ = report.AppendChild (headingNode);
            }
            return report;
        }

        #endregion Private methods
    }
}
