/*
 * Shows and edits the devices in the base object's Cluster relation. OnGetData selects those
 * devices with the view's show and sort properties, falling back to defaults, and captions columns
 * with the view's aliases. The create, add and detach handlers add or remove entries of that same
 * relation, and any exception is placed in ErrorState.
 */
using System;

using QuanoLix;
using PrideRen;
using AlfaCore;
using Array = System.Array;

namespace ITPlanSolution
{
/// <summary>Gerencia os dispositivos do Cluster do objeto base</summary>
[AlfaClassAttribute("PresentationObjectHandler")]
public class DVC_Clustering : ObjectRelationDataSet
{

	///<summary>Construtor.</summary>
	public DVC_Clustering() : base() {
	}

	///<summary>Prepara os dados da visao para a exibicao.</summary>
	[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
	public override void OnGetData(AlfaPresentationDataSet anObject)
	{
		try
		{
			((PageableDataSetBasedPO) anObject).DataSet = null;
			// With an empty Cluster the method returns before reading the view definition, leaving
			// the view empty.
			AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.BaseReference, "Cluster");
			if (refs.Count == 0) return;
			ReadDefinition(anObject);

			String showProps = vx.GetClassShowProps("Device");
			// When the view defines no Device properties, ID and Name are shown and Name is used
			// for sorting.
			if (showProps == "")
			{
				showProps = "ID,Name";
			}

			String sortProps = vx.GetClassSortProps("Device");
			if (sortProps == "")
			{
				sortProps = "Name";
			}

			AlfaSelectSql sqlS = new AlfaSelectSql("Device", refs, showProps, sortProps);
			AlfaDataSet ds = Cntx.GetDataSet(sqlS);
			// The fixed column count comes from the view definition.
			ds.Info = new AlfaDataSetInfo() { FixedColCount = vx.NumberOfFixedColumns };
			for (int i = 0; i < ds.Columns.Count; i++)
			{
				string column = ds.Columns[i];
				// Each caption is the view's alias for that Device property, bound to its column
				// index.
				string captionCol = vx.GetClassPropertyAlias("Device", column);
				ds.Info.CreateColInfo(captionCol, i);
			}
			((PageableDataSetBasedPO) anObject).DataSet = ds;
		}
		catch(Exception ex) {
			anObject.ErrorState.Set(ex);
		}
	}

	[AlfaMethodAttribute("PresentationObjectHandler", "OnCreateInstance")]
	public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
		try {
			// A newly created device is related to the base object at once.
			Cntx.AddRelation(anObject.BaseReference,"Cluster",anInfo.Reference);
		}
		catch (Exception e) {
			anObject.ErrorState.Set(e);
		}
	}
	[AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
	public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
		try {
			for (int i = 0; i < anInfo.RefBlock.Count; i++) {
				AlfaReference devRef = anInfo.RefBlock[i];
				// The base object itself is skipped, so a device never becomes part of its own
				// cluster.
				if (!devRef.Equals(anObject.BaseReference))
						Cntx.AddRelation(anObject.BaseReference,"Cluster",devRef);
			}
		}
		catch (Exception e) {
			anObject.ErrorState.Set(e);
		}
	}
	[AlfaMethodAttribute("PresentationObjectHandler", "OnDetachInstance")]
	public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
		try {
			// Only the Cluster relation is removed here.
			Cntx.RemoveRelation(anObject.BaseReference,"Cluster",anInfo.Reference);
		}
		catch (Exception e) {
			anObject.ErrorState.Set(e);
		}
	}




}




}
