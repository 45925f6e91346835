/*
 * Turns the dynamic web links attached to data set rows into menu buttons on a presentation
 * object, and renders plain web links as HTML anchors. ProcessDataSetWebLinks groups row links by
 * link caption, web view and button caption, then reuses or creates a child button under one menu
 * button. It also records, per row reference, which linked object each button opens, in the
 * object's WebLinksRefMapping. The _links list lives on the collection instance, so a later data
 * set processed by the same instance adds categories to buttons built earlier. AlfaWebLink
 * normalises its address on construction, and AlfaWebLinkArray joins its links' anchors with line
 * breaks.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Web;

using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;

namespace PrideRen
{
	public class AlfaPresesntationWebLinksCollection
	{
		#region fields
		private const string DynamicWebLinksButtonName = "OpenDynamicWebLink";
		#endregion

		#region properties
		// link, seen, button
		private List<Tuple<AlfaDataSetRowDynamicWebLink, HashSet<string>, AlfaButton>> _links = new List<Tuple<AlfaDataSetRowDynamicWebLink, HashSet<string>, AlfaButton>>();
		#endregion

		#region API
		public void ProcessDataSetWebLinks(AlfaPresentationObject anObject, AlfaDataSet aDataSet)
		{
			// An empty data set returns here, so no error is set and no button is disabled.
			if (AlfaDataSet.IsNullOrEmpty(aDataSet)) { return; }

			bool isInvalid = false, isInconsistent = false;
			int i = 0;
			// The menu button may already exist on the object; otherwise ensureRootButton creates
			// it only when a valid group needs a link button.
			AlfaButton rootButton = anObject.FindButtonByName(DynamicWebLinksButtonName);
			void ensureRootButton()
			{
				if (rootButton == null)
				{
					rootButton = new AlfaButton
					{
						Name = DynamicWebLinksButtonName,
						Caption = Tr.Translate("Open Web Link"),
						DisableInShowMode = false,
						Operation = ButtonOperation.Menu,
						ApplyTo = "System",
						MultiSelect = false,
						Picture = "OpenWebLink"
					};
					anObject.Buttons.Add(rootButton);
				}
				return;
			}

			// group by link caption, web view, button caption
			var groupedByLinkAndButton = aDataSet.TraverseAllRows()
				.Where(r => r.DynamicWebLinks != null && r.Category.HasContent())
				.SelectMany(r => r.DynamicWebLinks.Select(wl=>new { row = r, webLink = wl }))
				.GroupBy(pair => Tuple.Create(pair.webLink.LinkDef?.Caption ?? string.Empty, pair.webLink.WebViewName, pair.webLink.ButtonCaption));
			foreach (var grp in groupedByLinkAndButton)
			{
				i++;
				// A group without a link caption, from a missing LinkDef or an empty caption, only
				// flags the error and is skipped.
				if (grp.Key.Item1.IsEmptyOrNull()) { isInvalid = true;  continue; }
				var array = grp.ToArray();
				// check consistency
				if (array.Select(g=>g.webLink.OperationCaption).Where(c=>c.HasContent()).Distinct().Skip(1).Any()) { isInconsistent = true;  continue; }
				// Links that have an operation caption sort first (key 0), so the master carries
				// the caption whenever any member has one.
				var masterWebLink = array.OrderBy(g=>!g.webLink.OperationCaption.HasContent()?1:0).Select(r=>r.webLink).First()!;

				// Reuse matches on button and operation caption only, ignoring case under the
				// current culture; the link definition and web view are not compared.
				var alreadyBuilt = _links.FirstOrDefault(lnk => AreSameLinkAndButtonCaption(lnk.Item1, masterWebLink));
				HashSet<string> seenCategories;
				Dictionary<AlfaReference, SortedList<string, AlfaReference>> referencesMapping;
				if (alreadyBuilt == null)
				{
					ensureRootButton();
					// Find existing button
					var linkButton = rootButton.MenuItems.Cast<AlfaButton>().FirstOrDefault(btn => IsExistingButton(btn, masterWebLink.ButtonCaption, masterWebLink.OperationCaption, masterWebLink.LinkDef));
					if (linkButton == null)
					{
						// create new
						linkButton = rootButton.CreateChildButton();
						// The name is the key written into the reference mapping below, so it
						// identifies this button for each row.
						linkButton.Name = "DynamicWebLink_" + rootButton.MenuItems.Count;
						linkButton.ApplyTo = "Selection";
						linkButton.Operation = ButtonOperation.OpenWebLink;
						linkButton.OperationCaption = Tr.Translate(masterWebLink.OperationCaption);
						linkButton.Caption = Tr.Translate(masterWebLink.ButtonCaption);
						// can't do rescan as there will be an infinite cycle of actions here...
						// ...rescan->action->rescan->update links info->action->rescan->...
						linkButton.RescanAfterExecution = false;
						// Set tag to the link definition of this dynamic web link
						linkButton.Tag = masterWebLink.LinkDef;
						linkButton.DisableInShowMode = false;
					}

					// The category set ignores case under the current culture and is shared by
					// every later group matched to this button.
					alreadyBuilt = Tuple.Create(masterWebLink, new HashSet<string>(StringComparer.CurrentCultureIgnoreCase), linkButton);
					_links.Add(alreadyBuilt);
				}

				seenCategories = alreadyBuilt.Item2;
				referencesMapping = anObject.WebLinksRefMapping;
				foreach(var pair in array)
				{
					var row = pair.row;
					// Categories are split on commas without trimming, so "A, B" yields " B" as
					// its own entry.
					foreach (var rawCategory in row.Category.Split(','))
					{
						seenCategories.Add(rawCategory);
					}
					var reference = row.Reference;
					var webLink = pair.webLink.ObjRef;
					var buttonName = alreadyBuilt.Item3.Name;
					// For one reference each button name keeps the first object added; later links
					// for the same button never overwrite it.
					if (!referencesMapping.TryGetValue(reference, out var weblinks))
					{
						weblinks = new SortedList<string, AlfaReference>();
						referencesMapping.Add(reference, weblinks);
						weblinks.Add(buttonName, webLink);
					}
					else if (!weblinks.ContainsKey(buttonName))
					{
						weblinks.Add(buttonName, webLink);
					}
				}
				// Merges the button's existing categories with the seen ones, dropping empty
				// entries and exact duplicates; e.g. "A,B" with seen {"B","C"} gives "A,B,C".
				alreadyBuilt.Item3.ApplyToCategory = string.Join(",", alreadyBuilt.Item3.ApplyToCategory.Split(',').Concat(seenCategories).Where(c=>c.HasContent()).Distinct());
			}
			if (isInvalid || isInconsistent)
			{
				// New messages are appended on a fresh line after any message already in the error
				// state.
				var error = new StringBuilder(anObject.ErrorState.Message ?? string.Empty);
				if(error.Length>0) { error.AppendLine(); }
				if (isInvalid) { error.AppendLine(Tr.Translate("Some dynamic web links in the data set are invalid.")); }
				if (isInconsistent) { error.AppendLine(Tr.Translate("Some dynamic web links definitions in the data set are inconsistent.")); }
				anObject.ErrorState.SetError(error.ToString());
			}

			// disable button if no web links
			if (rootButton != null && rootButton.MenuItems.Count==0)
			{
				rootButton.Enabled = false;
			}
		}
		#endregion
		
		#region utility
		internal static bool AreSameLinkAndButtonCaption(AlfaDataSetRowDynamicWebLink one, AlfaDataSetRowDynamicWebLink another) =>
			string.Equals(one.ButtonCaption, another.ButtonCaption, StringComparison.CurrentCultureIgnoreCase)
			&& string.Equals(one.OperationCaption, another.OperationCaption, StringComparison.CurrentCultureIgnoreCase);

		/// <summary>
		/// Unlike AreSameLinkAndButtonCaption, these comparisons are ordinal and case-sensitive,
		/// and the button's link definition must match on caption, href, property names and target.
		/// </summary>
		internal static bool IsExistingButton(AlfaButton aButton, string aButtonCaption, string anOperationCaption, WebLinkDef aLinkDef)
		{
			if (aButton.Operation != ButtonOperation.OpenWebLink) { return false; }
			if (!string.Equals("Selection", aButton.ApplyTo)) { return false; }
			if (!string.Equals(aButton.Caption, aButtonCaption)) { return false; }
			if (!string.Equals(aButton.OperationCaption, anOperationCaption)) { return false; }

			if (aButton.Tag is not WebLinkDef link) { return false; }

			return string.Equals(link.Caption, aLinkDef.Caption)
			&& string.Equals(link.HRef, aLinkDef.HRef)
			&& string.Equals(link.PropNames, aLinkDef.PropNames)
			&& string.Equals(link.Target, aLinkDef.Target);
		}
		#endregion
	}

	public class AlfaWebLink
	{
		#region Fields
		private string title = "";
		private string href = "";
		#endregion

		#region Constructor & destructor
		public AlfaWebLink() { }
		public AlfaWebLink(string aTitle, string aHref)
		{
			title = aTitle;

			href = aHref;

			if (href.IndexOf("@") != -1)
			{
				string hrefEncoded = AlfaHtmlOperation.EncodeMailAddress(href);
				href = "MailTo:" + hrefEncoded;
			}
			else
			{
				if (href.StartsWith("www."))
				{
					href = "http://" + href;
				}
			}
		}
		#endregion

		#region API
		public string Title {
			get { return (title); }
			set { title = value; }
		}

		public string HRef {
			get { return (href); }
			set { href = value; }
		}

		public string ToHtmlString()
		{
		   // Both the href and the title are HTML-encoded, and the anchor opens in a new browsing
		   // context.
		   return ("<a class='link' href='" + System.Net.WebUtility.HtmlEncode(href) + "' target='_blank'>" + System.Net.WebUtility.HtmlEncode(title) + "</a>");
		}

		public override string ToString ()
		{
			return (title);
		}
		#endregion
	}

	public class AlfaWebLinkArray : ArrayList
	{
		#region Constructor & destructor
		/// <summary>
		/// Starts with an initial capacity of four entries.
		/// </summary>
		public AlfaWebLinkArray () : base (4) { }

		public AlfaWebLinkArray (int aSize) : base (aSize) { }
		#endregion

		#region API
		/// <summary>
		/// An element that is not a TorlafenWebLink throws InvalidCastException on read.
		/// </summary>
		new public AlfaWebLink this [int index]
		{
			get { return ((AlfaWebLink)(base [index])); }
			set { base [index] = value; }
		}

		public string ToHtmlString() {
			string sOutput = "";

			for (int i = 0; i < Count; i++) {
				AlfaWebLink oLink = this [i];

				// "<br>" goes only between links, so the output has no leading or trailing break,
				// and an empty array gives an empty string.
				if (i > 0) {
					sOutput += "<br>";
				}
				sOutput += oLink.ToHtmlString();
			}

			return (sOutput);
		}
		#endregion
	}
}
