using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using QuanoLix;
using AlfaCore;
namespace PrideRen {
	/// <summary>
	/// Crea la definizione di un Profilo 
	/// </summary>
	public class AlfaProfileView {
		/// <summary>
		/// Model source used for class lookups, data sets, user settings, mandates and solution
		/// settings; every constructor chains to the one that sets it, and nearly every method
		/// dereferences it.
		/// </summary>
		private AlfaModelSource ms; 
        /// <summary>
        /// Instance whose profile is built; most methods use it without a null check, so it must be
        /// set before any rendering call, and only WritePreviewObjectBody tests it for null.
        /// </summary>
        private AlfaInstance baseInstance; 
        // Definizione corrente 
	    private ObjectProfileDef profileDef = new ObjectProfileDef();
		/// <summary>
		/// Optional customization: IsExcluded suppresses FillHtmlTree entirely, ExcludedControls
		/// hides groups and properties by Name, and ExpandInProfile sets the initial expansion of
		/// the Attributes topic; the preview path does not read it.
		/// </summary>
		private AlfaViewCstm profileCstm; 
        /// <summary>
        /// Optional view entry whose ExpandInProfile sets the initial expansion of the Attributes
        /// topic; when profileCstm is also set, profileCstm's value replaces it.
        /// </summary>
        private AlfaViewEntry profileEntry; 
        /// <summary>
        /// Show type of the current rendering pass, assigned at the start of FillHtmlTree and
        /// WritePreviewObjectDefinition and passed to the groups so they return only the properties
        /// meant for that pass.
        /// </summary>
        private AlfaShowType showType; 
		/// <summary>
		/// When true, referenced instances get navigation or instance links; GetPreviewHtml sets it
		/// to false and nothing in this class sets it back, so later renderings on the same object
		/// stay unlinked unless ActiveLinks is reset.
		/// </summary>
		private bool bActiveLinks = true; 
        /// <summary>
        /// Cache from an instance reference to its stereotype name, filled by AddStereotypesInHash
        /// during value loading and read by GetClassAndStereotypeName when building navigation
        /// links; entries live as long as this object.
        /// </summary>
        private Hashtable stereotypeHash = new Hashtable(); 
		/// <summary>
		/// Page returned by GetPreviewHtml when building the preview throws before the generated
		/// text has been read back.
		/// </summary>
		private static string emptyPreviewText = @"<html><head><STYLE> BODY {background-color: '#E0E0E0'; border-width: 0; border: none; overflow: auto; text-align: center}</STYLE><title></title></head><body oncontextmenu='return false'></body></html>";

        //----------------------------------------------------------------
        public AlfaProfileView(AlfaModelSource aMS)
        //----------------------------------------------------------------
        {
            ms = aMS;
        } //Costruttore

        //----------------------------------------------------------------
        public AlfaProfileView(AlfaModelSource aMS, AlfaInstance anInst)
         : this(aMS)
        //----------------------------------------------------------------
        {
            baseInstance = anInst;
        } //Costruttore

        //----------------------------------------------------------------
        public AlfaProfileView(AlfaModelSource aMS, AlfaInstance anInst, ObjectProfileDef aProfileDef)
            : this(aMS, anInst)
        //----------------------------------------------------------------
        {
            // Replaces the empty definition created by the field initializer; if null is passed,
            // MergeCustomEditor returns without doing anything.
            profileDef = aProfileDef;
        } //Costruttore

        //----------------------------------------------------------------
        public AlfaProfileView(AlfaModelSource aMS, AlfaInstance anInst, ObjectProfileDef aProfileDef, AlfaViewEntry aProfileEntry)
            : this(aMS, anInst, aProfileDef)
        //----------------------------------------------------------------
        {
            profileEntry = aProfileEntry;
        } //Costruttore

        //----------------------------------------------------------------
        public ObjectProfileDef ProfileDef
        //----------------------------------------------------------------
        {
            get { return profileDef; }
            // Custom groups added by MergeCustomEditor live in the old definition's Entries, so
            // assigning a new definition afterwards drops them unless the merge is repeated.
            set { profileDef = value; }
        }
        //----------------------------------------------------------------
        public AlfaViewCstm ProfileCstm
        //----------------------------------------------------------------
        {
            get { return profileCstm; }
            set { profileCstm = value; }
        }

        //----------------------------------------------------------------
        public AlfaInstance BaseInstance
        //----------------------------------------------------------------
        {
            get { return baseInstance; }
            set { baseInstance = value; }
        }

        //----------------------------------------------------------------
        public bool ActiveLinks
        //----------------------------------------------------------------
        {
            get { return bActiveLinks; }
            set { bActiveLinks = value; }
        }

        //----------------------------------------------------------------
        public void MergeCustomEditor(AlfaViewDef aViewDef)
        //----------------------------------------------------------------
        {
            // In mandate mode an instance whose mandate check returns any right other than None
            // gets no custom groups; the same check switches FillHtmlTree and the preview to their
            // mandate show types.
            if (ms.RightsManager.MandateMode)
            {
                AccessRights accessRights = ms.MandateManager.CheckInstanceMandates(baseInstance.Mandates, ms.User.MandateMask);
                if (accessRights != AccessRights.None)
                {
                    return;
                }
            }
            if (profileDef == null)
                return;
            // Controls[0] is inspected next, so a view without controls ends the merge here.
            if (aViewDef.Controls.Count == 0)
            {
                return;
            }
            // If the view's first control is a Tab, each visible tab page that passes the
            // visibility rules for this instance becomes its own group captioned after the page;
            // otherwise all leaf controls of the view form one group captioned "Custom Data".
            if (aViewDef.Controls[0].Type == "Tab")
            {
                // Ho scelto una vista in tab per le proprietà critiche, le visualizzo tutte 
                AlfaControlDefArray manageTabCtrlDefs = aViewDef.Controls[0].Controls; 
                for (int i = 0; i < manageTabCtrlDefs.Count; i++)
                {
                    AlfaControlDef tabCtrlDef = manageTabCtrlDefs[i];
                    if (!tabCtrlDef.Visible)
                        continue; 
                    // The visibility rules are evaluated against the base instance, so a page
                    // hidden for this particular instance contributes no group.
                    if (!AlfaViewManager.CheckViewControlVisibilityRules(ms, aViewDef, tabCtrlDef, baseInstance))
                        continue; 
                    AlfaControlDefArray ctrlDefs = new AlfaControlDefArray(); 
                    // GetAllControls fills the list with the page and all its descendants; after
                    // the page itself is removed, container controls are filtered out so only leaf
                    // controls are mapped to properties.
                    tabCtrlDef.GetAllControls(ctrlDefs);
                    ctrlDefs.RemoveAt(0); // Devo Rimuovere il primo - E' il tab ! 
                    // Rimuovo Controlli con sottocontrolli 
                    for (int k = ctrlDefs.Count - 1; k >= 0; k--)
                    {
                        // The loop runs from the end, so RemoveAt never shifts an item that has
                        // not been checked yet.
                        if (ctrlDefs[k].Controls.Count != 0)
                        {
                            ctrlDefs.RemoveAt(k);
                        }
                    }
                    // A page made only of containers gives no group and the next page is tried.
                    if (ctrlDefs.Count == 0)
                    {
                        continue; 
                    }
                    // After sorting, the group's entries appear in the controls' sort order, not
                    // the order in which they were collected.
                    ctrlDefs.Sort(); // Li ordino in base al punt ordinamento 
                    ProfileGroupDef customGroupDef = new ProfileGroupDef();
                    // IsCustom marks the group as one created from a view rather than defined in
                    // the profile.
                    customGroupDef.IsCustom = true; 
                    customGroupDef.Caption = tabCtrlDef.Caption;
                    customGroupDef.Caption = Tr.TranslateMM(tabCtrlDef.Caption);
                    // Invisible controls are skipped; controls whose property is missing on the
                    // instance's class, or whose reference target has no image properties, return
                    // null and are left out.
                    for (int j = 0; j < ctrlDefs.Count; j++)
                    {
                        AlfaControlDef ctrlDef = ctrlDefs[j];
                        if (!ctrlDef.Visible)
                            continue; 
                        ProfilePropertyDef propDef = CreatePropDefFromCustomControl(ctrlDef, j);
                        if (propDef != null)
                        {
                            customGroupDef.Entries.Add(propDef);
                        }
                    }
                    // A group is added only if at least one control produced an entry, so a page
                    // whose controls all map to nothing leaves the definition unchanged.
                    if (customGroupDef.Entries.Count > 0)
                    {
                        profileDef.Entries.Add(customGroupDef);
                    }
                }
            }
            else
            {
                // Non-tab view: every control of the view is collected in one list, and containers
                // are removed as in the tab case.
                AlfaControlDefArray ctrlDefs = aViewDef.GetAllControls(); 
                // Rimuovo Controlli con sottocontrolli 
                for (int k = ctrlDefs.Count - 1; k >= 0; k--)
                {
                    if (ctrlDefs[k].Controls.Count != 0)
                    {
                        ctrlDefs.RemoveAt(k);
                    }
                }
                // Here the method ends outright, since there is only one candidate group.
                if (ctrlDefs.Count == 0)
                {
                    return;
                }
                ctrlDefs.Sort(); // Li ordino in base al punt ordinamento 
                ProfileGroupDef customGroupDef = new ProfileGroupDef();
                customGroupDef.IsCustom = true; 
                customGroupDef.Caption = Tr.Translate("Custom Data");
                for (int j = 0; j < ctrlDefs.Count; j++)
                {
                    AlfaControlDef ctrlDef = ctrlDefs[j];
                    if (!ctrlDef.Visible)
                        continue; 
                    ProfilePropertyDef propDef = CreatePropDefFromCustomControl(ctrlDef, j);
                    if (propDef != null)
                    {
                        customGroupDef.Entries.Add(propDef);
                    }
                }
                // The single "Custom Data" group is appended after any existing entries of the
                // definition.
                if (customGroupDef.Entries.Count > 0)
                {
                    profileDef.Entries.Add(customGroupDef);
                }
            }
        }

        //----------------------------------------------------------------
        private ProfilePropertyDef CreatePropDefFromCustomControl(AlfaControlDef aCtrlDef, int anId)
        //----------------------------------------------------------------
        {
            // The control is matched to a property of the base instance's class through
            // PropertyName; no match means the control contributes no entry.
            AlfaProperty prop = baseInstance.Class.GetProperty(aCtrlDef.PropertyName); 
            if (prop == null)
                return null;
            ProfilePropertyDef propDef = new ProfilePropertyDef(); 
            propDef.PropName = aCtrlDef.PropertyName; 
            propDef.Caption = Tr.TranslateMM(aCtrlDef.Caption);
            // An empty result from Tr.TranslateMM for the control caption falls back to the
            // class's own caption for the property.
            if (propDef.Caption == "")
            {
                propDef.Caption = baseInstance.Class.GetPropertyCaption(prop, true); 
            }
            propDef.ShowInPreview = true; 
            // A reference property needs a target class, taken from the first TypeInfo entry, and
            // that class's image properties to render the linked instance. Without either, the
            // entry is dropped. For example, a target whose image properties are "NAME,CODE" gives
            // ShowProps "NAME,CODE", and SortProps is taken from the target's sort properties.
            if (prop.IsReference())
            {
                if (prop.TypeInfo.Count == 0)
                    return null; 
                string showProps = ms.Solution.GetClassImageProperties(prop.TypeInfo[0]);
                string sortProps = ms.Solution.GetClassSortProperties(prop.TypeInfo[0]);
                if (showProps == "")
                    return null; 
                // PropName is replaced by the name the class reports for the property, so later
                // lookups use the class's spelling.
                propDef.PropName = prop.Name; 
                propDef.ShowProps = showProps; 
                propDef.SortProps = sortProps; 
            }
            return propDef; 
        }
        //----------------------------------------------------------------
        private void AddStereotypesInHash(AlfaDataSet ds)
        //----------------------------------------------------------------
        {
            // Every row whose stereotype index is not -1 and whose reference is not cached yet
            // gets its class's stereotype name stored. Checking ContainsKey first keeps
            // Hashtable.Add from throwing on a repeated reference. Rows whose class id is not
            // found are not cached.
            for (int i = 0; i < ds.Count; i++)
            {
                if ((ds[i].Stereotype != -1) && (!stereotypeHash.ContainsKey(ds[i].Reference)))
                {
                    AlfaClass cls = ms.FindClassById(ds[i].Reference.ClassId);
                    if (cls != null)
                    {
                        string stereotypeName = cls.GetStereotypeName(ds[i].Stereotype);
                        stereotypeHash.Add(ds[i].Reference, stereotypeName); 
                    }
                }
            }
        }

        //----------------------------------------------------------------
        private string GetClassAndStereotypeName(AlfaReference aRef)
        //----------------------------------------------------------------
        {
            // Classes without stereotypes return the bare class name. Otherwise a cached,
            // non-empty stereotype gives "Class:Stereotype", for example ORDER with cached URGENT
            // gives "ORDER:URGENT", and anything else is resolved by the model source.
            AlfaClass cls = ms.FindClassById(aRef.ClassId);
            if (!cls.HasStereotypes)
            {
                return cls.Name;
            }
            // The Hashtable indexer yields null for an uncached reference, which the IsNullOrEmpty
            // check treats like an empty name.
            string stereotypeName = (string)stereotypeHash[aRef]; 
            if (!string.IsNullOrEmpty(stereotypeName))
            {
                return cls.Name + ":" + stereotypeName;
            }
            else
            {
                return ms.GetClassAndStereotypeName(aRef); 
            }
        }

		//________________________________________________________
		public void FillHtmlTree(HtmlOutlineEx aTree)
		//________________________________________________________
		{
            // The show type starts as Profile and becomes MandateProfile when mandate mode is on
            // and the mandate check returns a right other than None; each group's GetProperties
            // filters by it below.
            showType = AlfaShowType.Profile;
            if (ms.RightsManager.MandateMode)
            {
                AccessRights accessRights = ms.MandateManager.CheckInstanceMandates(baseInstance.Mandates, ms.User.MandateMask);
                if (accessRights != AccessRights.None)
                {
                    showType = AlfaShowType.MandateProfile;
                }
            }
			// An excluded customization suppresses the whole tree, including the Attributes topic.
			if ((this.profileCstm != null) && (this.profileCstm.IsExcluded))
				return;
            string baseInstClassAndStereoTypeId = baseInstance.ClassAndStereotypeName; 
			// Solution exclusions are looked up by the instance's class-and-stereotype name, so
			// instances of one class with different stereotypes can hide different properties;
			// they are matched against PropName.
			AlfaStrArray excludedProps = ms.Solution.GetClassExcludedProperties(baseInstClassAndStereoTypeId); 
            string attributesStr = Tr.Translate("Attributes");
			// All groups and standalone properties are placed under a single Attributes topic.
			HtmlOutlineNode attributes = aTree.AddTopic(attributesStr);
            attributes.Expanded = true; 
            // Expansion defaults to open, then profileEntry and then profileCstm may override it,
            // with the last non-null one deciding.
            if (profileEntry != null)
            {
                attributes.Expanded = profileEntry.ExpandInProfile; 
            }
            if (profileCstm != null)
            {
                attributes.Expanded = profileCstm.ExpandInProfile; 
            }
			// Entries are either groups or standalone property definitions; an entry of any other
			// type is ignored.
			for (int i = 0; i < profileDef.Entries.Count; i++)
			{
				Object anEntry = profileDef.Entries[i]; 
				if (anEntry is ProfileGroupDef)
				{
					ProfileGroupDef profileElements = (ProfileGroupDef) profileDef.Entries[i];
                    // Customization exclusions match groups and properties by Name, while solution
                    // exclusions below match properties by PropName.
                    if ((profileCstm != null) && (profileCstm.ExcludedControls.Contains(profileElements.Name)))
						continue; //Escludi l'elemento 
                    ArrayList profileArray = profileElements.GetProperties(showType);
                    // Removal walks backward so indexes of properties not yet checked stay valid.
                    for (int j = profileArray.Count - 1; j >= 0; j--)
                    {
                        ProfilePropertyDef propDef = (ProfilePropertyDef)profileArray[j];
                        if (excludedProps.Contains(propDef.PropName) || ((profileCstm != null) && (profileCstm.ExcludedControls.Contains(propDef.Name))))
                        {
                            profileArray.RemoveAt(j);
                        }
                    }
                    // A group left empty after exclusions produces no node at all.
                    if (profileArray.Count == 0)
                    {
                        // Se il gruppo include solo campi esclusi, non lo inserisco 
                        continue; 
                    }
                    // Each group becomes an attributes-group node whose column count is taken from
                    // the definition's ColCount.
                    HtmlOutlineNode attrGroup = attributes.AddAttributesGroupEntry(Tr.TranslateMM(profileElements.Caption));
                    attrGroup.AttributesSectionColCount = this.profileDef.ColCount; 
					for (int j = 0; j < profileArray.Count; j++)
					{
						ProfilePropertyDef profileDefEntry = (ProfilePropertyDef) profileArray[j];
						this.CreatePropertyOutline(attrGroup, profileDefEntry); 
					}
				}
				else if (anEntry is ProfilePropertyDef)
				{
					ProfilePropertyDef propDef = (ProfilePropertyDef) anEntry; 
					if (excludedProps.Contains(propDef.PropName))
						continue; 
                    if ((profileCstm != null) && (profileCstm.ExcludedControls.Contains(propDef.Name)))
                        continue;
					// The standalone property is flagged SeparateRow on the definition object
					// itself and gets its own unnamed group node.
					propDef.SeparateRow = true; 
					HtmlOutlineNode attrGroup = attributes.AddAttributesGroupEntry(); 
					this.CreatePropertyOutline(attrGroup, propDef); 
				}
			}
		}

        //----------------------------------------------------------------
        public void CreatePropertyOutline(HtmlOutlineNode anAttrGroup, ProfilePropertyDef aPropDef)
        //----------------------------------------------------------------
        {
            string caption = Tr.TranslateMM(aPropDef.Caption);
            // Values are fetched first; each returned image becomes one value node, and an empty
            // result adds nothing.
            AlfaRefImageArray result = this.GetPropertyValue(baseInstance, aPropDef); 
            string hint = ""; 
            // A named property uses its own hint. A multi-field entry with empty PropName joins
            // the hints of those ShowProps fields that have one, separated by CRLF; for example,
            // ShowProps "FIRST,LAST" with hints "Given" and empty gives just "Given".
            if (aPropDef.PropName != "")
            {
                AlfaProperty prop = baseInstance.Class.GetProperty(aPropDef.PropName); 
                if (prop != null)
                    hint = Tr.TranslateMM(prop.Hint); 
            }
            else
            {
                AlfaStrArray showFields = new AlfaStrArray(aPropDef.ShowProps, ','); 
                for (int j = 0; j < showFields.Count; j++)
                {
                    string showProp = showFields[j]; 
                    AlfaProperty prop = baseInstance.Class.GetProperty(showProp); 
                    if ((prop != null) && (prop.Hint != ""))
                    {
                        if (hint != "")
                            hint += "\r\n"; 
                        hint += Tr.TranslateMM(prop.Hint); 
                    }
                }
            }
            HtmlOutlineNode retNodeFirst = null; 
            // With more than one value, a header node carries the caption, hint and mandatory
            // asterisk with an empty value, and each value is then added as a new node built from
            // that header. With exactly one value, the caption and value share a single name/value
            // entry.
            if (result.Count > 1)
            {
                retNodeFirst = anAttrGroup.AddNameValueEntry(caption, "");
                retNodeFirst.Hint = hint;
                retNodeFirst.Asterisk = aPropDef.Mandatory;
            }
            for (int j = 0; j < result.Count; j++)
            {
                AlfaRefImage ri = result[j];
                HtmlOutlineNode retNode = null; 
                // All three ids set to -1 mark images that GetPropertyValue builds for URL values
                // and ALFA_URI rows, whose Image has the form name, then "||||", then link.
                if ((ri.ClassId == -1) && (ri.InstanceId == -1) && (ri.CompanyId == -1))
                {
                    // The split uses the last separator, so a name that itself contains "||||"
                    // stays whole. An image of this kind without the separator adds no node. For
                    // example, an image "Docs||||" followed by a link yields value "Docs"; an
                    // empty name shows the link itself as the value.
                    int pointPoint = ri.Image.LastIndexOf("||||");
                    if (pointPoint != -1)
                    {
                        string value = ri.Image.Substring(0, pointPoint);
                        string htmlLink = ri.Image.Substring(pointPoint + 4);
                        if (String.IsNullOrEmpty(value))
                        {
                            value = htmlLink; 
                        }
                        if (htmlLink.IndexOf("@") != -1)
                        {
                            string encodedMail = AlfaHtmlOperation.EncodeMailAddress(htmlLink);
                            htmlLink = "MailTo:" + encodedMail;
                        }
                        else
                        {
                            if (htmlLink.IndexOf("www.") == 0)
                                htmlLink = "http://" + htmlLink;
                            htmlLink = ms.ApplyServerVarsTo(htmlLink, false);
                        }
                        if (retNodeFirst == null)
                        {
                            retNode = anAttrGroup.AddNameValueEntry(caption, value); 
                            retNode.Hint = hint;
                        }
                        else
                        {
                            // Values after the first in a multi-value property are built from the
                            // header node and renamed with the caption instead of being added
                            // through AddNameValueEntry.
                            retNode = new HtmlOutlineNode(retNodeFirst); 
                            retNode.Name = caption;
                        }
                        retNode.Value = value;
                        retNode.Href = htmlLink;
                    }
                }
                else
                {
                    // Ordinary images show their text; single-value entries also carry the hint
                    // and the mandatory asterisk.
                    if (retNodeFirst == null)
                    {
                        retNode = anAttrGroup.AddNameValueEntry(caption, ri.Image);
                        retNode.Hint = hint;
                        retNode.Asterisk = aPropDef.Mandatory;
                    }
                    else
                    {
                        retNode = new HtmlOutlineNode(retNodeFirst);
                        retNode.Name = caption;
                    }
                    retNode.Value = ri.Image;
                    // A navigation link is added only when the image carries a non-empty reference
                    // that is not the base instance itself and ActiveLinks is on, so
                    // self-references and plain values stay unlinked.
                    if (!ri.Reference.IsEmpty && !ri.Reference.Equals(this.baseInstance.Reference) && ActiveLinks)
                    {
                        // The class-and-stereotype name, served from the stereotype cache when
                        // present, decides both whether the target class is excluded and which
                        // navigation view it opens.
                        string cssClass = GetClassAndStereotypeName(ri.Reference);
                        if (!ms.Solution.IsClassExcluded(cssClass))
                        {
                            AlfaViewType viewType;
                            string viewName;
                            (viewType, viewName) = ms.Solution.GetClassNavigationView(cssClass);
                            if (viewName != "")
                            {
                                PresentationEventType navigationType = PresentationEventType.Navigate_OpenObjectView;
                                if (viewType == AlfaViewType.GuidedDataView)
                                    navigationType = PresentationEventType.Navigate_OpenGuidedDataView;
                                retNode.Href = "http://AlfaProg.html?" + navigationType.ToString() + "=" + ri.Reference?.ToString();
                            }
                        }
                    }
                }
            }
        }

		//____________________________________________________
		public AlfaRefImageArray GetPropertyValue(AlfaInstance anInst, ProfilePropertyDef aPropDef)
		//____________________________________________________
		{
			//Restituisce il valore di una proprietà - da esibire nel profilo. 
			
			AlfaRefImageArray arr = new AlfaRefImageArray(); 
			AlfaIntArray cultures = ms.MultiCultureManager.DataCultures; 
			try
			{
                // There are three sources in priority order: an SQL text, an empty PropName
                // meaning ShowProps fields read on the base instance, or one or more
                // comma-separated property names. Any exception reaching the outer catch is
                // logged, and whatever was collected so far is returned.
                if (aPropDef.Sql != "")
                {
                    // The query is bound to the base instance's reference, whatever instance was
                    // passed as anInst.
                    AlfaDataSet ds = new GeneralQueryExecutor(ms).ExecuteQuery(aPropDef.Sql, "", baseInstance.Reference, AlfaReference.Empty, null);
                    if (AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        // An empty result gives a single empty image when the user shows empty
                        // values, and an empty array otherwise.
                        if (ms.User.UserSettings.ShowEmptyProfileValues)
                        {
							arr.Add(new AlfaRefImage("")); 
                        }
						return arr; 
                    }
                    // ShowProps is overwritten with the query's column names so FormatDataSet
                    // formats every returned column; the change stays on the definition.
                    aPropDef.ShowProps = ds.Columns.ToCommaString(); 
                    arr = this.FormatDataSet(ds, aPropDef); 
                    return arr;
                }
                else if (aPropDef.PropName == "")
				{
					AlfaRefArray refs = new AlfaRefArray(this.baseInstance.Reference); 
					AlfaStrArray ShowFields = new AlfaStrArray(aPropDef.ShowProps, ','); 
					AlfaStrArray SortFields = new AlfaStrArray(aPropDef.SortProps, ','); 
					try
					{
						// The data set comes from the base instance with the listed fields and
						// sort order, and its rows' stereotypes are cached for later link
						// building.
						AlfaDataSet ds = this.ms.GetDataSet(baseInstance, ShowFields.ToCommaString(), SortFields.ToCommaString()); 
						this.AddStereotypesInHash(ds); 
						for (int j = 0; j < ShowFields.Count; j++)
						{
							AlfaProperty prop = baseInstance.Class.GetProperty(ShowFields[j]);
							// Fields whose property is translatable have their enum values
							// translated inside the data set before formatting.
							if ((prop != null) && (prop.IsTranslatableMM))
							{
						 		ds.TranslateEnumValues(ShowFields[j]);
							}
						}
						if (AlfaDataSet.IsNullOrEmpty(ds))
						{
							if (this.ms.User.UserSettings.ShowEmptyProfileValues)
							{
								arr.Add(new AlfaRefImage("")); 
							}
							return arr; 
						}
                        return this.FormatDataSet(ds, aPropDef);
					}
					catch (Exception e)
					{
						// In DebugMode the exception is rethrown and then logged by the outer
						// catch; otherwise it is swallowed and the empty array is returned.
						if (AlfaRunTimeEnv.DebugMode)
							throw e;
						return arr; 
					}
				}
				else
				{
					// PropName may list several properties, for example "CITY,ZIP". The
					// definition's PropName is set to each name in turn, and the finally block
					// restores the original even after an exception.
					string orignPropName = aPropDef.PropName; 
					AlfaStrArray propArr = new AlfaStrArray(aPropDef.PropName, ','); 
					try
					{
					for (int propArrInd = 0; propArrInd < propArr.Count; propArrInd++)
					{
						aPropDef.PropName = propArr[propArrInd]; 

						AlfaProperty prop = anInst.Class.GetProperty(aPropDef.PropName); 
						AlfaValue val = ms.GetValue(anInst, aPropDef.PropName); 

						// A name with no value on the instance is skipped without adding an image.
						if (val == null)
						{
							continue; 
						}
						// Translation applies when either the definition or the property asks for
						// it: enum properties go through AlfaValue.TranslateMM, and other values
						// pass their text to Tr.TranslateMM.
						if ((aPropDef.TranslateMM)||((prop != null)&&(prop.IsTranslatableMM)))
						{
                            if ((prop != null) && (!string.IsNullOrEmpty(prop.EnumInfo)))
                            {
                                val.TranslatedDatum = AlfaValue.TranslateMM(val);
                            }
                            else
                            {
                                val.TranslatedDatum = Tr.TranslateMM(val.ToString());
                            }
						}
						//Non scrivere nulla se non è definito oppure se manca la traduzione per la cultura corrente 
						if(!val.Defined() && !val.TranslationDefined())
						{
							// An undefined value with no translation adds an empty image only when
							// the user shows empty values.
							if(ms.User.UserSettings.ShowEmptyProfileValues)
							{
								arr.Add(new AlfaRefImage("")); 
							}
							continue;
						}
						switch (val.Type)
						{
							// The target class comes from the first reference. ALFA_URI targets
							// always load NAME and LINK. For other targets, show fields the class
							// lacks are dropped, except the <ClassName> and <ClassCaption>
							// pseudo-fields.
							case AlfaValueType.Reference: 
							case AlfaValueType.ReferenceArray:
								AlfaRefArray refs = val.GetReferences(); 
								if (refs.Count == 0)
									continue; 
								AlfaStrArray showFields = new AlfaStrArray(aPropDef.ShowProps, ',');
								AlfaStrArray sortFields = new AlfaStrArray(aPropDef.SortProps, ',');
								try
								{
									AlfaClass cls = this.ms.FindClassById(refs[0].ClassId); 
									if (cls != null)
									{
										if (cls.Name.Equals("ALFA_URI"))
										{
											showFields = new AlfaStrArray("NAME,LINK");
											sortFields = new AlfaStrArray("NAME,LINK"); 
										}
										else
										{
											for (int j = showFields.Count - 1; j >= 0; j--)
											{
												if ((!showFields[j].Equals("<ClassName>")) && (!showFields[j].Equals("<ClassCaption>")) && (!cls.HasProperty(showFields[j])))
												{
													// A dropped show field is removed from the sort list
													// by name too, so the data set is never asked to
													// sort on a field it does not load.
													sortFields.Remove(showFields[j]); 
													showFields.RemoveAt(j); 
												}
											}
										}
									}
									AlfaDataSet ds = this.ms.GetDataSet(refs, showFields.ToCommaString(), sortFields.ToCommaString());
									// ALFA_URI rows become "NAME||||LINK" images with all ids -1,
									// which CreatePropertyOutline turns into links; rows of other
									// classes go through FormatDataSet and are adjoined.
									if ((cls != null) && (cls.Name.Equals("ALFA_URI")))
									{
										for (int j = 0; j < ds.Count; j++)
										{
											AlfaRefImage refImg = new AlfaRefImage(-1, -1, -1);
											refImg.Image = ds.GetString(j, "NAME") + "||||" + ds.GetString(j, "LINK"); 
											arr.Add(refImg);
										}
									}
									else
									{
										arr.Adjoin(this.FormatDataSet(ds, aPropDef));
									}
								}
								catch (Exception e)
								{
									// In DebugMode the error is rethrown and logged by the outer
									// catch; otherwise this property's reference values are simply
									// missing from the result.
									if (AlfaRunTimeEnv.DebugMode)
										throw e;
								}
								break;
							// A URL value becomes a name-and-link image with all ids -1, in the
							// same form as ALFA_URI rows.
							case AlfaValueType.Url:
							{
								AlfaUri item = ((AlfaUrlValue)val).Datum;
								AlfaRefImage refImg = new AlfaRefImage(-1, -1, -1);
								refImg.Image = item.Name + "||||" + item.Link; 
								arr.Add(refImg);
								break;
							}
							case AlfaValueType.EnumString:
							{
								string item = (string)val.Datum;	
								AlfaRefImage refImg = new AlfaRefImage(-1, -1, -1);
								refImg.Image = item; 
								arr.Add(refImg);
								break;
							}
							// Reals use fixed-point format "F" plus the property's precision, or
							// F2 when the property is unknown; for example, precision 3 turns 2.5
							// into "2.500" in the current culture's decimal style.
							case AlfaValueType.Real:
							{
								string precision = "F2"; 
								if (prop != null)
									precision = "F" + prop.Precision; 
								double item = ((AlfaRealValue)val).Datum; 
								AlfaRefImage refImg = new AlfaRefImage(item.ToString(precision)); 
								arr.Adjoin(refImg); 
								break; 
							}
							default:
							{
								// Other types show their translated string, which is the
								// translation when TranslatedDatum was set above.
								AlfaRefImage refImg = new AlfaRefImage(val.ToTranslatedString());
								arr.Adjoin(refImg); 
								break; 
							}
						}
					}
					}
					finally
					{
						aPropDef.PropName = orignPropName; 
					}
				}
			}
			catch(Exception e)
			{
				// Errors are logged rather than thrown, so the caller receives the partial array.
				LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e, false);
			}
			return arr; 
		}

        //----------------------------------------------------------------
        public static string CreateHtmlString(object aVal)
        //----------------------------------------------------------------
        //----------------------------------------------------------------
        {
            // Dispatches on the runtime type. Null gives "", an empty string gives "&nbsp;", other
            // strings are HTML-encoded, and web links render themselves. Reference images become
            // spans without links, string arrays are joined with <br>, and anything else is its
            // encoded ToString.
            if (aVal == null)
                return "";
            if (aVal is string)
            {
                if ((string)aVal == "")
                    return "&nbsp;";
                return WebUtility.HtmlEncode((string)aVal);
            }
            if (aVal is AlfaWebLink)
            {
                return ((AlfaWebLink)aVal).ToHtmlString();
            }
            if (aVal is AlfaWebLinkArray)
            {
                return ((AlfaWebLinkArray)aVal).ToHtmlString();
            }
            if (aVal is AlfaRefImage)
            {
                return CreateHtmlString((AlfaRefImage)aVal, false);
            }
            if (aVal is AlfaRefImageArray)
            {
                return CreateHtmlString((AlfaRefImageArray)aVal, false);
            }
            if (aVal is AlfaStrArray)
            {
                return CreateHtmlString((AlfaStrArray)aVal); 
            }
            return WebUtility.HtmlEncode(aVal.ToString());
        }

        //----------------------------------------------------------------
        public static string CreateHtmlString(AlfaRefImageArray riArray, bool bCreateLink)
        //----------------------------------------------------------------
        //----------------------------------------------------------------
        {
            // Items are concatenated with no separator; with bCreateLink each item already ends in
            // its own <br>.
            string htmlStr = "";
            for (int i = 0; i < riArray.Count; i++)
            {
                htmlStr += CreateHtmlString(riArray[i], bCreateLink);
            }
            return htmlStr;
        }

        //----------------------------------------------------------------
        public static string CreateHtmlString(AlfaStrArray strArray)
        //----------------------------------------------------------------
        //----------------------------------------------------------------
        {
            // Items are HTML-encoded and joined with <br>; for example, "a" and "b<c" give
            // "a<br>b&lt;c".
            string htmlStr = "";
            for (int i = 0; i < strArray.Count; i++)
            {
                if (i > 0)
                    htmlStr += "<br>"; 
                string itemStr = WebUtility.HtmlEncode(strArray[i]);
                htmlStr += itemStr;
            }
            return htmlStr;
        }

		//----------------------------------------------------------------
		public static string CreateHtmlString(AlfaRefImage ri, bool bCreateLink)
		//----------------------------------------------------------------
		//----------------------------------------------------------------
		{
			// The encoded text is written back into ri.Image, so the caller's image holds the
			// encoded form after this call.
			ri.Image = WebUtility.HtmlEncode(ri.Image); 
			if (bCreateLink)
			{
				// The link target is "AlfaProg?Instance=" followed by the image's reference
				// string, and each anchor is followed by <br>.
				string link = "AlfaProg?Instance=" + ri.Reference.ToString(); 
				return "<a class='link' href=\"" + link + "\">" + ri.Image + "</a><br>"; 
			}
			else
			{
				return "<span class='value'>" + ri.Image + "</span>"; 
			}
		}

		//----------------------------------------------------------------
		public static void FilterPropertiesByClass(AlfaModelSource ms, AlfaRefArray refs, AlfaStrArray aShowProps, AlfaStrArray aSortProps)
		//----------------------------------------------------------------
		{
            //Passo uno, determino le classi distinte di istanza dell'arr 
            AlfaClassArray cls = new AlfaClassArray(); 
            for (int i = 0; i < refs.Count; i++)
			{
                // References whose class id is not found contribute no class.
                AlfaClass c = ms.FindClassById(refs[i].ClassId); 
                if (c != null)
                    cls.Adjoin(c); 
            }
            // Passo due, elimino le proprietà che non sono uguali per ogni classe 
            for (int i = aShowProps.Count - 1; i>= 0; i--)
            {
                // A show field is kept only when every collected class has it with the same value
                // type; the <ClassName> and <ClassCaption> pseudo-fields are always kept. For
                // example, NAME typed String in both classes stays, while CODE that is String in
                // one class and Real in the other is removed.
                string s = aShowProps[i]; 
                if ((!s.Equals("<ClassName>")) && (!s.Equals("<ClassCaption>")))
                {
                    // vType starts at 0 to mean that no type has been seen, so the first class
                    // that has the property sets the type the others are compared with.
                    AlfaValueType vType = 0; 
                    bool bFlag = false; 
                    for (int j = 0; j < cls.Count; j++)
                    {
                        AlfaProperty prop = cls[j].GetProperty(s); 
                        if ((prop == null) || ((vType != 0) && (vType != prop.Type)))
                        {
                            bFlag = true; 
                            break; 
                        }
                        vType = prop.Type; 
                    }
                    // A removed show field is also removed from the sort fields. With no classes
                    // collected, the inner loop never runs and nothing is removed.
                    if (bFlag)
                    {
                        aSortProps.Remove(s);
                        aShowProps.RemoveAt(i); 
                    }
                }
            }
		}

		//----------------------------------------------------------------
		private AlfaRefImageArray FormatDataSet(AlfaDataSet ds, ProfilePropertyDef aPropDef)
		//----------------------------------------------------------------
		{
			// One image is produced per row, carrying the row's reference. A row is kept if at
			// least one listed show field present among the columns has a defined value or
			// translation, or when the user shows empty values.
			AlfaRefImageArray arr = new AlfaRefImageArray();
            AlfaStrArray ShowFields = new AlfaStrArray(aPropDef.ShowProps, ','); 
			for (int i = 0; i < ds.Count; i++)
			{
				string resultLine = ""; 
				string format = Tr.TranslateMM(aPropDef.FormatString); 

                bool defValue = false; 
                // Show fields missing from the data set's columns are skipped instead of failing
                // the row.
                for (int j = 0; j < ShowFields.Count; j++)
                {
                    if (ds.Columns.Contains(ShowFields[j]))
                    {
                        AlfaValue val = ds.GetValue(i, ShowFields[j]);
                        if (val != null)
                        {
                            // With TranslateMM on, a value gets translated text only when it has
                            // none yet, so translations set earlier, for example by
                            // TranslateEnumValues, are kept.
                            if (aPropDef.TranslateMM)
                            {
                                if (val.Defined() && (val.TranslatedDatum == null))
                                {
                                    val.TranslatedDatum = Tr.TranslateMM(val.ToString());
                                }
                            }
                            if (val.Defined() || val.TranslationDefined())
                            {
                                defValue = true;
                                // The scan stops at the first defined field, so fields after it
                                // are not translated here before GetFormatImage builds the row
                                // text.
                                break;
                            }
                        }
                    }
                }
                if (defValue || ms.User.UserSettings.ShowEmptyProfileValues)
                {
                    // The row text is built by GetFormatImage from the show fields and the result
                    // of Tr.TranslateMM on the definition's FormatString.
                    resultLine = ds.GetFormatImage(i, ShowFields, format);
                    AlfaRefImage refImg = new AlfaRefImage(ds[i].Reference);
                    refImg.Image = resultLine;
                    arr.Add(refImg);
                }
			}
			return arr; 
		}

        //________________________________________________________
        public string GetPreviewHtml(bool bPopupPreview)
        //________________________________________________________
        {
            // Stays the fallback page unless generation reaches the point where the stream text is
            // read.
            string previewText = emptyPreviewText;

            // Links are switched off for the preview and stay off on this object afterwards.
            bActiveLinks = false;

            // The writer wraps this stream; it is flushed before the text is read back, and the
            // stream is closed in finally whether or not generation fails.
            MemoryStream stream = new MemoryStream(1024);
			try
			{
                TextWriter writer = AlfaHtmlUtility.CreateHtmlWriter(stream);
                writer.WriteLine("<html>");
                AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(writer, bPopupPreview);
                AlfaHtmlUtility.WriteHtmlBodyForPreview(writer, AlfaRunTimeEnv.DebugMode, bPopupPreview);
                // A popup preview gets an outer div colored from the GUI scheme plus a
                // right-aligned close image. In web server mode the image hides its hosting frame
                // by script; otherwise it is also wrapped in an "AlfaProg?CloseWindow=true" link.
                if (bPopupPreview)
                {
                    string backColorStr = ColorTranslator.ToHtml(ms.GuiScheme.PopupPreviewBackColor);
                    writer.WriteLine("<div tabindex=\"0\" style=\"width:100%;height:100%;overflow:auto;padding-top:6px;padding-bottom:12px;" +
                                        "padding-left:12px;padding-right:12px;background-color:" + backColorStr + ";\">");
                    writer.WriteLine("<table class='contenttable' cellpadding=\"0px\" cellspacing=\"0px\" style=\"width:100%\">");
                    writer.WriteLine("<tr>");
                    writer.WriteLine("<td align=\"right\">");
                    if (AlfaRunTimeEnv.AlfaMode == AlfaMode.WebServer)
                    {
                        writer.Write("<img style=\"border:0px;cursor:pointer;\" src=\"" + HtmlSelector.GetClosePopupImageSource() + "\" ");
                        writer.Write("onclick=\"window.frameElement.style.display='none'\" ");
                        writer.Write("title=\"" + Tr.Translate("Close") + "\"/>");
                    }
                    else
                    {
                        writer.Write("<a href='AlfaProg?CloseWindow=true'>");
                        writer.Write("<img style=\"border:0px;cursor:pointer;\" src=\"" + HtmlSelector.GetClosePopupImageSource() + "\" ");
                        writer.Write("onclick=\"window.frameElement.style.display='none'\" ");
                        writer.Write("title=\"" + Tr.Translate("Close") + "\"/>");
                        writer.Write("</a>");
                    }
                    writer.WriteLine();
                    writer.WriteLine("</td>");
                    writer.WriteLine("</tr>");
                    writer.WriteLine("</table>");
                }
                else
                {
                    writer.WriteLine("<div style=\"width:100%;height:100%;overflow:auto;padding:8px;\">");
                }

                // Either branch opens one div, which is closed right after the object definition
                // is written.
                this.WritePreviewObjectDefinition(writer);
                writer.WriteLine("</div>");
                writer.WriteLine("</body>");
                writer.WriteLine("</html>");
                writer.Flush();
                // Any exception before this line leaves emptyPreviewText as the result; the
                // exception is only logged.
                previewText = AlfaHtmlUtility.GetStreamText(stream);
			}
			catch (Exception e)
			{
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e, false);
			}
            finally
            {
                stream.Close();
            }

            return previewText;
        }

		//----------------------------------------------------------------
		public void WritePreviewObjectBody(TextWriter wr)
		//----------------------------------------------------------------
		{
			// Unlike GetPreviewHtml, this writes only the definition's tables without html, head
			// or body wrappers, and a missing instance raises PrideRenException.
			if (baseInstance == null)
				throw new PrideRenException(Tr.Translate("The instance has not been found.")); 
			this.WritePreviewObjectDefinition(wr); 
            wr.Flush(); 
		}

        //----------------------------------------------------------------
        protected void WritePreviewObjectDefinition(TextWriter wr)
        //----------------------------------------------------------------
        {
            // The show type is Preview, or MandatePreview when mandate mode is on and the mandate
            // check returns a right other than None.
            showType = AlfaShowType.Preview;
            if (ms.RightsManager.MandateMode)
            {
                AccessRights accessRights = ms.MandateManager.CheckInstanceMandates(baseInstance.Mandates, ms.User.MandateMask);
                if (accessRights != AccessRights.None)
                {
                    showType = AlfaShowType.MandatePreview;
                }
            }
            string baseInstClassAndStereoTypeId = baseInstance.ClassAndStereotypeName;
            AlfaStrArray excludedProps = ms.Solution.GetClassExcludedProperties(baseInstClassAndStereoTypeId);
            for (int i = 0; i < profileDef.Entries.Count; i++)
            {
                Object anEntry = profileDef.Entries[i]; 
                if (anEntry is ProfileGroupDef)
                {
                    ProfileGroupDef profileElements = (ProfileGroupDef)profileDef.Entries[i];
                    // Groups are checked with IsShowAllowed before their properties are filtered.
                    // Only solution exclusions apply here; profileCstm's exclusions are not
                    // consulted in the preview.
                    if (profileElements.IsShowAllowed(showType))
                    {
                        ArrayList profileArray = profileElements.GetProperties(showType);
                        for (int j = profileArray.Count - 1; j >= 0; j--)
                        {
                            ProfilePropertyDef propDef = (ProfilePropertyDef)profileArray[j];
                            if (excludedProps.IndexOf(propDef.PropName) != -1)
                            {
                                profileArray.RemoveAt(j);
                            }
                        }
                        if (profileArray.Count == 0)
                        {
                            // Se il gruppo include solo campi esclusi, non lo inserisco 
                            continue;
                        }

                        ProfileEntryDefArray entries = new ProfileEntryDefArray();
                        AlfaStrArray valuesArray = new AlfaStrArray();

                        for (int j = 0; j < profileArray.Count; j++)
                        {
                            ProfilePropertyDef propDef = (ProfilePropertyDef)profileArray[j];
                            // Values are rendered before any markup, so a group whose values are
                            // all empty writes nothing unless the user shows empty values; entries
                            // and valuesArray stay parallel by index.
                            string htmlValue = GetPropertyHtmlValue(baseInstance, propDef);
                            if (!string.IsNullOrEmpty(htmlValue) || ms.User.UserSettings.ShowEmptyProfileValues)
                            {
                                entries.Add(propDef);
                                valuesArray.Add(htmlValue);
                            }
                        }

                        if (entries.Count != 0)
                        {
                            string caption = Tr.TranslateMM(profileElements.Caption);
                            wr.WriteLine("");
                            wr.WriteLine("<table class='contenttable' width='100%'>");
                            wr.WriteLine("<tr>"); 
                            wr.WriteLine("<td class='label'>{0}</td>", caption);
                            wr.WriteLine("</tr>");
                            wr.WriteLine("</table>");

                            wr.WriteLine("<table class='contenttable' cellpadding='2px' width='100%'>");
                            // Properties are laid out two per row, each as a 15% label cell and a
                            // 35% value cell. A missing caption drops the label and widens the
                            // value's colspan by one, and SeparateRow widens it by two; for
                            // example, no caption plus SeparateRow gives a value cell with colspan
                            // 4. Only the first label in a row gets a tabindex, counted from 0.
                            int j = 0;
                            int tabIndex = 0;
                            while (j < entries.Count)
                            {
                                wr.WriteLine("<tr>");
                                ProfilePropertyDef propDef = (ProfilePropertyDef)entries[j];
                                int colspan = 1;
                                caption = propDef.Caption;
                                if (caption != "")
                                {
                                    caption = AlfaHtmlUtility.EncodeStr(Tr.TranslateMM(caption));
                                }
                                if (caption != "")
                                {
                                    wr.WriteLine("<td tabindex=\"{0}\" class='label' width='15%'>{1}</td>", tabIndex++, caption);
                                }
                                else
                                {
                                    colspan++;
                                }
                                if (propDef.SeparateRow)
                                {
                                    colspan += 2;
                                }
                                string value = valuesArray[j];
                                if (colspan != 1)
                                    wr.WriteLine("<td class='value' colspan=" + colspan.ToString() + ">" + value + "</td>");
                                else
                                    wr.WriteLine("<td class='value' width='35%'>" + value + "</td>");
                                j++;
                                // With an odd number of entries the last row holds a single
                                // property and is closed here.
                                if (j == entries.Count)
                                {
                                    wr.WriteLine("</tr>");
                                    break;
                                }
                                colspan = 1;
                                ProfilePropertyDef propDef2 = (ProfilePropertyDef)entries[j];
                                caption = propDef2.Caption;
                                if (caption != "")
                                {
                                    caption = AlfaHtmlUtility.EncodeStr(Tr.TranslateMM(caption));
                                }
                                if (caption != "")
                                {
                                    wr.WriteLine("<td class='label' width='15%'>" + caption + "</td>");
                                }
                                else
                                {
                                    colspan++;
                                }
                                if (propDef2.SeparateRow)
                                {
                                    colspan += 2;
                                }
                                value = valuesArray[j];
                                if (colspan != 1)
                                    wr.WriteLine("<td class='value' colspan=" + colspan.ToString() + ">" + value + "</td>");
                                else
                                    wr.WriteLine("<td class='value' width='35%'>" + value + "</td>");
                                j++;
                                wr.WriteLine("</tr>");
                            }
                            wr.WriteLine("</table>");
                        }
                    }
                }
                else
                {
                    ProfilePropertyDef propDef = (ProfilePropertyDef)profileDef.Entries[i];
                    // A standalone property is shown only when its PropName is not excluded by the
                    // solution and it allows the current show type.
                    if ((excludedProps.IndexOf(propDef.PropName) == -1) && (propDef.IsShowAllowed(showType)))
                    {
                        string caption = AlfaHtmlUtility.EncodeStr(Tr.TranslateMM(propDef.Caption));
                        string htmlValue = GetPropertyHtmlValue(baseInstance, propDef);
                        if (!string.IsNullOrEmpty(htmlValue) || ms.User.UserSettings.ShowEmptyProfileValues)
                        {
                            // Each standalone property starts with <br>; the caption table appears
                            // only for a non-empty caption, and the value table only for a
                            // non-empty value.
                            wr.WriteLine("<br>");
                            if (caption != "")
                            {
                                wr.WriteLine("<table class='contenttable' width='100%'>");
                                wr.WriteLine("   <tr><td class='label'>" + caption + "</td></tr>");
                                wr.WriteLine("</table>");
                            }
                            if (htmlValue != "")
                            {
                                wr.WriteLine("<table class='contenttable' width='100%'>");
                                wr.WriteLine("   <tr><td>" + htmlValue + "</td></tr>");
                                wr.WriteLine("</table>");
                            }
                        }
                    }
                }
            }
        }

        //------------------------------------------------------------
        private string GetPropertyHtmlValue(AlfaInstance anInst, ProfilePropertyDef aPropDef)
        //------------------------------------------------------------
        {
            // Restituisce il valore di una proprietà - da esibire nel profilo. 

            if (aPropDef.Sql != "")
            {
                // The SQL branch runs the same query as GetPropertyValue and builds a one-column
                // table. An empty image becomes "&nbsp;", with links on CreateHtmlString wraps the
                // text in an instance anchor, and otherwise the encoded text sits in a value cell.
                AlfaDataSet ds = new GeneralQueryExecutor(ms).ExecuteQuery(aPropDef.Sql, "", baseInstance.Reference, AlfaReference.Empty, null);
                AlfaRefImageArray arr = new AlfaRefImageArray();
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    if (ms.User.UserSettings.ShowEmptyProfileValues)
                    {
                        arr.Add(new AlfaRefImage(""));
                    }
                }
                else
                {
                    // ShowProps is overwritten with the query's column names, and the change
                    // remains on the definition.
                    aPropDef.ShowProps = ds.Columns.ToCommaString();
                    arr = this.FormatDataSet(ds, aPropDef);
                }
                string htmlStr2 = "<table cellspacing=0 cellpadding=0>";
                for (int i = 0; i < arr.Count; i++)
                {
                    if (arr[i].Image == "")
                    {
                        htmlStr2 += "<tr><td>&nbsp;</td></tr>";
                    }
                    else if (bActiveLinks)
                    {
                        htmlStr2 += "<tr><td>" + CreateHtmlString(arr[i], bActiveLinks) + "</td></tr>";
                    }
                    else
                    {
                        htmlStr2 += "<tr><td class='value'>" + WebUtility.HtmlEncode(arr[i].Image) + "</td></tr>";
                    }
                }
                htmlStr2 += "</table>";
                return htmlStr2;
            }
            else if (aPropDef.PropName == "")
            {
                AlfaRefArray refs = new AlfaRefArray(baseInstance.Reference);
                AlfaStrArray ShowFields = new AlfaStrArray(aPropDef.ShowProps, ',');
                AlfaStrArray SortFields = new AlfaStrArray(aPropDef.SortProps, ',');
                AlfaRefImageArray arr = new AlfaRefImageArray();
                try
                {
                    // This branch loads the data set through a reference array and does not fill
                    // the stereotype cache, unlike GetPropertyValue.
                    AlfaDataSet ds = ms.GetDataSet(refs, ShowFields.ToCommaString(), SortFields.ToCommaString());
                    if (AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        if (this.ms.User.UserSettings.ShowEmptyProfileValues)
                        {
                            arr.Add(new AlfaRefImage(""));
                        }
                    }
                    else
                    {
                        for (int j = 0; j < ShowFields.Count; j++)
                        {
                            AlfaProperty prop = anInst.Class.GetProperty(ShowFields[j]);
                            if ((prop != null) && (prop.IsTranslatableMM))
                            {
                                ds.TranslateEnumValues(ShowFields[j]);
                            }
                        }
                        arr = this.FormatDataSet(ds, aPropDef);
                    }
                }
                catch (Exception e)
                {
                    // In DebugMode the exception reaches the caller; otherwise the property
                    // renders as an empty string, which the preview then skips unless empty values
                    // are shown.
                    if (AlfaRunTimeEnv.DebugMode)
                        throw e;
                    return "";
                }
                string htmlStr = "";
                for (int i = 0; i < arr.Count; i++)
                {
                    // Images are concatenated with no separator. Empty ones become "&nbsp;", and
                    // the others are encoded before newlines are turned into HTML breaks, so the
                    // inserted breaks stay markup.
                    string imageStr = arr[i].Image;
                    if (imageStr == "")
                        imageStr = "&nbsp;";
                    else
                        imageStr = WebUtility.HtmlEncode(imageStr);
                    imageStr = Utils.ReplaceNewLinesWithHtmlBreaks(imageStr); 
                    htmlStr += imageStr; 
                }
                return htmlStr;
            }
            else
            {
                // The comma-separated PropName is walked one name at a time, and the finally block
                // restores the original PropName even after an exception.
                string orignPropName = aPropDef.PropName;
                AlfaStrArray propArr = new AlfaStrArray(aPropDef.PropName, ',');
                string htmlStr = "";
                try
                {
                for (int propArrInd = 0; propArrInd < propArr.Count; propArrInd++)
                {
                    aPropDef.PropName = propArr[propArrInd];
                    AlfaValue val = ms.GetValue(anInst, aPropDef.PropName);
                    if (val != null)
                    {
                        AlfaProperty prop = anInst.Class.GetProperty(aPropDef.PropName);

                        //Non scrivere nulla se non è definito oppure se manca la traduzione per la cultura corrente
                        if (!val.Defined() && !val.TranslationDefined())
                        {
                            // An undefined value with no translation adds "&nbsp;" only when the
                            // user shows empty values.
                            if (ms.User.UserSettings.ShowEmptyProfileValues)
                            {
                                htmlStr += CreateHtmlString("");
                            }
                            continue;
                        }
                        // Translation is applied only to defined values: enum properties go
                        // through AlfaValue.TranslateMM, and others pass their text to
                        // Tr.TranslateMM.
                        if (val.Defined())
                        {
                            if (((prop != null) && (prop.IsTranslatableMM)) || (aPropDef.TranslateMM))
                            {
                                if ((prop != null) && (!String.IsNullOrEmpty(prop.EnumInfo)))
                                {
                                    val.TranslatedDatum = AlfaValue.TranslateMM(val);
                                }
                                else
                                {
                                    val.TranslatedDatum = Tr.TranslateMM(val.ToString());
                                }
                            }
                        }
                        // Reference values are resolved by GetShowViewValue, and the result type
                        // decides the HTML. A web link renders itself, and a web link array
                        // becomes a table. A reference image becomes an anchor when links are on
                        // and encoded text otherwise, and an image array becomes a table. The
                        // empty string returned for missing references adds nothing.
                        switch (val.Type)
                        {
                            case AlfaValueType.Reference:
                            case AlfaValueType.ReferenceArray:
                                {
                                    object refImg = GetShowViewValue(ms, anInst, aPropDef, val);
                                    if (refImg is AlfaWebLink)
                                    {
                                        string linkStr = ((AlfaWebLink)refImg).ToHtmlString();
                                        htmlStr += linkStr;
                                    }
                                    else if (refImg is AlfaWebLinkArray)
                                    {
                                        AlfaWebLinkArray linkArray = (AlfaWebLinkArray)refImg;
                                        string htmlStr2 = "<table cellspacing=0 cellpadding=0>";
                                        for (int i = 0; i < linkArray.Count; i++)
                                        {
                                            htmlStr2 += "<tr><td>" + linkArray[i].ToHtmlString() + "</td></tr>";
                                        }
                                        htmlStr2 += "</table>";
                                        htmlStr += htmlStr2;
                                    }
                                    else if (refImg is AlfaRefImage)
                                    {
                                        string linkStr = "";
                                        if (bActiveLinks)
                                        {
                                            linkStr = CreateHtmlString((AlfaRefImage)refImg, bActiveLinks);
                                        }
                                        else
                                        {
                                            linkStr = WebUtility.HtmlEncode(((AlfaRefImage)refImg).Image);
                                        }
                                        htmlStr += linkStr;
                                    }
                                    else if (refImg is AlfaRefImageArray)
                                    {
                                        AlfaRefImageArray riArray = (AlfaRefImageArray)refImg;
                                        string htmlStr2 = "<table cellspacing=0 cellpadding=0>";
                                        for (int i = 0; i < riArray.Count; i++)
                                        {
                                            if (bActiveLinks)
                                            {
                                                htmlStr2 += "<tr><td>" + CreateHtmlString(riArray[i], bActiveLinks) + "</td></tr>";
                                            }
                                            else
                                            {
                                                htmlStr2 += "<tr><td class='value'>" + WebUtility.HtmlEncode(riArray[i].Image) + "</td></tr>";
                                            }
                                        }
                                        htmlStr2 += "</table>";
                                        htmlStr += htmlStr2;
                                    }
                                }
                                break;
                            default:
                                {
                                    // Non-reference values go through GetShowViewValue and the
                                    // type dispatch in CreateHtmlString, so string arrays and enum
                                    // sets come out as <br>-joined lines.
                                    object refImg = GetShowViewValue(ms, anInst, aPropDef, val);
                                    htmlStr += CreateHtmlString(refImg);
                                }
                                break;
                        }
                    }
                }
                }
                finally
                {
                    aPropDef.PropName = orignPropName;
                }
                // HTML for several property names is concatenated with no separator between them.
                return htmlStr;
            }
        }

        //----------------------------------------------------------------
        public string GetPropertyStringValue(AlfaInstance anInst, ProfilePropertyDef aPropDef)
        //----------------------------------------------------------------
        {
            // Restituisce il valore di una proprietà - da esibire nel profilo. 

            if (aPropDef.Sql != "")
            {
                // Plain-text version: images are joined with CRLF. The query result is passed on
                // without an empty check, and FormatDataSet still applies the
                // ShowEmptyProfileValues rule to each row.
                AlfaDataSet ds = new GeneralQueryExecutor(ms).ExecuteQuery(aPropDef.Sql, "", baseInstance.Reference, AlfaReference.Empty, null);
                aPropDef.ShowProps = ds.Columns.ToCommaString();
                AlfaRefImageArray arr = this.FormatDataSet(ds, aPropDef);
                string strValue = "";
                for (int i = 0; i < arr.Count; i++)
                {
                    if (strValue != "")
                        strValue += "\r\n";
                    strValue += arr[i].Image; 
                }
                return strValue;
            }
            else if (aPropDef.PropName == "")
            {
                // This branch reads anInst's reference, whereas the HTML and outline variants use
                // the base instance, and it does not translate enum values.
                AlfaRefArray refs = new AlfaRefArray(anInst.Reference);
                AlfaStrArray ShowFields = new AlfaStrArray(aPropDef.ShowProps, ',');
                AlfaStrArray SortFields = new AlfaStrArray(aPropDef.SortProps, ',');
                AlfaRefImageArray arr = new AlfaRefImageArray();
                try
                {
                    AlfaDataSet ds = ms.GetDataSet(refs, ShowFields.ToCommaString(), SortFields.ToCommaString());
                    arr = this.FormatDataSet(ds, aPropDef);
                }
                catch (Exception e)
                {
                    if (AlfaRunTimeEnv.DebugMode)
                        throw e;
                    return "";
                }

                string strValue = "";
                for (int i = 0; i < arr.Count; i++)
                {
                    if (strValue != "")
                        strValue += "\r\n";
                    strValue += arr[i].Image; 
                }
                return strValue;
            }
            else
            {
                string orignPropName = aPropDef.PropName;
                AlfaStrArray propArr = new AlfaStrArray(aPropDef.PropName, ',');
                string strValue = "";
                try
                {
                for (int propArrInd = 0; propArrInd < propArr.Count; propArrInd++)
                {
                    aPropDef.PropName = propArr[propArrInd];
                    AlfaValue val = ms.GetValue(anInst, aPropDef.PropName);
                    if (val != null)
                    {
                        //Non scrivere nulla se non è definito oppure se manca la traduzione per la cultura corrente
                        if (val.Defined() || val.TranslationDefined())
                        {
                            // Mirrors the HTML switch: web links contribute their Title, and
                            // arrays are joined with CRLF. Values of separate property names are
                            // appended to strValue with no separator.
                            switch (val.Type)
                            {
                                case AlfaValueType.Reference:
                                case AlfaValueType.ReferenceArray:
                                    {
                                        object refImg = GetShowViewValue(ms, anInst, aPropDef, val);
                                        if (refImg is AlfaWebLink)
                                        {
                                            string linkStr = ((AlfaWebLink)refImg).Title;
                                            strValue += linkStr;
                                        }
                                        else if (refImg is AlfaWebLinkArray)
                                        {
                                            AlfaWebLinkArray linkArray = (AlfaWebLinkArray)refImg;
                                            string htmlStr2 = "";
                                            for (int i = 0; i < linkArray.Count; i++)
                                            {
                                                if (htmlStr2 != "")
                                                    htmlStr2 += "\r\n";
                                                htmlStr2 += linkArray[i].Title;
                                            }
                                            strValue += htmlStr2;
                                        }
                                        else if (refImg is AlfaRefImage)
                                        {
                                            string linkStr = ((AlfaRefImage)refImg).Image;
                                            strValue += linkStr;
                                        }
                                        else if (refImg is AlfaRefImageArray)
                                        {
                                            AlfaRefImageArray riArray = (AlfaRefImageArray)refImg;
                                            string htmlStr2 = "";
                                            for (int i = 0; i < riArray.Count; i++)
                                            {
                                                if (htmlStr2 != "")
                                                    htmlStr2 += "\r\n";
                                                htmlStr2 += riArray[i].Image;
                                            }
                                            strValue += htmlStr2;
                                        }
                                    }
                                    break;
                                default:
                                    {
                                        object refImg = GetShowViewValue(ms, anInst, aPropDef, val);
                                        strValue += GetStringFromObject(refImg);
                                    }
                                    break;
                            }
                        }
                    }
                }
                }
                finally
                {
                    aPropDef.PropName = orignPropName;
                }
                return strValue;
            }
        }

        //----------------------------------------------------------------
        private string GetStringFromObject(object aVal)
        //----------------------------------------------------------------
        //----------------------------------------------------------------
        {
            // Plain-text counterpart of CreateHtmlString(object): null gives "", links give their
            // Title, link and image arrays are joined with CRLF, and string arrays use their own
            // ToString.
            if (aVal == null)
                return "";
            if (aVal is string)
            {
                return (string)aVal;
            }
            if (aVal is AlfaWebLink)
            {
                return ((AlfaWebLink)aVal).Title;
            }
            if (aVal is AlfaWebLinkArray)
            {
                AlfaWebLinkArray linkArray = (AlfaWebLinkArray)aVal; 
                string strValue = "";
                for (int i = 0; i < linkArray.Count; i++)
                {
                    if (strValue != "")
                        strValue += "\r\n";
                    strValue += linkArray[i].Title;
                }
                return strValue;
            }
            if (aVal is AlfaRefImage)
            {
                return ((AlfaRefImage)aVal).Image;
            }
            if (aVal is AlfaRefImageArray)
            {
                AlfaRefImageArray riArray = (AlfaRefImageArray)aVal;
                string strValue = "";
                for (int i = 0; i < riArray.Count; i++)
                {
                    if (strValue != "")
                        strValue += "\r\n";
                    strValue += riArray[i].Image;
                }
                return strValue;
            }
            if (aVal is AlfaStrArray)
            {
                return ((AlfaStrArray)aVal).ToString(); 
            }
            return aVal.ToString();
        }

		//________________________________________________________
		private object GetShowViewValue(AlfaModelSource aMS,AlfaInstance anInst, ProfilePropertyDef aPropDef, AlfaValue aVal)
		//________________________________________________________
		{
			// Turns a value into what CreateHtmlString(object) and GetStringFromObject consume: a
			// string, an AlfaStrArray, an AlfaWebLink or AlfaWebLinkArray, or an
			// AlfaRefImageArray; "" stands for no value.
			if ( aVal == null )
				return ""; 

            // Strings of a TranslatableMM property get their translation set first. A defined
            // translation wins over the raw text, and an undefined string gives "".
            if (aVal.Type == AlfaValueType.String)
            {
				AlfaProperty prop = anInst.Class.GetProperty(aPropDef.PropName);
                if (aVal.Defined() && (prop != null) && (prop.TranslatableMM))
                {
                    aVal.TranslatedDatum = Tr.TranslateMM(aVal.ToString());
                }
                if (aVal.TranslationDefined())
                {
                    return aVal.ToTranslatedString();
                }
                if (aVal.Defined())
                {
                    return aVal.ToString();
                }
                else
                {
                    return "";
                }
            }
            // Enum sets become a string array filled by SetFromText from the translated text if
            // present, otherwise from the raw text; CreateHtmlString later joins the items with
            // <br>.
            if (aVal.Type == AlfaValueType.EnumSet)
            {
                if (aVal.TranslationDefined())
                {
                    AlfaStrArray strArr = new AlfaStrArray(); 
                    strArr.SetFromText(aVal.ToTranslatedString()); 
                    return strArr; 
                }
                else if (aVal.Defined())
                {
                    AlfaStrArray strArr = new AlfaStrArray();
                    strArr.SetFromText(aVal.ToString());
                    return strArr;
                }
                else
                {
                    return ""; 
                }
            }
            // String arrays are placed into a new AlfaStrArray through Set; undefined arrays give
            // "".
            if (aVal.Type == AlfaValueType.StringArray)
            {
                if (aVal.Defined())
                {
                    AlfaStrArray strArr = new AlfaStrArray();
                    strArr.Set((AlfaStrArray)aVal.Datum);
					return strArr; 
                }
                else
                {
                    return "";
                }
            }

            // The remaining types need a defined value; anything undefined renders as "".
            if (!(aVal.Defined()))
                return "";

			// Reals use number format "N", which adds group separators, with the property's
			// precision or N2 by default. For example, 1234.5 gives "1,234.50" in a culture
			// grouping with commas, while GetPropertyValue's "F2" gives "1234.50" for the outline.
			if (aVal.Type == AlfaValueType.Real)
			{
				AlfaProperty prop = anInst.Class.GetProperty(aPropDef.PropName);
                string precision = "N2"; 
                if (prop != null)
				    precision = "N" + prop.Precision;
				return ((AlfaRealValue)aVal).Datum.ToString(precision); 
			}
			else if (aVal.Type == AlfaValueType.Url)
			{
				// A URL becomes a web link whose title falls back to the link when the name is
				// empty.
				AlfaUri uri = (AlfaUri)((AlfaUrlValue)aVal).Datum; 
				string aTitle = uri.Name; 
				if (aTitle == "")
				{
					aTitle = uri.Link;
				}
				return new AlfaWebLink(aTitle, uri.Link);
			}
			else if (aVal.Type == AlfaValueType.EnumString)
			{
                if (aVal.Defined())
                {
                    return aVal.ToString();
                }
                else
                {
                    return "";
                }
			}
			else if (aVal.Type == AlfaValueType.Reference || aVal.Type == AlfaValueType.ReferenceArray)
			{
				// A value with no references renders as "".
				AlfaRefArray refs = aVal.GetReferences(); 
				if (refs.Count > 0)
				{
					// A first reference of class ALFA_URI switches to NAME and LINK shown, sorted
					// by NAME, and the rows are returned as a web link array instead of formatted
					// images.
					AlfaClass cls = aMS.FindClassByName("ALFA_URI"); 
					bool bSpecialClass = false; 
					string showProps = aPropDef.ShowProps; 
					string sortProps = aPropDef.SortProps; 
					if ((cls != null) && (refs[0].ClassId == cls.Id))
					{
						showProps = "NAME,LINK"; 
						sortProps = "NAME"; 
						bSpecialClass = true; 
					}
					AlfaClass refCls = this.ms.FindClassById(refs[0].ClassId); 
					// When the definition lists no show properties, the target class's image
					// properties are used for both showing and sorting and written back onto
					// aPropDef, so later calls with this definition reuse them.
					if ((showProps == "") && (refCls != null))
					{
						showProps = this.ms.Solution.GetClassImageProperties(refCls.Name); 
						sortProps = showProps;
						aPropDef.ShowProps = showProps; 
						aPropDef.SortProps = sortProps; 
					}
					AlfaDataSet ds = null; 
					AlfaStrArray ShowFieldsTot = new AlfaStrArray(showProps, ','); 
					AlfaStrArray SortFieldsTot = new AlfaStrArray(sortProps, ','); 
                    if (refCls == null)
                    {
                        return "";
                    }
                    // Show and sort fields the target class lacks are removed independently,
                    // keeping the <ClassName> and <ClassCaption> pseudo-fields.
                    for (int j = ShowFieldsTot.Count - 1; j >= 0; j--)
                    {
                        if ((!ShowFieldsTot[j].Equals("<ClassName>")) && (!ShowFieldsTot[j].Equals("<ClassCaption>")) && (!refCls.HasProperty(ShowFieldsTot[j])))
                        {
                            ShowFieldsTot.RemoveAt(j); 
                        }
                    }
                    for (int j = SortFieldsTot.Count - 1; j >= 0; j--)
                    {
                        if ((!SortFieldsTot[j].Equals("<ClassName>")) && (!SortFieldsTot[j].Equals("<ClassCaption>")) && (!refCls.HasProperty(SortFieldsTot[j])))
                        {
                            SortFieldsTot.RemoveAt(j); 
                        }
                    }
					try
					{
						// If loading fails, the error is logged and the data set is reloaded with
						// only <ClassName>, so each target still shows its class name; a failure
						// of that retry reaches the caller.
						ds = aMS.GetDataSet(refs, ShowFieldsTot.ToCommaString(), SortFieldsTot.ToCommaString());
					}
					catch(Exception e)
					{
						LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e, false);
						ds = aMS.GetDataSet(refs, "<ClassName>", ""); 
					}
					if (AlfaDataSet.IsNullOrEmpty(ds))
						return "";
					if (bSpecialClass)
					{
						AlfaWebLinkArray linkArray = new AlfaWebLinkArray(ds.Count); 
						for (int ds_i = 0; ds_i < ds.Count; ds_i++)
						{
							string name = ds.GetString(ds_i, "NAME"); 
							string link = ds.GetString(ds_i, "LINK"); 
							AlfaWebLink webLink = new AlfaWebLink(name, link); 
							linkArray.Add(webLink); 
						}
						return linkArray;
					}
					else
					{
						// FormatDataSet reads aPropDef.ShowProps rather than the filtered list and
						// skips names absent from the columns, so removed fields simply do not
						// appear in the text.
						return FormatDataSet(ds, aPropDef);
					}
				}
				else
				{
					return ""; 
				}
			}
			// Any other defined value type falls back to its ToString.
			return aVal.ToString(); 
		}
	}; //ProfileView
} //PrideRen
