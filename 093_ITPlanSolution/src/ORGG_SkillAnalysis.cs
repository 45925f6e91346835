/*
 * Builds a monthly Gantt chart that sets the skill capacity offered by a group of organizations
 * against the skill requests of projects. OnGetData reads the view context into fields, loads the
 * overlapping offers and clamps them to the chart window. It draws one row per organization with a
 * sub-row per offered skill and sums each offer into a per-month capacity vector keyed
 * "organization_skill". It then loads the project skill requests, groups them per project into
 * SkillRequest trees and subtracts every request from those vectors. Only after all requests are
 * subtracted does it draw monthly chunks, green where the month's remaining capacity is not
 * negative and dark red otherwise.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;

using QuanoLix;
using AlfaCore;
using PrideRen;
using QuanoLix.Cryptography;

namespace ITPlanSolution
{
    /// <summary>
    /// Presentation handler for the skill analysis Gantt view. The fields below are filled from the
    /// view context by ReadGanttContext and by OnGetData, then read by the row builders during the
    /// same call.
    /// </summary>
    [AlfaClass( "PresentationObjectHandler" )]
	public class ORGG_SkillAnalysis: ObjectsTimeSchedule
	{
		/// <summary>
		/// Organizations of the base object sorted by name. It is kept between calls so that
		/// OnGetSelector can offer it; an OnGetData that finds no organizations leaves the previous
		/// value in place.
		/// </summary>
		private AlfaCore.AlfaDataSet dsOrga;

		/// <summary>
		/// Chart window. OnGetData widens it to whole months, and every capacity vector has one
		/// slot per month inside it.
		/// </summary>
		private DateTime  startDate = DateTime.MinValue;
		private DateTime  endDate   = DateTime.MinValue;
        private string    step      = "Monthly";
		private string	  organizationFilter = ""; 
		private AlfaRefArray skillRefs = new AlfaRefArray();
		/// <summary>
		/// Whether requests booked on organizations outside the group are shown. When false,
		/// CreateProjectRows restricts requests to orgaRefs.
		/// </summary>
		private bool bIncludeRequestsForOther = true;

		private AlfaRefArray orgaRefs    = new AlfaRefArray();
		private AlfaStrArray projectStatuses = new AlfaStrArray();
		private AlfaStrArray projectStereotypes = new AlfaStrArray();

        public ORGG_SkillAnalysis()
        {
        }
        //**********************************************************************
        // Handler Methods
        //**********************************************************************

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData( AlfaPresentationGanttDiagram anObject )
		{
			try{
                // Cleared first so that an early return or an exception leaves no stale chart
                // behind.
                anObject.GanttDiagram = null;
				SetButtons( anObject );
				ReadGanttContext( anObject );
                SetGanttButtonState( anObject );

				orgaRefs = Cntx.GetRefArrayValue( anObject.BaseReference, "Organizations" );

				// Without organizations there is nothing to chart, and dsOrga keeps whatever it
				// held before.
				if( orgaRefs.Count == 0 ) return;

                dsOrga = Cntx.GetDataSet( orgaRefs, "Name", "Name" ); 

				// The window is checked only after dsOrga is loaded, so the selector still works
				// when the dates are missing or reversed.
				if( startDate == DateTime.MinValue || endDate == DateTime.MinValue || endDate <= startDate )
				{
					anObject.CaptionBarString = SolTr.Translate( "Start and end dates must be defined" );
					anObject.CaptionBarType   = CaptionBarType.Error;
					return;
				}

				// Snaps the window to full months. For example, a window from the 15th of one
				// month to the 10th of two months later becomes the 1st of the first month through
				// the last day of the third, which gives three capacity slots.
				startDate = new DateTime( startDate.Year, startDate.Month, 1 );
				endDate   = new DateTime( endDate.Year, endDate.Month, DateTime.DaysInMonth(endDate.Year, endDate.Month) );
                
                AlfaSql sql = new AlfaSql( "SkillOffer", "Skill.Name,SkillOffer.Count,SkillOffer.StartDate,SkillOffer.EndDate,SkillOffer.Organization,SkillOffer.Skill", "Skill.Name" );
                sql.Join  = "INNERJOIN Skill ON SkillOffer.Skill = Skill.RefStr";
				// Prefix AND group: an offer is kept when its organization is one of the group's
				// and it overlaps the window, starting before its end and ending after its start.
				// The closing parenthesis is appended only after the optional skill filter.
				sql.Where = "(AND SkillOffer.Organization CONTAINSOR '" + orgaRefs.ToCommaString() + "' " +
                                 "SkillOffer.StartDate < " + AlfaSql.GetDateSql( endDate, Cntx.ModelSource.DatabaseDriver ) + " " +
                                 "SkillOffer.EndDate > " + AlfaSql.GetDateSql( startDate, Cntx.ModelSource.DatabaseDriver );

				if( skillRefs.Count > 0 )
				{
					sql.Where += " Skill.REFSTR CONTAINSOR '" + skillRefs.ToCommaString() + "' ";
				}

				sql.Where += ")";

                AlfaDataSet dsso = Cntx.GetDataSet( sql );

				// Clamps offer dates to the window so that month indexes computed from them stay
				// inside the capacity vectors.
				SetDataSetStartEnd( dsso, "SkillOffer.StartDate", "SkillOffer.EndDate" );

                // All skills sorted by name. Their order fixes the order of the skill sub-rows
                // under each organization.
                sql = new AlfaSql( "Skill", "Name", "Name" );
                AlfaDataSet dsSkill = Cntx.GetDataSet( sql );

                string chartName = SolTr.Translate( "Organization Skill Offer" );
                anObject.GanttDiagram = null;
                SolutionCommonUtil.CreateDefaultGanttDiagram( Cntx, anObject, chartName, step, AlfaGanttStyle.DetailedGantt );
				
                // Must run before CreateProjectRows, because it returns the filled capacity
                // vectors that the request rows subtract from.
                Hashtable capHash = CreateSkillOfferRows( anObject, dsOrga, dsSkill, dsso );

                CreateProjectRows( anObject, dsOrga, dsSkill, dsso, capHash );

				anObject.GanttDiagram.Begin = startDate;
				anObject.GanttDiagram.End   = endDate;

				if( bShowEnterpriseMilestones )
				{
					CreateEnterpriseMilestones( anObject );
				}

				// The legend colors match the ones used in the code: blue for offer items, green
				// and dark red for request chunks.
				AlfaPOLegend legend = anObject.CreateLegend();
                AlfaPOLegendGroup grp = legend.CreateGroup( SolTr.Translate( "Skill Request" ) );

				grp.CreateRectangle( SolTr.Translate( "The skill offer defined for the respective organization" ), Color.Blue );

				grp.CreateRectangle( SolTr.Translate( "The skill requests can be satisfied by the available skill offers" ), Color.Green );
				grp.CreateRectangle( SolTr.Translate( "The skill requests cannot be satisfied by the available skill offers" ), Color.DarkRed );

				if( bShowEnterpriseMilestones )
				{
					CreateMilestoneLegendGroup( legend );
				}
				
			}
			catch( Exception anException ) 
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
	
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				// Only the ShiftItem action is prepared here; the single edited reference is
				// wrapped in an array for ProjectManager.
				if( anInfo.Name == "ShiftItem" )
				{
					ProjectManager.PrepareShiftOperation( Cntx, new AlfaRefArray(anInfo.Reference), anInfo );
				}

			}
			catch( Exception anException ) 
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}

		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			// The base action runs outside the try, so its exceptions are not written to the error
			// state here.
			base.OnExecuteAction( anObject, anInfo );

			try
			{
				if( anInfo.Name == "IncludeRequestsForOther" )
				{
					// Toggles the context flag by reading its stored value and writing the
					// negation. The field keeps the value from before the toggle until
					// ReadGanttContext reads it again on the next data load.
					bIncludeRequestsForOther = Cntx.GetBoolValue( anObject.ContextReference, "IncludeRequestsForOther" );
					Cntx.PutValue( anObject.ContextReference, "IncludeRequestsForOther", ! bIncludeRequestsForOther );
                    anObject.View.UpdateContextInstance();
				}
	
			}
			catch( Exception anException ) 
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance( AlfaPresentationGanttDiagram anObject, AlfaActionInfo anInfo )
		{
			try
			{
				AlfaRefArray refs = anObject.GetSelection();
				// Looks up the class id of SkillRequest by name. If that id is not positive,
				// nothing is linked.
				int classPro    = Cntx.GetClassId("SkillRequest");

				if( classPro > 0 )
				{
					refs.RemoveIfClass( classPro, false );

					foreach( AlfaReference aRef in refs )
					{
						// Each remaining selected object gets its Organization relation set to the
						// target reference of the action.
						Cntx.AddRelation( aRef, "Organization", anInfo.Reference );
					}
				}

			}
			catch( Exception anException ) 
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}

		}

		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public void OnGetSelector( AlfaPresentationGanttDiagram anObject, AlfaActionInfo anInfo )
		{
			try{
				// dsOrga stays null until an OnGetData call has found organizations, and in that
				// case no selector data is set.
				if( dsOrga != null ) 
				{
					dsOrga.Caption = SolTr.Translate("Organizations in Group");
					anInfo.SelectorInfo.DataSet      = dsOrga;
					anInfo.SelectorInfo.Caption      = "Select Organization";
					anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
				}
			}
			catch( Exception anException ) 
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

        protected override void ReadGanttContext( AlfaPresentationObject anObject )
        {
            base.ReadGanttContext( anObject );

			// Keeps the field in step with the context, so the button check state set next matches
			// it.
			bIncludeRequestsForOther = Cntx.GetBoolValue( anObject.ContextReference, "IncludeRequestsForOther" );

            // Forced to monthly because the capacity vectors and request chunks are counted in
            // months.
            step = "Monthly";

            startDate = Cntx.GetDateTimeValue( anObject.ContextReference, "StartDate" );
            endDate   = Cntx.GetDateTimeValue( anObject.ContextReference, "EndDate" );
            skillRefs = Cntx.GetRefArrayValue( anObject.ContextReference, "Skills" );
            organizationFilter = Cntx.GetStrValue( anObject.ContextReference, "OrganizationFilter" );

            // A blank filter stays as it is and adds no condition. A non-blank one is widened with
            // automatic wildcards and later used in a LIKE on the organization name.
            if( ! string.IsNullOrWhiteSpace( organizationFilter ) )
            {
                organizationFilter = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard( organizationFilter );
            }

            string raw = Cntx.GetStrValue( anObject.ContextReference, "ProjectStatuses" );
            // The status and stereotype lists are parsed from stored text. An empty list adds no
            // project filter.
            projectStatuses = AlfaStrArray.FromText(raw);

            raw = Cntx.GetStrValue( anObject.ContextReference, "ProjectStereotypes" );
            projectStereotypes = AlfaStrArray.FromText(raw);
        }

        protected override void SetGanttButtonState( AlfaPresentationObject anObject )
        {
            base.SetGanttButtonState( anObject );

            anObject.SetButtonCheckState( "IncludeRequestsForOther", bIncludeRequestsForOther );
        }


        /// <summary>
        /// Clamps each row's start and end into [startDate, endDate] in place. Rows lying wholly
        /// outside the window are not removed, but both queries already exclude them.
        /// </summary>
        private void SetDataSetStartEnd( AlfaDataSet ds, string aStartProp, string anEndProp )
		{
			for( int i=ds.Count-1; i>=0; i-- )
			{
				if( ds.GetDate( i, aStartProp ) < startDate )
				{
					ds.PutValue( i, aStartProp, startDate );
				}
				if( ds.GetDate( i, anEndProp ) > endDate )
				{
					ds.PutValue( i, anEndProp, endDate );
				}
			}
		}

        /// <summary>
        /// Returns one zero per month. For a window from the 1st of January to the 31st of March it
        /// adds slots for Jan 1, Feb 1 and Mar 1 and stops at Apr 1, giving three slots.
        /// </summary>
        private AlfaRealArray CreateCapacityVector( DateTime aStart, DateTime anEnd )
        {
            AlfaRealArray arr = new AlfaRealArray();

            while( aStart <= anEnd )
            {
                arr.Add( 0 );
                aStart = aStart.AddMonths( 1 );
            }
            return arr;
        }

        /// <summary>
        /// Adds aCount to each month slot whose first day lies inside [aStart2, anEnd2], with slot
        /// i counted from aStart1. For an offer from Feb 15 to Mar 10 in a window starting Jan 1,
        /// Feb 1 is before the offer starts, so only the March slot gets the count. A clamped offer
        /// that starts at the window start covers its first slot.
        /// </summary>
        private void AddCapacity( AlfaRealArray vector, DateTime aStart1, DateTime anEnd1, DateTime aStart2, DateTime anEnd2, double aCount )
        {
            int i = 0;

            while( aStart1 <= anEnd1 )
            {
                if( aStart1 >= aStart2 && aStart1 <= anEnd2 )
                {
                    vector[i] += aCount;
                }
                aStart1 = aStart1.AddMonths( 1 );
                i++;
            }
        }


        private Hashtable CreateSkillOfferRows( AlfaPresentationGanttDiagram anObject, AlfaDataSet dsOrga, AlfaDataSet dsSkill, AlfaDataSet dsSkillOffer )
        {
            // First pass groups offer row indexes by "organization_skill" key, so several offers
            // for the same pair share one sub-row and one capacity vector.
            Hashtable offerHash = new Hashtable();

            for( int i=0; i<dsSkillOffer.Count; i++ )
            {
                string key = dsSkillOffer.GetReference( i, "SkillOffer.Organization" ) + "_" +
                             dsSkillOffer.GetReference( i, "SkillOffer.Skill" );
                AlfaIntArray offers = (AlfaIntArray)offerHash[key];

                if( offers == null )
                {
                    offers = new AlfaIntArray();
                    offerHash.Add( key, offers );
                }
                offers.Add( i );
            }

            Hashtable capHash = new Hashtable();

            // One chart row per organization in name order. Skills without any offer for that
            // organization get no sub-row and no capacity entry.
            for( int i=0; i<dsOrga.Count; i++ )
            {
                AlfaRefImage img = dsOrga.GetRefImage( i, "Name", "" );

                AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow( img );

                objectColors.SetGanttRowStyle( row, img.Reference );
                
                for( int j=0; j<dsSkill.Count; j++ )
                {
                    AlfaReference sRef = dsSkill[j].Reference;
                    string key = dsOrga[i].Reference + "_" + sRef;

                    AlfaIntArray  offers = (AlfaIntArray )offerHash[key];

                    if( offers != null )
                    {
                        AlfaGanttDiagramRow sRow = row.CreateRow( dsSkill.GetRefImage( j, "Name", "" ) );

						sRow.Color = Color.White;
                        objectColors.SetGanttRowStyle( sRow, sRow.RefImage.Reference );
                    
                        // The capacity vector is created only for pairs that have offers. Request
                        // keys without an entry later count as having no capacity.
                        AlfaRealArray cap = CreateCapacityVector( startDate, endDate );

                        capHash.Add( key, cap );

                        for( int o=0; o<offers.Count; o++ )
                        {
                            int    ndx   = offers[o];
                            DateTime begin = dsSkillOffer.GetDate( ndx, "SkillOffer.StartDate" );
                            DateTime end   = dsSkillOffer.GetDate( ndx, "SkillOffer.EndDate" );
                            int     count = dsSkillOffer.GetInt( ndx, "SkillOffer.Count" );

                            img  = dsSkillOffer.GetRefImage( ndx, "Skill.Name", "" );

                            AlfaGanttItem item = new AlfaGanttItem( Cntx.ModelSource.GuiScheme, img, begin, end );
                            
                            item.BackColor = Color.Blue;
                            item.TextColor = Color.White;
                            // The caption shows the offered count; the bar spans the clamped offer
                            // dates.
                            item.Caption   = count.ToString();

                            sRow.Items.Add( item );

                            // Sums this offer into the pair's monthly capacity. Overlapping offers
                            // for the same pair add up per month.
                            AddCapacity( cap, startDate, endDate, begin, end, count );
                        }
                    }
                }
            }

            return capHash;
        }

        private void CreateProjectRows( AlfaPresentationGanttDiagram anObject, AlfaDataSet dsOrga, AlfaDataSet dsSkill, AlfaDataSet dsSkillOffer, Hashtable aCapHash )
        {
            AlfaSql sql = new AlfaSql( "SkillRequest", "SkillRequest.Name,SkillRequest.Count,SkillRequest.Type,SkillRequest.StartDate,SkillRequest.EndDate,Project.RefStr,Project.Name,Project.Number,Skill.RefStr,Skill.Name,OrgaUnit.RefStr,OrgaUnit.Name", "Project.Name,OrgaUnit.Name,Skill.Name" );
                sql.Join  = "INNERJOIN Skill ON SkillRequest.Skill = Skill.RefStr\r\nINNERJOIN Project ON SkillRequest.Project = Project.RefStr\r\nINNERJOIN OrgaUnit ON SkillRequest.Organization = OrgaUnit.RefStr";
                // Requests are kept when they overlap the window and belong to a project whose
                // Type is 'Project'. The optional filters below are appended inside the same AND
                // group before it is closed.
                sql.Where = "(AND SkillRequest.StartDate < " + AlfaSql.GetDateSql( endDate, Cntx.ModelSource.DatabaseDriver ) + "  " +
                                 "Project.Type = 'Project'  " +
                                 "SkillRequest.EndDate > " + AlfaSql.GetDateSql( startDate, Cntx.ModelSource.DatabaseDriver );

            
			if( skillRefs.Count > 0 )
			{
                sql.Where += " Skill.REFSTR CONTAINSOR '" + skillRefs.ToCommaString() + "' ";
			}
			if( !bIncludeRequestsForOther )
			{
                // Without requests for other organizations, only requests booked on the group's
                // organizations remain.
                sql.Where += " OrgaUnit.REFSTR CONTAINSOR '" + orgaRefs.ToCommaString() + "' ";
			}
            if( ! string.IsNullOrEmpty( organizationFilter ) )
            {
                sql.Where += " OrgaUnit.Name like '" + AlfaSql.GetSqlString( organizationFilter ) + "'";
            }
			if( projectStereotypes.Count > 0 )
			{
				sql.Where += "\tProject.Stereotype ContainsOR '" + AlfaSql.GetSqlString( projectStereotypes.ToCommaString() ) + "'"; 
			}

			if( projectStatuses.Count > 0 )
			{
				sql.Where += "\tProject.Status ContainsOR '" + AlfaSql.GetSqlString( projectStatuses.ToCommaString() ) + "'"; 
			}

			sql.Where += ")";

			AlfaDataSet dsSkillRequest = Cntx.GetDataSet( sql );  

			// Clamps request dates to the window, which keeps the month indexes in UseCapacity and
			// CreateRequestChunks within the capacity vectors.
			SetDataSetStartEnd( dsSkillRequest, "SkillRequest.StartDate", "SkillRequest.EndDate" );

            // Maps a project reference to its SkillRequest root. refs keeps the projects in
            // first-seen order, which follows the query's project-name sort.
            Hashtable rowHash = new Hashtable();

            AlfaRefImageArray refs = new AlfaRefImageArray();

			for( int i=0; i<dsSkillRequest.Count; i++ )
			{
				AlfaReference prjRef = dsSkillRequest.GetReference( i, "Project.RefStr" );
				string prjName = dsSkillRequest.GetCombinedString( i, "Project.Name,Project.Number", " ", true );
				AlfaRefImage prjImg = new AlfaRefImage( prjRef, prjName );
				// The sub-row label joins the skill name and the request name, followed by the
				// organization name in parentheses.
				string srName = dsSkillRequest.GetCombinedString( i, "Skill.Name,SkillRequest.Name", " ", true ) + " (" + 
                                dsSkillRequest.GetString(i, "OrgaUnit.Name") + ")";

				AlfaRefImage srImg = new AlfaRefImage( dsSkillRequest[i].Reference, srName );

				AlfaReference orgaRef = dsSkillRequest.GetReference( i, "OrgaUnit.RefStr" );
                AlfaReference skillRef = dsSkillRequest.GetReference( i, "Skill.RefStr" );

                DateTime start   = dsSkillRequest.GetDate( i, "SkillRequest.StartDate" );
                DateTime end     = dsSkillRequest.GetDate( i, "SkillRequest.EndDate"  );
				double count     = dsSkillRequest.GetReal( i, "SkillRequest.Count" );
				string type      = dsSkillRequest.GetString( i, "SkillRequest.Type" );

                // Requests of the same project share one root node; each request becomes a child,
                // and AddSkillRequestItem drops those that start on or after their end.
                SkillRequest prj = (SkillRequest)rowHash[prjRef];

                if( prj == null )
                {
                    prj = new SkillRequest( prjImg );
                    rowHash.Add( prjRef, prj );
                    refs.Add( prjImg );
                }

                prj.AddSkillRequestItem( srImg, skillRef, orgaRef, start, end, count, type );
			}

            // for each project
            for( int i=0; i<refs.Count; i++ )
            {
                ((SkillRequest)rowHash[refs[i].Reference]).UseCapacity( aCapHash, startDate, endDate );
            }

            // Drawing starts only after every project has consumed capacity, so a chunk's color
            // reflects the combined demand of all listed projects in that month, not just the
            // earlier ones.
            for( int i=0; i<refs.Count; i++ )
            {
                SkillRequest prj = (SkillRequest)rowHash[refs[i].Reference];

                AlfaGanttDiagramRow prjRow = anObject.GanttDiagram.CreateRow( prj.RefImage );
                objectColors.SetGanttRowStyle( prjRow, prj.RefImage.Reference );

                for( int c=0; c<prj.Children.Count; c++ )
                {
                    SkillRequest child = (SkillRequest)prj.Children[c];
                    AlfaRefImage img = new AlfaRefImage( child.RefImage );
                    AlfaGanttDiagramRow srRow = prjRow.CreateRow( img );
                    objectColors.SetGanttRowStyle( srRow, img.Reference );

                    CreateRequestChunks( srRow, child, startDate, endDate, aCapHash ); 
                }
            }
		}

        /// <summary>
        /// Draws one item per month of the request, indexing capacity with i counted from the chart
        /// start and the man-day vector with j counted from the request's first month. When no
        /// vector exists for the pair, every chunk is dark red.
        /// </summary>
        private void CreateRequestChunks( AlfaGanttDiagramRow aRow, SkillRequest req, DateTime aStart, DateTime anEnd, Hashtable aCapHash )
        {
            string key = req.OrgaUnit + "_" + req.Skill;

            AlfaRealArray cap = (AlfaRealArray)aCapHash[key];

            // Widens the request to whole months, so a request covering part of a month still gets
            // that month's chunk.
            DateTime mpStart = new DateTime( req.Start.Year, req.Start.Month, 1 );
            DateTime mpEnd   = new DateTime( req.End.Year, req.End.Month, DateTime.DaysInMonth(req.End.Year, req.End.Month) );

            int i = 0;
            int j = 0;

            while( aStart <= mpEnd )
            {
                if( aStart >= mpStart && aStart <= mpEnd )
                {
                    AlfaGanttItem item = new AlfaGanttItem( Cntx.ModelSource.GuiScheme, aStart, aStart.AddMonths( 1 ) );

                    // Green means the month's capacity stayed at zero or above after all requests
                    // were subtracted; a shortfall gives dark red.
                    if( cap != null && cap[i] >= 0 )
                    {
                        item.Color = Color.Green;
                    }
                    else
                    {
                        item.Color = Color.DarkRed;
                    }

                    item.TextColor = Color.White;

					aRow.Items.Add( item );

                    // Man-day requests show that month's share of the total with one decimal;
                    // count requests show the same count in every month.
                    if( req.Type == SkillRequestType.ManDays )
                    {
                        item.Caption = req.Vector[j].ToString( "F1" );
                        j++;
                    }
                    else
                    {
                        item.Caption = req.Count.ToString();
                    }
                }

                aStart = aStart.AddMonths(1);
                i++;
            }    
        }
    
		/// <summary>
		/// Called first by OnGetData; its body is empty.
		/// </summary>
		private void SetButtons( AlfaPresentationObject anObject )
		{
		}
	}


    /// <summary>
    /// Hilfsklasse zur Organisation der Darstellung
    /// </summary>
    public class SkillRequest
    {
        /// <summary>
        /// Display label and reference. For a project root this is the project; for a child it is
        /// the skill request.
        /// </summary>
        private AlfaRefImage refImage = new AlfaRefImage();

        private AlfaReference skill     = AlfaReference.Empty;
        private AlfaReference orgaUnit  = AlfaReference.Empty;
        private ArrayList children      = new ArrayList();
        private DateTime start          = DateTime.MinValue;
        private DateTime end            = DateTime.MinValue;
        
        private double count            = 0;

        /// <summary>
        /// True only for the children created by AddSkillRequestItem. Project roots are false, and
        /// only true nodes consume capacity or are collected by GetSkillObjects.
        /// </summary>
        private bool bSkillNode = false;
        private SkillRequest parent = null;
        private SkillRequestType type = SkillRequestType.Count;
        /// <summary>
        /// Per-month share of the request count, filled only for man-day requests by
        /// RecalculateManDayResource.
        /// </summary>
        private AlfaRealArray vector = new AlfaRealArray();

		/// <summary>
		/// A request whose type string equals this value is treated as man days; any other value is
		/// treated as a count.
		/// </summary>
		public static string ManDaysType  = "ManDays";
		/// <summary>
		/// Enum name looked up by CreateCapacityTypeHash.
		/// </summary>
		public static string mmEnumName   = "SkillRequestType";

        public SkillRequest( AlfaRefImage aRef ) 
        {
            refImage = aRef;
        }

        public ArrayList Children
        {
            get { return children; }
        }

        public SkillRequest Parent
        {
            get { return parent; }
        }

        public AlfaRefImage RefImage 
        {
            get { return refImage;  }
            set { refImage = value; }
        }
        
        public AlfaReference Skill 
        {
            get { return skill;  }
            set { skill = value; }
        }

        public AlfaReference OrgaUnit 
        {
            get { return orgaUnit;  }
            set { orgaUnit = value; }
        }

        public DateTime Start 
        {
            get { return start;  }
            set { start = value; }
        }

        public DateTime End 
        {
            get { return end;  }
            set { end = value; }
        }

        public double Count 
        {
            get { return count;  }
            set { count = value; }
        }

        public AlfaRealArray Vector 
        {
            get { return vector; }
        }

        public SkillRequestType Type 
        {
            get { return type; }
        }
        
        
        /// <summary>
        /// Linear search of the direct children by reference; returns null when none matches.
        /// </summary>
        public SkillRequest GetChild( AlfaReference aRef )
        {
            for( int i=0; i<children.Count; i++ )
            {
                if( ((SkillRequest)children[i]).refImage.Reference.Equals( aRef ) ) return (SkillRequest)children[i];
            }
            return null;
        }

        public void AddChild( SkillRequest anItem )
        {
            children.Add( anItem );
        }

        public void AddSkillRequestItem( AlfaRefImage aSkillRequest, AlfaReference aSkill, AlfaReference anOrgaRef, DateTime aStart, DateTime anEnd, double aCount, string aType )
        {
            // Requests with no positive length are dropped without a node.
            if( aStart >= anEnd ) return;

            SkillRequest node = new SkillRequest( aSkillRequest );
                node.parent = this;
            children.Add( node );
            
            node.Skill    = aSkill;
            node.OrgaUnit = anOrgaRef;
            
            node.bSkillNode = true;
            node.start = aStart;
            node.end   = anEnd;
            node.count = aCount;

            // Only an exact match with ManDaysType selects man days; any other string, including
            // an empty one, gives the Count type.
            if( aType == ManDaysType )
            {
                node.type = SkillRequestType.ManDays;
            }
            else
            {
                node.type = SkillRequestType.Count;
            }

            if( node.type == SkillRequestType.ManDays )
            {
                 node.RecalculateManDayResource();
            }
        }

        /// <summary>
        /// Counts weekdays per calendar month over the inclusive range [start, end] and then scales
        /// the counts so they sum to count. For example, three weekdays in one month and two in the
        /// next with count 10 give [3,2], a factor of 2 and [6,4]. A range that ends on a month's
        /// last day leaves one trailing zero slot.
        /// </summary>
        private void RecalculateManDayResource()
        {
            DateTime s = start;
            DateTime t = end;

            int k = 0;

            vector.Add( 0 );

            DateTime month = start;

            // The loop walks the field start itself. It is restored or normalized afterwards.
            while( start <= end )
            {
                if( start.DayOfWeek != DayOfWeek.Saturday && 
                    start.DayOfWeek != DayOfWeek.Sunday ) vector[ k ] += 1.0;
                start = start.AddDays( 1 );

                if( start.Month != month.Month )
                {
                    month = start;
                    k++;
                    vector.Add( 0 );
                }
            }
            
            double sum = vector.Sum();

            // With no weekdays the vector stays all zero and start is restored. end keeps its raw
            // value in this case.
            if( sum == 0 ) { start = s; return; }

            double factor = 0;
            
            factor = count / sum;

            for( int i=0; i<vector.Count; i++ )
            {
                vector[i] = vector[i] * factor;
            }

            // Afterwards the node covers whole months. UseCapacity and CreateRequestChunks rely on
            // this to line up vector slots with months.
            start = new DateTime( s.Year, s.Month, 1 );
            end   = new DateTime( t.Year, t.Month, DateTime.DaysInMonth(t.Year, t.Month) );        
        }

        /// <summary>
        /// Subtracts this node's demand from the vector of its "organization_skill" key, month by
        /// month from aStart, then recurses into the children. A node with no capacity vector
        /// returns early and skips its children.
        /// </summary>
        public void UseCapacity( Hashtable aCapHash, DateTime aStart, DateTime anEnd )
        {
            if( bSkillNode )
            {
                string key = orgaUnit + "_" + skill;

                AlfaRealArray cap = (AlfaRealArray)aCapHash[key];

                if( cap == null ) return;

                int k = 0;
                int l = 0;

                while( aStart <= anEnd )
                {
                    // A month is charged when its first day lies between the first of the
                    // request's start month and the request end. For man days, slot k advances
                    // only in charged months, so the vector's first slot matches the request's
                    // first month.
                    if( aStart >= new DateTime( start.Year, start.Month, 1 ) && aStart <= end )
                    {
                        if( type == SkillRequestType.ManDays )
                        {
                            cap[l] = cap[l] - vector[k];
                            k++;
                        }
                        else
                        {
                            cap[l] = cap[l] - this.count;
                        }

                    }

                    aStart = aStart.AddMonths(1);
                    l++;
                }
            }

            for( int i=0; i<children.Count; i++ )
            {
                ((SkillRequest)children[i]).UseCapacity( aCapHash, aStart, anEnd );
            }
        }

        /// <summary>
        /// Collects the skill nodes below this node depth first. A skill node returns itself
        /// without descending.
        /// </summary>
        public ArrayList GetSkillObjects()
        {
            ArrayList tmp = new ArrayList();

            GetSkillObjects( tmp );

            return tmp;
        }

        private void GetSkillObjects( ArrayList tmp )
        {
            if( bSkillNode )
            {
                tmp.Add( this );
            }
            else
            {
                for( int i=0; i<children.Count; i++ )
                {
                    ((SkillRequest)children[i]).GetSkillObjects( tmp );
                }
            }
        }

		public static AlfaStrArray GetCapacityTypes()
		{
			// Fixed list of the two capacity type names.
			return new AlfaStrArray( "ManDays,HeadCount", ',' );
		}

		/// <summary>
		/// Maps capacity type values to display text. Without a model source it returns two fixed
		/// entries; with one it reads the enum items, using the caption when set and otherwise the
		/// native value. If that enum is not found, the table comes back empty.
		/// </summary>
		public static Hashtable CreateCapacityTypeHash( AlfaModelSource ms )
		{
			Hashtable have = new Hashtable();

			if( ms != null )
			{
				AlfaEnum e = ms.EnumManager.FindEnum( mmEnumName ); 

				if( e != null )
				{
					foreach( AlfaEnumItem it in e.Items )
					{
						string nativeValue = it.NativeValue;
						if( !string.IsNullOrEmpty(it.Caption) ) nativeValue = it.Caption;
						// The key stays the native value even when the caption is used for the
						// text.
						have[it.NativeValue] = Tr.TranslateMM(nativeValue);
					}
					return have;
				}
			}
			else // Provides the 'custom' values
			{
				have["ManDays"] = SolTr.Translate( "Man Days" );
				have["HeadCount"] = SolTr.Translate( "Head Count" );
			    return have;
			}

			return have;
		}
		/// <summary>
		/// Checks that the wizard used for the item or its class includes the SKLR_AssignedCapacity
		/// view step, and throws if it does not. If no wizard definition is found, it returns
		/// without an error.
		/// </summary>
		public static void CheckCapacityWizard( IAlfaContext aCntx, AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			string viewName = "";
			AlfaPresentationItemDef itemDef  = anObject.GetItemDef( anInfo.Reference );

			// 1. See if there is a specific view
			if( itemDef != null && !string.IsNullOrEmpty( itemDef.WizardView ) )
			{
				viewName = itemDef.WizardView;
				// Strips the prefix so that the remaining name can be looked up in the view
				// manager.
				viewName = viewName.Replace( "Wizard:", "" );
			}
			else
			{
				// Find the default one
				string className = anInfo.ClassName;
				if( anInfo.Instance != null )
				{
					// An existing instance supplies its class together with its stereotype, so a
					// stereotype-specific wizard can be found.
					className = anInfo.Instance.ClassAndStereotypeName;
				}
				viewName = aCntx.ModelSource.Solution.GetClassWizard( className );
			}

			AlfaWizardDef wizDef = aCntx.ModelSource.ViewManager.GetWizardDef( viewName );

			if( wizDef != null )
			{
				bool bHasCapacity = false;
				foreach( AlfaWizardStep ws in wizDef.Steps )
				{
					// Only view steps count, and the view name must match exactly.
					if( ws.StepType == AlfaWizardStepType.View && 
				        ws.View == "SKLR_AssignedCapacity" )
					{
					      bHasCapacity = true;
					      break;
					}
				}
				if( !bHasCapacity )
				{
					  throw new AlfaSolutionException( SolTr.Translate("The wizard definition for the class Skill Request does not permit capacity assignment.") );
				}
			}
		}
		
    }
}
