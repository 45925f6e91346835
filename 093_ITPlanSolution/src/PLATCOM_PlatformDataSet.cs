/*
 * Builds a tree-shaped data set showing the platform linked to the presentation object's base
 * object. The first row is a bold platform row labelled with its template name. It is followed by
 * the platform's local components, plus proposed local components and what they replace when that
 * option is on. Each embedded platform then follows as a bold row, with its components and,
 * recursively, its own embedded platforms. OnGetData stores the platform reference in platformRef,
 * and the create, add, copy and detach handlers read that stored value, so they act on whatever
 * platform the last OnGetData call found.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;
using MibeNor;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PLATCOM_PlatformDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Deepest tree level needed, raised during recursion to a row's level plus two. OnGetData
        /// does not reset it, so the value carries over between calls on one instance.
        /// </summary>
        protected int maxLevel;
        /// <summary>
        /// Set at the start of each OnGetData from the base object's Platform relation; empty means
        /// no platform is defined, and the button handlers and OnDetachInstance use this stored
        /// value.
        /// </summary>
        protected AlfaReference platformRef = AlfaReference.Empty;//current platform
        /// <summary>
        /// Copy of the EnableProposedObjectHandling option taken in OnGetData; decides whether
        /// proposed local components and the Proposed, Replaced and ReplacedRef columns are added.
        /// </summary>
        private bool bProposedEnabled;

        public PLATCOM_PlatformDataSet() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so an early return or an exception leaves the view with no data
                // set; it is assigned again only as the very last step.
                anObject.DataSet = null;
                platformRef = Cntx.GetRefValue(anObject.BaseReference, "Platform");
                // Returning here also skips EnableButtons, so button states are not updated when
                // no platform exists.
                if (platformRef.IsEmpty) return;
                ReadDefinition(anObject);
                bProposedEnabled = SolutionOptionsManager.GetOptions(Cntx).EnableProposedObjectHandling;
                EnableButtons(anObject);

                // The Component entry of vx supplies comma-separated show and sort property lists;
                // without that entry no data set is produced.
                AlfaClassEntry entry = vx.Entries.Find("Component");
                if (entry == null) return;
                AlfaStrArray showProps = new AlfaStrArray(entry.ShowProps, ',');
                AlfaStrArray sortProps = new AlfaStrArray(entry.SortProps, ',');

                //remove properties not defined for LocalComponent
                AlfaClass termClass = Cntx.ModelSource.FindClassByName("LocalComponent");
                // Walks backwards so that RemoveAt does not shift indexes still to be visited;
                // properties unknown to LocalComponent are dropped because GetPlatformComponents
                // queries that class.
                for (int i = showProps.Count - 1; i >= 0; i--)
                {
                    if (termClass.GetProperty(showProps[i]) == null)
                    {
                        showProps.RemoveAt(i);
                    }
                }
                // Same backward filtering for the sort list, which GetPlatformComponents prefixes
                // with the class name.
                for (int i = sortProps.Count - 1; i >= 0; i--)
                {
                    if (termClass.GetProperty(sortProps[i]) == null)
                    {
                        sortProps.RemoveAt(i);
                    }
                }

                // Name and Version are put at positions 0 and 1 when missing, because
                // GetPlatformComponents joins them into the Name column with the separator " v.".
                if (!showProps.Contains("Name")) showProps.Insert(0, "Name");
                if (!showProps.Contains("Version")) showProps.Insert(1, "Version");
                // Component is added so each row carries the local component's Component
                // reference, which is used to mark rows before the column is removed again.
                showProps.Adjoin("Component");

                AlfaDataSet dsComponents = GetPlatformComponents(anObject, showProps, sortProps);

                // Rows whose local component points to a Component get category WITHBASE;
                // OnBeforeNavigate follows the same Component reference for NavigateToBase.
                for (int i = 0; i < dsComponents.Count; i++)
                {
                    if (!dsComponents.GetReference(i, "Component").IsEmpty)
                    {
                        dsComponents[i].Category = "WITHBASE";
                    }
                }
                //remove column for Component reference
                dsComponents.RemoveColumn("Component");
                // Also removed from showProps, because CreateSubrowsForIncludedPlatforms prefixes
                // these names with "Component." and queries them on the Component class.
                showProps.Remove("Component");

                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.IsTree = true;
                // Spreads 100 width units over the columns with a floor of 5: with 8 columns each
                // gets 12, with 30 columns 100 / 30 = 3 is raised to 5.
                int colWidth = Math.Max(5, 100 / dsComponents.Columns.Count);
                ds.Info = new AlfaDataSetInfo();
                AlfaClass componentClass = Cntx.ModelSource.FindClassByName("Component");

                ds.Info = new AlfaDataSetInfo
                {
                    FixedColCount = vx.NumberOfFixedColumns
                };

                // Name is added first and marked as the tree column, so it labels every level; the
                // loop below skips the Name column of dsComponents for that reason.
                ds.AddColumn("Name", AlfaValueType.String, false);
                AlfaDataSetColInfo nameColInfo = ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), colWidth);
                nameColInfo.IsTreeColumn = true;

                // Columns follow the order of dsComponents. CopyFrom, Proposed and Replaced get
                // fixed captions, and ReplacedRef is added without column info. Any other column
                // is kept only if it is a property of the Component class, taking that property's
                // type and caption.
                for (int i = 0; i < dsComponents.Columns.Count; i++)
                {
                    switch (dsComponents.Columns[i])
                    {
                        case "Name":
                            continue;
                        case "CopyFrom":
                            ds.AddColumn("CopyFrom", AlfaValueType.String, false);
                            var copyFromInfo = ds.Info.CreateColInfo(SolTr.Translate("Copy from Platform"),
                                ds.GetColIndex("CopyFrom"), colWidth);
                            copyFromInfo.IsTreeColumn = false;
                            break;
                        case "Proposed":
                            ds.AddColumn("Proposed", AlfaValueType.Boolean, false);
                            var proposedInfo = ds.Info.CreateColInfo(SolTr.Translate("Proposed"), ds.GetColIndex("Proposed"));
                            break;
                        case "Replaced":
                            ds.AddColumn("Replaced", AlfaValueType.StringArray, false);
                            var replacedInfo = ds.Info.CreateColInfo(SolTr.Translate("Replaced Object"), ds.GetColIndex("Replaced"));
                            break;
                        case "ReplacedRef":
                            ds.AddColumn("ReplacedRef", AlfaValueType.ReferenceArray, false);
                            break;
                        default:
                            {
                                AlfaProperty prop = componentClass.GetProperty(dsComponents.Columns[i]);
                                if (prop != null)
                                {
                                    ds.AddColumn(prop.Name, prop.Type, false);
                                    var colInfo = ds.Info.CreateColInfo(Cntx.GetPropertyCaption(componentClass, prop, true), ds.GetColIndex(prop.Name), colWidth);
                                    colInfo.IsTreeColumn = false;
                                }
                            }
                            break;
                    }
                }

                // The platform itself is the first row, shown bold. Its Name cell shows the
                // template name or, when there is no template, a hint to edit the row.
                AlfaDataSetRowInfo boldInfo = DSStyle.GetBoldInfo(ds);
                AlfaDataSetRow row = ds.AddEmptyRow(platformRef);
                row.RowInfo = boldInfo;

                //find template name
                string tmplName = Cntx.GetStrValue(platformRef, "PlatformTemplate.Name");
                if (tmplName != "")
                {
                    row[ds.GetColIndex("Name")].Set(SolTr.Translate("Platform Template") + " : " + tmplName);
                }
                else
                {
                    row[ds.GetColIndex("Name")].Set(SolTr.Translate("<Select this row and click the Edit button to define the platform template>"));
                }

                // Local component rows are appended at top level directly after the platform row.
                ds.Rows.AddRange(dsComponents.Rows);

                //now add sub platforms if any recursively
                AlfaRefArray included = Cntx.GetRefArrayValue(platformRef, "ConsistsOf");
                AlfaDataSet dsPosTmp = Cntx.GetDataSet(included, "Name,Version,StartDate,EndDate", "Name,Version");
                dsPosTmp.JoinColumns("Name,Version", "Name", " v.");

                for (int i = 0; i < dsPosTmp.Count; i++)
                {
                    row = ds.AddEmptyRow(dsPosTmp[i].Reference);
                    row.RowInfo = boldInfo;

                    for (int j = 0; j < dsPosTmp.Columns.Count; j++)
                    {
                        // StartDate, EndDate or other fetched values are copied only if ds has a
                        // column of that name; GetColIndex returns -1 otherwise.
                        int nColIdx = ds.GetColIndex(dsPosTmp.Columns[j]);
                        if (nColIdx != -1)
                        {
                            row[nColIdx].Set(dsPosTmp[i][j]);
                        }
                    }
                    row.Category = "SUBSPL";
                    // Fills this row with the embedded platform's components and its own embedded
                    // platforms as child rows, raising maxLevel.
                    CreateSubrowsForIncludedPlatforms(ds, row, showProps, sortProps, boldInfo);
                }
                // ObjectState values are translated only when that column was added.
                if (ds.Columns.IndexOf("ObjectState") != -1) ds.TranslateEnumValues("ObjectState");

                // Clearing the sort columns leaves rows in the order added: platform row, local
                // components, then embedded platforms.
                ds.SortColumns.Clear();
                ds.Info.TreeLevel = maxLevel;
                ds.TreeInfoType = DSTreeInfoType.RowId;
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                // Failures are reported through the object's error state instead of propagating;
                // DataSet stays null.
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(
            AlfaPresentationObject anObject,
            AlfaActionInfo anInfo)
        {
            try
            {
                // Only the CreatePlatform button is handled. It refuses to create a platform when
                // platformRef, stored by the last OnGetData, is already set.
                if (anInfo.Button.Name == "CreatePlatform")
                {
                    if (!platformRef.IsEmpty)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("The platform has already been defined."));
                    }

                    // The new platform is named after the base object, so a base named "Billing"
                    // gives "Billing Platform". It gets version "1.0" and is linked through the
                    // base object's Platform relation.
                    string name = Cntx.GetStrValue(anObject.BaseReference, "Name") + " Platform";

                    // Attributes are initialized immediately before the creation of
                    // the object, at the same time it is possible to compute some property
                    // to obtain a better customization
                    Cntx.PutValue(anInfo.Reference, "Name", name);
                    Cntx.PutValue(anInfo.Reference, "Version", "1.0");
                    Cntx.AddRelation(anObject.BaseReference, "Platform", anInfo.Reference);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(
            AlfaPresentationObject anObject,
            AlfaActionInfo anInfo)
        {
            try
            {
                // AddPlatform embeds the chosen platform through a ConsistsOf relation, and
                // CopyPlatform passes it to PlatformManager.AddStandardPlatform. Both require a
                // platform to exist, and any other button name does nothing.
                switch (anInfo.Button.Name)
                {
                    case "AddPlatform":
                        {
                            if (platformRef.IsEmpty)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("The application platform has not been defined."));
                            }

                            // The check covers the whole ConsistsOf tree, not only direct
                            // children, so a platform already embedded at any depth is rejected.
                            AlfaRefArray consists = Cntx.GetAllObjectsRecursive(platformRef, "ConsistsOf");
                            if (consists.Contains(anInfo.Reference))
                            {
                                throw new AlfaSolutionException(SolTr.Translate("A standard platform has already been embedded."));
                            }
                            Cntx.AddRelation(platformRef, "ConsistsOf", anInfo.Reference);
                        }
                        break;
                    case "CopyPlatform":
                        {
                            if (platformRef.IsEmpty)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("The application platform has not been defined."));
                            }

                            PlatformManager.AddStandardPlatform(Cntx, platformRef, anInfo.Reference, AlfaReference.Empty);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Removes the chosen platform from the direct ConsistsOf list of the platform
                // stored by the last OnGetData.
                Cntx.RemoveRelation(platformRef, "ConsistsOf", anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(
            AlfaPresentationObject anObject,
            AlfaActionInfo anInfo)
        {
            try
            {
                // For NavigateToBase the target becomes the row's Component reference, the same
                // reference that marks rows as WITHBASE in OnGetData.
                if (anInfo.Name.Equals("NavigateToBase"))
                {
                    anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Component");
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// All three buttons start disabled. CreatePlatform is then enabled only when no platform
        /// exists, and AddPlatform and CopyPlatform only when one does.
        /// </summary>
        private void EnableButtons(AlfaPresentationDataSet anObject)
        {
            anObject.EnableButton("CreatePlatform", false);
            anObject.EnableButton("AddPlatform", false);
            anObject.EnableButton("CopyPlatform", false);

            if (platformRef.IsEmpty)
            {
                anObject.EnableButton("CreatePlatform", true);
            }
            else
            {
                anObject.EnableButton("AddPlatform", true);
                anObject.EnableButton("CopyPlatform", true);
            }
        }

        /// <summary>
        /// Queries objects of aClassName owned by aBaseRef, with every property prefixed by the
        /// class name. A left join adds the linked StandardPlatform's name and version while
        /// keeping components without one. Name and Version are joined, and the StandardPlatform
        /// name becomes CopyFrom. The class prefix is then stripped, so a column reads "Name"
        /// instead of "LocalComponent.Name".
        /// </summary>
        protected AlfaDataSet GetPlatformComponents(string aClassName, AlfaReference aBaseRef,
            AlfaStrArray showProps, AlfaStrArray sortProps, bool bCheckTier = true)
        {

            AlfaStrArray fields = new AlfaStrArray(showProps);
            AlfaStrArray sorts = new AlfaStrArray(sortProps);

            string prefix = aClassName + ".";
            fields.AddPrefix(prefix);
            fields.Add("StandardPlatform.Name");
            fields.Add("StandardPlatform.Version");
            sorts.AddPrefix(prefix);

            AlfaSql sql = new AlfaSql(aClassName, fields.ToCommaString(), sorts.ToCommaString());
            sql.Join = $"LEFTJOIN StandardPlatform ON {aClassName}.StandardPlatform = StandardPlatform.REFSTR";
            if (bCheckTier)
            {
                // Components without a tier are excluded; without bCheckTier the owner filter
                // alone applies.
                sql.Where = $"(AND {aClassName}.Tier IS NOT NULL {aClassName}.Owner CONTAINS {aBaseRef.ToSqlString()})";
            }
            else
            {
                sql.Where = $"{aClassName}.Owner CONTAINS {aBaseRef.ToSqlString()}";
            }
            AlfaDataSet ds = Cntx.GetDataSet(sql);

            //for versioned aliases
            ds.JoinColumns(prefix + "Name," + prefix + "Version", prefix + "Name", " v.");
            //for base platform
            ds.JoinColumns("StandardPlatform.Name,StandardPlatform.Version", "StandardPlatform.Name", " v.");
            // After the join this column holds the standard platform's name and version; OnGetData
            // captions it "Copy from Platform".
            ds.RenameColumn("StandardPlatform.Name", "CopyFrom");

            for (int i = 0; i < ds.Columns.Count; i++)
            {
                // Replace removes the prefix wherever it occurs in a column name; columns from the
                // StandardPlatform join carry no such prefix.
                ds.Columns[i] = ds.Columns[i].Replace(prefix, "");
            }
            ds.SortColumns.Clear();
            return ds;
        }

        /// <summary>
        /// Returns the base object's local components, extended with proposed local components when
        /// bProposedEnabled is set. Each proposed row gets Proposed set to true. Its ReplacedObject
        /// builds a map from each replaced object to the names and references of the proposals
        /// replacing it. That map fills Replaced and ReplacedRef on the matching local rows.
        /// </summary>
        protected virtual AlfaDataSet GetPlatformComponents(AlfaPresentationObject anObject,
            AlfaStrArray showProps, AlfaStrArray sortProps)
        {
            AlfaDataSet ds = GetPlatformComponents("LocalComponent", anObject.BaseReference, showProps, sortProps);

            if (bProposedEnabled)
            {
                AlfaStrArray showPropsWithRep = new AlfaStrArray(showProps);
                showPropsWithRep.Add("ReplacedObject");

                // ReplacedObject is queried only for proposals and is removed once the map is
                // built.
                AlfaDataSet dsPrp = GetPlatformComponents("ProposedLocalComponent", anObject.BaseReference, showPropsWithRep, sortProps, true);
                if (!AlfaDataSet.IsNullOrEmpty(dsPrp))
                {
                    var pMapping = new Dictionary<AlfaReference, Tuple<AlfaStrArray, AlfaRefArray>>();
                    dsPrp.AddColumn("Proposed", AlfaValueType.Boolean, false);
                    dsPrp.AddColumn("Replaced", AlfaValueType.StringArray, false);
                    dsPrp.AddColumn("ReplacedRef", AlfaValueType.ReferenceArray, false);
                    int propIdx = dsPrp.GetColIndex("Proposed");
                    for (var i = 0; i < dsPrp.Count; i++)
                    {
                        var pRef = dsPrp[i].Reference;
                        dsPrp[i][propIdx].Set(true);
                        var key = dsPrp.GetReference(i, "ReplacedObject");
                        // A proposal with no replaced object still gets Proposed but adds no map
                        // entry.
                        if (!key.IsEmpty)
                        {
                            var val = dsPrp.GetString(i, "Name");
                            if (!pMapping.TryGetValue(key, out var mapVal))
                            {
                                mapVal = new Tuple<AlfaStrArray, AlfaRefArray>(new AlfaStrArray(), new AlfaRefArray());
                                pMapping.Add(key, mapVal);
                            }

                            // Each proposal is recorded once per replaced object, so a repeated
                            // row does not repeat its name.
                            if (!mapVal.Item2.Contains(pRef))
                            {
                                mapVal.Item1.Add(val);
                                mapVal.Item2.Add(pRef);
                            }
                        }
                    }
                    dsPrp.RemoveColumn("ReplacedObject");

                    // When there are no local components, the proposals alone form the result and
                    // no Replaced values are set.
                    if (AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        ds = dsPrp;
                    }
                    else
                    {
                        // Local rows get the same three columns before AddDataSet appends the
                        // proposal rows; Proposed is not set on local rows here.
                        ds.AddColumn("Proposed", AlfaValueType.Boolean, false);
                        ds.AddColumn("Replaced", AlfaValueType.StringArray, false);
                        ds.AddColumn("ReplacedRef", AlfaValueType.ReferenceArray, false);


                        for (var i = 0; i < ds.Count; i++)
                        {
                            var pRef = ds[i].Reference;
                            if (pMapping.TryGetValue(pRef, out var allMapVal))
                            {
                                // Names are sorted just before being stored, so proposals "Web"
                                // and "App" replacing one component show as App, Web; ReplacedRef
                                // keeps the order in which proposals were read.
                                allMapVal.Item1.Sort();
                                ds.SetValue(i, "Replaced", allMapVal.Item1);
                                ds.SetValue(i, "ReplacedRef", allMapVal.Item2);
                            }
                        }
                        ds.AddDataSet(dsPrp, true);
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Adds under aRow the Components reached through PlatformElement objects owned by the
        /// row's platform, with each row referencing its Component. It then adds one bold sub-row
        /// per embedded platform and recurses into it, going as deep as the ConsistsOf relations
        /// go.
        /// </summary>
        private void CreateSubrowsForIncludedPlatforms(
            AlfaDataSet ds,
            AlfaDataSetRow aRow,
            AlfaStrArray aShowProps,
            AlfaStrArray aSortProps,
            AlfaDataSetRowInfo aBoldInfo)
        {
            AlfaReference refRow = aRow.Reference;

            // Copies are made so the caller's lists, reused for every embedded platform, keep
            // their unprefixed names.
            AlfaStrArray showProps = new AlfaStrArray(aShowProps);
            AlfaStrArray sortProps = new AlfaStrArray(aSortProps);

            // REFSTR is fetched so each row's reference can be switched from the PlatformElement
            // to its Component.
            showProps.Adjoin("REFSTR");
            showProps.AddPrefix("Component.");
            sortProps.AddPrefix("Component.");

            AlfaSql sql = new AlfaSql("PlatformElement", showProps.ToCommaString(), sortProps.ToCommaString());
            sql.Join = "INNERJOIN Component ON PlatformElement.Component = Component.REFSTR";
            sql.Where = "PlatformElement.Owner CONTAINS " + (refRow?.ToSqlString() ?? "''");
            // Distinct lists a Component once even when several elements of the platform point to
            // it.
            sql.Distinct = true;

            AlfaDataSet dsTmp = Cntx.GetDataSet(sql);

            //for versioned aliases
            dsTmp.JoinColumns("Component.Name,Component.Version", "Component.Name", " v.");
            // CopyFrom is added so these rows have the same column as the local component rows.
            dsTmp.AddColumn("CopyFrom", AlfaValueType.String, false);
            if (bProposedEnabled)
            {
                ds.AddColumn("Proposed", AlfaValueType.Boolean, false);
                ds.AddColumn("Replaced", AlfaValueType.StringArray, false);
                ds.AddColumn("ReplacedRef", AlfaValueType.ReferenceArray, false);
            }

            // maxLevel is raised only when the platform has components: a row at level 1 gives 3.
            if (dsTmp.Count > 0)
            {
                for (int i = 0; i < dsTmp.Count; i++)
                {
                    AlfaReference refComp = dsTmp.GetReference(i, "Component.REFSTR");
                    dsTmp[i].Reference = refComp;
                }
                maxLevel = Math.Max(aRow.Level + 2, maxLevel);
            }
            // The reference column is removed after the references are copied, so it is not shown.
            dsTmp.RemoveColumn("Component.REFSTR");
            aRow.AddRows(dsTmp.Rows);

            //now we recurse
            AlfaRefArray included = Cntx.GetRefArrayValue(refRow, "ConsistsOf");
            AlfaDataSet dsConsists = Cntx.GetDataSet(included, "Name,Version,StartDate,EndDate", "Name,Version");
            dsConsists.JoinColumns("Name,Version", "Name", " v.");
            for (int i = 0; i < dsConsists.Count; i++)
            {
                // Each embedded platform becomes a bold child row of aRow. maxLevel is raised to
                // its level plus two before its own components are known, and only the columns ds
                // already has are copied in.
                var childRow = aRow.CreateSubRow();
                maxLevel = Math.Max(childRow.Level + 2, maxLevel);
                childRow.Reference = dsConsists[i].Reference;
                childRow.RowInfo = aBoldInfo;
                for (int j = 0; j < dsConsists.Columns.Count; j++)
                {
                    int nColIdx = ds.GetColIndex(dsConsists.Columns[j]);
                    if (nColIdx != -1)
                    {
                        childRow[nColIdx].Set(dsConsists[i][j]);
                    }
                }
                // Recurses with the caller's unprefixed lists, since the local copies already
                // carry the "Component." prefix and would be prefixed twice.
                CreateSubrowsForIncludedPlatforms(ds, childRow, aShowProps, aSortProps, aBoldInfo);
            }
        }
    }
}
