/*
 * Shows and edits DeviceComposition records that link the base device to other devices. The
 * Parameters value selects the direction: which composition property must equal the base device
 * and which one points to the listed device. OnGetData joins DeviceComposition to Device and, when
 * the class has stereotypes, groups rows under one tree node per stereotype. It also rebuilds the
 * New button menu with one entry per stereotype. The duplicate, detach and navigate handlers read
 * the same direction fields.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Array = System.Array;
using System;
using System.Collections.Generic;

namespace ITPlanSolution
{
	/// <summary>Gerencia a Composicao de Dispositivos</summary>
	[AlfaClassAttribute("PresentationObjectHandler")]
	public class DVC_DeviceComposition : ObjectRelationDataSet
	{
		/// <summary>
		/// These fields start with the default direction. SetObjectContext overwrites them only for
		/// the parameter values "UsingDevices" and the empty string, so other values keep the
		/// fields as they are.
		/// </summary>
		string baseProperty = "UsedDevice";
		string relationProperty = "UsingDevice";
		string buttonCaption = "Add Used Device...";

		///<summary>Constructor.</summary>
		public DVC_DeviceComposition() : base()
		{
		}

		///<summary>Prepara os dados da visao para a exibicao.</summary>
		[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = null;
				// Must run first, because the button captions and both SQL clauses below read the
				// direction fields.
				SetObjectContext(anObject);
				AlfaClass compClass = Cntx.FindClassByName("DeviceComposition");
				AlfaClass devClass = Cntx.FindClassByName("Device");
				if (compClass == null || devClass == null) return;
				ReadDefinition(anObject);

				// Update Buttons
				UpdateButtons(anObject, compClass);

				// Monta propriedades de DeviceComposition
				AlfaStrArray showProps = AlfaStrArray.FromCommaString(vx.GetClassShowProps("DeviceComposition"));
				// Stereotype is added to the selected columns so the grouping step can read it
				// from each row.
				if(compClass.HasStereotypes)
					showProps.Adjoin("Stereotype");
				// The prefixes match the qualified column names that the join returns, such as
				// "DeviceComposition.Name" and "Device.Name".
				showProps.AddPrefix("DeviceComposition.");

				// Monta propriedades de Device
				AlfaStrArray useProps = AlfaStrArray.FromCommaString(vx.GetClassShowProps("Device"));
				useProps.AddPrefix("Device.");

				showProps.Adjoin(useProps);

				// Monta propriedades de ordenação de DeviceComposition
				AlfaStrArray sortProps = AlfaStrArray.FromCommaString(vx.GetClassSortProps("DeviceComposition"));
				sortProps.AddPrefix("DeviceComposition.");

				// Monta propriedades de ordenação de Device
				useProps = AlfaStrArray.FromCommaString(vx.GetClassSortProps("Device"));
				useProps.AddPrefix("Device.");

				sortProps.Adjoin(useProps);

				AlfaSql sql = new AlfaSql("DeviceComposition", showProps.ToCommaString(), sortProps.ToCommaString());
				// With the default direction this selects compositions whose UsedDevice is the
				// base device and joins the device in UsingDevice.
				sql.Join = "INNERJOIN Device ON DeviceComposition." + relationProperty + " = Device.REFSTR";
				sql.Where = "DeviceComposition." + baseProperty + " = " + anObject.BaseReference.ToSqlString();

				AlfaDataSet dsDevComp = Cntx.GetDataSet(sql);

				string stereotypeColumnName = "DeviceComposition.Stereotype";
				int stereotypeIndex = dsDevComp.GetColIndex(stereotypeColumnName);
				// Grouping only happens when the class has stereotypes and the Stereotype column
				// actually came back.
				if (compClass.HasStereotypes && stereotypeIndex != -1)
				{
					var groupRowDataSet = dsDevComp.CreateEmptyCopy(true);
					var groupRowsMap = new Dictionary<string, AlfaDataSetRow>();
					// A group row is created for every declared stereotype in class order, even
					// one with no children, and is captioned with the translated plural caption
					// and keyed by stereotype name.
					foreach (AlfaStereotype stereotype in compClass.Stereotypes)
					{
						var dataRow = groupRowDataSet.AddEmptyRow();
						groupRowDataSet.SetValue(dataRow, stereotypeColumnName, Tr.TranslateMM(stereotype.CaptionPlural));
						groupRowsMap.Add(stereotype.Name, dataRow);
					}

					for(int i = 0; i < dsDevComp.Count; ++i)
					{
						string stereotype = dsDevComp.GetString(i, stereotypeColumnName, false);
						AlfaDataSetRow row;
						// A stereotype value that is not declared gets its own group appended at
						// the end, and an empty value is labelled "Empty Stereotype".
						if (!groupRowsMap.TryGetValue(stereotype, out row))
						{
							row = groupRowDataSet.AddEmptyRow();
							groupRowsMap.Add(stereotype, row);
							groupRowDataSet.SetValue(row, stereotypeColumnName, (stereotype == "" ? Tr.Translate("Empty Stereotype") : stereotype));
						}
						row.AddRow(dsDevComp[i]);
					}

					// The Stereotype column is cleared in the child rows, so the label shows only
					// on the group rows.
					dsDevComp.ClearColums(stereotypeColumnName);

					groupRowDataSet.Info = new AlfaDataSetInfo();
					groupRowDataSet.IsTree = true;
					// The tree is one level deeper than the data because of the added group level.
					groupRowDataSet.Info.TreeLevel = dsDevComp.EnumerateLevels() + 1;
					groupRowDataSet.ExpandAllRows();

					dsDevComp = groupRowDataSet;
				}

				// Info already exists when the grouping step ran, so it is only created here for
				// the flat case.
				if (dsDevComp.Info == null)
					dsDevComp.Info = new AlfaDataSetInfo();
				for (int i = 0; i < dsDevComp.Columns.Count; i++)
				{
					string column = dsDevComp.Columns[i];
					if (column.StartsWith("DeviceComposition."))
					{
						column = column.Replace("DeviceComposition.", "");
						AlfaProperty prop = compClass.GetProperty(column);
						if (prop != null)
						{
							string caption = Cntx.GetPropertyCaption(compClass, prop, true);
							dsDevComp.Info.CreateColInfo(caption, i);
						}
					}
					else
					{
						// Device columns are captioned with the Device class caption followed by
						// the property caption, for example "Device Name".
						column = column.Replace("Device.", "");
						AlfaProperty prop = devClass.GetProperty(column);
						if (prop != null)
						{
							string caption = Tr.TranslateMM(devClass.Caption);
							caption += " " + Cntx.GetPropertyCaption(devClass, prop, true);
							dsDevComp.Info.CreateColInfo(caption, i);
						}
					}
				}

				((PageableDataSetBasedPO)anObject).DataSet = dsDevComp;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Looks for a composition that already links the base device to the source device,
				// reading the device name for the error message.
				AlfaSql sql = new AlfaSql("DeviceComposition", "Device.Name");
				sql.Join = "INNERJOIN Device ON DeviceComposition." + relationProperty + " = Device.REFSTR";
				sql.Where = "(AND DeviceComposition." + baseProperty + " = " + anObject.BaseReference.ToSqlString() +
					" DeviceComposition." + relationProperty + " = " + aSrcRef.ToSqlString()+")";
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				if (!AlfaDataSet.IsNullOrEmpty(ds))
				{
					string devName = ds.GetString(0, "Device.Name");
					throw new AlfaSolutionException(string.Format(SolTr.Translate("The device composition already exists for the device '{0}'."), devName));
				}
				// The new composition gets both links, so it pairs the base device with the source
				// device in the current direction.
				Cntx.AddRelation(anInfo.Reference, baseProperty, anObject.BaseReference);
				Cntx.AddRelation(anInfo.Reference, relationProperty, aSrcRef);			
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only DeviceComposition instances are deleted; detaching a reference of any other
				// class does nothing.
				if (Cntx.GetClassName(anInfo.Reference) == "DeviceComposition")
					Cntx.DeleteInstance(anInfo.Reference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "NavigateToComposition": break;
					// The composition reference is replaced by its related device, so navigation
					// opens the device; NavigateToComposition keeps the composition.
					case "NavigateToDev":
						anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, relationProperty);
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		void UpdateButtons(AlfaPresentationObject anObject, AlfaClass aClass)
		{
			// Without stereotypes the New button keeps its defined menu.
			if (!aClass.HasStereotypes) return;
			AlfaButton nButton = anObject.FindButtonByName("&New");
			if (nButton != null)
			{
				// Existing menu items are replaced by one create-and-relate entry per stereotype,
				// using class names such as "DeviceComposition:Stereotype".
				nButton.MenuItems.Clear();
				foreach (AlfaStereotype stereotype in aClass.Stereotypes)
				{
					AlfaButton but = new AlfaButton();
					but.Name = "B_" + stereotype.Name;
					but.ApplyTo = "BaseInstance";
					but.ClassName = aClass.Name + ":" + stereotype.Name; 
					// The {0} placeholder receives the translated stereotype caption.
					but.Caption = string.Format(buttonCaption, Tr.TranslateMM(stereotype.Caption));
					but.Operation = ButtonOperation.CreateAndAddRelation;
					but.SelectedClass = "Device";
					nButton.MenuItems.Add(but);
				}
			}
		}

		void SetObjectContext(AlfaPresentationObject anObject)
		{
			// "UsingDevices" swaps the roles of UsedDevice and UsingDevice; the empty string
			// restores the default roles.
			switch (anObject.Parameters)
			{
				case "UsingDevices":
					baseProperty = "UsingDevice";
					relationProperty = "UsedDevice";
					buttonCaption = SolTr.Translate("Embed Device as {0}...");
					break;

				case "":
					baseProperty = "UsedDevice";
					relationProperty = "UsingDevice";
					buttonCaption = SolTr.Translate("Add Device as {0}...");
					break;
			}
		}
	}
}
