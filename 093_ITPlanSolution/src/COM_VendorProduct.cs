/*
 * Shows the one vendor product that the base object's VendorProduct property points to, together
 * with its vendor's name, using column captions built from translated class and property names.
 * Adding a vendor product writes it and its vendor onto the base object, and detaching clears both
 * properties. The Technopedia add buttons are hidden when TechnopediaManager reports that it is
 * not active, and this check runs once per handler instance.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class COM_VendorProduct : ObjectRelationDataSet
	{
		private bool bInitialized;

		public COM_VendorProduct()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void GetVendorProduct(AlfaPresentationDataSet anObject)
		{
			try
			{
				if (!bInitialized)
				{
					bInitialized = true;
					EnableButtons(anObject);
					anObject.Globals["TechnopediaCategoryClass"] = "ComponentCategory";
				}

				anObject.DataSet = null;
				ReadDefinition(anObject);
				// Falls back to Name when no show properties are set, and every column gets the
				// VendorProduct. prefix because the query joins Vendor.
				var columns = new AlfaStrArray(vx.GetClassShowProps("VendorProduct"), ',');
				if (columns.Count == 0) 
				{
					columns = new AlfaStrArray("Name", ",");
				}
				columns.AddPrefix("VendorProduct.");

				var sortColumns = new AlfaStrArray(vx.GetClassSortProps("VendorProduct"), ',');
				if (sortColumns.Count == 0) 
				{
					sortColumns = new AlfaStrArray("Name", ",");
				}
				sortColumns.AddPrefix("VendorProduct.");

				// Vendor.Name is always appended last, both as a column and as the final sort key.
				columns.Add("Vendor.Name");
				sortColumns.Add("Vendor.Name");
				AlfaReference aVendorProductDefinition = Cntx.GetRefValue(anObject.BaseReference, "VendorProduct");
				// If the base object has no vendor product, DataSet stays null from the clear
				// above.
				if (!aVendorProductDefinition.IsEmpty)
				{
					var sql = new AlfaSql("VendorProduct", columns.ToCommaString(), sortColumns.ToCommaString());
					sql.Join = "LEFTJOIN Vendor ON VendorProduct.Vendor = Vendor.REFSTR";
					sql.Where = $"VendorProduct.REFSTR = '{aVendorProductDefinition}'";
					AlfaDataSet dataSet = Cntx.GetDataSet(sql);
					string propTrVp = CommonUtil.GetClassTrCaption(Cntx, "VendorProduct");
					string propTrVendor = CommonUtil.GetClassTrCaption(Cntx, "Vendor");
					dataSet.Info = new AlfaDataSetInfo{
						FixedColCount = vx.NumberOfFixedColumns
					};
					for (int i = 0; i < dataSet.Columns.Count; i++)
					{
						// Each column name is split on the dot, for example VendorProduct.Name
						// gives the class caption, a space and the translated Name caption. A
						// column with neither prefix gets no column info.
						AlfaStrArray propertyString = new AlfaStrArray(dataSet.Columns[i], '.');
						string name = "";
						switch (propertyString[0])
						{
							case "VendorProduct":
								name = propTrVp + " " + CommonUtil.GetPropTrCaption(Cntx, "VendorProduct", propertyString[1]);
								dataSet.Info.CreateColInfo(name, i);
								break;
							case "Vendor":
								name = propTrVendor + " " + CommonUtil.GetPropTrCaption(Cntx, "Vendor", propertyString[1]);
								dataSet.Info.CreateColInfo(name, i);
								break;
						}
					}
					
					anObject.DataSet = dataSet;
					
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		// <inheritdoc/>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObj, AlfaActionInfo anInfo)
		{
			try
			{
				// Nothing is written when the base instance cannot be loaded for update.
				AlfaInstance oTmpInst = Cntx.GetInstanceForUpdate(anObj.BaseReference);
				if (oTmpInst != null)
				{
					oTmpInst.PutValue("VendorProduct", anInfo.Reference);
					AlfaReference aVendor = Cntx.GetRefValue(anInfo.Reference, "Vendor");
					// The vendor is cleared when the product has none, so a vendor from an earlier
					// product is not left on the object.
					if (aVendor.IsEmpty)
					{
						oTmpInst.ClearValue("Vendor", false);
					}
					else
					{
						oTmpInst.PutValue("Vendor", aVendor);
					}

				}
			}
			catch (Exception e)
			{
				anObj.ErrorState.Set(e, AppError.Error);
			}
		}

		// <inheritdoc/>
		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObj, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaInstance oTmpInst = Cntx.GetInstanceForUpdate(anObj.BaseReference);
				if (oTmpInst != null)
				{
					oTmpInst.ClearValue("VendorProduct", false);
					oTmpInst.ClearValue("Vendor", false);
				}

			}
			catch (Exception e)
			{
				anObj.ErrorState.Set(e, AppError.Error);
			}
		}

		private void EnableButtons(AlfaPresentationObject anObj)
		{
			AlfaButton oButton = null;
			oButton = anObj.FindButtonByName("AddFromTechnopedia");
			// A separate TechnopediaManager is created for each check, and a button is only
			// hidden, never shown again, here.
			if (oButton != null && !new TechnopediaManager(Cntx).IsActive)
			{
				oButton.Visible = false;
			}
			oButton = anObj.FindButtonByName("AddFromTechnopedia_HW");
			if (oButton != null && !new TechnopediaManager(Cntx).IsActive)
			{
				oButton.Visible = false;
			}
		}
	}
}
