/*
 * Builds the profile pane of an object view. On each rescan it resolves the current instance and
 * turns the profile definition's entries into a tree of control definitions, which it hosts in a
 * child AlfaView kept in attrView. Init appends the object view definition's buttons, after a
 * separator, to this object's buttons, then calls the base Init and hides the toolbar for
 * read-only instances. RescanInternal clears first, then turns Clear into a no-op while
 * CreateContent rebuilds. A separate helper writes one HTML table row per profile property for a
 * mobile viewer, HTML-encoding the captions and scalar values it emits.
 */
using System;
using System.Text;
using System.Net;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
	public partial class AlfaPresentationProfile : AlfaPresentationObject
	{

		/// <summary>
		/// Taken from the hosting view in the constructor. CreateContent reads its ContentRoot
		/// directly, so a rescan requires the hosting view to have an object view.
		/// </summary>
		protected AlfaObjectView objView;
		/// <summary>
		/// Resolved once in the constructor. It stays null when the object view or its definition
		/// is missing, and then CreateContent never builds an attribute view.
		/// </summary>
		protected ObjectProfileDef profileDef;
		/// <summary>
		/// Child view built by CreateAttributeView and owned here. It is disposed and replaced on
		/// every CreateContent, and disposed on Dispose.
		/// </summary>
		protected AlfaView attrView;

		/// <summary>
		/// Gate checked by Clear. RescanInternal lowers it only for the duration of CreateContent.
		/// </summary>
		protected bool bShouldClear = true;

		protected PresentationProfileType type = PresentationProfileType.Profile;

		public AlfaPresentationProfile(AlfaView aView, AlfaControl aControl)
			: base(aView, aControl)
		{
			// The profile definition is looked up only when both the object view and its
			// definition exist.
			objView = view.ObjectView;
			if (view.ObjectView != null && view.ObjectView.ObjectViewDef != null)
			{
				profileDef = view.ObjectView.ObjectViewDef.GetProfileDef();
			}
		}

		public AlfaObjectView ObjectView
		{
			get
			{
				return objView;
			}
		}

		public AlfaView AttributeView
		{
			get
			{
				return attrView;
			}
		}

		public QuanoLix.ObjectProfileDef ProfileDef
		{
			get
			{
				return profileDef;
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			// The base is disposed first. The owned attribute view is then disposed and nulled, so
			// a repeated Dispose skips it.
			if (attrView != null)
			{
				attrView.Dispose();
				attrView = null;
			}
		}

		public override bool HasExportButton
		{
			get
			{
				return false;
			}
		}

		public override void Init()
		{
			QuanoLix.AlfaObjectViewDef ovd = null;
			if (objView != null)
				ovd = objView.ObjectViewDef;
			// Buttons are merged only when the object view definition has at least one. A button
			// captioned "-" goes in front of them, so two definition buttons add three entries to
			// objDef. Each one is a new AlfaButton constructed from the definition's button.
			if (ovd != null && ovd.Buttons.Count > 0)
			{
				//Merge with TorlafenObjectViewDef
				QuanoLix.AlfaButton bdef = new QuanoLix.AlfaButton();
				bdef.Caption = "-"; //separator
				objDef.Buttons.Add(bdef);
				for (int i = 0; i < ovd.Buttons.Count; i++)
				{
					bdef = new QuanoLix.AlfaButton(ovd.Buttons[i]);
					objDef.Buttons.Add(bdef);
				}
			}

			base.Init();

			// The toolbar is switched off after base initialization when the rights on the base
			// instance are exactly Read.
			if (ms.RightsManager.GetInstanceRights(baseReference) == AccessRights.Read)
				this.HasToolBar = false;
		}

		public override void Clear()
		{
			// While bShouldClear is false, as it is during CreateContent in a rescan, Clear
			// returns without clearing anything.
			if (!bShouldClear)
				return;
			base.Clear();
		}

		protected override void RescanInternal()
		{
			// Clear runs while the flag is still true. The finally block restores the flag even if
			// CreateContent throws, so later Clear calls still work.
			Clear();
			bShouldClear = false;
			try
			{
				CreateContent();
			}
			finally
			{
				bShouldClear = true;
			}
			if (view != null)
				view.RescanCaption();
		}

		public PresentationProfileType Type
		{
			get { return type; }
			set { type = value; }
		}

		protected virtual void CreateContent()
		{
			// Friendly buttons and the previous attribute view are discarded before any early
			// return. A rescan that stops below therefore leaves the pane without an attribute
			// view.
			friendlyButtons.Clear();

			if (attrView != null)
			{
				attrView.Dispose();
				attrView = null;
			}
			AlfaInstance anInst = ms.GetActualInstance(baseReference);
			if (anInst == null)
				return;

			// The customization is looked up before the control check. With no actual instance or
			// no control, nothing is built.
			QuanoLix.AlfaObjectViewCstm profileCstm = GetProfileCustomization(anInst);
			if (control == null)
				return;

			// Returns when the content root has no menu items and HasAttributesSection reports no
			// profile definition.
			if (objView.ContentRoot.MenuItems.Count == 0 && !HasAttributesSection())
				return; //nema sadrzaja

			// The attribute view is built only when a profile definition exists and
			// GetProfileCustomization returned null. CreateAttributeView therefore receives a null
			// customization from here.
			if (profileDef != null && profileCstm == null)
				CreateAttributeView(anInst, profileCstm);
		}

		/// <summary>
		/// Assembles a new AlfaViewDef in this order: an optional personal-info group box, one
		/// control tree per entry that survives filtering, or a single no-access text when none
		/// survive. It then builds the AlfaView, binds it to the instance, initializes it and
		/// stores it.
		/// </summary>
		private void CreateAttributeView(AlfaCore.AlfaInstance anInst, QuanoLix.AlfaObjectViewCstm aCstm)
		{
			QuanoLix.AlfaViewCstm profileCstm = null;
			if (aCstm != null)
				profileCstm = aCstm.GetProfileCstm();

			QuanoLix.AlfaViewDef viewDef = new QuanoLix.AlfaViewDef();
			// tabIndex is passed by ref through every helper, so tab order follows creation order.
			// For example, the personal-info group takes 0, the first entry 1, and that entry's
			// children 2, 3 and so on.
			int tabIndex = 0;
			bool bNoAccess = true;
			AlfaCore.SolutionHandler shand = new AlfaCore.SolutionHandler(ms);
			QuanoLix.AlfaControlDefArray arrCtrl = new QuanoLix.AlfaControlDefArray();
			shand.GetPersonalInfoControls(this, arrCtrl);
			// The group box is added only when the solution handler supplied at least one control.
			// Every supplied control becomes its child.
			if (arrCtrl.Count > 0)
			{
				QuanoLix.AlfaControlDef cdef = new QuanoLix.AlfaControlDef();
				cdef.Name = "torlafenPersonalInfoGroup";
				cdef.Caption = Tr.Translate("Assignments / Open Workflows / Validation / Collaborations / Meetings");
				cdef.TabIndex = tabIndex++;
				cdef.Type = "GroupBox";
				cdef.SubType = "Attributes"; //moze i Query, Graph...
				cdef.AutoSize = true;
				cdef.Width = 600;
				cdef.InsertBreakAfter = true;
				viewDef.Controls.Add(cdef);
				for (int k = 0; k < arrCtrl.Count; k++)
				{
					cdef.Controls.Add(arrCtrl[k]);
				}
			}

			for (int i = 0; i < profileDef.Entries.Count; i++)
			{
				QuanoLix.ProfileEntryDef anEntry = profileDef.Entries[i];
				// Top-level entries get Level 0. CreateContolDefinitionFromAttribute uses Level to
				// decide whether a property needs its own wrapping group box. This assignment is
				// made on the entry held by profileDef.
				anEntry.Level = 0;
				QuanoLix.ProfileEntryDef ed = GetCustomizedEntryDef(anEntry, profileCstm);
				if (ed != null)
				{
					// bNoAccess stays true only when there are no entries or every entry was
					// filtered out. An example is a Read-only object view whose entries all have
					// ShowInPreview false.
					bNoAccess = false;
					CreateContolDefinitionFromAttribute(anInst, ed, viewDef.Controls, ref tabIndex);
				}
			}
			if (bNoAccess)
			{
				CreateNoAccessControl(viewDef.Controls, ref tabIndex);
			}
			// The view is created with the shared ms and this object's id, and bound to the
			// instance's reference before Init.
			AlfaView av = new AlfaView(ms, viewDef, id);
			av.SetBaseReference(anInst.Reference);
			av.Init();
			attrView = av;
		}

		/// <summary>
		/// Returns the entry to render, or null to skip it. A group is skipped when its name is
		/// excluded; otherwise a filtered copy is returned. A property is skipped when the view is
		/// Read-only and the property is not ShowInPreview, or when its name is excluded.
		/// </summary>
		private QuanoLix.ProfileEntryDef GetCustomizedEntryDef(QuanoLix.ProfileEntryDef anEntry, QuanoLix.AlfaViewCstm aProfileCstm)
		{
			if (anEntry is QuanoLix.ProfileGroupDef)
			{
				QuanoLix.ProfileGroupDef pg = (QuanoLix.ProfileGroupDef)anEntry;
				if (aProfileCstm != null)
				{
					if (aProfileCstm.ExcludedControls.Contains(pg.Name))
						return null; //complete group excluded
				}

				QuanoLix.ProfileGroupDef pgCopy = new QuanoLix.ProfileGroupDef(pg); //work on a copy so entries are not removed from the original profile definition
				// Iterates backwards so RemoveAt does not shift entries not yet visited. Each
				// child is cast to ProfilePropertyDef. A group whose children are all removed is
				// still returned, empty, and so still counts as visible.
				for (int i = pgCopy.Entries.Count - 1; i >= 0; i--)
				{
					QuanoLix.ProfilePropertyDef pde = (QuanoLix.ProfilePropertyDef)pgCopy.Entries[i];
					// With Read rights, only properties marked ShowInPreview survive.
					if (objView.Rights == AlfaCore.AccessRights.Read && !pde.ShowInPreview)
					{
						pgCopy.Entries.RemoveAt(i);
						continue;
					}

					if (aProfileCstm != null)
					{
						if (aProfileCstm.ExcludedControls.Contains(pde.Name))
						{
							pgCopy.Entries.RemoveAt(i);
							continue;
						}
					}
				}
				return pgCopy;
			}
			else
			{
				QuanoLix.ProfilePropertyDef pde = (QuanoLix.ProfilePropertyDef)anEntry;
				if (objView.Rights == AlfaCore.AccessRights.Read && !pde.ShowInPreview)
					return null;
				if (aProfileCstm != null)
				{
					if (aProfileCstm.ExcludedControls.Contains(pde.Name))
						return null;
				}
				return pde;
			}
		}

		/// <summary>
		/// Recursive. Each call adds its definition to the parent before filling it in and consumes
		/// one tab index. Children of a group are visited in order with Level one higher than the
		/// group.
		/// </summary>
		private void CreateContolDefinitionFromAttribute(AlfaCore.AlfaInstance anInst, QuanoLix.ProfileEntryDef anEntry, QuanoLix.AlfaControlDefArray aParentContainer, ref int aTabIndex)
		{
			QuanoLix.AlfaControlDef cdef = new QuanoLix.AlfaControlDef();
			cdef.Name = anEntry.Name;
			cdef.Caption = anEntry.Caption;
			cdef.TabIndex = aTabIndex++;
			aParentContainer.Add(cdef);

			if (anEntry is QuanoLix.ProfileGroupDef)
			{
				cdef.Type = "GroupBox";
				cdef.SubType = "Attributes"; //moze i Query, Graph...
				cdef.AutoSize = true;
				cdef.Width = 600;

				QuanoLix.ProfileGroupDef pgDef = (QuanoLix.ProfileGroupDef)anEntry;
				for (int i = 0; i < pgDef.Entries.Count; i++)
				{
					// Raising Level keeps properties inside a group from being wrapped in another
					// group box.
					pgDef.Entries[i].Level = anEntry.Level + 1;
					CreateContolDefinitionFromAttribute(anInst, pgDef.Entries[i], cdef.Controls, ref aTabIndex);
				}
			}
			else
			{
				QuanoLix.ProfilePropertyDef pDef = (QuanoLix.ProfilePropertyDef)anEntry;
				cdef.Type = "ValueControl";
				cdef.ValueControlDef.TranslateMM = pDef.TranslateMM;


				// A top-level property turns the outer definition into a group box named after the
				// entry plus "_gbx", which keeps the caption and tab index. A caption-less
				// ValueControl named after the entry goes inside it, and everything below
				// configures that inner definition.
				if (anEntry.Level == 0)
				{ //ValueControl moze biti samo unutar GroupBox
					cdef.Type = "GroupBox";
					cdef.Name = anEntry.Name + "_gbx";
					cdef.AutoSize = true;
					cdef.Width = 600;
					cdef.MaxItemWidth = 580;
					cdef.MinItemWidth = 500;

					QuanoLix.AlfaControlDef subdef = new QuanoLix.AlfaControlDef();
					subdef.Name = anEntry.Name;
					subdef.Caption = "";
					subdef.Type = "ValueControl";
					cdef.Controls.Add(subdef);
					cdef = subdef;
				}

				// A non-empty Sql makes this a query control. Its subtype is AttributeQuery when
				// SqlType says so, and Query otherwise.
				if (!string.IsNullOrEmpty(pDef.Sql))
				{
					cdef.SubType = "Query";
					if (pDef.SqlType == ProfilePropertyDef.SqlTypes.AttributeQuery)
						cdef.SubType = "AttributeQuery";
					cdef.ValueControlDef.Sql = pDef.Sql;
					cdef.ValueControlDef.ShowProps = pDef.ShowProps;
					cdef.ValueControlDef.FormatString = pDef.FormatString; 
					cdef.InlineNavigation = pDef.Navigate;
				}
				else
				{
					cdef.SubType = "Property";
					cdef.ValueControlDef.PropName = pDef.PropName;
					cdef.ValueControlDef.ShowProps = pDef.ShowProps;
					cdef.ValueControlDef.FormatString = pDef.FormatString;
					cdef.InlineNavigation = pDef.Navigate;
					AlfaCore.AlfaClass acls = anInst.Class;
					// The class property is looked up by PropName, then by ShowProps taken as a
					// single name. If neither resolves, no display style is set.
					AlfaCore.AlfaProperty aprp = acls.GetProperty(pDef.PropName);
					if (aprp == null)
						aprp = acls.GetProperty(pDef.ShowProps);
					if (aprp != null)
					{
						// Url and Email values render as links, and Color as a swatch 100 wide.
						// Other types become rich-text capable only if the class reports rich text
						// for the property; UseRichText then decides.
						if ((aprp.Type == QuanoLix.AlfaValueType.Url) || (aprp.Type == QuanoLix.AlfaValueType.Email))
						{
							cdef.ValueControlDef.DisplayStyle = QuanoLix.ValueDisplayStyle.AsLink;
						}
						else if (aprp.Type == QuanoLix.AlfaValueType.Color)
						{
							cdef.ValueControlDef.DisplayStyle = QuanoLix.ValueDisplayStyle.AsColor;
							cdef.Width = 100;
						}
						else
						{
							if (acls.GetEffectiveHasRichText(aprp))
							{
								cdef.IsRichTextCapable = pDef.UseRichText;
							}
						}
					}
				}

				// Applies to both query and property controls and follows the user's setting.
				cdef.ShowEmptyValue = ms.User.UserSettings.ShowEmptyProfileValues;
			}
		}

		/// <summary>
		/// Adds one translated static text and consumes one tab index.
		/// </summary>
		private void CreateNoAccessControl(QuanoLix.AlfaControlDefArray aContainer, ref int aTabIndex)
		{
			QuanoLix.AlfaControlDef cdef = new QuanoLix.AlfaControlDef();
			cdef.Name = "NoDataAccess";
			cdef.Type = "StaticText";
			cdef.AutoSize = true;
			cdef.Caption = Tr.Translate("Access to the data is denied");
			cdef.TabIndex = aTabIndex++;
			aContainer.Add(cdef);
		}

		/// <summary>
		/// True only when an object view exists and its definition yields a profile definition.
		/// </summary>
		private bool HasAttributesSection()
		{
			if (objView == null)
				return false;

			if (objView.ObjectViewDef.GetProfileDef() == null)
				return false;

			return true;
		}

		/// <summary>
		/// JSON-mode views get no customization, and without localViewScheme the result is null.
		/// Otherwise the lookup name is the object view's name, or the view definition's name with
		/// "ObjectView:" removed. For example, "ObjectView:Project" becomes "Project".
		/// </summary>
		protected virtual QuanoLix.AlfaObjectViewCstm GetProfileCustomization(AlfaCore.AlfaInstance anInst)
		{
			if (view != null && view.ViewDef != null && view.ViewDef.ObjectViewMode == QuanoLix.ObjectViewMode.Json)
				return null; //ignore when we have a json view

			QuanoLix.AlfaObjectViewCstm cstm = null;
			if(localViewScheme != null)
			{
				string name = "";
				if (objView != null)
					name = objView.Name;
				else if (view!=null && view.ViewDef != null)
				{
					name = view.ViewDef.Name;
					if (name.StartsWith("ObjectView:"))
						name = name.Replace("ObjectView:", "");
				}
				string cname = anInst.ClassAndStereotypeName;//gets the class name of the actual class
				cstm = localViewScheme.GetObjectViewCustomization(name, true);
			}
			return cstm;
		}

		private void CreatePreview(AlfaCore.AlfaInstance anInst)
		{
		}

		/// <summary>
		/// Appends one table row chosen by the definition. A non-empty Sql gives the query's result
		/// set, and an empty PropName gives a data set over the instance's own reference. Otherwise
		/// the named property's value is formatted by its type. Empty results are omitted unless
		/// ShowEmptyProfileValues is set, in which case the value cell is left empty.
		/// </summary>
		private void GenerateAttributeValueForMobileViewer(StringBuilder sb, AlfaCore.AlfaInstance anInst, QuanoLix.ProfilePropertyDef aPropDef)
		{
			try
			{
				if (aPropDef.Sql != "")
				{
					AlfaCore.GeneralQueryExecutor gqe = new AlfaCore.GeneralQueryExecutor(ms);
					AlfaCore.AlfaDataSet ds = gqe.ExecuteQuery(aPropDef.Sql, "", anInst.Reference, QuanoLix.AlfaReference.Empty, null, null);
					if (AlfaCore.AlfaDataSet.IsNullOrEmpty(ds))
					{
						if (!ms.User.UserSettings.ShowEmptyProfileValues)
							return;
					}
					sb.AppendLine("<tr>");
					sb.Append("<td class=\"objViewPropName\">");
					sb.Append(WebUtility.HtmlEncode(aPropDef.Caption));
					sb.Append("</td>");

					sb.AppendLine("<td class=\"objViewPropValue\">");
					if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(ds))
					{
						GenerateDataSetForMobileViewer(sb, ds, aPropDef);
					}
					sb.Append("</td>");
					sb.Append("</tr>");

				}
				else if (string.IsNullOrEmpty(aPropDef.PropName.Trim()))
				{
					AlfaCore.AlfaRefArray chlds = new AlfaCore.AlfaRefArray(anInst.Reference);
					// ShowProps and SortProps are split on commas and rejoined with ToCommaString
					// before the data set is fetched.
					QuanoLix.AlfaStrArray showProps = new QuanoLix.AlfaStrArray(aPropDef.ShowProps, ',');
					QuanoLix.AlfaStrArray sortProps = new QuanoLix.AlfaStrArray(aPropDef.SortProps, ',');
					AlfaCore.AlfaDataSet ds = ms.GetDataSet(chlds, showProps.ToCommaString(), sortProps.ToCommaString());
					if (AlfaCore.AlfaDataSet.IsNullOrEmpty(ds))
					{
						if (!ms.User.UserSettings.ShowEmptyProfileValues)
							return;
					}
					sb.AppendLine("<tr>");
					sb.Append("<td class=\"objViewPropName\">");
					sb.Append(WebUtility.HtmlEncode(aPropDef.Caption));
					sb.Append("</td>");

					sb.AppendLine("<td class=\"objViewPropValue\">");
					for (int k = 0; k < ds.Count; k++)
						ds[k].Reference = QuanoLix.AlfaReference.Empty;
					if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(ds))
					{
						GenerateDataSetForMobileViewer(sb, ds, aPropDef);
					}
					sb.Append("</td>");
					sb.Append("</tr>");
				}
				else if (!string.IsNullOrEmpty(aPropDef.PropName.Trim()))
				{
					AlfaCore.AlfaProperty aprp = anInst.Class.GetProperty(aPropDef.PropName);
					// An unknown property name writes nothing.
					if (aprp == null)
						return;

					AlfaCore.AlfaValue val = ms.GetValue(anInst, aPropDef.PropName);
					if (AlfaCore.AlfaValue.IsNullOrEmpty(val))
					{
						if (!ms.User.UserSettings.ShowEmptyProfileValues)
							return;
					}
					sb.AppendLine("<tr>");
					sb.Append("<td class=\"objViewPropName\">");
					sb.Append(WebUtility.HtmlEncode(aPropDef.Caption));
					sb.Append("</td>");

					sb.AppendLine("<td class=\"objViewPropValue\">");
					if (AlfaCore.AlfaValue.IsNullOrEmpty(val))
					{
						sb.Append("</td>");
						sb.Append("</tr>");
						return;
					}

					QuanoLix.AlfaValueType t = val.Type;
					switch (t)
					{
						case QuanoLix.AlfaValueType.Reference:
						case QuanoLix.AlfaValueType.ReferenceArray:
							AlfaCore.AlfaRefArray refs = val.GetReferences();
							if (refs.Count == 0)
								return;

							string shwProps = aPropDef.ShowProps;
							string srtProps = aPropDef.SortProps;
							// Reference values pointing at the ALFA_URI class always show
							// NAME,LINK sorted by NAME. Otherwise an empty ShowProps falls back to
							// the class image properties for both showing and sorting. In both
							// cases the class comes from the first reference.
							AlfaCore.AlfaClass url_cls = ms.FindClassByName("ALFA_URI");
							if (url_cls != null)
							{
								if (refs[0].ClassId == url_cls.Id)
								{
									shwProps = "NAME,LINK";
									srtProps = "NAME";
								}
							}
							AlfaCore.AlfaClass refClass = ms.FindClassById(refs[0].ClassId);
							if (shwProps == "")
							{
								shwProps = ms.Solution.GetClassImageProperties(refClass.Name);
								srtProps = shwProps;
							}
							AlfaCore.AlfaDataSet dts = ms.GetDataSet(refs, shwProps, srtProps);
							if (AlfaCore.AlfaDataSet.IsNullOrEmpty(dts))
							{
								return;
							}
							GenerateDataSetForMobileViewer(sb, dts, aPropDef);
							break;
						case QuanoLix.AlfaValueType.String:
						case QuanoLix.AlfaValueType.Text:
							string strv = val.ToString();
							// The translated text is used when a translation is defined, and the
							// result is HTML-encoded.
							if (val.TranslationDefined())
								strv = val.ToTranslatedString();
							strv = WebUtility.HtmlEncode(strv);
							sb.AppendLine(strv);
							break;
						case QuanoLix.AlfaValueType.RichText:
							string strrv = val.ToString();
							strrv = WebUtility.HtmlEncode(strrv);
							sb.AppendLine(strrv);
							break;
						case QuanoLix.AlfaValueType.Real:
							// The number of decimals comes from the property's precision. For
							// example, Precision 2 gives "N2", so 1234.5 becomes "1,234.50" under
							// a culture that uses comma grouping.
							string fmt = "N" + aprp.Precision.ToString();
							double rval = ((AlfaCore.AlfaRealValue)val).Datum;
							string rs = rval.ToString(fmt);
							rs = WebUtility.HtmlEncode(rs);
							sb.AppendLine(rs);
							break;
						case QuanoLix.AlfaValueType.Boolean:
							bool bval = ((AlfaCore.AlfaBoolValue)val).Datum;
							string bs = Tr.Translate("yes");
							if (!bval)
								bs = Tr.Translate("no");
							bs = WebUtility.HtmlEncode(bs);
							sb.AppendLine(bs);
							break;
						case QuanoLix.AlfaValueType.Url:
							QuanoLix.AlfaUri uri = ((AlfaCore.AlfaUrlValue)val).Datum;
							string nuri = uri.Name;
							// An empty name falls back to the link as the visible text. Both the
							// text and the href are HTML-encoded.
							if (nuri == "")
								nuri = uri.Link;
							nuri = WebUtility.HtmlEncode(nuri);
							sb.AppendLine("<a href=\"" + WebUtility.HtmlEncode(uri.Link) + "\">" + nuri + "</a>");
							break;
						case QuanoLix.AlfaValueType.Email:
							string emadr = "";
							// The address is URL-encoded inside the mailto href and HTML-encoded
							// as the link text. When it is undefined or empty, nothing is written.
							if (val.Defined())
								emadr = (string)val.Datum;
							if (!string.IsNullOrEmpty(emadr))
							{
								string e = System.Web.HttpUtility.UrlEncode(emadr);
								sb.AppendLine("<a href=\"mailto:" + e + "\">" + WebUtility.HtmlEncode(emadr) + "</a>");
							}
							break;
						default:
							string sval = WebUtility.HtmlEncode(val.ToString());
							sb.AppendLine(sval);
							break;
					}

					sb.Append("</td>");
					sb.Append("</tr>");
				}
			}
			catch (Exception e)
			{
				// Any exception is logged at debug level and swallowed, so a row may be left
				// partly written.
				LogHelper.WriteDebug(LogSubjects.Application, e.Message, e);
			}
		}

		private void GenerateDataSetForMobileViewer(StringBuilder sb, AlfaCore.AlfaDataSet ds, QuanoLix.ProfilePropertyDef aPropDef)
		{
		}
	}

}
