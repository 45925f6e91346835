/*
 * Builds an HTML outline page listing the current user's bookmarks whose PROFILE matches the
 * current profile, with each entry linking to open that bookmark. Before anything else, OnGetData
 * calls SaveRunTimeSettings, which stores the explorer's selected folder in the presentation
 * context, or clears it. Bookmarks come from the base reference when it is a bookmark folder, and
 * from an empty parent otherwise.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System.Security.Cryptography;

namespace ITPlanSolution
{
	/// <summary>
	/// Represents a handler of a HTML object
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class BMK_Navigator : AlfaExecutable
	{
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationHtml anObject)
		{
			try
			{
				// Runs first so the context's SelectedFolder is updated even when a later check
				// returns early.
				SaveRunTimeSettings(anObject);
				anObject.HtmlText = "";
				AlfaReference currUserRef = Cntx.GetCurrentUser().Reference;
				string currUserProfile = Cntx.GetCurrentUserProfileName();
				// Without a user or a profile name, the page stays empty.
				if (currUserRef.IsEmpty || currUserProfile=="")
				{
					return;
				}
				AlfaReference parent = anObject.BaseReference;
				if (Cntx.GetClassName(parent) != AppBookMark.FolderClass)
				{
					parent = AlfaReference.Empty;
				}
				//Get accessible bookmarks
				AlfaDataSet ds = AppBookMarkManager.GetUserBookmarks(Cntx.ModelSource, currUserRef, parent, -1);
				if (ds == null)
				{
					return;
				}
				// Walking backwards lets RemoveAt drop a row without shifting rows not yet
				// visited; removing row 2 of 5 leaves rows 0 and 1 where they were.
				for (int i = ds.Count - 1; i >= 0; i--)
				{
					AlfaReference dgrmRef = ds[i].Reference;
					//Profile filter
					if (ds.GetString(i, "PROFILE") != currUserProfile)
					{
						ds.Rows.RemoveAt(i);
						continue;
					}
				}
				//Generate HTML page from datSet
				HtmlOutlineEx navPage = new HtmlOutlineEx(anObject.Id);
				navPage.Caption = SolTr.Translate("Personal Bookmarks Page");
				HtmlOutlineNode content = navPage.AddTopic(SolTr.Translate("Bookmarks"));
				content.Description = "Click on bookmark below to open page";
				for (int i = 0; i < ds.Count; i++)
				{
					var hNode = content.AddNavigationEntry(ds.GetString(i, "NAME"));
					hNode.Description = ds.GetString(i, "DESCRIPTION");
					// When the row reference is null, the ?. gives null and the link ends right
					// after the parameter name.
					hNode.Href = "http://AlfaProg.html?Navigate_OpenBookmark=" + ds[i].Reference?.ToString();
				}
				if (anObject.RunTimeSettings.CoreSettings != null)
				{
					// CoreSettings is stored as a string here; the cast fails with an
					// exception if another type is ever stored.
					string settingsStr = (string)anObject.RunTimeSettings.CoreSettings;
					// Settings are applied after every entry has been added to the outline.
					navPage.ApplySettings(settingsStr);
				}
				anObject.HtmlText = navPage.GetHtml();
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		public void SaveRunTimeSettings(AlfaPresentationObject anObject)
		{
			try
			{
				// A Globals entry of another type makes this cast throw, and the error goes to the
				// object's error state.
				AlfaExplNode node = (AlfaExplNode)anObject.Globals["ExplorerNode"];
				if (node != null)
				{
					if (Cntx.GetClassName(node.Reference) == AppBookMark.FolderClass)
					{
						//Put the selected folder to Presentiation context
						Cntx.PutValue(anObject.ContextReference, "SelectedFolder", node.Reference);
					}
					else
					{
						// A null node leaves SelectedFolder unchanged, while a node that is not a
						// folder clears it.
						Cntx.ClearValue(anObject.ContextReference, "SelectedFolder");
					}
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

	}

}
