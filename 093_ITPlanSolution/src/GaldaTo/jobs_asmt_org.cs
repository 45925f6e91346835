/*
 * Handles two kinds of batch job. For an organization change, OrganizationalChangeJob builds a
 * tree of assignments: a root assignment for the source unit's responsible user, then child
 * assignments for related objects, each with a template name from GetClassTemplateName.
 * SystemDateMonitorJob looks for objects whose monitored date falls in a window around today. It
 * leaves out pairs already recorded as MonitorDateReview rows, then creates an Assignment plus a
 * new review record for each remaining row in one transaction. Mails are sent only after that
 * transaction commits. SystemMonitorDefaultDef supplies the monitor's fallback assignee,
 * originator, profile and review time, read from an XML definition.
 */
using System;
using AlfaCore;
using System.IO;
using QuanoLix;
using System.Xml;
using System.Xml.Serialization;
using ITPlanSolution;
using System.Linq;

namespace GaldaTo {
	#region OrganizationalChangeJob

	/// <summary>
	/// Organization-unit variant of the object-change job; it supplies template names and the
	/// queries that find objects related to the changed unit.
	/// </summary>
	[AlfaClass( "ClassHandler" )]
	public class OrganizationalChangeJob : ObjectChangesJob {
		/// <summary>
		/// objTemplateName is the template for the root assignment created in OnChangeParentObject.
		/// </summary>
		public OrganizationalChangeJob() : base() {

			batchJobClassName = "OrganizationalChange";
			objTypeCaption = "organization";
			objTemplateName = "ASMT_ORG_Change";
		}

		/// <summary>
		/// Some classes share a template: "Application" and "SolutionApplication" map to one, as do
		/// both org-unit classes and the three map classes. Any class not listed falls back to
		/// ASMT_ORG_Artifact, so "ITStrategyMap" gives "ASMT_ORG_Map" and "Device" gives
		/// "ASMT_ORG_Artifact".
		/// </summary>
		protected override string GetClassTemplateName( string aClassName ) {

			switch( aClassName ) {

				case "Application":
				case "SolutionApplication":
					return "ASMT_ORG_Application";

				case "ICTObject":
					return "ASMT_ORG_ICTObject";

				case "BusinessProcess":
					return "ASMT_ORG_BusinessProcess";

				case "Demand":
					return "ASMT_ORG_Demand";

				case "Goal":
					return "ASMT_ORG_Goal";

				case "MarketProduct":
					return "ASMT_ORG_MarketProduct";

				case "VirtualOrgaUnit":
				case "OrgaUnit":
					return "ASMT_ORG_Organization";

				case "Project":
					return "ASMT_ORG_Project";

				case "Scorecard":
					return "ASMT_ORG_Scorecard";

				case "Strategy":
					return "ASMT_ORG_Strategy";

				case "ITMasterPlanMap":
				case "ITStrategyMap":
				case "ITSolutionMap":
					return "ASMT_ORG_Map";

				default:
					return "ASMT_ORG_Artifact";
			}
		}

		/// <summary>
		/// Returns false after logging when neither the parent's responsible user nor the change
		/// definition's default responsible exists, and then no assignment is made. Otherwise it
		/// creates the root assignment and hangs the goal, scorecard and strategy assignments under
		/// it.
		/// </summary>
		protected override bool OnChangeParentObject( int iJobIdx ) {

			AlfaReference refObj = dsJobs.GetReference( iJobIdx, "SourceObject" );
			bool bDefaultAssignee = false;

			AlfaReference refSrcObjResponsible = GetParentObjectResponsibleUser( refObj );
			if( refSrcObjResponsible.IsEmpty ) {
				refSrcObjResponsible = objChangeDef.DefaultResponsible;
				// Records that the fallback was used, so CreateAssignment is told the assignee is
				// a default.
				bDefaultAssignee = true;
			}
			if( refSrcObjResponsible.IsEmpty ) {
				WriteLogInfo( refObj, msgResponsibleNotFound );
				return false;
			}

			WriteLogInfo( refObj, msgNewObject );

			string sChangeSubType = dsJobs.GetString( iJobIdx, "ChangeSubType" );
			AlfaReference refJob = dsJobs[iJobIdx].Reference;
			AlfaReference refAssignment;

			// An existing successor is kept; only an empty one is filled from the source object's
			// BelongsTo.
			if( dsJobs.GetReference( iJobIdx, "SuccessorObject" ).IsEmpty ) {
				AlfaReference refBelongsTo = Cntx.GetRefValue( refObj, "BelongsTo" );
				// Written both to the stored job and to the cached dsJobs row, so later reads of
				// dsJobs see the same successor.
				Cntx.PutValue( refJob, "SuccessorObject", refBelongsTo );
				dsJobs.PutValue( iJobIdx, "SuccessorObject", new AlfaRefValue( refBelongsTo ) );
			}

			// The returned reference becomes the parent that CreateValueObjectsAssignments
			// attaches its assignments to.
			refAssignment = CreateAssignment( iJobIdx, refSrcObjResponsible, objTemplateName, bDefaultAssignee );
			CreateValueObjectsAssignments( iJobIdx, refAssignment );

			return true;
		}

		/// <summary>
		/// Collects the related objects category by category and passes each list, with a template
		/// name, to CreateAssignmentsForObjects. All calls share the same root, creator and
		/// usedRefs list.
		/// </summary>
		protected override void CreateAffectedObjectsAssignments( int iJobIdx, AlfaReference aRootAssignment, AlfaReference aSourceObject ) {

			// Falls back to the default responsible so every helper call below receives a user.
			AlfaReference refSourceResponsible = Cntx.GetRefValue( aSourceObject, "ResponsibleUser" );
			if( refSourceResponsible.IsEmpty ) {
				refSourceResponsible = objChangeDef.DefaultResponsible;
			}

			// This one list instance goes to every helper call below, so each call sees the
			// references that earlier calls added.
			AlfaRefArray usedRefs = new AlfaRefArray();
			CreateAssignmentsForObjectsOverRoles( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs );

			AlfaRefArray refs = Cntx.GetRefArrayValue( aSourceObject, "ICTObjects" );
			string className = GetClassTemplateName( "ICTObject" );
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );
			AlfaSql sql;
			AlfaDataSet ds;

			// Zugehörigkeit in Geschäftsunterstützung
			sql = new AlfaSql( "BusinessSupport", "Object" );
			// The source reference is put into the condition as text, through its string form.
			sql.Where = "YObject contains '" + aSourceObject + "'";
			ds = Cntx.GetDataSet( sql );
			refs = ds.GetColumnRefArray( "Object" );
			// The same application can appear in several support rows, so the Object column is
			// deduplicated before use.
			refs.RemoveDuplications();
			className = GetClassTemplateName( "Application" );
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );

			// Zugehörigkeit in Geschäftsunterstützung BestPractice
			sql = new AlfaSql( "SolutionBusinessSupport", "Object" );
			sql.Where = "YObject contains '" + aSourceObject + "'";
			ds = Cntx.GetDataSet( sql );
			refs = ds.GetColumnRefArray( "Object" );
			refs.RemoveDuplications();
			className = GetClassTemplateName( "SolutionApplication" );
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );
			// Zugehörigkeit Taktisch_Strategische Geschäftsunterstützungen 
			sql = new AlfaSql( "TacticalBusinessSupport", "Object" );
			sql.Where = "YObject contains '" + aSourceObject + "'";
			ds = Cntx.GetDataSet( sql );

			// Unlike the two queries above, this takes the support rows' own references, not their
			// Object column. The tactical and strategic lists therefore target the support records
			// and use a fixed template.
			refs = ds.GetRowsReferences();
			refs.RemoveDuplications();
			className = "ASMT_ORG_Strategic_TacticalBS";
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );

			// Zugehörigkeit strategisch PbBs
			sql = new AlfaSql( "StrategicBusinessSupport", "" );
			sql.Where = "YObject contains '" + aSourceObject + "'";
			ds = Cntx.GetDataSet( sql );
			refs = ds.GetRowsReferences();
			refs.RemoveDuplications();
			className = "ASMT_ORG_Strategic_TacticalBS";
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );

			// UsedApplications
			refs = Cntx.GetRefArrayValue( aSourceObject, "UsedApplications" );
			className = GetClassTemplateName( "Application" );
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );

			// Prozesse 
			refs = Cntx.GetRefArrayValue( aSourceObject, "Processes" );
			className = GetClassTemplateName( "BusinessProcess" );
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );

			// Produkte 
			refs = Cntx.GetRefArrayValue( aSourceObject, "Products" );
			className = GetClassTemplateName( "MarketProduct" );
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );

			// hierarchisch unterstehende Organisationseinheiten
			refs = Cntx.GetRefArrayValue( aSourceObject, "ConsistsOf" );
			className = GetClassTemplateName( "OrgaUnit" );
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );

			refs = Cntx.GetRefArrayValue( aSourceObject, "BelongsTo" );
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );

			// erzeuge virtuelle Organisationseinheiten
			refs = Cntx.GetRefArrayValue( aSourceObject, "VirtualOrgas" );
			className = GetClassTemplateName( "VirtualOrgaUnit" );
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );

			refs = Cntx.GetRefArrayValue( aSourceObject, "BelongsTo" );
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );

			// Demands anlegen 
			// 1. als Requester
			sql = new AlfaSql( "Demand", "" );
			// Demands where the unit is the requester; the architecture-linked demands are then
			// added to this list.
			sql.Where = "RequestingOrganization CONTAINS '" + aSourceObject + "'";
			ds = Cntx.GetDataSet( sql );
			refs = ds.GetRowsReferences();
			refs.RemoveDuplications();

			// 2. als ArchOrga 
			sql = new AlfaSql( "Demand", "" );
			// The join yields one row per matching DemandArch entry.
			sql.Join = "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR";
			sql.Where = "DemandArch.Object CONTAINS '" + aSourceObject + "'";
			ds = Cntx.GetDataSet( sql );
			refs.Adjoin( ds.GetRowsReferences() );

			className = GetClassTemplateName( "Demand" );
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );

			// Projekte anlegen 
			sql = new AlfaSql( "Project", "" );
			// A project with several matching ProjectArch rows comes back more than once, hence
			// RemoveDuplications.
			sql.Join = "INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR";
			sql.Where = "ProjectArch.Object CONTAINS '" + aSourceObject + "'";
			ds = Cntx.GetDataSet( sql );
			refs = ds.GetRowsReferences();
			refs.RemoveDuplications();
			className = GetClassTemplateName( "Project" );
			CreateAssignmentsForObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, refs, className );

			// Each map class is searched through its YObjects1 property by the helper.
			CreateAssignmentsForMapObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, "ITMasterPlanMap", "YObjects1" );
			CreateAssignmentsForMapObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, "ITStrategyMap", "YObjects1" );
			CreateAssignmentsForMapObjects( aSourceObject, iJobIdx, aRootAssignment, refSourceResponsible, usedRefs, "ITSolutionMap", "YObjects1" );
		}

		/// <summary>
		/// Takes goals of the unit whose Year is the current year or later, plus their direct
		/// subgoals under the same year filter; deeper levels are not queried. Each goal not yet in
		/// anUsedRefs and not excluded gets one assignment, parented to aRootAssignment when that
		/// is not empty. Example: goals G1 and G2 on the unit, and G3 led by G1, give G1, G2 and
		/// G3. If G2 is already used, only G1 and G3 get assignments. The returned list still holds
		/// all three.
		/// </summary>
		protected AlfaRefArray CreateAssignmentsForObjectsOverGoals( AlfaReference aSourceObject, int iJobIdx, AlfaReference aRootAssignment, AlfaReference aCreator, AlfaRefArray anUsedRefs ) {
			int iYear = DateTime.Today.Year;

			AlfaSql sql = new AlfaSql( "Goal", "" );
			sql.Where = "(AND OrgaUnit contains '" + aSourceObject + "' Year >= " + iYear + ")";
			AlfaDataSet ds = Cntx.GetDataSet( sql );
			AlfaRefArray refs = ds.GetRowsReferences();
			// With no direct goals the subgoal query is skipped and an empty list is returned.
			if( refs.Count > 0 ) {
				string sIds = refs.ToCommaString();

				// Unterziele
				sql.Where = "(AND LeadingGoal containsOR '" + sIds + "' Year >= " + iYear + ")";
				ds = Cntx.GetDataSet( sql );
				refs.Adjoin( ds.GetRowsReferences() );
				refs.RemoveDuplications();

				for( int i = 0; i < refs.Count; i++ ) {
					AlfaReference refObj = refs[i];
					if( !anUsedRefs.Contains( refObj ) && !IsExcludedObject( refObj ) ) {
						// Added before the assignment is created, so a goal listed twice still
						// yields one assignment.
						anUsedRefs.Add( refObj );

						AlfaReference refResponsibleUser = Cntx.GetRefValue( refObj, "ResponsibleUser" );
						string sClassName = GetClassTemplateName( "Goal" );

						AlfaReference refAssignment;
						// A goal without a responsible user goes to the default responsible, and
						// the flag passed is true.
						if( refResponsibleUser.IsEmpty ) {
							refAssignment = CreateAssignment( iJobIdx, refObj, objChangeDef.DefaultResponsible, aCreator, sClassName, true );
						} else {
							refAssignment = CreateAssignment( iJobIdx, refObj, refResponsibleUser, aCreator, sClassName, false );
						}
						if( !aRootAssignment.IsEmpty ) {
							Cntx.AddRelation( refAssignment, "Parent", aRootAssignment );
						}
					}
				}
			}
			return refs;
		}

		/// <summary>
		/// Uses its own used-reference list, separate from the one in
		/// CreateAffectedObjectsAssignments. It handles goals first, then scorecards and strategies
		/// of the unit with Year at or after the current year, through the overload that takes no
		/// template name.
		/// </summary>
		public void CreateValueObjectsAssignments( int iJobIdx, AlfaReference aRootAssignment ) {
			AlfaRefArray refUsedObj = new AlfaRefArray();
			AlfaReference refSrcObj = dsJobs.GetReference( iJobIdx, "SourceObject" );

			AlfaReference refSourceResponsible = Cntx.GetRefValue( refSrcObj, "ResponsibleUser" );
			if( refSourceResponsible.IsEmpty ) {
				refSourceResponsible = objChangeDef.DefaultResponsible;
			}

			// The returned goal list is not needed here; only refUsedObj carries state forward.
			CreateAssignmentsForObjectsOverGoals( refSrcObj, iJobIdx, aRootAssignment, refSourceResponsible, refUsedObj );

			//hier die Scorecards und Strategien

			int iYear = DateTime.Today.Year;

			AlfaSql sql = new AlfaSql( "Scorecard", "" );
			sql.Where = "(AND OrgaUnit contains '" + refSrcObj + "' Year >= " + iYear + ")";
			AlfaRefArray refs = Cntx.GetDataSet( sql ).GetRowsReferences();
			refs.RemoveDuplications();
			CreateAssignmentsForObjects( refSrcObj, iJobIdx, aRootAssignment, refSourceResponsible, refUsedObj, refs );

			sql = new AlfaSql( "Strategy", "" );
			sql.Where = "(AND OrgaUnit contains '" + refSrcObj + "' Year >= " + iYear + ")";
			refs = Cntx.GetDataSet( sql ).GetRowsReferences();
			refs.RemoveDuplications();
			CreateAssignmentsForObjects( refSrcObj, iJobIdx, aRootAssignment, refSourceResponsible, refUsedObj, refs );
		}
	}

	#endregion

	#region ALLE GALDATO

	#region Jobs NUR noch IN ITPLAN

	#region SystemDateMonitorJob

	/// <summary>
	/// Date countdown monitor: for each matching object it creates an assignment plus a review
	/// record, so the same object and date are not reported twice.
	/// </summary>
	[AlfaClass( "ClassHandler" )]
	public class SystemDateMonitorJob : ObjectMonitorJob {

		/// <summary>
		/// Loaded once in Init and reused by every RunMonitor call. The person fields may be null,
		/// and the code checks for that before using them.
		/// </summary>
		protected SystemMonitorDefaultDef defaultInfo;
		protected PersonInfo defaultAsignee;
		protected PersonInfo defaultOriginator;

		public SystemDateMonitorJob() {
		}

		/// <summary>
		/// If base initialization fails, the defaults are not loaded.
		/// </summary>
		public override bool Init() {
			if( !base.Init() ) {
				return false;
			}
			this.defaultInfo = SystemMonitorDefaultDef.GetFromDB( Cntx );
			this.defaultAsignee = PersonManager.GetPersonInfo( Cntx, defaultInfo.Assignee );
			this.defaultOriginator = PersonManager.GetPersonInfo( Cntx, defaultInfo.Originator );
			return true;
		}

		/// <summary>
		/// Returns false on configuration or query errors. Returns true when nothing matches or
		/// after the transaction block completes. An exception inside the transaction rolls back
		/// and propagates.
		/// </summary>
		protected override bool RunMonitor( AlfaReference aBatchJobRef ) {

			IAlfaLogWriter log = Cntx.LogWriter; // Kürzel
			this.monitorRef = aBatchJobRef;
			// The default profile applies unless the monitor references a profile, whose NAME then
			// wins; it is used for the creation mails at the end.
			this.monitorProfileName = this.defaultInfo.Profile;
			AlfaReference refMonitorProfile = Cntx.GetRefValue( monitorRef, "Profile" );
			if( !refMonitorProfile.IsEmpty ) {
				this.monitorProfileName = Cntx.GetStrValue( refMonitorProfile, "NAME" );
			}

			StateMonitor monitor = new StateMonitor( Cntx.ModelSource, monitorRef );
			try {
				monitor.Init();
			} catch( Exception ex ) {
				log.WriteError( ex.Message );
				return false;
			}

			// The monitor names the date property; an empty or unknown property ends the run with
			// false and writes no log.
			string sReleaseDateName = Cntx.GetStrValue( monitor.Instance, "Property" );
			if( sReleaseDateName == "" ) {
				return false; // ERROR
			}
			if( !StateMonitor.IsValidProperty( Cntx, monitor.ContextClassName, sReleaseDateName ) ) {
				return false; // ERROR
			}

			int iCountdownPeriod = Cntx.GetIntValue( monitor.Instance, "CountdownPeriod" );
			// The context layer returns int.MinValue for an unset integer.
			if( iCountdownPeriod == int.MinValue ) { // wenn nicht gesetzt, dann error
				return false; // ERROR
			}

			AlfaStrArray stringList = new AlfaStrArray( monitor.ObjectShowProps );
			stringList.Adjoin( monitor.GetObjectQualifiedProperty( "ResponsibleUser" ) );
			AlfaStrArray imageList = new AlfaStrArray( monitor.ContextShowProps );
			string sReleaseDateProp = monitor.GetContextQualifiedProperty( sReleaseDateName );
			imageList.Adjoin( sReleaseDateProp );

			StateMonitorDataInfo dataInfo = new StateMonitorDataInfo();
			dataInfo.ObjectShowProperties = stringList.ToCommaString();
			dataInfo.ContextShowProperties = imageList.ToCommaString();

			// Period 30 gives the window [today, today+30]; period -10 gives [today-10, today];
			// period 0 falls to the else branch, so start and end are both today.
			DateTime dtNowPlusPeriod = DateTime.Today.AddDays( iCountdownPeriod );
			DateTime dtStart = DateTime.MinValue;
			DateTime dtEnd = DateTime.MinValue;
			if( dtNowPlusPeriod > DateTime.Today ) {
				dtStart = DateTime.Today;
				dtEnd = dtNowPlusPeriod;
			} else {
				dtStart = dtNowPlusPeriod;
				dtEnd = DateTime.Today;
			}

			// Stored reviews with a date before the window start are purged, in their own
			// transaction, so they neither block new assignments nor count as obsolete below.
			DeleteOldReviewDateObjects( dtStart );

			// Both bounds are inclusive, and the lifecycle/status filter, when present, is ANDed
			// in front.
			string sCond = "(AND " + sReleaseDateProp + " >= '" + Cntx.GetDateSqlString( dtStart ) + "' " + sReleaseDateProp + " <= '" + Cntx.GetDateSqlString( dtEnd ) + "')";
			string sCond2 = GetObjectStateCondition( monitor.ObjectClassName );
			if( sCond2 != "" ) {
				sCond = "(AND " + sCond2 + " " + sCond + ")";
			}
			dataInfo.Where = sCond;

			monitor.GetData( dataInfo );
			if( monitor.ErrorState.IsError ) {
				log.WriteError( monitor.ErrorState.Message );
				return false;
			}

			// Nothing matched, so no transaction is opened and no review records are purged beyond
			// the step above.
			if( dataInfo.DataSet == null || dataInfo.DataSet.Count == 0 ) {
				return true;
			}

			// Used only in the log line written when the transaction ends.
			string sMonTypeName = Tr.TranslateMM( monitor.ContextDef.Caption );
			if( monitor.ItemDef != null ) {
				sMonTypeName = Tr.TranslateMM( monitor.ItemDef.Caption );
			}
			AlfaDataSet ds = dataInfo.DataSet;

			// alle Objekte aus der ds entfernen, die schon in der DB registriert sind.
			AlfaSql sql = new AlfaSql( "MonitorDateReview", "PropertyDate,ObjectContextPath", "" );
			sql.Where = "Monitor CONTAINS " + monitorRef.ToSqlString();
			AlfaDataSet dsMonitored = Cntx.GetDataSet( sql );
			AlfaRefArray refsDataObsolated = new AlfaRefArray();
			// Runs backwards so RemoveAt does not shift rows not yet visited. The key is
			// "objectRefStr contextRefStr", the same form stored in ObjectContextPath below. Any
			// row with a stored record is dropped, so it gets no new assignment this run. Only a
			// changed date marks the stored record for deletion, and the row can then be picked up
			// on a later run.
			for( int i = ds.Count - 1; i >= 0; i-- ) {
				string sObjRefStr = ds.GetString( i, monitor.GetObjectQualifiedProperty( "RefStr" ) );
				string sContextRefStr = ds.GetString( i, monitor.GetContextQualifiedProperty( "RefStr" ) );
				string sPath = sObjRefStr + " " + sContextRefStr;
				AlfaDataSetRow row = dsMonitored.FindRowByValue( "ObjectContextPath", sPath );
				if( row != null ) {
					// Column 0 is PropertyDate, the first column requested in the query above.
					DateTime dt = row.GetDate( 0 );
					if( ds.GetDate( i, sReleaseDateProp ) != dt ) {
						refsDataObsolated.Add( row.Reference ); // Die dieses soll überarbeitet werden
					}
					ds.Rows.RemoveAt( i );
				}
			}

			TextTemplateConverter tc = new TextTemplateConverter( Cntx.ModelSource, "MonitorObjectCountdownReview" );

			// bCommit becomes true only after every step in the try block succeeds, so any
			// exception rolls the whole batch back.
			bool bCommit = false;
			Cntx.StartTransaction();
			int iCreatedAssignmentsCount = 0;
			AlfaRefArray refAssignments = new AlfaRefArray();
			try {
				string sObjImageProps = monitor.ObjectImageProps.ToCommaString();
				string sContextImageProps = monitor.ContextImageProps.ToCommaString();
				AlfaReference refOriginator = AlfaReference.Empty;
				if( this.defaultOriginator != null ) {
					refOriginator = this.defaultOriginator.Reference;
				}
				for( int i = 0; i < ds.Count; i++ ) {

					AlfaReference refPerson = ds.GetReference( i, monitor.GetObjectQualifiedProperty( "ResponsibleUser" ) );
					PersonInfo personInfo = null;
					if( !refPerson.IsEmpty ) {
						personInfo = PersonManager.GetPersonInfo( Cntx, refPerson );
					}
					// Falls back to the monitor's default assignee; if that is null too, the row
					// gets neither an assignment nor a review record and stays eligible next run.
					if( personInfo == null ) {
						personInfo = this.defaultAsignee;
					}

					if( personInfo != null ) {
						refPerson = personInfo.Reference;

						DateTime dtRelease = ds.GetDate( i, sReleaseDateProp );
						int iReviewTime = this.defaultInfo.CountdownReviewTime;
						// Only when the window lies ahead (positive period). Example: period 30,
						// default 7, release in 20 days: 20-15=5, min(5, 20/2=10)=5, min(5,7)=5,
						// so the review is due in 5 days. Release in 4 days: 4-15<0 gives 7, then
						// min(7, 2)=2.
						if( dtEnd > DateTime.Today ) {
							iReviewTime = ( dtRelease.AddDays( -iCountdownPeriod / 2 ) - DateTime.Today ).Days;
							if( iReviewTime < 0 ) {
								iReviewTime = this.defaultInfo.CountdownReviewTime;
							}
							iReviewTime = Math.Min( iReviewTime, ( dtRelease - DateTime.Today ).Days / 2 ); // halbe Zeit ist die MAX
							iReviewTime = Math.Min( iReviewTime, this.defaultInfo.CountdownReviewTime ); // default ist die MAX
						}
						// With a zero or negative period the review is due the default number of
						// days from today.
						DateTime dtReviewDate = DateTime.Today.AddDays( iReviewTime );

						string sObjRefStr = ds.GetString( i, monitor.GetObjectQualifiedProperty( "RefStr" ) );
						string sContextRefStr = ds.GetString( i, monitor.GetContextQualifiedProperty( "RefStr" ) );
						AlfaReference refObj = new AlfaReference( sObjRefStr );
						AlfaReference refContext = AlfaReference.Empty;
						// When the context is the object itself, no separate context reference is
						// kept.
						if( sContextRefStr != sObjRefStr ) {
							refContext = new AlfaReference( sContextRefStr );
						}

						// Sets the template's locale to the recipient's locale before conversion.
						tc.SetLocale( personInfo.Locale );
						string sObjInfo = ds.GetCombinedString( i, sObjImageProps, " ", true );
						// Without an item definition the label is just the property name;
						// otherwise it is the item caption, the quoted context image when there is
						// one, then the property name.
						string sTyInfo = sReleaseDateName;
						if( monitor.ItemDef != null ) {
							sTyInfo = Tr.TranslateMM( monitor.ItemDef.Caption );
							if( sContextImageProps != "" ) {
								sTyInfo += " '" + ds.GetCombinedString( i, sContextImageProps, " ", true ) + "'";
							}
							sTyInfo += " " + sReleaseDateName;
						}
						tc["Object:ID"] = monitor.GetObjectId( ds, i );
						tc["Object:Image"] = sObjInfo;
						tc["Object:PropertyInfo"] = sTyInfo;
						tc.AddObjectPrefix( personInfo.Reference, "Person" );

						string sHTML = tc.Convert();
						// The plain text becomes the assignment text, while the converted HTML
						// goes into Description.
						string sText = tc.Caption + " '" + sObjInfo + "' " + sReleaseDateName;

						AlfaInstance assignment = Cntx.CreateInstance( "Assignment" );
						assignment.PutValue( "Description", sHTML );
						AssignmentManager.CreateAssignment( Cntx, assignment.Reference, sText, AssignmentType.Mandatory, dtReviewDate, refObj, refOriginator, refPerson );
						refAssignments.Add( assignment.Reference );

						// MonitorDateReview anlegen
						AlfaInstance inst = Cntx.CreateInstance( "MonitorDateReview" );
						inst.PutValue( "PropertyDate", dtRelease );
						Cntx.AddRelation( inst.Reference, "Monitor", monitorRef );
						Cntx.AddRelation( inst.Reference, "Object", refObj );
						string sPath = sObjRefStr + " " + sContextRefStr;
						inst.PutValue( "ObjectContextPath", sPath );

						iCreatedAssignmentsCount++;
					}
				}

				// jetzt alte MonitorDates löschen
				if( refsDataObsolated.Count > 0 ) {
					for( int i = 0; i < refsDataObsolated.Count; i++ ) {
						Cntx.DeleteInstance( refsDataObsolated[i] );
					}
				}

				bCommit = true;
			} finally {
				Cntx.EndTransaction( bCommit );
				if( bCommit ) {
					log.WriteInfo( SolTr.Translate( "--- SystemDateMonitor: " ) + sMonTypeName + " : " + iCreatedAssignmentsCount.ToString() + " " + SolTr.Translate( "assignments created." ) );
				} else {
					log.WriteInfo( SolTr.Translate( "--- SystemDateMonitor: " ) + sMonTypeName + " : " + SolTr.Translate( "Transaction Rollback" ) );
				}
			}
			// Mails go out only after commit, so no mail refers to a rolled-back assignment.
			if( bCommit ) {
				// Mails schicken 
				for( int i = 0; i < refAssignments.Count; i++ ) {
					AlfaReference refAssignment = refAssignments[i];
					AssignmentManager.SendCreationMail( Cntx, refAssignment, "", false, "", monitorProfileName );
				}
			}
			return true;
		}

		/// <summary>
		/// Runs in its own transaction and removes this monitor's review records whose PropertyDate
		/// is strictly before aPurgeBefore.
		/// </summary>
		protected void DeleteOldReviewDateObjects( DateTime aPurgeBefore ) {
			bool bCommit = false;
			Cntx.StartTransaction();
			try {
				AlfaDeleteSql sql = new AlfaDeleteSql( "MonitorDateReview" );
				sql.Where = "(AND Monitor CONTAINS " + monitorRef.ToSqlString() + " PropertyDate < '" + Cntx.GetDateSqlString( aPurgeBefore ) + "')";
				Cntx.ModelSource.ExecuteCommandSql( sql );
				bCommit = true;
			} finally {
				Cntx.EndTransaction( bCommit );
			}
		}

		// Berücksichtigen des Life Cycles und Status der Objekte

		public string GetObjectStateCondition( string aClassName ) {
			string sRes = "";
			string sRetStateCond = "";
			string sStateCond = "";

			if( aClassName == "Component" || aClassName == "StandardPlatform" || aClassName == "Device"//ICTOBjects
				|| aClassName == "BusinessSupport" || aClassName == "InformationFlow" //UNTERNEHMEN
				|| aClassName == "Application" ) {//ANWENDUNGEN
				string sRetiredStateName = ObjectStateManager.GetRetiredStateName( Cntx );
				sRetStateCond = aClassName + ".ObjectState NOT LIKE '" + sRetiredStateName + "'";
			}

			switch( aClassName ) {
				case "TacticalBusinessSupport":
				case "Application":
				case "InformationFlow":
				case "Device":
				case "Demand":
				case "Component":
				case "Scorecard":
				case "ICTObject":
				case "StandardPlatform":
				case "Project": {
					AlfaReleaseStatusDef releaseDef = this.Cntx.ReleaseStatusManager.GetReleaseStatusDef( aClassName );
					if( releaseDef != null ) {
						// The editable set is split on commas; an empty set leaves the status part
						// empty.
						AlfaStrArray editableStateNames = new AlfaStrArray( releaseDef.EditableStatusSet, ',' );
						string sStatusCond = "";
						if( editableStateNames.Count > 0 ) {
							sStatusCond = "(OR ";
							for( int i = 0; i < editableStateNames.Count; i++ ) {
								sStatusCond += " " + aClassName + ".Status = '" + editableStateNames[i] + "'";
							}
							sStatusCond += ")";
						}
						if( sStatusCond != "" ) {
							sStateCond = sStatusCond;
						}
					}
					break;
				}
			}

			if( sRetStateCond != "" && sStateCond != "" ) {
				sRes = "(AND " + sRetStateCond + " " + sStateCond + ")";
			} else {
				sRes = sRetStateCond + sStateCond;
			}
			return sRes;
		}

		#region Properties

		protected override string MonitorClassName {
			get { return "SystemDateMonitor"; }
		}

		#endregion
	}
	#endregion


	#region SystemMonitorDefaultDef


	/// <summary>
	/// Defaults used when the XML definition is absent or leaves an attribute out: empty assignee
	/// and originator, review time 7, profile "Viewer", consolidated mail true.
	/// </summary>
	public class SystemMonitorDefaultDef {

		private string assignee = "";
		private string originator = "";
		private int countdownReviewTime = 7;
		private string profile = "Viewer";
		private bool bConsolidatedNotificationMail = true;

		public SystemMonitorDefaultDef() {
		}

		public bool ConsolidatedNotificationMail {
			get { return this.bConsolidatedNotificationMail; }
		}

		public string Assignee {
			get { return assignee; }
		}
		public string Originator {
			get { return originator; }
		}
		public int CountdownReviewTime {
			get { return countdownReviewTime; }
		}
		public string Profile {
			get { return profile; }
		}

		/// <summary>
		/// An empty definition keeps all defaults. Only attributes of SystemMonitorDefaultDef
		/// elements are read.
		/// </summary>
		public void ReadXml( string aDef ) {
			if( aDef == "" ) {
				return;
			}

			XmlTextReader reader = null;
			StringReader strReader = null;
			try {
				strReader = new StringReader( aDef );
				reader = new XmlTextReader( strReader );
				// With no resolver, external DTDs or entities referenced by the definition are not
				// fetched.
				reader.XmlResolver = null;
				// read the XML string
				while( reader.Read() ) { // read Tags-Objekt
					switch( reader.NodeType ) {
						case XmlNodeType.Element:
							if( reader.Name == "SystemMonitorDefaultDef" ) {
								ReadXml( reader );
							}
							break;
						case XmlNodeType.EndElement:
							// The first end tag of any element stops reading, so later elements
							// are ignored.
							return;
					}
				}
			} finally {
				if( strReader != null ) {
					strReader.Close();
				}
				if( reader != null ) {
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Unknown attributes are ignored, and a malformed number or boolean is swallowed, keeping
		/// the previous value.
		/// </summary>
		private void ReadXml( XmlTextReader reader ) {
			for( int i = 0; i < reader.AttributeCount; i++ ) {
				reader.MoveToAttribute( i );
				if( reader.Name == "Assignee" ) {
					this.assignee = reader.Value;
				} else if( reader.Name == "Originator" ) {
					this.originator = reader.Value;
				} else if( reader.Name == "Profile" ) {
					this.profile = reader.Value;
				} else if( reader.Name == "CountdownReviewTime" ) {
					try {
						this.countdownReviewTime = XmlConvert.ToInt32( reader.Value );
					} catch {
					}
				} else if( reader.Name == "ConsolidatedNotificationMail" ) {
					try {
						this.bConsolidatedNotificationMail = XmlConvert.ToBoolean( reader.Value );
					} catch {
					}
				}
			}
			// Returns the reader to the element so the outer Read loop continues from there.
			reader.MoveToElement();
		}

		/// <summary>
		/// Always returns an instance; when no definition exists, the defaults are kept.
		/// </summary>
		public static SystemMonitorDefaultDef GetFromDB( IAlfaContext aCntx ) {
			SystemMonitorDefaultDef res = new SystemMonitorDefaultDef();
			AlfaXmlObject defdef = aCntx.ModelSource.ViewManager.GetXmlObjectDef( "SystemMonitorDefaultDef" );
			if( defdef != null ) {
				res.ReadXml( defdef.XmlDef );
			}
			return res;
		}
	}
	#endregion

	#endregion


	#endregion
}
