/*
 * Lists the subtypes of a business object, meaning the BusinessObject rows whose ISA relation
 * contains the base object, and maintains that link. OnGetData queries them using the
 * BusinessObject class entry's show and sort properties and captions the columns. OnCreateInstance
 * presets ISA on a new instance, OnAddInstance links existing objects after a loop check, and
 * OnDetachInstance removes the link. Every handler stores exceptions in ErrorState.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution {

[AlfaClass("PresentationObjectHandler")]
public class BO_SubTypes : ObjectRelationDataSet {
	public BO_SubTypes() {
	}

	[AlfaMethod("PresentationObjectHandler", "OnGetData")]
	public override void OnGetData(AlfaPresentationDataSet anObject) {
		try {
			// Clearing the set first means an early return or an exception leaves no stale rows.
			anObject.DataSet = null;
			ReadDefinition(anObject);

			AlfaClassEntry entry = vx.Entries.Find("BusinessObject");
			if (entry == null) {
				return;
			}

			AlfaSql solSql = new AlfaSql("BusinessObject", entry.ShowProps, entry.SortProps);
			solSql.Where = "ISA CONTAINS '" + anObject.BaseReference + "'";
			AlfaDataSet ds = Cntx.GetDataSet(solSql);

			ds.Info = new AlfaDataSetInfo();
			ds.Info.FixedColCount = vx.NumberOfFixedColumns;

			AlfaClass classs = Cntx.ModelSource.FindClassByName(entry.ClassName);
			AlfaStrArray names = new AlfaStrArray(entry.ShowProps);
			// Column info index i matches the ith show property, the same list the query selected.
			for (int i = 0; i < names.Count; i++) {
				AlfaProperty prop = classs.GetProperty(names[i]);
				ds.Info.CreateColInfo(Cntx.GetPropertyCaption(classs, prop), i);
			}

			// Stereotype translation runs on the finished set, after its column info exists.
			CommonUtil.TranslateStereotype(Cntx, ds);

			anObject.DataSet = ds;
		}
		catch (Exception e) {
			anObject.ErrorState.Set(e);
		}
	}

	[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
	public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
		try {
			anInfo.Instance.PutValue("ISA", anObject.BaseReference);
		}
		catch (Exception e) {
			anObject.ErrorState.Set(e);
		}
	}

	[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
	public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
		try {
			// The check runs before any relation is added, so if it throws, no object in the block
			// gets linked.
			BusinessObjectManager.CheckBusinessStructureLoop(Cntx, anObject.BaseReference, anInfo.RefBlock);

			for (int i = 0; i < anInfo.RefBlock.Count; i++) {
				// Each added object gets an ISA relation to the base object, which makes it a
				// subtype.
				Cntx.AddRelation(anInfo.RefBlock[i], "ISA", anObject.BaseReference);
			}
		}
		catch (Exception e) {
			anObject.ErrorState.Set(e);
		}
	}

	[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
	public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
		try {
			Cntx.RemoveRelation(anInfo.Reference, "ISA", anObject.BaseReference);
		}
		catch (Exception e) {
			anObject.ErrorState.Set(e);
		}
	}
}
}
