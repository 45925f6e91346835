/*
 * Configures how the property grid edits a data-workbench Kanban report definition. It limits
 * which members are shown or editable, and it supplies the pick lists for the item class, the row
 * and column properties and the image columns. The pick lists come from the two query-property
 * arrays, which callers assign through the public properties before any list is requested.
 * GetMemberCollection reads both arrays, and the collection-editor methods read only the image
 * array. HasMemberCollection and IsMemberCollectionExclusive answer true for the same three
 * members. The collection-editor pair moves the ImageColumnsDesigner values into and out of the
 * editor as plain strings.
 */
using AlfaCore;
using AlfaCore.DataWorkbench;
using QuanoLix;
using PrideRen;
using PrideRen.DataWorkbench;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
namespace ITPlanSolution
{
    public class KanbanDataWorkbenchReportDescriptor : KanbanReportDescriptor
    {
        /// <summary>
        /// Query properties offered for ImageColumnsDesigner. They are enumerated with foreach and
        /// no null check, so they must be assigned before that member's list or collection editor
        /// is requested.
        /// </summary>
        private AlfaQueryPropArray dataWorkbenchImageProps;
        public AlfaQueryPropArray DataWorkbenchImageProps
        {
            get { return dataWorkbenchImageProps; }
            set { dataWorkbenchImageProps = value; }
        }

        /// <summary>
        /// Query properties offered for ColumnProperty and RowProperty. They are enumerated only
        /// when the report's item class resolves to a known class.
        /// </summary>
        private AlfaQueryPropArray dataWorkbenchProps;
        public AlfaQueryPropArray DataWorkbenchProps
        {
            get { return dataWorkbenchProps; }
            set { dataWorkbenchProps = value; }
        }

        /// <summary>
        /// The single entry offered in the ItemClass pick list.
        /// </summary>
        public string ClassName { get; set; } = "";

        public KanbanDataWorkbenchReportDescriptor(IAlfaPropertyGrid aGrid, KanbanReportDataWorkbenchDef anObject)
            : base(aGrid, anObject, "Report Description", "ITPlanSolution.KanbanDataWorkbenchReportTemplate,ITPlan")
        {
            // ClassName is added with the value it holds here, which is its empty initializer,
            // because no setter can run before the constructor body. A value assigned later is not
            // added to classesForCopy by this line.
            classesForCopy.Add(ClassName);
        }

        protected override void CheckVisibility()
        {
            base.CheckVisibility();
            // Members whose ProgName is in this list are the ones left visible, and the loop below
            // hides every other member.
            var editedMembersForInvisibility = "Type,ItemClass,ImageColumnsDesigner," +
                                               "ColumnProperty,RowProperty" +
                                               ",CanMoveItem,CanEditItem";
            // Members in this list stay visible but become read-only, so ItemClass and Type cannot
            // be changed in the grid.
            var editedMembersForDisability = "ItemClass,Type";
            AlfaStrArray membersForInvisibility = new AlfaStrArray(editedMembersForInvisibility, ",");
            AlfaStrArray membersForDisability = new AlfaStrArray(editedMembersForDisability, ",");
            // Evaluated once before the loop and used only for the CanEditItem rule after it.
            var isSimple = (baseObject as KanbanReportDef).Type == KanbanReportDef.ReportType.Simple;
            for (int i = 0; i < Members.Count; i++)
            {
                AlfaMemberDescriptor md = (AlfaMemberDescriptor)Members[i];
                // Visibility is matched on ProgName and disabling on Name. A member is disabled
                // only when its ProgName is in the first list and its Name is in the second.
                if (!membersForInvisibility.Contains(md.ProgName))
                {
                    md.Visible = false;
                }
                else if (membersForDisability.Contains(md.Name))
                {
                    md.IsEnabled = false;
                    continue;
                }
            }

            AlfaMemberDescriptor canEditMember = FindMember("CanEditItem");
            // CanEditItem is kept visible by the loop above, and this narrows it to the Simple
            // report type.
            if (canEditMember != null && canEditMember.Visible)
                canEditMember.Visible = isSimple;
        }

        /// <summary>
        /// Builds pick lists for four members and defers to the base for all others. It also defers
        /// for ColumnProperty and RowProperty when the item class cannot be found.
        /// </summary>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "ItemClass")
            {
                var report = baseObject as KanbanReportDataWorkbenchDef;
                AlfaStrArray aList = new AlfaStrArray();
                // The list holds only ClassName, whatever the report's current ItemClass is.
                aList.Add(ClassName);

                if (aList.Count > 0)
                {
                    return new System.ComponentModel.TypeConverter.StandardValuesCollection(aList);
                }
            }

            if (md.Name == "ColumnProperty" || md.Name == "RowProperty")
            {
                var report = baseObject as KanbanReportDef;
                string aFA = "";
                // ParseClassName extracts the class part of ItemClass, and the class it resolves
                // to serves only as a gate for building the list.
                var className = AlfaClass.ParseClassName(report.ItemClass, ref aFA);
                var cl = ms.FindClassByName(className);
                AlfaStrArray aList = new AlfaStrArray();
                // If the class is not found, this block returns nothing. Control then skips the
                // ImageColumnsDesigner branch and reaches base.GetMemberCollection.
                if (cl != null)
                {
                    foreach (AlfaQueryProperty p in dataWorkbenchProps)
                    {
                        // Entries that are not model properties are always offered. Model
                        // properties are offered unless they are containers, except that reference
                        // arrays pass. For example, a scalar property or a ReferenceArray is
                        // listed, while any other container type is dropped.
                        if (!p.IsProperty)
                        { aList.Add(p.Name); continue; }
                        else
                        {
                            AlfaProperty property = p.GetProperty(ms);
                            if (!property.IsContainer() || property.Type == AlfaValueType.ReferenceArray)
                                aList.Add(p.Name);
                        }
                    }

                    // The names are sorted before the collection is built.
                    aList.Sort();
                    return new System.ComponentModel.TypeConverter.StandardValuesCollection(aList);
                }
            }
            else if (md.Name == "ImageColumnsDesigner")
            {
                // Uses the same filter as the row and column lists, but over the image query
                // properties and without requiring the item class to resolve.
                AlfaStrArray properties = new AlfaStrArray();

                foreach (AlfaQueryProperty p in dataWorkbenchImageProps)
                {
                    if (!p.IsProperty)
                    {
                        properties.Add(p.Name);
                        continue;
                    }
                    AlfaProperty property = p.GetProperty(ms);
                    if (!property.IsContainer() || property.Type == AlfaValueType.ReferenceArray)
                        properties.Add(p.Name);
                }

                properties.Sort();
                return new System.ComponentModel.TypeConverter.StandardValuesCollection(properties);
            }
            return base.GetMemberCollection(md);
        }

        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "ImageColumnsDesigner")
            {
                // Fills attrArray with the currently chosen image columns, adding nothing when the
                // report has none. It returns every column that may be chosen, using the
                // GetMemberCollection filter but unsorted.
                KanbanReportDataWorkbenchDef report = baseObject as KanbanReportDataWorkbenchDef;
                AlfaStrArray vlist = report.ImageColumnsDesigner;
                for (int i = 0; vlist != null && i < vlist.Count; i++)
                {
                    attrArray.Add(vlist[i]);
                }

                AlfaStrArray availProperties = new AlfaStrArray();
                foreach (AlfaQueryProperty p in dataWorkbenchImageProps)
                {
                    if (!p.IsProperty)
                    {
                        availProperties.Add(p.Name);
                        continue;
                    }
                    AlfaProperty property = p.GetProperty(ms);
                    if (!property.IsContainer() || property.Type == AlfaValueType.ReferenceArray)
                        availProperties.Add(p.Name);
                }
                return availProperties;
            }
            // Any other member gets an empty set of choices.
            return new AlfaStrArray();
        }

        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "ImageColumnsDesigner")
            {
                // Rebuilds the chosen image columns from the editor result, and an entry that is
                // not a string becomes null through the as cast. Other members return null.
                AlfaStrArray vals = new AlfaStrArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    vals.Add(resArray[i] as string);
                }
                return vals;
            }
            return null;
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // ImageColumnsDesigner, ColumnProperty and RowProperty report a list here, while
            // ItemClass and every other member take the base answer.
            if (md.Name == "ImageColumnsDesigner")
                return true;
            if (md.Name == "ColumnProperty")
                return true;
            if (md.Name == "RowProperty")
            {
                return true;
            }

            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // Marks the same three members as exclusive, matching HasMemberCollection.
            if (md.Name == "ImageColumnsDesigner")
                return true;
            if (md.Name == "ColumnProperty")
                return true;
            if (md.Name == "RowProperty")
                return true;

            return base.IsMemberCollectionExclusive(md);
        }
    }
}
