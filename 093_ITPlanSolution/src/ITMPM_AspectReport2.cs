/*
 * Builds a matrix report for one selected object, with the aspects found in the map's state rows
 * along one axis and the map's XObjects along the other. OnGetData stores the selected YObject in
 * the yObject field before handing off to the base. CreateObjectMap and CreateMapItems both read
 * that field: the first uses it to limit the map read to that one object, and the second uses it
 * to label the corner cell. CreateMapItems then builds the aspect headers, the XObject headers,
 * the default hints, and one item per state row and aspect.
 */
using System;
using System.Drawing;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{

    [AlfaClass("PresentationObjectHandler")]
    public class ITMPM_AspectReport2 : ITMPM_MatrixReport
    {
        /// <summary>
        /// Holds the YObject from the context. OnGetData refreshes it on every data request, and
        /// the map and item builders below depend on that value.
        /// </summary>
        protected AlfaReference yObject = AlfaReference.Empty;

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public void OnInitObject(AlfaPresentationObject anObject)
        {
            try
            {
                // Starts each new presentation object at a Y level of "0".
                Cntx.PutValue(anObject.ContextReference, "YLevel", "0");
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaMatrix anObject)
        {
            try
            {
                // Turns direct relationships off in the context before the base reads any data.
                Cntx.PutValue(anObject.ContextReference, "ShowDirectRelationships", false);

                yObject = Cntx.GetRefValue(anObject.ContextReference, "YObject");
                // With no selected object, returns before the base runs, so no matrix data is
                // produced.
                if (yObject.IsEmpty)
                    return;

                base.OnGetData(anObject);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Returns null when the map reference has no map instance behind it, so no matrix can be
        /// built from it.
        /// </summary>
        protected override ITMap CreateObjectMap(AlfaPresentationObject anObject)
        {
            ITMap QAMap = ITMap.CreateITMap(Cntx, mapRef);

            if (QAMap.MapInstance == null)
                return null;

            QAMap.ReadSettings(anObject.ContextReference);

            // Forces Y level zero and clears the blueprint, whatever the stored settings said.
            QAMap.YLevel = 0;
            QAMap.BluePrintRef = AlfaReference.Empty;

            QAMap.InitializeFromMapView(anObject.BaseReference);

            AlfaClass objCls = Cntx.FindClassById(yObject.ClassId);
            // MarketProduct objects sit in YObjects2 and every other class sits in YObjects1, so
            // the class of the selected object decides which property is narrowed.
            string sYObjectProp = "YObjects1";
            if (objCls.Name.Equals("MarketProduct"))
                sYObjectProp = "YObjects2";

            AlfaRefArray orig;

            // Swaps the property for an array holding only yObject, runs Read, and then puts back
            // the saved array, so only the selected object is loaded and the stored map definition
            // is left unchanged.
            orig = Cntx.GetRefArrayValue(QAMap.MapInstance, sYObjectProp);
            QAMap.MapInstance.ClearValue(sYObjectProp);
            QAMap.MapInstance.PutValue(sYObjectProp, new AlfaRefArray(yObject));
            QAMap.Read();
            QAMap.MapInstance.PutValue(sYObjectProp, orig);

            QAMap.SetAspectFilter();
            QAMap.HideMissmatchedAspects = false;

            return QAMap;
        }

        protected override void CreateMapItems(AlfaMatrix anObject, AppViewMode aViewMode, bool xMove, bool yMove, bool bTimeInfo, bool bServiceInfo)
        {
            anObject.AutoExtendHeightForIndicators = false;

            // With no map or no state rows, the matrix is set to 0 by 0 and nothing is drawn.
            if (map == null || AlfaDataSet.IsNullOrEmpty(map.States))
            {
                anObject.MatrixSize = new Size(0, 0);
                return;
            }

            AlfaDataSet ds = map.States;

            AlfaRefArray theAspects = new AlfaRefArray();
            for (int i = 0; i < ds.Count; i++)
            {
                // AspectRef holds comma-separated references; when the map has an aspect filter,
                // each row's list is cut down to the aspects in that filter before it is added to
                // the combined set.
                AlfaRefArray rowAspects = new AlfaRefArray(ds.GetString(i, "AspectRef"), ',');
                if (map.Aspects.Count > 0)
                    rowAspects = rowAspects.Intersection(map.Aspects);

                theAspects.Adjoin(rowAspects);
            }

            AlfaInstRefArray iraspects = new AlfaInstRefArray(theAspects);
            // Resolves the references to instances and drops those that cannot be resolved, so
            // aspects with no instance get no header.
            Cntx.ModelSource.GetActualInstances(iraspects);
            iraspects.RemoveNullInstances();

            AlfaRefImageArray aspectsImages = new AlfaRefImageArray();
            for (int i = 0; i < iraspects.Count; i++)
            {
                AlfaInstance asp = iraspects[i].Instance;
                // Labels take the form "ShortName(Name)".
                string alias = Cntx.GetStrValue(asp, "ShortName") + "(" + Cntx.GetStrValue(asp, "Name") + ")";
                if (string.IsNullOrEmpty(alias))
                    continue;

                aspectsImages.Add(new AlfaRefImage(asp.Reference, alias));
            }

            // Sorting by label sets the order of the aspect headers; an aspect's position in this
            // list becomes its column or row index.
            aspectsImages.SortByImage();

            int mapXSize = aspectsImages.Count;
            int mapYSize = 0;

            if (map.XObjects != null)
                mapYSize = map.XObjects.Count;

            if (mapYSize == 0 || mapXSize == 0)
            {
                anObject.MatrixSize = new Size(0, 0);
                return;
            }

            // On the "XY" axis the two counts swap places. For example, 3 aspects and 4 XObjects
            // give a MatrixSize of (4,5) on "YX" and (5,4) on "XY", with one extra slot in each
            // direction for the headers.
            if (map.Axis == "XY")
            {
                int temp = mapYSize;
                mapYSize = mapXSize;
                mapXSize = temp;
            }

            anObject.MatrixSize = new Size(mapXSize + 1, mapYSize + 1);

            AlfaMatrixItem mi = null;

            // The corner cell (0,0) shows the selected object, but only if it appears among the
            // map's YObjects rows.
            int iYRow = map.YObjects.Rows.IndexOf(yObject);
            if (iYRow != -1)
            {
                string CategoryName = "";
                AlfaRefImage rimg = map.GetAxisRefImage(map.YObjects, iYRow, ref CategoryName);
                mi = anObject.CreateItem(0, 0, rimg);

                string ClassName = Cntx.GetClassName(rimg.Reference);

                mi.Picture = map.GetObjectIcon(anObject, map.YObjects, iYRow, CategoryName);

                if (map.MapDef.UseAxisClassColor)
                {
                    mi.BColor = GetClassBColor(anObject, rimg.Reference, CategoryName);
                    mi.FColor = GetClassFColor(anObject, rimg.Reference, CategoryName);
                }
            }

            for (int i = 0; i < aspectsImages.Count; i++)
            {
                // On "YX", aspect headers go in the second index and XObject headers in the first;
                // other axis values swap them.
                if (map.Axis == "YX")
                    mi = anObject.CreateItem(0, i + 1, aspectsImages[i]);
                else
                    mi = anObject.CreateItem(i + 1, 0, aspectsImages[i]);

                AlfaInstRef aspcls = iraspects.Find(aspectsImages[i].Reference);
                if (aspcls != null)
                {
                    var clssdef = Cntx.ModelSource.Solution.GetClassSettings(aspcls.Instance.ClassAndStereotypeName);
                    if (clssdef != null)
                    {
                        if (!string.IsNullOrEmpty(clssdef.Picture))
                            mi.Picture = clssdef.Picture;
                        if (clssdef.BackColor != Color.Transparent)
                            mi.BColor = clssdef.BackColor;
                    }
                }

                // Each aspect header's hint is its full label.
                anObject.GetCell(mi.Row, mi.Column).Hint = aspectsImages[i].Image;
            }

            for (int i = 0; i < map.XObjects.Count; i++)
            {
                string CategoryName = "";
                AlfaRefImage rimg = map.GetAxisRefImage(map.XObjects, i, ref CategoryName);

                if (map.Axis == "YX")
                    mi = anObject.CreateItem(i + 1, 0, rimg);
                else
                    mi = anObject.CreateItem(0, i + 1, rimg);

                mi.Picture = map.GetObjectIcon(anObject, map.XObjects, i, CategoryName);

                if (map.MapDef.UseAxisClassColor)
                {
                    mi.BColor = GetClassBColor(anObject, rimg.Reference, CategoryName);
                    mi.FColor = GetClassFColor(anObject, rimg.Reference, CategoryName);
                }

                anObject.GetCell(mi.Row, mi.Column).Hint = mi.Image;
            }

            // make hints, can not be done per row if we have multiple drawings in one cell
            for (int ii = 0; ii < aspectsImages.Count; ii++)
            {
                for (int i = 0; i < map.XObjects.Count; i++)
                {
                    // Only cells that are still empty get a hint; it names the aspect and the
                    // XObject on two lines.
                    AlfaMatrixCell cell = anObject.GetCell(i + 1, ii + 1);

                    if (map.Axis == "XY")
                        cell = anObject.GetCell(ii + 1, i + 1);

                    if (cell.Hint == "")
                        cell.Hint = aspectsImages[ii]?.ToString() + "\r\n" + map.XObjects.GetRefImage(i, " ")?.ToString();
                }
            }

            // Column positions are looked up once by name and then used for every row below.
            int iObjectCol = ds.Columns.IndexOf("Object");
            int iXObjectCol = ds.Columns.IndexOf("XObject");
            int iYObjectCol = ds.Columns.IndexOf("YObject");

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference relRef = ds[i].GetReference(iObjectCol);
                string ClassName = Cntx.GetClassName(relRef);
                string ObjectRelationStereotype = ds.GetString(i, "ObjectStereotype");
                AlfaReference xObjRef = ds[i].GetReference(iXObjectCol);
                AlfaReference yObjRef = ds[i].GetReference(iYObjectCol);

                int iXCol = map.XObjects.Rows.IndexOf(xObjRef);
                // Rows whose XObject is not on the axis, or that have no state image, are skipped.
                if (iXCol == -1)
                    continue;

                AlfaRefImage rectImg = map.GetStateImage(i);
                if (rectImg == null)
                    continue;

                string arAspects = ds.GetString(i, "AspectRef");
                string IconName = ds.GetString(i, "ObjectIcon");

                AlfaRefArray aspectsArr = new AlfaRefArray(arAspects, ',');
                // A row that names several aspects gets one item for each aspect that has a
                // header; aspects dropped by the filter are skipped.
                for (int ia = 0; ia < aspectsArr.Count; ia++)
                {
                    int i2 = aspectsImages.IndexOf(aspectsArr[ia]);
                    if (i2 == -1)
                        continue;

                    if (map.Axis == "YX")
                        mi = anObject.CreateItem(iXCol + 1, i2 + 1, rectImg);
                    else
                        mi = anObject.CreateItem(i2 + 1, iXCol + 1, rectImg);

                    // The row's own ObjectIcon is used first; if it is empty, the picture comes
                    // from the class picture for the class and stereotype.
                    mi.Picture = IconName;

                    if (mi.Picture == "")
                        mi.Picture = map.MapDef.GetClassPicture(anObject, ClassName, ObjectRelationStereotype);

                    mi.BColor = GetClassBColor(anObject, ds[i].Reference, ObjectRelationStereotype);
                    mi.FColor = GetClassFColor(anObject, ds[i].Reference, ObjectRelationStereotype);

                    // UserData combines the relation reference, the row's class id, an underscore
                    // and the raw AspectRef text.
                    mi.UserData = relRef + ds[i].Reference.ClassId.ToString() + "_" + arAspects;

                    string aspectRef = "";
                    if (ds.GetColIndex("Aspect") != -1)
                        aspectRef = ds.GetString(i, "Aspect");


                    // Items whose class id equals iBA get the "BA" category and are filled by
                    // FillBusinessAppraisalItem, and the continue skips time, attribute and
                    // service decoration for them.
                    if (mi.Reference.ClassId == iBA)
                    {
                        mi.Category = "BA";
                        FillBusinessAppraisalItem(anObject, mi, aspectRef);
                        continue;
                    }

                    if (bTimeInfo)
                    {
                        // Time info needs both date columns; if either is missing, the tag holds
                        // MinValue for both dates.
                        if (ds.GetColIndex("StartDate") != -1 && ds.GetColIndex("EndDate") != -1)
                            mi.Tag = new StartEndObject(ds.GetDate(i, "StartDate"), ds.GetDate(i, "EndDate"));
                        else
                            mi.Tag = new StartEndObject(DateTime.MinValue, DateTime.MinValue);
                    }

                    // Attributes are added only in horizontal orientation and only when the map's
                    // ShowAttributes is set.
                    if (anObject.Orientation == POOrientation.Horizonatl && map.ShowAttributes)
                    {
                        string ObjectState = ds.GetString(i, "ObjectState", false);
                        string BSState = ds.GetString(i, "BSState");
                        CreateItemAttributes(mi, ObjectState, BSState, aspectRef);
                    }

                    if (bServiceInfo)
                        CreateServiceDecoration(anObject, mi, ds[i].Reference, relRef, xObjRef);
                }
            }
        }
    }



}
