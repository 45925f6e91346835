/*
 * Loads per-class lifecycle definitions from a stored XML object definition and combines them with
 * TimeStatus records to read, create, edit and copy an object's dated phases. Init clears the
 * list, parses the XML into Elements through the two ReadXml overloads, and then recolours phases
 * from the current UI theme. Until Init succeeds, Elements is empty and GetClassLifeCycle returns
 * null, so every method that needs a class definition fails or returns empty. The query methods
 * read only TimeStatus rows that have both dates and a status. GetPhaseContainer merges the class
 * template with those rows for editing, and UpdateLifeCycle writes the edited container back.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Text;

using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore
{
    public class ObjectLifeCycleManager
    {
        /// <summary>
        /// Key passed to ViewManager.GetXmlObjectDef in Init; the root element that ReadXml looks
        /// for is a separate literal with the same text.
        /// </summary>
        public static string XMLOBJECT = "ObjectLifeCycleManager";
        public static string SHIFTAMOUNT = "Shift Dates by Specified Amount of Time";
        public static string SHIFTDATE = "Shift Start Date to Specified Date";
        /// <summary>
        /// Supplies the context, database, view and theme managers; Init replaces it, so all later
        /// queries use the source last passed there.
        /// </summary>
        private AlfaModelSource ms;
        private bool bInitialized = false;
        /// <summary>
        /// Parsed ObjectLifeCycle entries in XML order; GetClassLifeCycle returns the first whose
        /// ClassNames contains the class, so order decides which entry wins when a class is listed
        /// twice.
        /// </summary>
        private ArrayList elements = new ArrayList();
        /// <summary>
        /// Clear and Init do not empty it, so messages from repeated failed initializations
        /// accumulate.
        /// </summary>
        protected AlfaStrArray errorMessages = new AlfaStrArray();
        public ObjectLifeCycleManager(AlfaModelSource aMS)
        {
            ms = aMS;
        }

        /// <summary>
        /// Each static helper below forwards to the manager held by the context's model source
        /// rather than to a chosen instance, so callers need only a context.
        /// </summary>
        public static ObjectLifeCycle GetClassLifeCycle(IAlfaContext aCntx, String aClassName)
        {
            return aCntx.ModelSource.ObjectLifeCycleManager.GetClassLifeCycle(aClassName);
        }

        public static ObjectPhaseArray GetObjectLifeCycle(IAlfaContext aCntx, AlfaReference aSemRef)
        {
            return aCntx.ModelSource.ObjectLifeCycleManager.GetObjectLifeCycle(aSemRef);
        }

        public static Hashtable GetObjectsLifeCycleAsHash(IAlfaContext aCntx, AlfaRefArray aSemRefs)
        {
            return aCntx.ModelSource.ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(aSemRefs);
        }

        public static ObjectPhaseArray GetStatuses(IAlfaContext aCntx, AlfaRefArray refs)
        {
            return aCntx.ModelSource.ObjectLifeCycleManager.GetStatuses(refs);
        }

        public static AlfaRefArray CreateDefaultLifeCycle(IAlfaContext aCntx, AlfaReference aSemRef)
        {
            return aCntx.ModelSource.ObjectLifeCycleManager.CreateDefaultLifeCycle(aSemRef);
        }

        public static ObjectPhaseContainer GetPhaseContainer(IAlfaContext aCntx, AlfaReference aSemRef)
        {
            return aCntx.ModelSource.ObjectLifeCycleManager.GetPhaseContainer(aSemRef);
        }

        public static void UpdateLifeCycle(IAlfaContext aCntx, AlfaReference aSemRef, ObjectPhaseContainer aContainer)
        {
            aCntx.ModelSource.ObjectLifeCycleManager.UpdateLifeCycle(aSemRef, aContainer);
        }

        public static String GetObjectStatus(IAlfaContext aCntx, AlfaReference aSemRef, DateTime aDate, ref bool bWarning)
        {
            return aCntx.ModelSource.ObjectLifeCycleManager.GetObjectStatus(aSemRef, aDate, ref bWarning);
        }

        public static void CopyLifeCycle(IAlfaContext aCntx, AlfaReference fromRef, AlfaReference toRef)
        {
            aCntx.ModelSource.ObjectLifeCycleManager.CopyLifeCycle(fromRef, toRef);
        }

        public AlfaStrArray ErrorMessages
        {
            get { return errorMessages; }
        }

        // Indicates whether the object has finished his initialization
        public bool IsInitialized
        {
            get { return bInitialized; }
        }

        /// <summary>
        /// Returns the live list, so changes made through it affect every later lookup.
        /// </summary>
        public ArrayList Elements
        {
            get { return elements; }
        }

        /// <summary>
        /// Init calls this first, so a re-read never appends to definitions from an earlier read.
        /// </summary>
        public void Clear()
        {
            elements.Clear();
            bInitialized = false;
        }

        public void Init(AlfaModelSource aMs)
        {
            ms = aMs;
            Clear();
            try
            {
                AlfaXmlObject xobj = ms.ViewManager.GetXmlObjectDef(XMLOBJECT);
                // A missing definition returns with the list empty and IsInitialized false, and
                // records no error message.
                if (xobj == null) return;

                String xdef = xobj.XmlDef;
                // An empty definition string still counts as initialized, with no lifecycles.
                if (xdef != "")
                {
                    ReadXml(xdef);
                }
                // Set before theming, so if ApplyTheme throws, the catch resets it to false
                // although Elements already holds the parsed lifecycles.
                bInitialized = true;

                // Apply UI Theme
                ApplyTheme(xobj);
            }
            catch (Exception e)
            {
                // Failures in lookup, parsing or theming are turned into a message instead of
                // propagating; entries parsed before the failure stay in Elements.
                String s = "Object lifecycle manager: initialization error: ";
                s += e.Message;
                errorMessages.Add(s);
                bInitialized = false;
            }
        }

        private void ApplyTheme(AlfaXmlObject aXmlObj)
        {
            // The theme is resolved per current user, so phase colours depend on who was logged in
            // when Init ran.
            AlfaReference themeRef = ms.User.GetCurrentUIThemeReference(ms);
            foreach (ObjectLifeCycle lifeCycle in Elements)
            {
                foreach (ObjectPhase phase in lifeCycle.Phases)
                {
                    if (!String.IsNullOrWhiteSpace(phase.UIStyle))
                    {
                        // Abbreviated syntax: [TorlafenClassName]:[UI Style Key]
                        string[] refs = phase.UIStyle.Split(':');
                        // A UIStyle without exactly one colon, such as "Design" or "a:b:c", is
                        // left alone; "Component:Design" looks up style key "Design" for class
                        // "Component".
                        if (refs.Count() == 2)
                        {
                            // Check whether there is a special color set for the UI Style Key
                            // within the current UI Theme. Apply in case.
                            foreach (EffectiveUIStyleAttribute uiStyleAttr in
                              ms.ThemeManager.GetCurrentStyle(themeRef, refs[0], refs[1]))
                            {
                                // Only BackgroundColor entries change the phase, converted from an
                                // HTML colour string; if several are returned, the last one
                                // applied wins.
                                switch (uiStyleAttr.StyleType)
                                {
                                    case UIStyleType.Color:
                                        break;
                                    case UIStyleType.BackgroundColor:
                                        phase.Color = AlfaColorTranslator.FromHtml(uiStyleAttr.Value);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the string in a memory stream for XmlTextReader and scans for the root element; an
        /// end tag met at this level stops the scan.
        /// </summary>
        private void ReadXml(String aStr)
        {
            MemoryStream stream = null;
            StreamWriter sw = null;
            XmlTextReader reader = null;
            try
            {
                stream = new MemoryStream();
                sw = new StreamWriter(stream);
                sw.Write(aStr);
                sw.Flush();
                // Rewinds after writing; otherwise the reader would start at the end of the stream
                // and read nothing.
                stream.Position = 0;
                reader = new XmlTextReader(stream);
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "ObjectLifeCycleManager")
                            {
                                ReadXml(reader);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }

            }
            finally
            {
                if (stream != null) stream.Close();
                if (sw != null) sw.Close();
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Expects the reader positioned on the root element and reads its ObjectLifeCycle children
        /// until the root's end tag.
        /// </summary>
        private void ReadXml(XmlTextReader reader)
        {
            //--attributes
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
            }
            //--elements
            reader.MoveToElement();
            // A self-closing root such as <ObjectLifeCycleManager/> has no end tag, so returning
            // here keeps the loop from reading past it.
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "ObjectLifeCycle")
                        {
                            ObjectLifeCycle e = new ObjectLifeCycle();
                            // Relies on ObjectLifeCycle.ReadXml consuming its element through its
                            // end tag; an end tag left unread would reach the EndElement case
                            // below and end this loop early.
                            e.ReadXml(reader);
                            elements.Add(e);
                        }
                        // Elements with other names are passed over, but Read descends into them,
                        // so the end tag of any non-empty one ends this loop.
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Linear search with an exact-entry match in ClassNames. It returns the stored instance
        /// itself, so NameTr refreshed below and any change a caller makes persist in Elements.
        /// </summary>
        public ObjectLifeCycle GetClassLifeCycle(String aClassName)
        {
            for(int i=0;i<elements.Count;i++)
            {
                ObjectLifeCycle o = (ObjectLifeCycle) elements[i];
                if(o.ClassNames.IndexOf(aClassName) != -1)
                {
                    for (int ii = 0; ii < o.Phases.Count; ii++)
                    {
                        ObjectPhase p = o.Phases[ii];
                        p.NameTr = Tr.TranslateMM(p.Name);
                    }
                    return o;
                }
            }
            return null;
        }

        public ObjectPhaseArray GetObjectLifeCycle(AlfaReference aSemRef)
        {
            ObjectPhaseArray phases = new ObjectPhaseArray();
            // An empty reference gives an empty array without querying.
            if (aSemRef.IsEmpty) return phases;

            // Reads the object's stored TimeStatus rows ordered by start and then end date; rows
            // with a missing date or status are excluded by the where clause.
            AlfaSql sql = new AlfaSql("TimeStatus", "StartDate,EndDate,Status", "StartDate,EndDate");
            sql.Where = String.Format("(AND Owner = '{0}' StartDate IS NOT NULL EndDate IS NOT NULL Status IS NOT NULL)", aSemRef);
            AlfaDataSet ds = ms.Context.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                ObjectPhase p = new ObjectPhase();
                p.Reference = ds[i].Reference;
                p.Start = ds.GetDate(i, "StartDate");
                p.End = ds.GetDate(i, "EndDate");
                p.Name = ds.GetString(i, "Status", false);
                p.NameTr = Tr.TranslateMM(p.Name);
                phases.Add(p);
            }
            return phases;
        }

        public Hashtable GetObjectsLifeCycleAsHash(AlfaRefArray aSemRefs)
        {
            // This local table shadows the field of the same name; Elements is untouched here.
            Hashtable elements = new Hashtable();
            // Keys are owner references and values are ObjectPhaseArray; owners with no qualifying
            // rows get no key, so a lookup for them returns null.
            if (aSemRefs.Count == 0)
                return elements;

            AlfaDataSet ds = null;
            // With a limit of 1000, for example, 1000 owners use an IN list and 1001 go through
            // the temporary table, since the test is strictly greater.
            var maxRefs = ms.DB.MaxNumberElementsInInExpression;
            // Above the database's IN-list limit, the owners go into a temporary table and are
            // joined instead. This branch applies the same NOT NULL filters and ordering as the
            // small-list branch.
            if (aSemRefs != null && aSemRefs.Count > maxRefs)
            {
                // Retrieve unified status chunks
                var (tableName, queryBuilder) = ms.DB.GetTemporaryTableQuery(aSemRefs, false);
                queryBuilder.AppendLine(" SELECT OWNER, REFSTR, STARTDATE, ENDDATE, STATUS FROM "
                    + " TIMESTATUS WHERE OWNER IN (SELECT VALUE FROM " + tableName + ")"
                    + " AND STARTDATE IS NOT NULL AND ENDDATE IS NOT NULL AND STATUS IS NOT NULL"
                    + " ORDER BY OWNER, STARTDATE, ENDDATE;");
                string unifiedQuery = queryBuilder.ToString();
                ds = ms.GetDataSetSql(unifiedQuery);
            }
            else
            {
                // Sort by owner and dates. Note, if dates are equal then there is no particular sorting for their equals.
                string sqlRefs = AlfaSql.GetSQLStatement_IN("OWNER", aSemRefs);
                string query = string.Format("SELECT OWNER, REFSTR, STARTDATE, ENDDATE, STATUS FROM TIMESTATUS " +
                    "WHERE ({0} AND STARTDATE IS NOT NULL AND ENDDATE IS NOT NULL AND STATUS IS NOT NULL) " +
                    "ORDER BY OWNER, STARTDATE, ENDDATE", sqlRefs);
                ds = ms.GetDataSetSql(query);
            }

            for (int i = 0; i < ds.Count; i++)
            {
                ObjectPhase p = new ObjectPhase();
                AlfaReference owner= ds.GetReference(i, "OWNER");
                p.Reference = ds.GetReference(i, "REFSTR");
                p.Start = ds.GetDate(i, "STARTDATE");
                p.End = ds.GetDate(i, "ENDDATE");
                p.Name = ds.GetString(i, "STATUS");
                p.NameTr = Tr.TranslateMM(p.Name);

                // Rows are grouped per owner. Each owner's array keeps the dataset's row order,
                // which is date-sorted on both branches.
                ObjectPhaseArray phases = (ObjectPhaseArray)elements[owner];
                if (phases == null)
                {
                    phases = new ObjectPhaseArray();
                    elements[owner] = phases;
                }
                phases.Add(p);
            }
            return elements;
        }

        /// <summary>
        /// Looks TimeStatus rows up by their own reference rather than by owner, so the result is a
        /// flat array, not grouped per object.
        /// </summary>
        public ObjectPhaseArray GetStatuses(AlfaRefArray refs)
        {
            ObjectPhaseArray phases = new ObjectPhaseArray();
            if (refs.Count == 0) return phases;

            AlfaDataSet ds = null;

            // Splits refs into chunks the database accepts in an IN list, querying each chunk
            // separately.
            var chunks = ms.DB.GetSizeAwareSequenceChunksForInExpression(refs);
            foreach (var chunk in chunks)
            {
                AlfaRefArray tempRefArray = new AlfaRefArray(chunk);
                string sqlRefs = AlfaSql.GetSQLStatement_IN("REFSTR", tempRefArray);
                string query = string.Format("SELECT REFSTR, STARTDATE, ENDDATE, STATUS FROM TIMESTATUS " +
                    "WHERE ({0} AND STARTDATE IS NOT NULL AND ENDDATE IS NOT NULL AND STATUS IS NOT NULL) " +
                    "ORDER BY STARTDATE, ENDDATE", sqlRefs);
                AlfaDataSet tempAlfaDS = ms.GetDataSetSql(query);

                // The first chunk's dataset becomes the accumulator and later chunks are merged
                // into it; ORDER BY applies within each chunk's query.
                if (ds == null)
                {
                    ds = tempAlfaDS;
                }
                else
                {
                    ds.MergeDataSet(tempAlfaDS, true);
                }
            }

            for (int i = 0; i < ds.Count; i++)
            {
                ObjectPhase p = new ObjectPhase();
                p.Reference = ds.GetReference(i, "REFSTR");
                p.Start = ds.GetDate(i, "STARTDATE");
                p.End = ds.GetDate(i, "ENDDATE");
                p.Name = ds.GetString(i, "STATUS");
                p.NameTr = Tr.TranslateMM(p.Name);
                phases.Add(p);
            }
            return phases;
        }

        public AlfaRefArray CreateDefaultLifeCycle(AlfaReference aSemRef)
        {
            // Refuses to add defaults on top of stored phases; only rows with both dates and a
            // status count here.
            ObjectPhaseArray os = GetObjectLifeCycle(aSemRef);
            if (os.Count != 0)
                throw new AlfaCoreException(Tr.Translate("A lifecycle has already been defined for the object."));

            String clName = ms.Context.GetClassName(aSemRef);
            AlfaReference ownerRef = AlfaReference.Empty;
            // A catalog element is scheduled using the Component class definition.
            if (clName == "ComponentCatalogElement")
            {
	            ownerRef = ms.Context.GetRefValue(aSemRef,"Catalog");
	            clName = "Component";
            }

            DateTime dat1 = ms.Context.GetDateTimeValue(aSemRef, "StartDate");
            DateTime dat2 = ms.Context.GetDateTimeValue(aSemRef, "EndDate");
	        // DateTime.MinValue stands for an unset date, so either missing date aborts before any
	        // instance is created.
	        if(dat1 == DateTime.MinValue || dat2 == DateTime.MinValue) 
                throw new AlfaCoreException(Tr.Translate("You must define a start/end date for the object."));

	        TimeSpan ts = dat2.Subtract(dat1);
	        // Spans shorter than one whole day are rejected, which also keeps factor non-negative.
	        if(ts.TotalDays < 1) 
                throw new AlfaCoreException(Tr.Translate("The object's end date must be later than its start date."));

		    ObjectLifeCycle olc = GetClassLifeCycle(clName);
		    if(olc == null) 
                throw new AlfaCoreException(
                    string.Format(Tr.Translate("A default time schedule cannot be created for the class {0}."), clName)
                    + "\r\n" + Tr.Translate("Check Object Lifecycle Definition."));

		    // Sums default lengths with each unit counted as 30 days; for example, phases of 2, 3
		    // and 1 give len = 180.
		    int len = 0;
		    for(int i=0;i<olc.Phases.Count;i++)
		    {
			    ObjectPhase ph = olc.Phases[i];
			    len += ph.DefaultLength * 30;
            }

		    // Ratio of the object's real span to the summed default lengths, in days. If every
		    // phase has DefaultLength 0, len is 0 and factor is 0, so the last phase spans to dat2.
		    double factor = len == 0 ? 0.0 : ts.TotalDays*1.0/(len * 1.0);

		    AlfaRefArray refs = new AlfaRefArray();
            // All TimeStatus instances are created inside one transaction; the finally passes
            // false to EndTransaction when the loop throws and true when it completes, and refs is
            // returned only on completion.
            ms.Context.StartTransaction();
            bool bResult = false;
            try
            {
                DateTime dPrevious = dat1;
                for (int i = 0; i < olc.Phases.Count; i++)
                {
                    ObjectPhase ph = olc.Phases[i];
                    // Continuing the example, a 360-day span gives factor 2, so the phases get
                    // floor(2*2*30)=120, 180 and 60 days; the floor can drop fractional days,
                    // which the last-phase rule below recovers.
                    int days = (int)Math.Floor(ph.DefaultLength * factor * 30);

                    AlfaInstance ai = ms.Context.CreateInstance("TimeStatus");
                    // Phases are chained: each starts where the previous one ended, so there are
                    // no gaps between them.
                    refs.Add(ai.Reference);
                    ai.PutValue("Status", ph.Name);
                    ai.PutValue("StartDate", dPrevious);
                    DateTime d = dPrevious.AddDays(days);
                    // Only extends the last phase to dat2 when it falls short; a last phase ending
                    // at or after dat2 is left as computed.
                    if ((i == olc.Phases.Count - 1) && d < dat2)
                        d = dat2;
                    ai.PutValue("EndDate", d);
                    ai.PutValue("Owner", aSemRef);
                    dPrevious = d;
                }
                bResult = true;
            }
            finally
            {
                ms.Context.EndTransaction(bResult);
            }
		    return refs;
	    }

        /// <summary>
        /// Builds an editable view with one phase per class-template phase, filled from stored rows
        /// with the same name, plus an Active Period phase for the object's own dates; returns null
        /// if the instance or its class definition is missing.
        /// </summary>
        public ObjectPhaseContainer GetPhaseContainer(AlfaReference aSemRef)
        {
            AlfaInstance o = ms.Context.GetInstance(aSemRef);
            if (o == null) return null;

            ObjectLifeCycle olc = GetClassLifeCycle(o.Class.Name);
            if (olc == null) return null;

            ObjectPhaseContainer container = new ObjectPhaseContainer();
            container.KeepPhaseDuration = true;
            
            // The caption is the translated class caption plus the Name value, with " v." and
            // Version appended only when the class has that property and it is non-empty.
            string caption = Tr.TranslateMM(o.Class.Caption) + " " + ms.Context.GetStrValue(o, "Name");
            if (o.Class.HasProperty("Version"))
            {
                string s = ms.Context.GetStrValue(o, "Version");
                if (s != "")
                {
                    caption = caption + " v." + s;
                }
            }
		    container.Caption = caption;

		    DateTime dMin = DateTime.MinValue, dMax=DateTime.MinValue;
		    DateTime aStart = ms.Context.GetDateTimeValue(o, "StartDate");
		    DateTime aEnd = ms.Context.GetDateTimeValue(o, "EndDate");

		    container.ActivePhase = new ObjectPhase();
		    container.ActivePhase.Name = Tr.Translate("Active Period");
		    container.ActivePhase.NameTr = Tr.Translate("Active Period");
		    Color acolor = Color.Red;
            var classSettings = ms.Context.GetClassSettings(aSemRef);
		    // Falls back to red when the class has no settings.
		    if (classSettings != null) acolor = classSettings.BackColor;
		    container.ActivePhase.Color = acolor;

		    // Missing or inverted object dates fall back to one year starting today, so the active
		    // phase always has Start before End.
		    if(aStart == DateTime.MinValue || aEnd == DateTime.MinValue || aStart >= aEnd)
		    {
			    container.ActivePhase.Start = DateTime.Today;
			    container.ActivePhase.End = DateTime.Today.AddYears(1);
		    }
		    else
		    {
			    container.ActivePhase.Start = aStart;
			    container.ActivePhase.End = aEnd;
		    }
	    
		    dMin = container.ActivePhase.Start;
		    dMax = container.ActivePhase.End;

		    ObjectPhaseArray sos = GetObjectLifeCycle(aSemRef);
		    for(int i=0;i<olc.Phases.Count;i++)
		    {
			    // Each template phase gets a new ObjectPhase that starts inactive; it stays
			    // inactive unless a stored row matches it below.
			    ObjectPhase newP = new ObjectPhase(olc.Phases[i]);
			    newP.IsActive = false;
			    container.Phases.Add(newP);
			    if(sos.Count != 0)
			    {
				    for(int ii=0;ii<sos.Count;ii++)
				    {
					    ObjectPhase p = sos[ii];
					    // Matching is on the untranslated Name; the first stored row with both
					    // dates set marks the phase active and widens dMin and dMax to include it.
					    if(p.Name.Equals(newP.Name))
					    {
						    newP.Start = p.Start;
						    newP.End = p.End;
						    newP.Reference = p.Reference;
						    if(!(newP.Start == DateTime.MinValue || newP.End == DateTime.MinValue))
						    {
							    newP.IsActive = true;
							    if(newP.Start < dMin) dMin = newP.Start;
							    if(newP.End>dMax)
							    {
								    dMax = newP.End;
							    }
							    break;
						    }
					    }
				    }
			    }
		    }

		    // For example, dMin in 2020 and dMax in 2030 give midYear 2025 and a viewport from
		    // 2020 to 2032.
		    int midYear = dMin.Year + (dMax.Year-dMin.Year)/2;
		    container.SetViewPort(midYear - 5, midYear + 7);
		    return container;
	    }

        /// <summary>
        /// Writes back a container from GetPhaseContainer: inactive phases lose their stored row,
        /// active ones create or update a TimeStatus row, and the active period becomes the
        /// object's own start and end dates.
        /// </summary>
        public void UpdateLifeCycle(AlfaReference aSemRef, ObjectPhaseContainer aContainer)
	    {
		    String clName = ms.Context.GetClassName(aSemRef);
		    for(int i=0;i<aContainer.Phases.Count;i++)
		    {
			    ObjectPhase p = aContainer.Phases[i];
                AlfaReference refP = p.Reference;
			    if(!p.IsActive)
			    {
				    if(!refP.IsEmpty)
				    {
					    ms.Context.DeleteInstance(refP);
                        // Clearing the reference means that reactivating and saving the phase
                        // later creates a new row instead of touching the deleted one.
                        p.Reference = AlfaReference.Empty;
				    }
			    }
			    else
			    {
				    AlfaInstance soa = null;
				    // Phases never stored get a new row, and its reference goes back into the
				    // container, so saving the same container again updates that row instead of
				    // adding another.
				    if(refP.IsEmpty)
				    {
					    soa = ms.Context.CreateInstance("TimeStatus");
					    p.Reference = soa.Reference;
				    }
				    else soa = ms.Context.GetInstanceForUpdate(refP);
				    // If the stored row cannot be fetched for update, that phase is skipped
				    // without any error.
				    if(soa != null)
				    {
					    soa.PutValue("Owner",aSemRef);
					    ms.Context.PutValue(soa, "Status", p.Name);
					    ms.Context.PutValue(soa, "StartDate",p.Start);
					    ms.Context.PutValue(soa, "EndDate",p.End);
				    }
			    }
		    }
		    if(aContainer.ActivePhase != null)
		    {
                AlfaInstance aobj = ms.Context.GetInstanceForUpdate(aSemRef);
			    if(aobj != null)
			    {
				    ms.Context.PutValue(aobj, "StartDate", aContainer.ActivePhase.Start);
				    ms.Context.PutValue(aobj, "EndDate", aContainer.ActivePhase.End);
			    }
		    }
	    }

        /// <summary>
        /// Returns the name of the phase covering aDate, inclusive at both ends, checking phases in
        /// class-template order, so the earlier template phase wins when stored periods overlap.
        /// </summary>
        public String GetObjectStatus(AlfaReference aSemRef, DateTime aDate, ref bool bWarning)
	    {
		    // Reset first so that every empty-string return reports no warning.
		    bWarning = false;
		    ObjectPhaseArray os = this.GetObjectLifeCycle(aSemRef);
		    // Returns an empty string when there are no stored phases, no class definition, or no
		    // phase covering the date.
		    if(os.Count == 0) return "";
		    
            String clName = ms.Context.GetClassName(aSemRef);
		    ObjectLifeCycle olc = GetClassLifeCycle(clName);
		    if(olc == null) return "";
		
		    for(int i=0;i<olc.Phases.Count;i++)
		    {
			    ObjectPhase p = olc.Phases[i];
			    for(int ii=0;ii<os.Count;ii++)
			    {
				    ObjectPhase so = os[ii];
				    if(so.Name.Equals(p.Name))
				    {
					    DateTime dStart = so.Start;
					    DateTime dEnd = so.End;
					    if(dStart <= aDate && dEnd >= aDate)
					    {
						    String rv = so.Name;
						    TimeSpan ts = dEnd.Subtract(aDate);
						    // Warns when the time left to the phase end is within the phase's
						    // WarningTime in days; with WarningTime 14 and 10 days left, the date
						    // range is appended and bWarning becomes true.
						    if(ts.TotalDays <= p.WarningTime)
						    {
							    rv = rv + " (" + dStart.ToShortDateString() + " - " + dEnd.ToShortDateString() + ")";
							    bWarning = true;
						    }
						    return rv;
					    }
				    }
			    }
		    }
		    return "";
	    }

        /// <summary>
        /// Duplicates the source object's stored phases as new TimeStatus rows owned by toRef,
        /// keeping dates and status; rows toRef already has are kept, so copying onto an object
        /// with phases adds to them.
        /// </summary>
        public void CopyLifeCycle(AlfaReference fromRef, AlfaReference toRef)
	    {
		    ObjectPhaseArray pfrom = this.GetObjectLifeCycle(fromRef);
		    // Nothing is created when the source has no rows with both dates and a status.
		    if(pfrom.Count == 0) return;
            ms.FindClassById(toRef.ClassId);
		    for(int i=0;i<pfrom.Count;i++)
		    {
			    ObjectPhase p = pfrom[i];
			    AlfaInstance soa = ms.Context.CreateInstance("TimeStatus");
			    soa.PutValue("Owner", toRef);
                soa.PutValue("StartDate", p.Start);
                soa.PutValue("EndDate", p.End);
                soa.PutValue("Status", p.Name);
		    }
	    }
    }
}
