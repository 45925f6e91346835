/*
 * Shows and edits the domains of the base object: one primary domain in the Domain relation and
 * any number of others in AssociatedDomains. OnGetData builds a tree with a grey, bold,
 * non-selectable heading row for each group and that group's domains beneath it. It merges both
 * groups into one dataset. When the add handler sets a primary or associates domains, it avoids
 * placing a domain in both relations.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SLNPROC_Domains : ObjectRelationDataSet
	{
		public SLNPROC_Domains() {}

		#region PresentationObjectHandler

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				QuanoLix.TextAttributes font = Cntx.ModelSource.GuiScheme.AppFont;
				// Cleared first, so an object with no domains, or an exception, leaves the view
				// empty.
				anObject.DataSet = null;
				AlfaReference primDomain = Cntx.GetRefValue(anObject.BaseReference, "Domain");
				AlfaRefArray assDomains = Cntx.GetRefArrayValue(anObject.BaseReference, "AssociatedDomains");
				if(primDomain.IsEmpty && assDomains.Count == 0) return;

				ReadDefinition( anObject );
				AlfaDataSet ds = null;

				string cols = vx.GetDataSetColumns();
				AlfaStrArray arCols = new AlfaStrArray(cols, ',');
				// Makes sure Name is among the configured columns, because the heading rows write
				// their captions into it.
				arCols.Adjoin("Name");
				cols = arCols.ToCommaString();
				string sortprops = vx.SortProps;

				if(!primDomain.IsEmpty)
				{
					ds = Cntx.GetDataSet(primDomain, cols, sortprops);
					ds.IsTree = true;

					// A primary dataset with no rows gets no heading, whereas the associated group
					// below always gets one.
					if(ds.Count > 0)
					{
						// The heading is inserted at index 0, so the domain rows start at index 1
						// and are placed under it.
						AlfaDataSetRow unselected = ds.InsertRow(0);
						unselected.IsSelectable = false;
						unselected.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
						unselected.RowInfo.Font = ds.GetFont(font.Name, font.Size, FontStyle.Bold);

						unselected.IsExpanded = true;

						ds.PutValue(0, "Name", SolTr.Translate("Primary Domain"));
						for(int c = 1; c < ds.Count; c++)
						{
							unselected.AddRow(ds[c]);
						}
					}
				}

				if(assDomains.Count > 0)
				{
					AlfaDataSet dsAss = Cntx.GetDataSet(assDomains, cols, sortprops);
					dsAss.IsTree = true;

					AlfaDataSetRow unselAs = dsAss.InsertRow(0);
					unselAs.IsSelectable = false;
					unselAs.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
					unselAs.RowInfo.Font = dsAss.GetFont(font.Name, font.Size, FontStyle.Bold);

					unselAs.IsExpanded = true;
					dsAss.PutValue(0, "Name", SolTr.Translate("Associated Domains"));
					for(int c = 1; c < dsAss.Count; c++)
					{
						unselAs.AddRow(dsAss[c]);
					}
                    // With no primary dataset, the associated group becomes the whole result.
                    // Otherwise it is appended after the primary group, together with the fonts it
                    // created.
                    if (ds!=null)
                    {
					    ds.AddDataSet(dsAss, false);
					    ds.MoveDisposableFonts(dsAss);
                    }
                    else
                    {
                        ds=dsAss;
                    }
				}

				// Column info comes from the definition loaded by ReadDefinition, and row numbers
				// are switched off on the merged dataset.
				vx.CreateDataSetInfo(ds, null);
                if(ds.Info != null) ds.Info.ShowRowNumbers = false;
				anObject.DataSet = ds;
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				AlfaReference primDomain = Cntx.GetRefValue(anObject.BaseReference, "Domain");
				AlfaRefArray assDomains = Cntx.GetRefArrayValue(anObject.BaseReference, "AssociatedDomains");
				string actionName = anInfo.Name;
				switch(actionName)
				{
					// Setting the current primary again changes nothing. Otherwise the old primary
					// is unlinked rather than moved to the associated list, and the new one leaves
					// AssociatedDomains before becoming primary.
					case "SetPrimary":
						AlfaReference domain = anInfo.Reference;
						if(domain.Equals(primDomain))
							break;
						Cntx.RemoveRelation(anObject.BaseReference, "Domain", primDomain);
						if(assDomains.Contains(domain))
							Cntx.RemoveRelation(anObject.BaseReference, "AssociatedDomains", domain);
						Cntx.AddRelation(anObject.BaseReference, "Domain", domain);
						break;
					case "Associate":
						for(int c = 0; c < anInfo.RefBlock.Count; c++)
						{
							AlfaReference ref1 = anInfo.RefBlock[c];
							// Skips the primary domain and domains already associated, using the
							// lists read before the loop.
							if(ref1.Equals(primDomain) || assDomains.Contains(ref1))
								continue;
							Cntx.AddRelation(anObject.BaseReference, "AssociatedDomains", ref1);
						}
						break;
				}
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference primDomain = Cntx.GetRefValue(anObject.BaseReference, "Domain");
				// The detached reference is removed from Domain when it is the primary, and from
				// AssociatedDomains otherwise.
				if(anInfo.Reference.Equals(primDomain))
					Cntx.RemoveRelation(anObject.BaseReference, "Domain", anInfo.Reference);
				else Cntx.RemoveRelation(anObject.BaseReference, "AssociatedDomains", anInfo.Reference);
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		#endregion
	}
}
