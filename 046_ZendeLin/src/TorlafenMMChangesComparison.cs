/*
 * Compares two model sources, ms1 as the left side and ms2 as the right, and turns their
 * differences into either a grouped change report or a set of tree-shaped data sets that are
 * written to the sheets of a spreadsheet. CompareObjects does the shared work for both paths. It
 * pairs each left item with an equal right item through IList.IndexOf and classifies the pair as
 * identical, different, left-only or error. In bidirectional mode it also appends the right items
 * that have no left counterpart. Each Compare* builder runs it on one kind of metamodel object,
 * walks the result, and adds top rows and nested sub-rows styled with four row-style objects
 * created once in the constructor. CompareCommonMMObjects runs seven of these builders in a fixed
 * order, writing one sheet each between StartDocument and EndDocument.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

using QuanoLix;

using AlfaCore;
using PrideRen;
using MibeNor;

namespace ZendeLin
{
    /// <summary>
    /// Holds one fixed pair of model sources for its whole life. The data-set builders read ms1 and
    /// ms2 directly instead of taking parameters, so comparing a different pair needs a new
    /// instance.
    /// </summary>
    public class AlfaMMChangesComparison
    {
        /// <summary>
        /// ms1 is the left side in every comparison. Its Context creates every data set, and the
        /// spreadsheet writer is built from it.
        /// </summary>
        AlfaModelSource ms1, ms2;
        /// <summary>
        /// Replaced by a fresh instance on each CompareMMByXMLDefinitions call, so a report
        /// returned earlier is not extended by later calls.
        /// </summary>
        AlfaMMChangesReport report;
        /// <summary>
        /// Shared row styles: bold header rows, regular detail rows, and bold red and green rows.
        /// The same instances are assigned to every row of that kind; no new style is created per
        /// row.
        /// </summary>
        AlfaDataSetRowInfo grpRowInfo, objRowInfo, redGrpRowInfo, greenGrpRowInfo;

        public AlfaMMChangesComparison(
            AlfaModelSource ms1,
            AlfaModelSource ms2
            )
        {
            // The references are stored without null checks. A null model source only fails later,
            // when a builder first reads its members.
            this.ms1 = ms1;
            this.ms2 = ms2;

            report = new AlfaMMChangesReport();

            // grpRowInfo marks group rows for changed items (bold 11pt). objRowInfo marks the
            // detail rows beneath them (regular 10pt).
            grpRowInfo = new AlfaDataSetRowInfo();
            grpRowInfo.Font = new Font("Tahoma", 11, FontStyle.Bold);

            objRowInfo = new AlfaDataSetRowInfo();
            objRowInfo.Font = new Font("Tahoma", 10, FontStyle.Regular);

            // The red and green variants share the bold group font, so one-sided items read as
            // group rows that differ only in colour.
            redGrpRowInfo = new AlfaDataSetRowInfo();
            redGrpRowInfo.Font = new Font("Tahoma", 11, FontStyle.Bold);
            redGrpRowInfo.FgColor = Color.Red;

            greenGrpRowInfo = new AlfaDataSetRowInfo();
            greenGrpRowInfo.Font = new Font("Tahoma", 11, FontStyle.Bold);
            greenGrpRowInfo.FgColor = Color.Green;
        }

        /// <summary>
        /// Builds a report keyed by container name. The keys are every container from
        /// GetAllContainers plus "Classes" and "Enums", each mapped to a list of change entries
        /// with identical items left out. bBidirectional decides whether items that exist only on
        /// the right side are reported.
        /// </summary>
        public AlfaMMChangesReport CompareMMByXMLDefinitions(bool bBidirectional)
        {
            // A new report per call keeps entries from earlier comparisons out of the result.
            report = new AlfaMMChangesReport();
            report.SrcCaption = "Database";
            report.TrgCaption = "";

            AlfaModelSource srcMS = ms1, trgMS = ms2;
            AlfaNameObjectCollection srcSet1 = trgMS.ViewManager.GetAllContainers();
            AlfaNameObjectCollection trgSet1 = srcMS.ViewManager.GetAllContainers();

            // Sorting happens in place on the models' own class collections. CompareObjects keeps
            // the order of its input, so this is what makes the class entries come out by name.
            trgMS.Classes.SortByName();
            srcMS.Classes.SortByName();
            // Classes and enums are added under fixed keys to the container collections, so the
            // loop below treats them exactly like any view container.
            srcSet1.Add("Classes", trgMS.Classes);
            trgSet1.Add("Classes", srcMS.Classes);
            srcSet1.Add("Enums", trgMS.EnumManager.Enums);
            trgSet1.Add("Enums", srcMS.EnumManager.Enums);

            // Keys come from srcSet1 only, and each key is looked up in trgSet1. A key whose list
            // is missing on one side reaches CompareObjects as a null list, which it accepts.
            for (int i = 0; i < srcSet1.Keys.Count; i++)
            {
                string key = srcSet1.Keys[i];
                // The stored lists must be ArrayList instances; any other non-null list type makes
                // this cast throw InvalidCastException.
                ArrayList srcObjs = (ArrayList)srcSet1[key];
                ArrayList trgObjs = (ArrayList)trgSet1[key];
                
                // bAddOnlyDifference is true here, so identical objects are dropped. A non-zero
                // count therefore means at least one different, one-sided or error entry.
                AlfaMMObjectChangesInfoArray changes = CompareObjects(
                    srcObjs, trgObjs, bBidirectional, true);
                // Containers without any difference get no entry in the report at all.
                if (changes.Count > 0)
                {
                    report.Add(changes, key);
                }
            }

            return report;
        }

        /// <summary>
        /// Two passes. The first yields one entry per left item, in left order. The second appends
        /// right-only items in right order. Matching uses the element type's Equals through
        /// IndexOf, while Identical versus Different comes from XmlSerializableUtils.Equals, so a
        /// matched pair can still be Different. Example: left [A,B], right [B',C], where B equals
        /// B' but serialises differently, bidirectional, bAddOnlyDifference false gives [A
        /// LeftOnly, B Different, C RightOnly].
        /// </summary>
        private AlfaMMObjectChangesInfoArray
            CompareObjects(IList srcObjs, IList trgObjs
                , bool bBidirectional, bool bAddOnlyDifference)
        {
            AlfaMMObjectChangesInfoArray diffs = new AlfaMMObjectChangesInfoArray();

            // A null left list skips the first pass entirely; with bidirectional mode every right
            // item then becomes RightOnly.
            if (srcObjs != null)
            {
                for (int i = 0; i < srcObjs.Count; i++)
                {
                    // The cast sits before the try. An element that does not implement
                    // IAlfaXmlSerializable throws out of CompareObjects instead of becoming an
                    // Error entry.
                    AlfaMMObjectChangesInfo diff =
                        AlfaMMObjectChangesInfo.CreateFromLeft((IAlfaXmlSerializable)srcObjs[i]);

                    try
                    {
                        // An entry already flagged as an error by CreateFromLeft skips matching
                        // and keeps whatever state that factory gave it. It still reaches the
                        // filter below.
                        if (!diff.IsError)
                        {
                            if (trgObjs != null)
                            {
                                // With a null right list, RightObject stays unset and the item
                                // falls through to LeftOnly.
                                diff.RightObject = FindMMObject(diff.LeftObject, trgObjs);
                            }

                            // The right object found by FindMMObject is the instance stored in the
                            // right list. Later code can therefore read right-side values directly
                            // from diff.RightObject.
                            if (diff.RightObject != null)
                            {
                                if (XmlSerializableUtils.Equals((IAlfaXmlSerializable)diff.LeftObject, (IAlfaXmlSerializable)diff.RightObject, true))
                                {
                                    diff.State = AlfaMMObjectChangesInfo.States.Identical;
                                }
                                else
                                {
                                    diff.State = AlfaMMObjectChangesInfo.States.Different;
                                }
                            }
                            else
                            {
                                diff.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        diff.Caption = ex.Message;
                        diff.State = AlfaMMObjectChangesInfo.States.Error;
                    }

                    // Only Identical entries are filtered; Different, LeftOnly and Error entries
                    // all stay in the result.
                    if (bAddOnlyDifference && diff.State == AlfaMMObjectChangesInfo.States.Identical)
                    {
                        continue;
                    }

                    diffs.Add(diff);
                }
            }

            // Right items that matched a left item are not added again here. The left pass already
            // represents each such pair with one entry, so a pair never appears twice.
            if (bBidirectional && trgObjs != null)
            {
                for (int i = 0; i < trgObjs.Count; i++)
                {
                    // Built from scratch rather than through CreateFromLeft: the right object
                    // fills RightObject, ObjectType and Caption, and LeftObject stays null unless
                    // a match is found.
                    AlfaMMObjectChangesInfo diff = new AlfaMMObjectChangesInfo();

                    try
                    {
                    diff.RightObject = (IAlfaXmlSerializable)trgObjs[i];
                    diff.ObjectType = diff.RightObject.GetType();
                    diff.Caption = diff.RightObject.ToString();

                    if (srcObjs != null)
                    {
                        diff.LeftObject = FindMMObject(diff.RightObject, srcObjs);
                    }

                    // Only unmatched right items become entries, so this pass adds nothing but
                    // RightOnly rows to the result.
                    if (diff.LeftObject == null)
                    {
                        diff.State = AlfaMMObjectChangesInfo.States.RightOnly;
                        diffs.Add(diff);
                    }
                    }
                    catch (Exception e)
                    {
                        diff.State = AlfaMMObjectChangesInfo.States.Error;
                        diff.Comment = e.Message;
                    }
                }
            }

            return diffs;
        }

        /// <summary>
        /// IndexOf relies on the elements' Equals, so the first element of anArray that equals
        /// anObj is returned, or null when there is none. Callers get the counterpart instance from
        /// the other model, not the object they passed in.
        /// </summary>
        private IAlfaXmlSerializable FindMMObject(object anObj, IList anArray)
        {
            int index = anArray.IndexOf(anObj);
            if (index != -1)
            {
                return (IAlfaXmlSerializable)anArray[index];
            }
            return null;
        }

        /// <summary>
        /// Writes seven comparison sheets to one workbook. StartDocument and EndDocument both
        /// receive 7, matching the seven sheets, and each block first selects a sheet by its
        /// 1-based index before naming it and writing the table. Adding a sheet means updating both
        /// counts and the following indices.
        /// </summary>
        public void CompareCommonMMObjects(string xlsFileName)
        {
            // The render settings are only used to build the writer; ExportType is set to Export
            // before the writer is created.
            PORenderSettings renderSettings = new PORenderSettings();
            renderSettings.ExportType = AlfaExportType.Export;

            AlfaDataSetExcelWriter sw = new AlfaDataSetExcelWriter(
                ms1, renderSettings);
            
            // Each builder runs just before its sheet is written, so an exception in any of them
            // stops the sequence before Save and no file is written.
            sw.StartDocument(7);

            AlfaDataSet ds;
            // Classes are compared with identical entries kept, so this sheet can show
            // property-level changes of classes whose XML compares equal.
            ds = CompareClasses();
            sw.Xls.ActiveSheet = 1;
            sw.Xls.SheetName = "Classes";
            sw.WriteTable(ds);

            ds = CompareBusinessFunctions();
            sw.Xls.ActiveSheet = 2;
            sw.Xls.SheetName = "Business Functions";
            sw.WriteTable(ds);
            
            ds = CompareObjectViews();
            sw.Xls.ActiveSheet = 3;
            sw.Xls.SheetName = "Object Views";
            sw.WriteTable(ds);
            
            ds = CompareGraphicViews();
            sw.Xls.ActiveSheet = 4;
            sw.Xls.SheetName = "Graphic Views";
            sw.WriteTable(ds);
            
            ds = ComparePresentationObjects();
            sw.Xls.ActiveSheet = 5;
            sw.Xls.SheetName = "Presentation Objects";
            sw.WriteTable(ds);
            
            ds = CompareEditors();
            sw.Xls.ActiveSheet = 6;
            sw.Xls.SheetName = "Editors";
            sw.WriteTable(ds);
            
            ds = CompareClassSettings();
            sw.Xls.ActiveSheet = 7;
            sw.Xls.SheetName = "Class Settings";
            sw.WriteTable(ds);
            
            // The count passed here matches the one given to StartDocument.
            sw.EndDocument(7);
            sw.Xls.Save(xlsFileName);
        }

        /// <summary>
        /// One top-level row per class that was added, removed or changed, with property-level
        /// sub-rows beneath changed classes. Unlike the other builders, it asks CompareObjects to
        /// keep identical classes, because a class whose XML compares equal may still differ in its
        /// GlobalProperties and is reported once any property differs.
        /// </summary>
        private AlfaCore.AlfaDataSet CompareClasses()
        {
            AlfaDataSet ds = ms1.Context.CreateDataSet();
            // IsTree together with TreeLevel 2 lets rows carry sub-rows, which hold the right-side
            // values and the property changes.
            ds.IsTree = true;
            ds.AddColumn("State", AlfaValueType.String, false);
            ds.AddColumn("Type", AlfaValueType.String, false);
            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddColumn("Caption", AlfaValueType.String, false);
            ds.AddColumn("TechName", AlfaValueType.String, false);
            ds.AddColumn("IntegrityInfo", AlfaValueType.String, false);
            ds.AddColumn("Property.Type", AlfaValueType.String, false);
            
            // The column info supplies display headers, which may differ from the internal column
            // names used with GetColIndex, for example "TechName" is shown as "Technical Name".
            ds.Info = new AlfaDataSetInfo();
            ds.Info.TreeLevel = 2;
            ds.Info.CreateColInfo("State", ds.GetColIndex("State"));
            ds.Info.CreateColInfo("Type", ds.GetColIndex("Type"));
            ds.Info.CreateColInfo("Name", ds.GetColIndex("Name"));
            ds.Info.CreateColInfo("Caption", ds.GetColIndex("Caption"));
            ds.Info.CreateColInfo("Technical Name", ds.GetColIndex("TechName"));
            ds.Info.CreateColInfo("Integrity Info", ds.GetColIndex("IntegrityInfo"));
            ds.Info.CreateColInfo("Property Type", ds.GetColIndex("Property.Type"));

            AlfaMMObjectChangesInfoArray classes = 
                CompareObjects(ms1.Classes, ms2.Classes, true, false);
            for (int i = 0; i < classes.Count; i++)
            {
                AlfaMMObjectChangesInfo classInfo = (AlfaMMObjectChangesInfo)classes[i];

                switch (classInfo.State)
                {
                    // A class found only in ms1 is reported as "Added" with the green style.
                    case AlfaMMObjectChangesInfo.States.LeftOnly:
                        {
                            AlfaClass cls = (AlfaClass)classInfo.LeftObject;
                            AlfaDataSetRow row = ds.AddEmptyRow();
                            row.RowInfo = greenGrpRowInfo;
                            row.Values[ds.GetColIndex("Type")].Set("CLASS");
                            row.Values[ds.GetColIndex("Name")].Set(cls.Name);
                            row.Values[ds.GetColIndex("Caption")].Set(cls.Caption);
                            row.Values[ds.GetColIndex("TechName")].Set(cls.TechName);
                            row.Values[ds.GetColIndex("State")].Set("Added");
                            break;
                        }
                    // A class found only in ms2 is reported as "Removed" with the red style.
                    case AlfaMMObjectChangesInfo.States.RightOnly:
                        {
                            AlfaClass cls = (AlfaClass)classInfo.RightObject;
                            AlfaDataSetRow row = ds.AddEmptyRow();
                            row.RowInfo = redGrpRowInfo;
                            row.Values[ds.GetColIndex("Type")].Set("CLASS");
                            row.Values[ds.GetColIndex("Name")].Set(cls.Name);
                            row.Values[ds.GetColIndex("Caption")].Set(cls.Caption);
                            row.Values[ds.GetColIndex("TechName")].Set(cls.TechName);
                            row.Values[ds.GetColIndex("State")].Set("Removed");
                            break;
                        }
                    // Different and Identical share one block; the property comparison below
                    // decides whether an Identical class gets a row at all.
                    case AlfaMMObjectChangesInfo.States.Different:
                    case AlfaMMObjectChangesInfo.States.Identical:
                        {
                            AlfaClass cls1 = (AlfaClass)classInfo.LeftObject;
                            AlfaClass cls2 = (AlfaClass)classInfo.RightObject;

                            // Identical properties are dropped, so props holds only changed,
                            // one-sided or error entries.
                            AlfaMMObjectChangesInfoArray props =
                                CompareObjects(cls1.GlobalProperties, cls2.GlobalProperties, true, true);
                            // Example: a class that is Identical at class level but whose ms1 side
                            // has one non-public property missing from ms2 still gets a "Changed"
                            // row, because props.Count is 1.
                            if (classInfo.State == AlfaMMObjectChangesInfo.States.Different || props.Count > 0)
                            {

                                // The header row shows the ms1 values; right-side values that
                                // differ go into the sub-row below.
                                AlfaDataSetRow row = ds.AddEmptyRow();
                                row.RowInfo = grpRowInfo;
                                row.Values[ds.GetColIndex("Type")].Set("CLASS");
                                row.Values[ds.GetColIndex("Name")].Set(cls1.Name);
                                row.Values[ds.GetColIndex("Caption")].Set(cls1.Caption);
                                row.Values[ds.GetColIndex("TechName")].Set(cls1.TechName);
                                row.Values[ds.GetColIndex("State")].Set("Changed");

                                // One shared sub-row collects the ms2 values of caption, technical
                                // name and integrity info. It is created lazily at the first
                                // difference. If only TechName differs, the sub-row holds just
                                // TechName and its other cells stay empty.
                                AlfaDataSetRow subRow = null;

                                // Equals is called on the ms1 value, so a null Caption or TechName
                                // on the left class throws here.
                                if (!cls1.Caption.Equals(cls2.Caption))
                                {
                                    subRow = row.CreateSubRow();
                                    subRow.Values[ds.GetColIndex("Caption")].Set(cls2.Caption);
                                }
                                if (!cls1.TechName.Equals(cls2.TechName))
                                {
                                    if (subRow == null) subRow = row.CreateSubRow();
                                    subRow.Values[ds.GetColIndex("TechName")].Set(cls2.TechName);
                                }
                                // Unlike caption and technical name, the ms1 integrity info is
                                // written into the header row as well, and only when the two
                                // values differ, so the column stays empty for unchanged classes.
                                if (cls1.IntegrityInfoXml != cls2.IntegrityInfoXml)
                                {
                                    if (subRow == null) subRow = row.CreateSubRow();
                                    row.Values[ds.GetColIndex("IntegrityInfo")].Set(cls1.IntegrityInfoXml);
                                    subRow.Values[ds.GetColIndex("IntegrityInfo")].Set(cls2.IntegrityInfoXml);
                                }

                                // Property rows are created as children of the class row, after
                                // the optional value sub-row, so they sit beside it at the same
                                // tree depth.
                                foreach(AlfaMMObjectChangesInfo info in props)
                                {
                                    switch (info.State)
                                    {
                                        case AlfaMMObjectChangesInfo.States.LeftOnly:
                                            {
                                                AlfaProperty prop = (AlfaProperty)info.LeftObject;
                                                // Added and removed properties appear only when they
                                                // are not public; public ones produce no row.
                                                // Changed properties below are listed regardless of
                                                // IsPublic.
                                                if(!prop.IsPublic)
                                                {
                                                    AlfaDataSetRow subRow0 = row.CreateSubRow();
                                                    subRow0.RowInfo = greenGrpRowInfo;
                                                    subRow0.Values[ds.GetColIndex("State")].Set("Added");
                                                    subRow0.Values[ds.GetColIndex("Type")].Set("PROPERTY");
                                                    subRow0.Values[ds.GetColIndex("Name")].Set(prop.Name);
                                                    subRow0.Values[ds.GetColIndex("Caption")].Set(prop.Caption);
                                                    subRow0.Values[ds.GetColIndex("TechName")].Set(prop.TechName);
                                                }
                                                break;
                                            }
                                        case AlfaMMObjectChangesInfo.States.RightOnly:
                                            {
                                                AlfaProperty prop = (AlfaProperty)info.RightObject;
                                                if(!prop.IsPublic)
                                                {
                                                    AlfaDataSetRow subRow0 = row.CreateSubRow();
                                                    subRow0.RowInfo = redGrpRowInfo;
                                                    subRow0.Values[ds.GetColIndex("State")].Set("Removed");
                                                    subRow0.Values[ds.GetColIndex("Type")].Set("PROPERTY");
                                                    subRow0.Values[ds.GetColIndex("Name")].Set(prop.Name);
                                                    subRow0.Values[ds.GetColIndex("Caption")].Set(prop.Caption);
                                                    subRow0.Values[ds.GetColIndex("TechName")].Set(prop.TechName);
                                                }
                                                break;
                                            }
                                        // A changed property gets its own red "Changed" row with
                                        // the ms1 values, including TechNameDefault and Type. A
                                        // nested sub-row, created lazily like the class-level one,
                                        // holds only the ms2 values that differ.
                                        case AlfaMMObjectChangesInfo.States.Different:
                                            {
                                                AlfaProperty prop1 = (AlfaProperty)info.LeftObject;
                                                AlfaProperty prop2 = (AlfaProperty)info.RightObject;
                                                AlfaDataSetRow subRow0 = row.CreateSubRow();
                                                subRow0.RowInfo = redGrpRowInfo;
                                                subRow0.Values[ds.GetColIndex("State")].Set("Changed");
                                                subRow0.Values[ds.GetColIndex("Name")].Set(prop1.Name);
                                                subRow0.Values[ds.GetColIndex("Type")].Set("PROPERTY");
                                                subRow0.Values[ds.GetColIndex("Caption")].Set(prop1.Caption);
                                                subRow0.Values[ds.GetColIndex("TechName")].Set(prop1.TechNameDefault);
                                                subRow0.Values[ds.GetColIndex("Property.Type")].Set(prop1.Type);

                                                AlfaDataSetRow subRow1 = null;

                                                if (!prop1.Caption.Equals(prop2.Caption))
                                                {
                                                    subRow1 = subRow0.CreateSubRow();
                                                    subRow1.Values[ds.GetColIndex("Caption")].Set(prop2.Caption);
                                                }
                                                if (!prop1.TechNameDefault.Equals(prop2.TechNameDefault))
                                                {
                                                    if (subRow1 == null) subRow1 = subRow0.CreateSubRow();
                                                    subRow1.Values[ds.GetColIndex("TechName")].Set(prop2.TechNameDefault);
                                                }
                                                // Unlike caption and technical name, Type is
                                                // compared with the inequality operator rather than
                                                // Equals.
                                                if (prop1.Type != prop2.Type)
                                                {
                                                    if (subRow1 == null) subRow1 = subRow0.CreateSubRow();
                                                    subRow1.Values[ds.GetColIndex("Property.Type")].Set(prop2.Type);
                                                }

                                                break;
                                            }
                                    }
                                }
                            }
                            break;
                        }
                }
            }

            return ds;
        }

        /// <summary>
        /// One top row per class-settings entry that differs or exists on one side only. For a
        /// Different entry the row carries every ms1 value and a sub-row carries every ms2 value,
        /// not just the fields that differ. One-sided entries fill every text column but leave the
        /// Boolean Default column unset.
        /// </summary>
        public AlfaCore.AlfaDataSet CompareClassSettings()
        {
            AlfaDataSet ds = ms1.Context.CreateDataSet();
            ds.IsTree = true;
            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddColumn("ClassName", AlfaValueType.String, false);
            ds.AddColumn("Stereotype", AlfaValueType.String, false);
            ds.AddColumn("Icon", AlfaValueType.String, false);
            ds.AddColumn("Selector", AlfaValueType.String, false);
            ds.AddColumn("Editor", AlfaValueType.String, false);
            ds.AddColumn("GraphicView", AlfaValueType.String, false);
            ds.AddColumn("ObjectView", AlfaValueType.String, false);
            ds.AddColumn("Wizard", AlfaValueType.String, false);
            // Default is the only Boolean column. Its cells are set only for Different entries, on
            // both the row and its sub-row.
            ds.AddColumn("Default", AlfaValueType.Boolean, false);

            ds.Info = new AlfaDataSetInfo();
            ds.Info.TreeLevel = 2;
            ds.Info.CreateColInfo("Name", ds.GetColIndex("Name"));
            ds.Info.CreateColInfo("Class", ds.GetColIndex("ClassName"));
            ds.Info.CreateColInfo("Stereotype", ds.GetColIndex("Stereotype"));
            ds.Info.CreateColInfo("Icon", ds.GetColIndex("Icon"));
            ds.Info.CreateColInfo("Selector", ds.GetColIndex("Selector"));
            ds.Info.CreateColInfo("Editor", ds.GetColIndex("Editor"));
            ds.Info.CreateColInfo("Graphic View", ds.GetColIndex("GraphicView"));
            ds.Info.CreateColInfo("Object View", ds.GetColIndex("ObjectView"));
            ds.Info.CreateColInfo("Wizard", ds.GetColIndex("Wizard"));
            ds.Info.CreateColInfo("Default", ds.GetColIndex("Default"));

            // Identical entries are already filtered out by CompareObjects, so the Identical case
            // below never receives an entry from this call.
            AlfaMMObjectChangesInfoArray changes =
                CompareObjects(ms1.ViewManager.ClassSettingsArray, ms2.ViewManager.ClassSettingsArray, true, true);
            for (int i = 0; i < changes.Count; i++)
            {
                AlfaMMObjectChangesInfo info = (AlfaMMObjectChangesInfo)changes[i];

                switch (info.State)
                {
                    // Error entries are skipped silently; a settings entry that failed to compare
                    // does not appear on the sheet.
                    case AlfaMMObjectChangesInfo.States.Error:
                        continue;
                    case AlfaMMObjectChangesInfo.States.Identical:
                        continue;
                    case AlfaMMObjectChangesInfo.States.Different:
                        {
                            QuanoLix.AlfaClassSettings cs1 = (QuanoLix.AlfaClassSettings)info.LeftObject;
                            AlfaDataSetRow row = ds.AddEmptyRow();
                            row.RowInfo = grpRowInfo;
                            row.Values[ds.GetColIndex("Name")].Set(cs1.Name);
                            row.Values[ds.GetColIndex("ClassName")].Set(cs1.ClassName);
                            row.Values[ds.GetColIndex("Stereotype")].Set(cs1.Stereotype);
                            row.Values[ds.GetColIndex("Icon")].Set(cs1.Picture);
                            row.Values[ds.GetColIndex("Selector")].Set(cs1.Selector);
                            row.Values[ds.GetColIndex("Editor")].Set(cs1.EditView);
                            row.Values[ds.GetColIndex("GraphicView")].Set(cs1.GraphicView);
                            row.Values[ds.GetColIndex("ObjectView")].Set(cs1.ObjectView);
                            row.Values[ds.GetColIndex("Wizard")].Set(cs1.Wizard);
                            row.Values[ds.GetColIndex("Default")].Set(cs1.IsDefault);

                            // The sub-row uses the regular detail style, so the ms2 values read as
                            // details of the bold ms1 row above them.
                            QuanoLix.AlfaClassSettings cs2 = (QuanoLix.AlfaClassSettings)info.RightObject;
                            AlfaDataSetRow subRow = row.CreateSubRow();
                            subRow.RowInfo = objRowInfo;
                            subRow.Values[ds.GetColIndex("Name")].Set(cs2.Name);
                            subRow.Values[ds.GetColIndex("ClassName")].Set(cs2.ClassName);
                            subRow.Values[ds.GetColIndex("Stereotype")].Set(cs2.Stereotype);
                            subRow.Values[ds.GetColIndex("Icon")].Set(cs2.Picture);
                            subRow.Values[ds.GetColIndex("Selector")].Set(cs2.Selector);
                            subRow.Values[ds.GetColIndex("Editor")].Set(cs2.EditView);
                            subRow.Values[ds.GetColIndex("GraphicView")].Set(cs2.GraphicView);
                            subRow.Values[ds.GetColIndex("ObjectView")].Set(cs2.ObjectView);
                            subRow.Values[ds.GetColIndex("Wizard")].Set(cs2.Wizard);
                            subRow.Values[ds.GetColIndex("Default")].Set(cs2.IsDefault);
                            
                            break;
                        }
                    case AlfaMMObjectChangesInfo.States.LeftOnly:
                        {
                            QuanoLix.AlfaClassSettings cs = (QuanoLix.AlfaClassSettings)info.LeftObject;
                            AlfaDataSetRow row = ds.AddEmptyRow();
                            row.RowInfo = redGrpRowInfo;
                            row.Values[ds.GetColIndex("Name")].Set(cs.Name);
                            row.Values[ds.GetColIndex("ClassName")].Set(cs.ClassName);
                            row.Values[ds.GetColIndex("Stereotype")].Set(cs.Stereotype);
                            row.Values[ds.GetColIndex("Icon")].Set(cs.Picture);
                            row.Values[ds.GetColIndex("Selector")].Set(cs.Selector);
                            row.Values[ds.GetColIndex("Editor")].Set(cs.EditView);
                            row.Values[ds.GetColIndex("GraphicView")].Set(cs.GraphicView);
                            row.Values[ds.GetColIndex("ObjectView")].Set(cs.ObjectView);
                            row.Values[ds.GetColIndex("Wizard")].Set(cs.Wizard);
                            break;
                        }
                    case AlfaMMObjectChangesInfo.States.RightOnly:
                        {
                            QuanoLix.AlfaClassSettings cs = (QuanoLix.AlfaClassSettings)info.RightObject;
                            AlfaDataSetRow row = ds.AddEmptyRow();
                            row.RowInfo = greenGrpRowInfo;
                            row.Values[ds.GetColIndex("Name")].Set(cs.Name);
                            row.Values[ds.GetColIndex("ClassName")].Set(cs.ClassName);
                            row.Values[ds.GetColIndex("Stereotype")].Set(cs.Stereotype);
                            row.Values[ds.GetColIndex("Icon")].Set(cs.Picture);
                            row.Values[ds.GetColIndex("Selector")].Set(cs.Selector);
                            row.Values[ds.GetColIndex("Editor")].Set(cs.EditView);
                            row.Values[ds.GetColIndex("GraphicView")].Set(cs.GraphicView);
                            row.Values[ds.GetColIndex("ObjectView")].Set(cs.ObjectView);
                            row.Values[ds.GetColIndex("Wizard")].Set(cs.Wizard);
                            break;
                        }
                }
            }

            return ds;
        }

        /// <summary>
        /// Lists business functions present on one side only. The switch has cases for LeftOnly and
        /// RightOnly alone, so Different and Error entries produce no row.
        /// </summary>
        public AlfaCore.AlfaDataSet CompareBusinessFunctions()
        {
            AlfaDataSet ds = ms1.Context.CreateDataSet();
            ds.IsTree = true;
            ds.AddColumn("State", AlfaValueType.String, false);
            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddColumn("Caption", AlfaValueType.String, false);
                        
            ds.Info = new AlfaDataSetInfo();
            ds.Info.TreeLevel = 2;
            ds.Info.CreateColInfo("State", ds.GetColIndex("State"));
            ds.Info.CreateColInfo("Name", ds.GetColIndex("Name"));
            ds.Info.CreateColInfo("Caption", ds.GetColIndex("Caption"));
            
            AlfaMMObjectChangesInfoArray changes =
                CompareObjects(ms1.ViewManager.BusinessFunctions, ms2.ViewManager.BusinessFunctions, true, true);
            for (int i = 0; i < changes.Count; i++)
            {
                AlfaMMObjectChangesInfo info = (AlfaMMObjectChangesInfo)changes[i];

                switch (info.State)
                {
                    // A function found only in ms1 is reported as green "Added".
                    case AlfaMMObjectChangesInfo.States.LeftOnly:
                        {
                            QuanoLix.AlfaBFunction bf = (QuanoLix.AlfaBFunction)info.LeftObject;
                            AlfaDataSetRow row = ds.AddEmptyRow();
                            row.RowInfo = greenGrpRowInfo;
                            row.Values[ds.GetColIndex("State")].Set("Added");
                            row.Values[ds.GetColIndex("Name")].Set(bf.Name);
                            row.Values[ds.GetColIndex("Caption")].Set(bf.Caption);
                            break;
                        }
                    // A function found only in ms2 is reported as red "Removed".
                    case AlfaMMObjectChangesInfo.States.RightOnly:
                        {
                            QuanoLix.AlfaBFunction bf = (QuanoLix.AlfaBFunction)info.RightObject;
                            AlfaDataSetRow row = ds.AddEmptyRow();
                            row.RowInfo = redGrpRowInfo;
                            row.Values[ds.GetColIndex("State")].Set("Removed");
                            row.Values[ds.GetColIndex("Name")].Set(bf.Name);
                            row.Values[ds.GetColIndex("Caption")].Set(bf.Caption);
                            break;
                        }
                }
            }

            return ds;
        }

        /// <summary>
        /// Returns true when both workspaces have the same number of entries and every ws1 entry is
        /// found in ws2 by type and name; order is ignored. Example: ws1 [G:a, G:b] and ws2 [G:b,
        /// G:a] give true. With duplicates, ws1 [G:a, G:a] and ws2 [G:a, G:b] also give true, since
        /// both counts are 2 and a is found twice.
        /// </summary>
        private bool CompareWorkspaceEntries(QuanoLix.AlfaWorkSpaceDef ws1, QuanoLix.AlfaWorkSpaceDef ws2)
        {
            if (ws1.Entries.Count != ws2.Entries.Count)
            {
                return false;
            }

            for (int i = 0; i < ws1.Entries.Count; i++)
            {
                AlfaViewEntry entry = ws1.Entries[i];
                if (ws2.Entries.Find(entry.Type, entry.Name) == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Works in three stages. It compares object views between the models, and for each ms1
        /// workspace whose entries changed it also marks the ms1 object views referencing it as
        /// Different when ms2 has a view of the same name. It then lists page views present on only
        /// one side of each Different object view. Last, it lists workspaces that no ms1 object
        /// view references under a "Free Workspaces" group row.
        /// </summary>
        private AlfaCore.AlfaDataSet CompareObjectViews()
        {
            AlfaDataSet ds = ms1.Context.CreateDataSet();
            ds.IsTree = true;
            ds.AddColumn("ObjectView.Name", AlfaValueType.String, false);
            ds.AddColumn("Workspace.Name", AlfaValueType.String, false);
            ds.AddColumn("Workspace.Caption", AlfaValueType.String, false);
            ds.AddColumn("PageView.Name", AlfaValueType.String, false);
            ds.AddColumn("PageView.Caption", AlfaValueType.String, false);
            ds.AddColumn("Added", AlfaValueType.Boolean, false);
            ds.AddColumn("Removed", AlfaValueType.Boolean, false);
            
            ds.Info = new AlfaDataSetInfo();
            ds.Info.TreeLevel = 2;
            ds.Info.CreateColInfo("ObjectView Name", ds.GetColIndex("ObjectView.Name"));
            ds.Info.CreateColInfo("Workspace Name", ds.GetColIndex("Workspace.Name"));
            ds.Info.CreateColInfo("Workspace Caption", ds.GetColIndex("Workspace.Caption"));
            ds.Info.CreateColInfo("PageView Name", ds.GetColIndex("PageView.Name"));
            ds.Info.CreateColInfo("PageView Caption", ds.GetColIndex("PageView.Caption"));
            ds.Info.CreateColInfo("Added", ds.GetColIndex("Added"));
            ds.Info.CreateColInfo("Removed", ds.GetColIndex("Removed"));

            AlfaMMObjectChangesInfoArray changes =
                CompareObjects(ms1.ViewManager.ObjectViews, ms2.ViewManager.ObjectViews, true, true);

            // Workspace entries are built only from ms1's workspaces, each matched by name in ms2,
            // and are used again in the "Free Workspaces" stage.
            AlfaMMObjectChangesInfoArray wsChanges = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < ms1.ViewManager.WorkSpaces.Count; i++)
            {
                AlfaWorkSpaceDef ws = ms1.ViewManager.WorkSpaces[i];
                AlfaMMObjectChangesInfo change = AlfaMMObjectChangesInfo.CreateFromLeft(ws);
                wsChanges.Add(change);

                // Workspaces are paired by name here, not through Equals as in CompareObjects.
                AlfaWorkSpaceDef ws2 = ms2.ViewManager.WorkSpaces.FindByName(ws.Name);
                if (ws2 == null)
                {
                    change.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                    continue;
                }
                change.RightObject = ws2;

                // Workspaces with the same entry set are Identical. They do not mark any object
                // view as changed, but still get a row under "Free Workspaces" when unreferenced.
                if (CompareWorkspaceEntries(ws, ws2))
                {
                    change.State = AlfaMMObjectChangesInfo.States.Identical;
                    continue;
                }

                change.State = AlfaMMObjectChangesInfo.States.Different;

                // Finds every ms1 object view that lists this workspace among its entries.
                for (int j = 0; j < ms1.ViewManager.ObjectViews.Count; j++)
                {
                    AlfaObjectViewDef ov = ms1.ViewManager.ObjectViews[j];

                    if (ov.Entries.Find(AlfaViewEntry.Types.Workspace, ws.Name) != null)
                    {
                        // An object view already marked Different is skipped to avoid a duplicate
                        // entry. Entries added below join changes too, so when a second changed
                        // workspace references the same object view, this search finds it and adds
                        // nothing.
                        bool different = false;
                        for (int k = 0; k < changes.Count; k++)
                        {
                            if (changes[k].State == AlfaMMObjectChangesInfo.States.Different
                                && ((AlfaObjectViewDef)changes[k].LeftObject).Name == ov.Name)
                            {
                                different = true;
                                break;
                            }
                        }
                        if (different)
                        {
                            continue;
                        }

                        // The added entry is paired by name with ms2's object view; without a
                        // same-named view in ms2, nothing is added for this workspace reference.
                        AlfaObjectViewDef ov2 = ms2.ViewManager.ObjectViews.FindByName(ov.Name);
                        if (ov2 != null)
                        {
                            AlfaMMObjectChangesInfo change2 = AlfaMMObjectChangesInfo.CreateFromLeft(ov);
                            change2.RightObject = ov2;
                            change2.State = AlfaMMObjectChangesInfo.States.Different;
                            changes.Add(change2);
                        }
                    }
                }
            }

            // The array is passed as its own comparer, so the resulting order follows
            // AlfaMMObjectChangesInfoArray's comparison.
            changes.Sort(changes);

            foreach (AlfaMMObjectChangesInfo change in changes)
            {
                // Only Different entries produce rows here; one-sided object views from
                // CompareObjects get no row on this sheet.
                if (change.State != AlfaMMObjectChangesInfo.States.Different)
                {
                    continue;
                }

                AlfaObjectViewDef ov1 = (AlfaObjectViewDef)change.LeftObject;
                AlfaObjectViewDef ov2 = (AlfaObjectViewDef)change.RightObject;

                AlfaDataSetRow row = null;

                if (ov1 == null)
                {
                    row = ds.AddEmptyRow();
                    row.RowInfo = redGrpRowInfo;
                    row.Values[ds.GetColIndex("Editor.Name")].Set(ov2.Name);
                    row.Values[ds.GetColIndex("Editor.Caption")].Set(ov2.Caption);
                    row.Values[ds.GetColIndex("Removed")].Set(true);
                }
                else if (ov2 == null)
                {
                    row = ds.AddEmptyRow();
                    row.RowInfo = redGrpRowInfo;
                    row.Values[ds.GetColIndex("Editor.Name")].Set(ov1.Name);
                    row.Values[ds.GetColIndex("Editor.Caption")].Set(ov1.Caption);
                    row.Values[ds.GetColIndex("Added")].Set(true);
                }
                else
                {
                    // Both object views are expanded to all their views. A view of ov1 with no
                    // same-named view in ov2 becomes an "Added" sub-row, and the reverse becomes
                    // "Removed".
                    AlfaViewDefArray list1 = ms1.ViewManager.GetObjectViewAllViews(ov1);
                    AlfaViewDefArray list2 = ms2.ViewManager.GetObjectViewAllViews(ov2);

                    foreach (AlfaViewDef view1 in list1)
                    {
                        if (list2.FindByName(view1.Name) == null)
                        {
                            // The group row is created lazily at the first one-sided view. An
                            // object view whose differences do not affect view names gets no row
                            // at all.
                            if (row == null)
                            {
                                row = ds.AddEmptyRow();
                                row.RowInfo = grpRowInfo;
                                row.Values[ds.GetColIndex("ObjectView.Name")].Set(ov1.Name);
                            }

                            AlfaDataSetRow subRow = row.CreateSubRow();
                            subRow.RowInfo = objRowInfo;

                            subRow.Values[ds.GetColIndex("ObjectView.Name")].Set(ov1.Name);

                            // The workspace is looked up in the model the view belongs to, ms1 for
                            // added views and ms2 for removed ones. When no workspace holds it,
                            // the workspace cells stay empty.
                            AlfaWorkSpaceDef ws = FindViewWorkspace(this.ms1, ov1, view1);
                            if (ws != null)
                            {
                                subRow.Values[ds.GetColIndex("Workspace.Name")].Set(ws.Name);
                                subRow.Values[ds.GetColIndex("Workspace.Caption")].Set(ws.Caption);
                            }
                            subRow.Values[ds.GetColIndex("PageView.Name")].Set(view1.Name);
                            subRow.Values[ds.GetColIndex("PageView.Caption")].Set(view1.Caption);
                            subRow.Values[ds.GetColIndex("Added")].Set(true);
                        }
                    }

                    foreach (AlfaViewDef view2 in list2)
                    {
                        if (list1.FindByName(view2.Name) == null)
                        {
                            if (row == null)
                            {
                                row = ds.AddEmptyRow();
                                row.RowInfo = grpRowInfo;
                                row.Values[ds.GetColIndex("ObjectView.Name")].Set(ov1.Name);
                            }
                            AlfaDataSetRow subRow = row.CreateSubRow();
                            subRow.Values[ds.GetColIndex("ObjectView.Name")].Set(ov2.Name);
                            subRow.RowInfo = objRowInfo;

                            AlfaWorkSpaceDef ws = FindViewWorkspace(this.ms2, ov2, view2);
                            if (ws != null)
                            {
                                subRow.Values[ds.GetColIndex("Workspace.Name")].Set(ws.Name);
                                subRow.Values[ds.GetColIndex("Workspace.Caption")].Set(ws.Caption);
                            }
                            subRow.Values[ds.GetColIndex("PageView.Name")].Set(view2.Name);
                            subRow.Values[ds.GetColIndex("PageView.Caption")].Set(view2.Caption);
                            subRow.Values[ds.GetColIndex("Removed")].Set(true);
                        }
                    }
                }
            }

            // This group row is added even when no workspace qualifies, so the sheet always ends
            // with a "Free Workspaces" row.
            AlfaDataSetRow wsRow = ds.AddEmptyRow();
            wsRow.RowInfo = grpRowInfo;
            wsRow.Values[ds.GetColIndex("ObjectView.Name")].Set("Free Workspaces");

            foreach (AlfaMMObjectChangesInfo change in wsChanges)
            {
                AlfaWorkSpaceDef ws1 = (AlfaWorkSpaceDef)change.LeftObject;

                // Workspaces referenced by any ms1 object view are skipped here, because they were
                // handled through their object views above.
                bool isWSOkay = true;

                foreach (AlfaObjectViewDef ov1 in ms1.ViewManager.ObjectViews)
                {
                    if (ov1.Entries.Find(AlfaViewEntry.Types.Workspace, ws1.Name) != null)
                    {
                        isWSOkay = false;
                        break;
                    }
                }

                if (!isWSOkay)
                {
                    continue;
                }

                // Each qualifying workspace gets a row under the group, styled below according to
                // its state.
                AlfaDataSetRow ovRow = wsRow.CreateSubRow();
                ovRow.Values[ds.GetColIndex("Workspace.Name")].Set(ws1.Name);
                ovRow.Values[ds.GetColIndex("Workspace.Caption")].Set(ws1.Caption);

                // A workspace found only in ms1 is shown green as "Added", with one green child
                // row per entry. The caption comes from ms1's graphic view of the same name when
                // one exists.
                if (change.State == AlfaMMObjectChangesInfo.States.LeftOnly)
                {
                    ovRow.Values[ds.GetColIndex("Added")].Set(true);
                    ovRow.RowInfo = greenGrpRowInfo;

                    foreach (AlfaViewEntry entry in ws1.Entries)
                    {
                        AlfaDataSetRow row = ovRow.CreateSubRow();
                        row.RowInfo = greenGrpRowInfo;
                        row.Values[ds.GetColIndex("Added")].Set(true);
                        row.Values[ds.GetColIndex("PageView.Name")].Set(entry.Name);

                        AlfaViewDef graphicView = ms1.ViewManager.GetGraphicViewDef(entry.Name);
                        if (graphicView != null)
                        {
                            row.Values[ds.GetColIndex("PageView.Caption")].Set(graphicView.Caption);
                        }
                    }

                    continue;
                }

                // Lists the ms2 workspace's entries in red as "Removed", with captions taken from
                // ms2's graphic views.
                if (change.State == AlfaMMObjectChangesInfo.States.RightOnly)
                {
                    AlfaWorkSpaceDef ws2 = (AlfaWorkSpaceDef)change.RightObject;

                    ovRow.Values[ds.GetColIndex("Removed")].Set(true);
                    ovRow.RowInfo = redGrpRowInfo;

                    foreach (AlfaViewEntry entry in ws2.Entries)
                    {
                        AlfaDataSetRow row = ovRow.CreateSubRow();
                        row.RowInfo = redGrpRowInfo;
                        row.Values[ds.GetColIndex("Removed")].Set(true);
                        row.Values[ds.GetColIndex("PageView.Name")].Set(entry.Name);

                        AlfaViewDef graphicView = ms2.ViewManager.GetGraphicViewDef(entry.Name);
                        if (graphicView != null)
                        {
                            row.Values[ds.GetColIndex("PageView.Caption")].Set(graphicView.Caption);
                        }
                    }

                    continue;
                }
                
                // Lists every entry from both sides. Entries only in ws1 are green "Added",
                // entries only in ws2 are red "Removed", and shared entries appear twice without a
                // style. Example: ws1 [a,b] and ws2 [b,c] give rows a Added, b, b, c Removed.
                // Identical workspaces get no child rows.
                if (change.State == AlfaMMObjectChangesInfo.States.Different)
                {
                    AlfaWorkSpaceDef ws2 = (AlfaWorkSpaceDef)change.RightObject;

                    foreach (AlfaViewEntry entry in ws1.Entries)
                    {
                        AlfaDataSetRow row = ovRow.CreateSubRow();

                        row.Values[ds.GetColIndex("PageView.Name")].Set(entry.Name);

                        AlfaViewDef graphicView = ms1.ViewManager.GetGraphicViewDef(entry.Name);
                        if (graphicView != null)
                        {
                            row.Values[ds.GetColIndex("PageView.Caption")].Set(graphicView.Caption);
                        }

                        // Contains compares whole entries, while CompareWorkspaceEntries uses Find
                        // by type and name, so the two tests may disagree for entries that equal
                        // in type and name but not by Equals.
                        if (!ws2.Entries.Contains(entry))
                        {
                            row.RowInfo = greenGrpRowInfo;
                            row.Values[ds.GetColIndex("Added")].Set(true);
                        }
                    }

                    foreach (AlfaViewEntry entry in ws2.Entries)
                    {
                        AlfaDataSetRow row = ovRow.CreateSubRow();

                        row.Values[ds.GetColIndex("PageView.Name")].Set(entry.Name);

                        AlfaViewDef graphicView = ms2.ViewManager.GetGraphicViewDef(entry.Name);
                        if (graphicView != null)
                        {
                            row.Values[ds.GetColIndex("PageView.Caption")].Set(graphicView.Caption);
                        }

                        if (!ws1.Entries.Contains(entry))
                        {
                            row.RowInfo = redGrpRowInfo;
                            row.Values[ds.GetColIndex("Removed")].Set(true);
                        }
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Searches the workspaces reachable from the object view in the given model and returns
        /// the first whose entries contain a GraphicView-type entry named after viewDef, or null
        /// when none does. Only GraphicView entries are checked.
        /// </summary>
        private AlfaWorkSpaceDef FindViewWorkspace(
            AlfaModelSource aMS, AlfaObjectViewDef ovDef, AlfaViewDef viewDef)
        {
            IList list = aMS.ViewManager.GetObjectViewAllWorkspaces(ovDef);
            foreach (AlfaWorkSpaceDef ws in list)
            {
                if (ws.Entries.Contains(AlfaViewEntry.Types.GraphicView, viewDef.Name))
                {
                    return ws;
                }
            }
            return null;
        }

        /// <summary>
        /// One top-level row per presentation object found on only one side. Matched presentation
        /// objects instead get a group row with one sub-row per button present on only one side.
        /// Buttons matched on both sides are not listed even when their content differs, because
        /// Different button entries are skipped.
        /// </summary>
        private AlfaDataSet ComparePresentationObjects()
        {
            AlfaDataSet ds = ms1.Context.CreateDataSet();
            ds.IsTree = true;
            ds.AddColumn("PO.Name", AlfaValueType.String, false);
            ds.AddColumn("Button.Name", AlfaValueType.String, false);
            ds.AddColumn("Button.Caption", AlfaValueType.String, false);
            ds.AddColumn("Button.Hint", AlfaValueType.String, false);
            ds.AddColumn("SubButton.Name", AlfaValueType.String, false);
            ds.AddColumn("SubButton.Caption", AlfaValueType.String, false);
            ds.AddColumn("SubButton.Hint", AlfaValueType.String, false);
            ds.AddColumn("Added", AlfaValueType.Boolean, false);
            ds.AddColumn("Removed", AlfaValueType.Boolean, false);

            ds.Info = new AlfaDataSetInfo();
            ds.Info.TreeLevel = 2;
            ds.Info.CreateColInfo("Presentation Object", ds.GetColIndex("PO.Name"));
            ds.Info.CreateColInfo("Button Name", ds.GetColIndex("Button.Name"));
            ds.Info.CreateColInfo("Button Caption", ds.GetColIndex("Button.Caption"));
            ds.Info.CreateColInfo("Button Hint", ds.GetColIndex("Button.Hint"));
            ds.Info.CreateColInfo("SubButton Name", ds.GetColIndex("SubButton.Name"));
            ds.Info.CreateColInfo("SubButton Caption", ds.GetColIndex("SubButton.Caption"));
            ds.Info.CreateColInfo("SubButton Hint", ds.GetColIndex("SubButton.Hint"));
            ds.Info.CreateColInfo("Added", ds.GetColIndex("Added"));
            ds.Info.CreateColInfo("Removed", ds.GetColIndex("Removed"));

            AlfaMMObjectChangesInfoArray changes =
                CompareObjects(ms1.ViewManager.Presentations, ms2.ViewManager.Presentations, true, true);

            foreach (AlfaMMObjectChangesInfo change in changes)
            {
                // Identical entries are already filtered by CompareObjects; Error entries are
                // dropped here, so failed comparisons leave no trace on the sheet.
                if (change.State == AlfaMMObjectChangesInfo.States.Identical
                    || change.State == AlfaMMObjectChangesInfo.States.Error)
                {
                    continue;
                }

                AlfaPresentationDef po1 = (AlfaPresentationDef)change.LeftObject;
                AlfaPresentationDef po2 = (AlfaPresentationDef)change.RightObject;

                AlfaDataSetRow row = null;

                // A null left object means the entry is RightOnly, shown red as "Removed"; a null
                // right object means LeftOnly, shown green as "Added".
                if (po1 == null)
                {
                    row = ds.AddEmptyRow();
                    row.RowInfo = redGrpRowInfo;
                    row.Values[ds.GetColIndex("PO.Name")].Set(po2.Name);
                    row.Values[ds.GetColIndex("Removed")].Set(true);
                }
                else if (po2 == null)
                {
                    row = ds.AddEmptyRow();
                    row.RowInfo = greenGrpRowInfo;
                    row.Values[ds.GetColIndex("PO.Name")].Set(po1.Name);
                    row.Values[ds.GetColIndex("Added")].Set(true);
                }
                else
                {
                    // The buttons are flattened on both sides, so menu items are compared
                    // individually instead of their parent buttons.
                    AlfaButtonArray list1 = GetAllPOButtons(po1);
                    AlfaButtonArray list2 = GetAllPOButtons(po2);

                    AlfaDataSetRow poRow = null;

                    AlfaMMObjectChangesInfoArray changes1 =
                        CompareObjects(list1, list2, true, true);

                    foreach (AlfaMMObjectChangesInfo change1 in changes1)
                    {
                        if (change1.State == AlfaMMObjectChangesInfo.States.Identical ||
                            change1.State == AlfaMMObjectChangesInfo.States.Error ||
                            change1.State == AlfaMMObjectChangesInfo.States.Different)
                        {
                            continue;
                        }

                        AlfaButton button = null;
                        if (change1.State == AlfaMMObjectChangesInfo.States.LeftOnly)
                        {
                            button = (AlfaButton)change1.LeftObject;
                        }
                        else
                        {
                            button = (AlfaButton)change1.RightObject;
                        }                        

                        // The group row appears only once the first one-sided button is found, so
                        // presentation objects that differ only in matched buttons produce no row.
                        if (poRow == null)
                        {
                            poRow = ds.AddEmptyRow();
                            poRow.RowInfo = grpRowInfo;
                            poRow.Values[ds.GetColIndex("PO.Name")].Set(po1.Name);
                        }

                        AlfaDataSetRow buttonRow = poRow.CreateSubRow();
                        buttonRow.RowInfo = objRowInfo;

                        buttonRow.Values[ds.GetColIndex("PO.Name")].Set(po1.Name);

                        // A button with a Parent is a menu item. The parent fills the Button
                        // columns and the item fills the SubButton columns, so both levels are
                        // visible in one row.
                        if (button.Parent != null)
                        {
                            buttonRow.Values[ds.GetColIndex("Button.Name")].Set(button.Parent.Name);
                            buttonRow.Values[ds.GetColIndex("Button.Caption")].Set(button.Parent.Caption);
                            buttonRow.Values[ds.GetColIndex("Button.Hint")].Set(button.Parent.Hint);
                            buttonRow.Values[ds.GetColIndex("SubButton.Name")].Set(button.Name);
                            buttonRow.Values[ds.GetColIndex("SubButton.Caption")].Set(button.Caption);
                            buttonRow.Values[ds.GetColIndex("SubButton.Hint")].Set(button.Hint);
                        }
                        else
                        {
                            buttonRow.Values[ds.GetColIndex("Button.Name")].Set(button.Name);
                            buttonRow.Values[ds.GetColIndex("Button.Caption")].Set(button.Caption);
                            buttonRow.Values[ds.GetColIndex("Button.Hint")].Set(button.Hint);
                        }

                        // Left-only buttons, present only in ms1, are "Added"; the rest reaching
                        // this point are right-only and "Removed".
                        if (change1.State == AlfaMMObjectChangesInfo.States.LeftOnly)
                        {
                            buttonRow.Values[ds.GetColIndex("Added")].Set(true);
                        }
                        else
                        {
                            buttonRow.Values[ds.GetColIndex("Removed")].Set(true);
                        }
                    }                    
                }
            }

            return ds;
        }

        /// <summary>
        /// Flattens a presentation object's buttons one level deep. A button without menu items is
        /// added itself, while a button with menu items is replaced by those items and is not
        /// compared on its own. Example: [Save with no items, File with items Open and Close] gives
        /// [Save, Open, Close].
        /// </summary>
        private AlfaButtonArray GetAllPOButtons(AlfaPresentationDef po)
        {
            AlfaButtonArray ba = new AlfaButtonArray();
            for (int i = 0; i < po.Buttons.Count; i++)
            {
                AlfaButton button = po.Buttons[i];
                // Only the top level is expanded; menu items that themselves have menu items are
                // added as they are.
                if (button.MenuItems.Count == 0)
                {
                    ba.Add(button);
                }
                else
                {
                    ba.AddRange(button.MenuItems);
                }
            }
            return ba;
        }

        /// <summary>
        /// Follows the same pattern as ComparePresentationObjects, over edit views and their
        /// controls. One-sided editors get one row each, and matched editors get a group row with a
        /// sub-row per control present on only one side. Each sub-row repeats the editor name and
        /// caption so it can be read on its own.
        /// </summary>
        private AlfaCore.AlfaDataSet CompareEditors()
        {
            AlfaDataSet ds = ms1.Context.CreateDataSet();
            ds.IsTree = true;
            ds.AddColumn("Editor.Name", AlfaValueType.String, false);
            ds.AddColumn("Editor.Caption", AlfaValueType.String, false);
            ds.AddColumn("Control.Name", AlfaValueType.String, false);
            ds.AddColumn("Control.Caption", AlfaValueType.String, false);
            ds.AddColumn("Control.Hint", AlfaValueType.String, false);
            ds.AddColumn("Added", AlfaValueType.Boolean, false);
            ds.AddColumn("Removed", AlfaValueType.Boolean, false);

            ds.Info = new AlfaDataSetInfo();
            ds.Info.TreeLevel = 2;
            ds.Info.CreateColInfo("Editor Name", ds.GetColIndex("Editor.Name"));
            ds.Info.CreateColInfo("Editor Caption", ds.GetColIndex("Editor.Caption"));
            ds.Info.CreateColInfo("Control Name", ds.GetColIndex("Control.Name"));
            ds.Info.CreateColInfo("Control Caption", ds.GetColIndex("Control.Caption"));
            ds.Info.CreateColInfo("Interface Control Hint", ds.GetColIndex("Control.Hint"));
            ds.Info.CreateColInfo("Added", ds.GetColIndex("Added"));
            ds.Info.CreateColInfo("Removed", ds.GetColIndex("Removed"));

            // Identical editors are dropped here, so only matched editors whose XML differs are
            // expanded into their controls.
            AlfaMMObjectChangesInfoArray changes =
                CompareObjects(ms1.ViewManager.EditViews, ms2.ViewManager.EditViews, true, true);
            for (int i = 0; i < changes.Count; i++)
            {
                AlfaMMObjectChangesInfo info = (AlfaMMObjectChangesInfo)changes[i];
                if (info.State == AlfaMMObjectChangesInfo.States.Identical
                    || info.State == AlfaMMObjectChangesInfo.States.Error)
                {
                    continue;
                }

                AlfaViewDef editor1 = (AlfaViewDef)info.LeftObject;
                AlfaViewDef editor2 = (AlfaViewDef)info.RightObject;

                AlfaDataSetRow row = null;

                if (editor1 == null)
                {
                    row = ds.AddEmptyRow();
                    row.RowInfo = redGrpRowInfo;
                    row.Values[ds.GetColIndex("Editor.Name")].Set(editor2.Name);
                    row.Values[ds.GetColIndex("Editor.Caption")].Set(editor2.Caption);
                    row.Values[ds.GetColIndex("Removed")].Set(true);
                }
                else if (editor2 == null)
                {
                    row = ds.AddEmptyRow();
                    row.RowInfo = greenGrpRowInfo;
                    row.Values[ds.GetColIndex("Editor.Name")].Set(editor1.Name);
                    row.Values[ds.GetColIndex("Editor.Caption")].Set(editor1.Caption);
                    row.Values[ds.GetColIndex("Added")].Set(true);
                }
                else
                {
                    // GetAllControls supplies each editor's controls, which are compared as their
                    // own lists with identical ones dropped.
                    AlfaControlDefArray list1 = editor1.GetAllControls();
                    AlfaControlDefArray list2 = editor2.GetAllControls();

                    AlfaMMObjectChangesInfoArray changes1 =
                        CompareObjects(list1, list2, true, true);
                    
                    foreach (AlfaMMObjectChangesInfo change1 in changes1)
                    {
                        // Changed controls are skipped; only controls present on one side appear,
                        // so a control whose caption changed is not listed.
                        if (change1.State == AlfaMMObjectChangesInfo.States.Identical
                            || change1.State == AlfaMMObjectChangesInfo.States.Error
                            || change1.State == AlfaMMObjectChangesInfo.States.Different)
                        {
                            continue;
                        }

                        AlfaControlDef control = null;
                        if (change1.State == AlfaMMObjectChangesInfo.States.LeftOnly)
                        {
                            control = (AlfaControlDef)change1.LeftObject;
                        }
                        else
                        {
                            control = (AlfaControlDef)change1.RightObject;
                        }                        

                        // The group row is created lazily, so an editor whose differences involve
                        // no one-sided control gets no row.
                        if (row == null)
                        {
                            row = ds.AddEmptyRow();
                            row.RowInfo = grpRowInfo;
                            row.Values[ds.GetColIndex("Editor.Name")].Set(editor1.Name);
                            row.Values[ds.GetColIndex("Editor.Caption")].Set(editor1.Caption);
                        }

                        AlfaDataSetRow subRow = row.CreateSubRow();
                        subRow.RowInfo = objRowInfo;

                        subRow.Values[ds.GetColIndex("Editor.Name")].Set(editor1.Name);
                        subRow.Values[ds.GetColIndex("Editor.Caption")].Set(editor1.Caption);

                        subRow.Values[ds.GetColIndex("Control.Name")].Set(control.Name);
                        subRow.Values[ds.GetColIndex("Control.Caption")].Set(control.Caption);
                        subRow.Values[ds.GetColIndex("Control.Hint")].Set(control.Hint);

                        // Controls only in ms1's editor are "Added", and those only in ms2's
                        // editor are "Removed".
                        if (change1.State == AlfaMMObjectChangesInfo.States.LeftOnly)
                        {
                            subRow.Values[ds.GetColIndex("Added")].Set(true);
                        }
                        else
                        {
                            subRow.Values[ds.GetColIndex("Removed")].Set(true);
                        }
                    }                    
                }
            }

            return ds;
        }

        /// <summary>
        /// Repeats the CompareEditors logic over the graphic views in ViewManager.Views, with View
        /// columns in place of Editor columns.
        /// </summary>
        private AlfaCore.AlfaDataSet CompareGraphicViews()
        {
            AlfaDataSet ds = ms1.Context.CreateDataSet();
            ds.IsTree = true;
            ds.AddColumn("View.Name", AlfaValueType.String, false);
            ds.AddColumn("View.Caption", AlfaValueType.String, false);
            ds.AddColumn("Control.Name", AlfaValueType.String, false);
            ds.AddColumn("Control.Caption", AlfaValueType.String, false);
            ds.AddColumn("Control.Hint", AlfaValueType.String, false);
            ds.AddColumn("Added", AlfaValueType.Boolean, false);
            ds.AddColumn("Removed", AlfaValueType.Boolean, false);

            ds.Info = new AlfaDataSetInfo();
            ds.Info.TreeLevel = 2;
            ds.Info.CreateColInfo("View Name", ds.GetColIndex("View.Name"));
            ds.Info.CreateColInfo("View Caption", ds.GetColIndex("View.Caption"));
            ds.Info.CreateColInfo("Control Name", ds.GetColIndex("Control.Name"));
            ds.Info.CreateColInfo("Control Caption", ds.GetColIndex("Control.Caption"));
            ds.Info.CreateColInfo("Interface Control Hint", ds.GetColIndex("Control.Hint"));
            ds.Info.CreateColInfo("Added", ds.GetColIndex("Added"));
            ds.Info.CreateColInfo("Removed", ds.GetColIndex("Removed"));

            // Identical views are filtered out here, and Error entries are skipped in the loop
            // below.
            AlfaMMObjectChangesInfoArray changes =
                CompareObjects(ms1.ViewManager.Views, ms2.ViewManager.Views, true, true);
            for (int i = 0; i < changes.Count; i++)
            {
                AlfaMMObjectChangesInfo info = (AlfaMMObjectChangesInfo)changes[i];
                if (info.State == AlfaMMObjectChangesInfo.States.Identical
                    || info.State == AlfaMMObjectChangesInfo.States.Error)
                {
                    continue;
                }

                AlfaViewDef view1 = (AlfaViewDef)info.LeftObject;
                AlfaViewDef view2 = (AlfaViewDef)info.RightObject;

                AlfaDataSetRow row = null;

                // A view only in ms2 is red "Removed"; a view only in ms1 is green "Added".
                if (view1 == null)
                {
                    row = ds.AddEmptyRow();
                    row.RowInfo = redGrpRowInfo;
                    row.Values[ds.GetColIndex("View.Name")].Set(view2.Name);
                    row.Values[ds.GetColIndex("View.Caption")].Set(view2.Caption);
                    row.Values[ds.GetColIndex("Removed")].Set(true);
                }
                else if (view2 == null)
                {
                    row = ds.AddEmptyRow();
                    row.RowInfo = greenGrpRowInfo;
                    row.Values[ds.GetColIndex("View.Name")].Set(view1.Name);
                    row.Values[ds.GetColIndex("View.Caption")].Set(view1.Caption);
                    row.Values[ds.GetColIndex("Added")].Set(true);
                }
                else
                {
                    // Matched views are expanded into their controls, and only controls present on
                    // one side produce sub-rows.
                    AlfaControlDefArray list1 = view1.GetAllControls();
                    AlfaControlDefArray list2 = view2.GetAllControls();

                    AlfaMMObjectChangesInfoArray changes1 =
                        CompareObjects(list1, list2, true, true);

                    foreach (AlfaMMObjectChangesInfo change1 in changes1)
                    {
                        if (change1.State == AlfaMMObjectChangesInfo.States.Identical
                            || change1.State == AlfaMMObjectChangesInfo.States.Error
                            || change1.State == AlfaMMObjectChangesInfo.States.Different)
                        {
                            continue;
                        }

                        AlfaControlDef control = null;
                        if (change1.State == AlfaMMObjectChangesInfo.States.LeftOnly)
                        {
                            control = (AlfaControlDef)change1.LeftObject;
                        }
                        else
                        {
                            control = (AlfaControlDef)change1.RightObject;
                        }

                        // The group row is created on the first one-sided control, so views that
                        // differ in other ways produce no row.
                        if (row == null)
                        {
                            row = ds.AddEmptyRow();
                            row.RowInfo = grpRowInfo;
                            row.Values[ds.GetColIndex("View.Name")].Set(view1.Name);
                            row.Values[ds.GetColIndex("View.Caption")].Set(view1.Caption);
                        }

                        AlfaDataSetRow subRow = row.CreateSubRow();
                        subRow.RowInfo = objRowInfo;

                        subRow.Values[ds.GetColIndex("View.Name")].Set(view1.Name);
                        subRow.Values[ds.GetColIndex("View.Caption")].Set(view1.Caption);

                        subRow.Values[ds.GetColIndex("Control.Name")].Set(control.Name);
                        subRow.Values[ds.GetColIndex("Control.Caption")].Set(control.Caption);
                        subRow.Values[ds.GetColIndex("Control.Hint")].Set(control.Hint);

                        // The side the control came from sets the flag: ms1 only means Added, and
                        // ms2 only means Removed.
                        if (change1.State == AlfaMMObjectChangesInfo.States.LeftOnly)
                        {
                            subRow.Values[ds.GetColIndex("Added")].Set(true);
                        }
                        else
                        {
                            subRow.Values[ds.GetColIndex("Removed")].Set(true);
                        }
                    }
                }
            }

            return ds;
        }
    }
}
