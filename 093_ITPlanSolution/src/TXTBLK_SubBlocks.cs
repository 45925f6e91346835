/*
 * Manages the ordered list of text blocks attached to an owner (the presentation object's
 * BaseReference) through TextBlockAssoc records. OnGetData joins the associations to their text
 * blocks, ordered by position, and makes each row point at its association record. OnAddInstance
 * and OnCreate append new associations after the highest existing position. OnDetachInstance
 * deletes the row's referenced instance, and OnBeforeNavigate swaps that association for its text
 * block. Every handler catches exceptions and reports them through the object's ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for PO_TXTBLK_SubBlocks.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class TXTBLK_SubBlocks : AlfaExecutable
	{
		///<summary>TXTBLK_SubBlocks</summary>
		public TXTBLK_SubBlocks()
		{
		}
		/// <summary>
		/// Get the Initial Data for the list
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// The dataset is cleared first so that a failing query leaves no earlier list on
				// screen.
				anObject.DataSet=null;
				string sql="SELECT TB.REFSTR aRef, ASSOC.REFSTR AssocRef, ASSOC.POSITION aPos, COALESCE(TB.NAME, TB.CAPTION) aName FROM TEXTBLOCK TB "+
					"INNER JOIN TEXTBLOCKASSOC ASSOC ON ASSOC.OWNER = '{0}' AND ASSOC.TEXTBLOCK = TB.REFSTR "+
					"ORDER BY ASSOC.POSITION";
				// Single quotes are doubled so the owner reference fits in the SQL string literal;
				// a null BaseReference formats as an empty string, which gives the condition OWNER
				// = ''.
				sql=String.Format(sql, anObject.BaseReference?.ToString().Replace("'", "''"));
				AlfaDataSet ds=Cntx.ModelSource.GetDataSetSql(sql);
				// Rows take the association's reference rather than the text block's, so detach
				// and navigate receive the association; the column is then dropped so it is not
				// listed.
				ds.SetRowReferenceFromColumn("AssocRef");
				ds.RemoveColumn("AssocRef");
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo("Position", ds.GetColIndex("aPos"), 10);
				ds.Info.CreateColInfo("Caption/Name", ds.GetColIndex("aName"), 90);
				anObject.DataSet=ds;
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Add a new selected object to the list (method for operation "Create New")
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string sql="SELECT TB.REFSTR aRef, ASSOC.REFSTR AssocRef, ASSOC.POSITION aPos, COALESCE(TB.NAME, TB.CAPTION) aName FROM TEXTBLOCK TB "+
					"INNER JOIN TEXTBLOCKASSOC ASSOC ON ASSOC.OWNER = '{0}' AND ASSOC.TEXTBLOCK = TB.REFSTR "+
					"ORDER BY ASSOC.POSITION";
				sql=String.Format(sql, anObject.BaseReference?.ToString().Replace("'", "''"));
				AlfaDataSet ds=Cntx.ModelSource.GetDataSetSql(sql);
				// Unlike OnGetData, rows here are keyed by the text block, so refs holds the
				// blocks already attached.
				ds.SetRowReferenceFromColumn("aRef");
				AlfaRefArray refs=ds.GetRowsReferences();
				// The owner is added to the exclusion set so a block cannot be attached to itself.
				refs.Adjoin(anObject.BaseReference);
				// Existing positions 1, 3 and 2 give maxPos 3, so the next new associations get 4,
				// 5 and so on; an empty list starts at 1.
				int maxPos=0;
				for(int i=0;i<ds.Count;i++)
				{
					maxPos=Math.Max(ds.GetInt(i, "aPos"), maxPos);
				}
				for(int i=0;i<anInfo.RefBlock.Count;i++)
				{
					// Blocks already attached, and the owner itself, are skipped; adding each new
					// block to refs also skips repeats within the same RefBlock.
					if(!refs.Contains(anInfo.RefBlock[i]))
					{
						AlfaInstance instance = Cntx.CreateInstance("TextBlockAssoc");
						instance.PutValue("Owner", anObject.BaseReference);
						instance.PutValue("TextBlock", anInfo.RefBlock[i]);
						instance.PutValue("Position", ++maxPos);
						refs.Add(anInfo.RefBlock[i]);
					}
				}
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// Add a NEW selected object to the list (method for operation "Create New")
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnCreateInstance")]
		public void OnCreate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string sql="SELECT TB.REFSTR aRef, ASSOC.REFSTR AssocRef, ASSOC.POSITION aPos, COALESCE(TB.NAME, TB.CAPTION) aName, TB.CONTENT aContent FROM TEXTBLOCK TB "+
					"INNER JOIN TEXTBLOCKASSOC ASSOC ON ASSOC.OWNER = '{0}' AND ASSOC.TEXTBLOCK = TB.REFSTR "+
					"ORDER BY ASSOC.POSITION";
				sql=String.Format(sql, anObject.BaseReference?.ToString().Replace("'", "''"));
				AlfaDataSet ds=Cntx.ModelSource.GetDataSetSql(sql);
				ds.SetRowReferenceFromColumn("aRef");
				AlfaRefArray refs=ds.GetRowsReferences();
				refs.Adjoin(anObject.BaseReference);
				int maxPos=0;
				for(int i=0;i<ds.Count;i++)
				{
					maxPos=Math.Max(ds.GetInt(i, "aPos"), maxPos);
				}
				// Exactly one association is created for anInfo.Reference, placed one past the
				// highest position, or at 1 when the owner has no blocks yet.
				AlfaInstance instance = Cntx.CreateInstance("TextBlockAssoc");
				instance.PutValue("Owner", anObject.BaseReference);
				instance.PutValue("TextBlock", anInfo.Reference);
				instance.PutValue("Position", maxPos+1);
				return;
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// Remove selected element from list (operation-method "Delete")
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnDetachInstance")]
		public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				Cntx.DeleteInstance(anInfo.Reference);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// Navigate to the reference of the table first
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The association's TextBlock property replaces the reference, so navigation opens
				// the text block itself and not the link record.
				AlfaReference textBlock=Cntx.GetRefValue(anInfo.Reference, "TextBlock");
				anInfo.Reference=textBlock;
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// OnGetDetailsHtml
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnGetDetailsHtml")]
		public string OnGetDetailsHtml(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// No detail HTML is produced for this list.
				return "";
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
				return "";
			}
		}
	}
}
