/*
 * Builds a cost report as a tree over the objects reached from the base object through
 * "ConsistsOf", with costs per year. OnGetData reads the report settings from the context:
 * currency, year range, whether object costs are included, and whether tree costs are aggregated.
 * It then lays out a totals block and one block per tree node, fills a shared value hash from each
 * node's linked objects and projects, and optionally aggregates the tree. OnExecuteAction flips
 * the aggregation flag in the context and refreshes the view, so the next OnGetData reads the new
 * value.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Drawing;
using System.Collections;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for ICTO_HierarchyCostsReport.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class ICTO_HierarchyCostsReport : AlfaExecutable
	{
		/// <summary>
		/// Mirrors the context value "AggregateTreeCosts" between calls so OnExecuteAction can
		/// toggle it.
		/// </summary>
		bool bAggregateTreeCosts;

		public ICTO_HierarchyCostsReport()
		{
		}

		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public void OnGetData (AlfaPresentationDataSet anObject)
		{
			try
			{
				bAggregateTreeCosts = Cntx.GetBoolValue (anObject.ContextReference, "AggregateTreeCosts");
				AlfaButton b = anObject.FindButtonByName ("AggregateTreeCosts");
				if (b != null)
					b.Checked = bAggregateTreeCosts;

				MonetaryObjectManager mo = null;
				// int.MinValue marks a year that was not given or failed to parse.
				int nStartYear = int.MinValue;
				int nEndYear = int.MinValue;

				MonetaryManagerDef mtm = MonetaryManagerDef.GetDefinition (Cntx);
				mo = new MonetaryObjectManager (Cntx);
				mo.MonetaryCode = mtm.ArchitectureCosts.GetVisibleMonetaryCodes();

				AlfaReference rfCurr = Cntx.GetRefValue (anObject.ContextReference, "Currency");
				mo.SetDefaultCurrency (rfCurr);
				Currency curr = mo.DefaultCurrency;

				bool bIncludeObjCosts = Cntx.GetBoolValue (anObject.ContextReference, "IncludeObjectCosts");
				string sStart = Cntx.GetStrValue (anObject.ContextReference, "StartPoint");
				if (sStart != "")
				{
					try
					{
						// A parse failure is swallowed, which leaves the year unset, the same as
						// an empty field.
						nStartYear = int.Parse (sStart);
					}
					catch {}
				}
				string sEnd = Cntx.GetStrValue (anObject.ContextReference, "EndPoint");
				if (sEnd != "")
				{
					try
					{
						nEndYear = int.Parse (sEnd);
					}
					catch {}
				}

				// Fills missing years: with neither year given the range is the current year Y to
				// Y+3, with only an end year E it is E-1 to E, and an end year before the start
				// year is raised to the start year.
				if (nStartYear == int.MinValue)
				{
					if (nEndYear == int.MinValue)
						nStartYear = DateTime.Today.Year;
					else
						nStartYear = nEndYear - 1;
				}

				if (nEndYear == int.MinValue)
					nEndYear = nStartYear + 3;
				if (nEndYear < nStartYear)
					nEndYear = nStartYear;

				MonetaryTypeConfig mitpProj = mo.MonetaryManager.GetInvestmentCostTypes ("Project");
				MonetaryTypeConfig mitpExpProj = mo.MonetaryManager.GetMaintenanceCostTypes("Project");

				// Investment and maintenance project cost types are merged into a copy, so the
				// manager's own configuration is not changed.
				MonetaryTypeConfig mitp = mitpProj.Copy();
				mitp.Merge (mitpExpProj);

				mo.SetYearRange (nStartYear, nEndYear);

				mo.NameColumnInfo = true;
				AlfaDataSet ds = mo.CreateEmptyCostDataSet(true, true, false);
				anObject.DataSet = ds;

				string clName = Cntx.GetClassName (anObject.BaseReference); 
				AlfaDataTree dtree = new AlfaDataTree ();
				dtree.AddClassEntry (clName, "ConsistsOf", "Name");

				Cntx.GetDataTree (anObject.BaseReference, dtree);

				// With no roots the empty dataset is still set on the object, so the view shows
				// only columns.
				if (dtree.Roots.Count == 0)
					return;

				Font fnt = Cntx.ModelSource.GuiScheme.CaptionBarFont.CreateFont();
				Hashtable hash = new Hashtable();
				AlfaDataSetRow dr = null, drRoot;
				AlfaReference rfParent = new AlfaReference (-1, -1);
				AlfaReference rfZero = new AlfaReference (-1, -1);

				string nm;
				// The first row is the totals block, named after the first root only and keyed by
				// rfZero.
				nm = dtree.Roots[0].GetString ("Name");
				dr = ds.AddEmptyRow();
				ds.SetValue (dr, "Name", nm);
				ds.SetValue (dr, "Currency", curr.RefImage);
				dr.RowInfo = new AlfaDataSetRowInfo (fnt);
				mo.AddRowToValueHash (rfParent, ds, dr, rfZero, hash);

				for (int i=0; i<mitp.RootTypes.Count; i++)
				{
					MonetaryType mt1 = mitp.RootTypes[i];
					dr = ds.AddEmptyRow();
					mo.CreateRowStructureWithValueHash (mt1, ds, dr, rfZero, hash);
				}
				

				ds.IsTree = true;
				// The tree level is taken after the totals block is laid out, one deeper than the
				// levels found.
				ds.Info.TreeLevel = ds.EnumerateLevels()+1;

				AlfaDataTreeNodeArray tnarr;
				tnarr = dtree.GetAllNodes();
				for (int i=0; i<tnarr.Count; i++)
				{
					AlfaDataTreeNode node = tnarr[i];
					AlfaReference rfElm = node.Reference;
					string sName = node.GetString ("Name");
					dr = ds.AddEmptyRow();
					ds.SetValue (dr, "Name", sName);
					dr.RowInfo = new AlfaDataSetRowInfo (fnt);
					mo.AddRowToValueHash (rfParent, ds, dr, rfElm, hash);
				
					// Each node row is followed by one row structure per root cost type,
					// registered under the node reference that AddHashValue uses below.
					for (int j=0; j<mitp.RootTypes.Count; j++)
					{
						MonetaryType mt1 = mitp.RootTypes[j];
						dr = ds.AddEmptyRow();
						mo.CreateRowStructureWithValueHash (mt1, ds, dr, rfElm, hash);
					}

					AlfaRefArray arr;

					arr = Cntx.GetRefArrayValue(rfElm, "ICTObjects");
					// The node's own linked objects are extended with further ICT objects only
					// when object costs are included.
					if (arr.Count > 0 && bIncludeObjCosts)
					{
						AlfaRefArray arrICTO = ICTObjectManager.GetObjects(Cntx, arr, true);
						arrICTO.RemoveDuplications();
						arr.Adjoin (arrICTO);
					}

					// A node with no linked objects keeps its rows but gets no values.
					if (arr.Count == 0)
						continue;

					AlfaSql sql = new AlfaSql ("Project", "");
					// Projects whose PrimaryObject contains any of the collected objects are
					// added, so their costs count for the node.
					sql.Where = "PrimaryObject ContainsOR " + arr.ToSqlString ();
					AlfaRefArray arrProj = Cntx.GetDataSet (sql).GetRowsReferences();

					arr.Adjoin (arrProj);

					MonetaryManager mm1 = new MonetaryManager (Cntx);
					mm1.StartYear = nStartYear;
					mm1.EndYear = nEndYear;
					mm1.Objects.Set (arr);

					AlfaDataSet ds1 = mm1.ReadValues();
					mo.MonetaryManager.ConvertValuesToCurrency (ds1, curr.Reference);

					// Rows lacking a year or a value are skipped. Each remaining value is added
					// four times: to the node under its cost type and under rfParent, and the same
					// pair again under rfZero, so the totals block gathers every node.
					for (int k=0; k<ds1.Count; k++)
					{
						AlfaReference rf = ds1[k].Reference;
						int nYear = ds1.GetInt (k, "Year");
						if (nYear == int.MinValue)
							continue;
						double d = ds1.GetReal (k, "Value");
						if (d == double.MinValue)
							continue;
						AlfaReference rfCost = ds1.GetReference (k, "MonetaryType");
						string mtcId = ds1.GetString (k, "MonetaryCodeId");

						mo.AddHashValue (hash, rfElm, mtcId, nYear, rfCost, d);
						mo.AddHashValue (hash, rfElm, mtcId, nYear, rfParent, d);
						mo.AddHashValue (hash, rfZero, mtcId, nYear, rfCost, d);
						mo.AddHashValue (hash, rfZero, mtcId, nYear, rfParent, d);
					}


				}

				if (bAggregateTreeCosts)
					MonetaryManager.AggregateTreeCosts (ds);
			}
			catch (Exception exc)
			{
				// Failures are recorded on the presentation object instead of being thrown to the
				// caller.
				anObject.ErrorState.Set (exc);
			}

		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction (AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				if (anInfo.Name == "AggregateTreeCosts")
				{
					// The toggled value is written to the context, which is where OnGetData reads
					// it on the next refresh.
					bAggregateTreeCosts = !bAggregateTreeCosts;
					Cntx.PutValue (anObject.ContextReference, "AggregateTreeCosts", bAggregateTreeCosts);
					anObject.View.UpdateContextInstance();
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set (exc);
			}
		
		}
	}
}
