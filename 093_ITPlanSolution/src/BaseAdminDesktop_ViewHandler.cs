/*
 * Base handler for an admin desktop. It shows a matrix with one column per top object, row 0
 * holding the object and row 2 holding its elements for the current dimension, along with a
 * dimension list, element drags and layout options. The desktop is an AdminDesktop instance found
 * by its Type, or created on first use. Its reference and Dimension are cached in fields, so
 * handlers call ReadDesktopInstance before using them. Derived classes set desktopType and supply
 * the objects, dimensions, elements and moves through virtual hooks, which do nothing or return
 * null here. Adding or detaching a top object clears xObjects so the hook can rebuild it.
 */
using System;
using System.Collections;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Drawing;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for BaseAdminDesktop_ViewHandler.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class BaseAdminDesktop_ViewHandler : AlfaExecutable
	{
		protected bool bInitialized = false;
		/// <summary>
		/// These layout options are toggled by OnExecuteAction and kept for the handler's lifetime.
		/// They only affect the matrix when bUseViewSettings is true.
		/// </summary>
		protected bool bAlign = false;
		protected bool bJoin = false;
		protected bool bSqueeze = false;
		protected bool bUseViewSettings = false;
		/// <summary>
		/// Empty until ReadDesktopInstance finds or creates the desktop. Once set, later calls skip
		/// the query.
		/// </summary>
		protected AlfaReference desktopRef = AlfaReference.Empty;
		/// <summary>
		/// Top objects in column order. OnMoveItem and the MoveAll selector index into this list,
		/// so it must match the columns last drawn.
		/// </summary>
		protected AlfaRefImageArray xObjects = new AlfaRefImageArray();
		protected string desktopType = "";
		/// <summary>
		/// The dimension stored on the desktop. An empty value makes IsDesktopDefined report false.
		/// </summary>
		protected string dimension = "";

		public BaseAdminDesktop_ViewHandler()
		{
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public virtual void OnGetDimensions(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
                // The desktop must be read first, because UpdateDesktopDimension writes to
                // desktopRef.
                ReadDesktopInstance();
                AlfaDataSet ds = GetDesktopDimensions();
                if (AlfaDataSet.IsNullOrEmpty(ds))
                    return;

                AlfaStrArray names = ds.GetColumnStrArray("Name");
                // A stored dimension missing from the list is replaced by the first listed one and
                // saved, so the desktop and the list agree.
                if (names.Contains(dimension))
                    ds.Select(dimension);
                else
                {
                    UpdateDesktopDimension(names[0]);
                    ds.Select(0);
                }
                aCtrl.DataSet = ds;
            }
			catch (Exception e)	
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public virtual void OnClickUpdate(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
                ReadDesktopInstance();
                // Without the cmbDimensions control nothing is saved.
                IAlfaControl cmbDim = aView.FindControl("cmbDimensions");
                if (cmbDim == null)
                    return;
                // With no selection or an undefined Name, an empty dimension is saved, which
                // leaves the desktop undefined until one is chosen.
                string aDimension = "";
                AlfaIntArray sel = cmbDim.DataSet.SelectedIndexes;
                if (sel.Count > 0)
                {
                    AlfaStrValue val = (AlfaStrValue)cmbDim.DataSet.GetValue(sel[0], "Name");
                    if (val.Defined())
                        aDimension = val.Datum;
                }
                UpdateDesktopDimension(aDimension);
            }
			catch (Exception e)	
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public virtual void OnGetPresentationData(AlfaMatrix anObject)
		{
			try
			{
				AlfaButton btnAdd = anObject.FindButtonByName("AddObjects");
				if (btnAdd != null)
				{
					string selector = GetSelectorDefName();
					if (selector != "")
					{
						// The selector name is split on ':'. For 'X:Y' the in-place selector
						// becomes 'SlimStandardSelector:Y'. A one-part name serves as both
						// selectors. Other forms leave the button unchanged.
						AlfaStrArray selArr = new AlfaStrArray(selector, ':');
						if (selArr.Count == 2)
						{
						    btnAdd.ObjectSelector = selector;
							btnAdd.InplaceSelector = "SlimStandardSelector:" + selArr[1];
						}
						else if (selArr.Count == 1)
						{
							btnAdd.ObjectSelector = selector;
							btnAdd.InplaceSelector = selector;
						}
					}
				}
				// A missing desktop, an empty dimension or no top objects stops here, after the
				// button setup.
				ReadDesktopInstance();
				ReadDesktopXObjects();
				if (!IsDesktopDefined())
					return;
				AlfaMatrixItem item = null;
                // The matrix gets one column per top object and three rows, with row 1 left empty.
                anObject.MatrixSize = new Size(xObjects.Count, 3);
                // Shared by all items, so class settings are fetched once per class id in each
                // pass.
                Hashtable attributes = new Hashtable();
                for (int i = 0; i < xObjects.Count; i++)
				{
					AlfaRefImage objInfo = xObjects[i];
					item = anObject.CreateItem(0, i, objInfo);
					item.Category = "TopObject";
                    SetItemAttributes(item, attributes);
                    AlfaDataSet ds = GetDesktopElements(objInfo.Reference, dimension);
					if (!AlfaDataSet.IsNullOrEmpty(ds))
					{
						for (int a = 0; a < ds.Count; a++)
						{
							AlfaRefImage aRef = ds.GetRefImage(a, "Name", "");
							item = anObject.CreateItem(2, i, aRef);
							item.CanDrag = true;
							// The Icon column is optional. Without it, the picture can come from
							// the class settings in SetItemAttributes.
							if (ds.GetColIndex("Icon") != -1)
								item.Picture = ds.GetString(a, "Icon");
                            SetItemAttributes(item, attributes);
                        }
                    }
				}
				anObject.FixedColCount = 0;
                SetButtons(anObject);
                // Layout options are applied after all items exist, because they work on the
                // filled matrix.
                if (this.bUseViewSettings)
                    ApplyViewSettings(anObject);
                SetObjectViewMode(anObject); 
			}
			catch (Exception e)	
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnMoveItem")]
		public virtual void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
            try
            {
                AlfaActionDropInfo dragInfo = (AlfaActionDropInfo)anInfo.Argument;
                // Only element drops in row 2 onto a different column are accepted. Anything else
                // is reported as invalid.
                if (anInfo.Row != 2 || dragInfo.Column == anInfo.Column)
                    throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));

                // With no dimension, the drop is ignored.
                if (dimension == "")
                    return;

                int col = anInfo.Column;
                int srcCol = dragInfo.Column;
                AlfaReference objRef = anInfo.Reference;
                // The object at the action's column is passed first and the object at the drag
                // info's column second, together with the dropped element's reference.
                AlfaReference srcObj = xObjects[col].Reference;
                AlfaReference targetObj = xObjects[srcCol].Reference;
                this.MoveObjects(srcObj, targetObj, objRef);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

		[AlfaMethod("ViewHandler", "OnAddInstance")]
		public virtual void OnAddInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch(anInfo.Name)
				{
					case "AddObjects":
						// The relation is stored on the desktop, and the cached column list is
						// cleared so it can be rebuilt with the new object.
						Cntx.AddRelation(desktopRef, "XObjects", anInfo.Reference);
						xObjects.Clear();
						break;
					case "MoveAll":
						// The selected item's object and the target chosen from OnGetSelector's
						// list are passed with an empty element reference.
						AlfaReference srcObj = anObject.SelectedItem.Reference;
						AlfaReference targetObj = anInfo.Reference;
						MoveObjects(srcObj, targetObj, AlfaReference.Empty);
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnDetachInstance")]
		public virtual void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Clearing xObjects after the relation is removed keeps the columns from indexing
				// a detached object.
				Cntx.RemoveRelation(desktopRef, "XObjects", anInfo.Reference);
				xObjects.Clear();
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetSelector")]
		public virtual void OnGetSelector(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// For MoveAll, the list holds every top object except the one the action came
				// from, so an object cannot be its own target.
				if (anInfo.Name == "MoveAll")
				{
					AlfaDataSet ds = Cntx.CreateDataSet();
					ds.AddColumn("Name", AlfaValueType.String, false);
					for (int i = 0; i < xObjects.Count; i++)
					{
						if (!xObjects[i].Reference.Equals(anInfo.Reference))
						{
							ds.AddEmptyRow();
							ds[ds.Count-1].Reference = xObjects[i].Reference;
							ds.PutValue(ds.Count-1, "Name", xObjects[i].Image);
						}
					}
					anInfo.SelectorInfo.DataSet = ds;
					if (ds.Count > 0)
					{
						// Only the first row's class is made selectable, and only when it has a
						// positive class id and a known name.
						if (ds[0].Reference.ClassId > 0)
						{
							string className = Cntx.GetClassName(ds[0].Reference);
							if (className != "")
								anInfo.SelectorInfo.SelectableClasses.Add(className);
						}
					}
					anInfo.SelectorInfo.Caption = SolTr.Translate("Select the target to which you want to add the selected objects.");
					anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only the flags change here. The next OnGetPresentationData shows them through
				// SetButtons, ApplyViewSettings and SetObjectViewMode.
				switch(anInfo.Name)
				{
					// Options are nested: Squeeze implies Join, Join implies Align. Turning Align
					// off clears both; turning Join off clears Squeeze; turning Squeeze on sets
					// both.
					case "Align":
						bAlign = !bAlign;
						if (!bAlign)
						{
							bJoin = false;
							bSqueeze = false;
						}
						break;
					case "Join":
						bJoin = !bJoin;
						if (bJoin)
						{
							bAlign = true;
						}
						else
							bSqueeze = false;
						break;
					case "Squeeze":
						bSqueeze = !bSqueeze;
						if (bSqueeze)
						{
							bAlign = true;
							bJoin = true;
						}
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

        /// <summary>
        /// Sets an item's background from its class settings, and its picture when the item has
        /// none. Settings are cached in aHash by class id.
        /// </summary>
        protected void SetItemAttributes(AlfaMatrixItem anItem, Hashtable aHash)
        {
            // A null class settings result is cached too, since Add with an existing key would
            // throw; the lookup checks the key, so classes without settings are queried only
            // once.
            AlfaClassSettings cs = (AlfaClassSettings)aHash[anItem.Reference.ClassId];
            if (!aHash.ContainsKey(anItem.Reference.ClassId))
            {
                string className = Cntx.GetClassName(anItem.Reference);
                cs = Cntx.ModelSource.Solution.GetClassSettings(className, false);
                aHash.Add(anItem.Reference.ClassId, cs);
            }
            if (cs != null)
            {
                // Color.Empty means the class defines no background, so the item keeps its own.
                if (cs.BackColor != Color.Empty)
                    anItem.BColor = cs.BackColor;
            }
            // A picture already set, such as one from the Icon column, is kept.
            if (anItem.Picture == "")
            {
                if (cs != null && cs.Picture != "")
                    anItem.Picture = cs.Picture;
            }
        }

		/// <summary>
		/// Saves the dimension inside its own transaction. The field changes only on commit, so a
		/// failed write keeps the cached dimension and the exception reaches the caller's handler.
		/// </summary>
		protected void UpdateDesktopDimension(string aDimension)
		{
			Cntx.StartTransaction();
			bool commit = false;
			try
			{
				Cntx.GetInstanceForUpdate(desktopRef).PutValue("Dimension", aDimension);
				commit = true;
			}
			finally
			{
				Cntx.EndTransaction(commit);
				if (commit)
					dimension = aDimension;
			}
		}

        /// <summary>
        /// Finds the AdminDesktop whose Type equals desktopType, creating one in a transaction when
        /// none exists, then caches its reference and dimension.
        /// </summary>
        protected void ReadDesktopInstance()
        {
            if (!this.desktopRef.IsEmpty)
                return;
            AlfaSql sql = new AlfaSql("AdminDesktop", "Dimension");
            // Single quotes are doubled so the type stays one string literal in the where clause.
            // A null type is treated as empty.
            sql.Where = "Type = '" + (this.desktopType ?? "").Replace("'", "''") + "'";
            AlfaDataSet refds = Cntx.GetDataSet(sql);
            if (refds.Count == 0)
            {
                Cntx.StartTransaction();
                bool done = false;
                try
                {
                    Cntx.CreateInstance("AdminDesktop").PutValue("Type", this.desktopType);
                    done = true;
                }
                finally
                {
                    Cntx.EndTransaction(done);
                }
                // The query is run again so the new instance is read the same way as an existing
                // one. With several matches, the first row is used.
                refds = Cntx.GetDataSet(sql);
            }
            if (refds.Count > 0)
            {
                this.desktopRef = refds[0].Reference;
                this.dimension = refds.GetString(0, "Dimension");
            }
        }

        protected bool IsDesktopDefined()
        {
            if (this.desktopRef.IsEmpty ||
                this.dimension == "" || this.xObjects.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// The desktop type serves as the class name whose settings give the selector. Without
        /// settings the name is empty and the Add button is left as is.
        /// </summary>
        protected virtual string GetSelectorDefName()
        {
            string className = this.desktopType;
			AlfaClassSettings cs = Cntx.ModelSource.Solution.GetClassSettings(className, false);
            if (cs != null)
                return cs.Selector;
            return "";
        }

        /// <summary>
        /// Hook for derived desktops to fill xObjects. Here the list stays empty, so the matrix
        /// shows nothing.
        /// </summary>
        protected virtual void ReadDesktopXObjects()
        {

        }

        /// <summary>
        /// Returning null makes OnGetDimensions leave the control without data.
        /// </summary>
        protected virtual AlfaDataSet GetDesktopDimensions()
        {
            return null;
        }

        protected virtual AlfaDataSet GetDesktopElements(AlfaReference aXObject, string aDimension)
        {
            return null;
        }

        /// <summary>
        /// Receives the two column objects and an element reference, which is empty for MoveAll. It
        /// does nothing here.
        /// </summary>
        protected virtual void MoveObjects(AlfaReference aSrcObj, AlfaReference aTargetObj, AlfaReference anObjRef)
        {
        }

        #region View settings...

        /// <summary>
        /// Joining is applied only on top of alignment, and Squeeze is passed into the join. With
        /// Align off, nothing changes.
        /// </summary>
        protected void ApplyViewSettings(AlfaMatrix anObject)
        {
            MatrixUtil mu = new MatrixUtil();
            if (bAlign)
            {
                mu.OptimizeLayoutHor(anObject, "Image");
                if (this.bJoin)
                    mu.JoinItemsHor(anObject, bSqueeze);
            }
        }
        /// <summary>
        /// The ViewSettings button follows bUseViewSettings. The option buttons get check states
        /// only when view settings are in use.
        /// </summary>
        protected void SetButtons(AlfaPresentationObject anObject)
        {
            AlfaButton vs = anObject.FindButtonByName("ViewSettings");
            if (vs != null)
                vs.Visible = this.bUseViewSettings;

            if (bUseViewSettings)
            {
                anObject.SetButtonCheckState("Align", bAlign);
                anObject.SetButtonCheckState("Join", bJoin);
                anObject.SetButtonCheckState("Squeeze", bSqueeze);
            }
        }
        /// <summary>
        /// Joined layouts switch the matrix to view mode None. Otherwise it uses Normal.
        /// </summary>
        protected void SetObjectViewMode(AlfaPresentationObject anObject)
        {
            if (bUseViewSettings && bJoin)
                anObject.ViewMode = AppViewMode.None;
            else
                anObject.ViewMode = AppViewMode.Normal;
        }
        #endregion
    }
}
