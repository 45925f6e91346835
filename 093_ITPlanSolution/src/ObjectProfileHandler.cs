/*
 * Handles presentation-profile events for model objects: a base handler adjusts profile buttons
 * when a profile is initialised or its data is loaded, runs profile actions and checks edits and
 * mail sends, and subclasses for project, SPL, SPLEL, service-product and VDR profiles add their
 * own buttons and actions. The framework binds each event method through its AlfaMethod attribute
 * and passes the presentation object plus, for actions, an AlfaActionInfo that the method fills
 * with the next operation, message, reference or instance. The base class keeps per-instance state
 * that Init sets on the first OnGetData call: the artifact manager and the object's class, which
 * later actions rely on. Subclasses call the base method first and then extend it, storing
 * integration managers in fields that their OnExecuteAction reuses. Each event method that takes
 * an AlfaActionInfo catches exceptions and records them in the object's ErrorState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;

using MibeNor;

namespace ITPlanSolution
{
	/// <summary>SOLUTION - Handler for project profile. </summary>
	/// <remarks>
	/// Version History
	/// 7251
	/// * PFEP-1464, 1465
	/// * OnGetStyle added
	/// </remarks>
	[AlfaClass("PresentationObjectHandler")]
	public class ObjectProfileHandler_30: AlfaSolutionPresentationObject
	{
		/// <summary>
		/// Set by Init on its first run for a non-Profile object, so the button setup, including
		/// creation of the ChangeStereotype child buttons, happens once per handler instance;
		/// nothing resets it.
		/// </summary>
		protected bool bInitalized = false;
		/// <summary>
		/// Created in Init and used there for the responsible-user check and later by
		/// OnExecuteAction for "ChangeStereotype:&lt;name&gt;" actions, so those actions depend on
		/// OnGetData having run Init first.
		/// </summary>
		protected ArtifactManager artifactManager;
		/// <summary>
		/// Model class of the profile's base object, resolved in Init; the audit rule reads its
		/// parents and Audit flag, and the stereotype menu reads its name and stereotype list.
		/// </summary>
		protected AlfaClass artifactClass;

		/// <summary>
		/// Comma-separated class names split into an array; EnableChangeStereotypeButton creates no
		/// stereotype menu items for a class whose name is listed here, so its ChangeStereotype
		/// button is hidden unless it already has menu items.
		/// </summary>
		private static readonly AlfaStrArray CLASSES_CHANGESTEREOTYPE_BLACKLIST = new
		AlfaStrArray( "Domain,Feature,ICTObject,Application,Component,StandardPlatform,VendorProduct," + "OrgaUnit,Project,ITResource,ServiceProduct,ServiceItem,Service," + "ServiceOperation,ServiceOperationMethod,ValueNode,ALFA_JOB_SCHEDULE,Demand,Policy",',' );


		#region IAlfaObjectHandler Members

		/// <summary>Method OnInitObject</summary>
		/// <remarks>
		/// Version History
		/// 4804
		/// * PT-21572
		/// </remarks>
		[AlfaMethod("PresentationObjectHandler", "OnInitObject")]
		public override void OnInitObject(AlfaPresentationObject anObject)
		{
			// Only profile objects are adjusted; any other presentation object passes through
			// unchanged.
			if (anObject is AlfaPresentationProfile)
			{
				AlfaButton oButton = anObject.RootButton.FindButtonByName("Wizard");

				if (oButton != null)
					if (oButton.Visible)
					{
						// A visible Wizard button with no class name of its own takes the base
						// instance's class-and-stereotype name; if the instance is not found the
						// name stays empty.
						if (oButton.ClassName == "")
						{
							AlfaInstance obj = Cntx.GetInstance(anObject.BaseReference);
							if (obj != null)
								oButton.ClassName = obj.ClassAndStereotypeName;
						}
					}

				// AuditTrail is hidden when the model-wide audit alias is off, when the object's
				// class cannot be found, or when that class has Audit off; a button that is
				// already hidden is left as it is.
				oButton = anObject.RootButton.FindButtonByName("AuditTrail");
				if (oButton != null)
					if (oButton.Visible)
					{
						AlfaClass objectClass = Cntx.FindClassById(anObject.BaseReference.ClassId);
						if (!Cntx.ModelSource.Alias.Audit || objectClass == null || !objectClass.Audit)
							oButton.Visible = false;
					}
			}
		}

		/// <summary>Method Init</summary>
		/// <remarks>
		/// Version History
		/// 4804
		/// * PT-21591
		/// </remarks>
		protected virtual void Init( AlfaPresentationProfile anObject )
		{
			// Objects of type Profile return before bInitalized is set, so for them
			// artifactManager and artifactClass stay unset and none of the button rules below
			// apply.
			if ( anObject.Type == PresentationProfileType.Profile )
				return;

			if (bInitalized)
				return;

			bInitalized = true;
			artifactManager = SolutionFactory.CreateArtifactManager(Cntx);
			artifactClass = Cntx.ModelSource.FindClassById(anObject.BaseReference.ClassId);

			// AuditTrail is checked again when data loads: the model-wide audit switch hides it
			// here and the class rule below may hide it further; nothing in this method makes it
			// visible again.
			AlfaButton button = anObject.FindButtonByName("AuditTrail");
			if (button != null)
			{
				// aliasovi
				if (!Cntx.ModelSource.Alias.Audit)
					button.Visible = false;
			}

			// Non-artifact classes keep AuditTrail only when they derive from ALFA_QUESTIONARY or
			// BriritorOverridenConfiguration and also have Audit turned on. A button that is
			// already hidden stays hidden.
			if (!artifactClass.HasParent("Artifact"))
			{
				bool bEnab = (artifactClass.HasParent("ALFA_QUESTIONARY")
					|| artifactClass.HasParent("BriritorOverridenConfiguration"))
					&& artifactClass.Audit;

				if (!bEnab && button != null)
					if (button.Visible)
						button.Visible = false;
			}

			// A visible NotifyResponsible button stays visible only when the object has a
			// responsible user and AssignmentConfigDef.IsNotifyResponsibleClass accepts the
			// object; a hidden one is never shown.
			button = anObject.RootButton.FindButtonByName("NotifyResponsible");
			if (button != null && button.Visible)
			{
				if (artifactManager.GetResponsibleUser(anObject.BaseReference).IsEmpty)
					button.Visible = false;
				else
					button.Visible = AssignmentConfigDef.IsNotifyResponsibleClass(Cntx, anObject.BaseReference);
			}

			// button still refers to NotifyResponsible; when it survives the checks above but
			// there is no current person, it stays visible but disabled, matching the error
			// OnExecuteAction raises in that case.
			if (button != null)
				if (button.Visible)
					if (PersonManager.GetCurrentPerson(Cntx).IsEmpty)
						button.Enabled = false;

			// Runs last because the stereotype menu needs artifactClass, which is set above.
			EnableChangeStereotypeButton(anObject);
		}

		/// <summary>Method EnableChangeStereotypeButton</summary>
		/// <remarks>
		/// Version History
		/// 4804
		/// * PT-21592
		/// </remarks>
		protected void EnableChangeStereotypeButton( AlfaPresentationProfile anObject )
		{
			// Profiles without a ChangeStereotype button are left alone.
			AlfaButton changeStereoBtn = anObject.FindButtonByName( "ChangeStereotype");
			if (changeStereoBtn == null)
				return;

			if (!CLASSES_CHANGESTEREOTYPE_BLACKLIST.Contains( artifactClass.Name))
			{
				// Current stereotype of the base instance, used to leave it out of the menu.
				string oCurStereo = Cntx.GetStrValue( anObject.BaseReference, "Stereotype");

				// One child button per stereotype other than the current one; for stereotypes A, B
				// and C with B current, children "ChangeStereotype:A" and "ChangeStereotype:C" are
				// added.
				for (int idx = 0; idx < artifactClass.Stereotypes.Count; idx ++)
				{
					AlfaStereotype stereo = artifactClass.Stereotypes[idx];
					if (stereo.Name != oCurStereo )
					{
						// Each child copies the parent's transaction and operation, and its name
						// carries the stereotype after the colon so OnExecuteAction can recover
						// it.
						AlfaButton mnu = changeStereoBtn.CreateChildButton();
						mnu.Name = "ChangeStereotype:" + stereo.Name;
						mnu.Caption = stereo.Caption;
						mnu.Transaction = changeStereoBtn.Transaction;
						mnu.Operation = changeStereoBtn.Operation;
						mnu.ApplyTo = "BaseInstance";
					}
				}
			}

			// Shown exactly when the button has at least one menu item, so a blacklisted class or
			// a class with only its current stereotype hides it.
			changeStereoBtn.Visible = changeStereoBtn.MenuItems.Count > 0;
		}

		/// <summary>Metoda OnGetData</summary>
		/// <remarks>
		/// Version History
		/// 4804
		/// * PT-21591
		/// </remarks>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetProfileData( AlfaPresentationProfile anObject )
		{
			// Subclass overrides call this first, so Init's button rules apply before theirs.
			Init( anObject );
		}

		/// <summary>Method OnBeforeEdit</summary>
		/// <remarks>
		/// Version History
		/// 4804
		/// * PT-21587
		/// </remarks>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public virtual void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "Edit")
				{
					try
					{
						// When the server option allows changes to one's own authorization, the
						// self-edit check is skipped entirely.
						if( Cntx.ModelSource.Alias.ServerOptions.EnableChangesToOwnAuthorization )
							return;

					
						// Only an Edit action started from the button named Edit is checked; an
						// Edit action with no button or another button passes.
						if (anInfo.Button == null || anInfo.Button.Name != "Edit")
							return;
						
						AlfaInstance oPerson = Cntx.GetInstance(anObject.BaseReference);
						if (oPerson == null)
							return;
						
						// The check applies only to Person instances; other classes are editable
						// here.
						if (oPerson.Class.Name != "Person")
							return;						

						// References are compared as strings; when the edited Person is the
						// current user's own record the thrown error ends in ErrorState.
						string sCurrentUser = Cntx.ModelSource.User.Reference.ToString();							
						if (oPerson.Reference.ToString() == sCurrentUser)
							throw new AlfaSolutionException(Tr.Translate("The current user's permissions cannot be edited."));															
					}						
					catch (Exception oEx)
					{
						anObject.ErrorState.Set(oEx);
					}
				}			}						
			catch (Exception oEx)
			{
				anObject.ErrorState.Set(oEx);
			}
		}		

		/// <summary>Method OnAfterEdit</summary>
		/// <remarks>
		/// Version History
		/// 4842
		/// * PT-35885
		/// </remarks>
		[AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
		public virtual void OnAfterEdit(AlfaPresentationProfile anObject, AlfaActionInfo anInfo, Boolean bRes)
		{
			// When bRes is false nothing is done, so no publication starts.
			if (!bRes)
				return;

			try
			{
				// PublishObject is the only action handled here; other names are ignored.
				if( anInfo.Name == "PublishObject" )
				{
					ExecutePublishObject( anObject, anInfo );					
					return;
				}						
			}
			catch( Exception oEx )
			{
				anObject.ErrorState.Set( oEx );
			}
		}

		/// <summary>Method ExecutePublishObject</summary>
		/// <remarks>
		/// Version History
		/// 4842
		/// * PT-35885
		/// </remarks>
		private void ExecutePublishObject( AlfaPresentationProfile anObject, AlfaActionInfo anInfo )
		{
			AlfaModelSource oModel = anObject.ModelSource;
			// Solution options choose between queued (asynchronous) publication and immediate
			// publication with navigation to the result.
			var oOptions = SolutionOptionsManager.GetOptions( oModel.Context );

			if( oOptions.AsynchronousPublication )
			{
				PrideRen.ObjectPublication.IObjectPublisher oObjectPublisher;

				PrideRen.ObjectPublication.ObjectViewPublishingManager oManager = 
					new PrideRen.ObjectPublication.ObjectViewPublishingManager( anObject.ModelSource.Context );

				oObjectPublisher = oManager.CreatePublisher( anObject );
				// Without a publisher the method returns silently and anInfo is left unchanged.
				if( oObjectPublisher == null )
					return;

				// A failed preparation throws, which OnAfterEdit records in ErrorState before
				// anything is queued.
				if( !oObjectPublisher.PreparePublishing( anObject.BaseReference , anObject , null ) )
					throw new AlfaSolutionException( SolTr.Translate( "Could not publish the object." ) );

				//Create offline context when creating content							
				String sPublishObjectOffline = XmlSerializableUtils.WriteXml(oObjectPublisher.DocInfo);

				//Collect database table usage data for the offline object publication
				AlfaCore.DatabaseTableUsageModel.DatabaseTablesUsage publishingObjectDatabaseTablesUsage = null;
				try
				{
					 // The serialized DocInfo is passed along so table usage is gathered for the
					 // same publication description that is queued.
					 publishingObjectDatabaseTablesUsage = oObjectPublisher.GetPublishingObjectDatabaseTablesUsage( anObject.BaseReference , anObject , sPublishObjectOffline );
				}
				catch (Exception ex)
				{
					// A failure here is logged with the base reference and replaced by an empty
					// usage object, so queuing still goes ahead.
					LogHelper.WriteError(LogSubjects.General, string.Format( AlfaCore.Tr.Translate( "Error occurred while collecting database table usage data for the object publication of base ref: {0}, error message: {1}" ) , anObject.BaseReference.ToString() , ex.Message ) , ex );
					publishingObjectDatabaseTablesUsage = new AlfaCore.DatabaseTableUsageModel.DatabaseTablesUsage();
				}

				// The returned GUID string identifies the queued job and is shown to the user in
				// the message below.
				String sMessageGuid = PrideRen.OfflineExecution.OfflinePublicationManager.QueueObjectPublication( anObject , sPublishObjectOffline , publishingObjectDatabaseTablesUsage );
				
				// No navigation follows, because the result is produced later by the queued job.
				anInfo.NextOperation = ButtonOperation.NoAction;
				anInfo.Message = 
					String.Format( 
						SolTr.Translate( "{0} has been submitted for asynchronous execution. You will receive an event feedback message upon completion." )
						, sMessageGuid
					);
			}
			else
			{
				PrideRen.ObjectPublication.ObjectViewPublishingManager oManager = new PrideRen.ObjectPublication.ObjectViewPublishingManager( anObject.ModelSource.Context );
				// Immediate path: the object is published at once and the resulting document is
				// opened.
				AlfaRefImage oResult = oManager.PublishObject( anObject );

				// An empty result reference means publication failed; the thrown error goes to
				// ErrorState and no navigation happens.
				if( AlfaReference.IsNullOrEmpty( oResult.Reference ) )
					throw new AlfaSolutionException( SolTr.Translate( "Object publication failed." ) );

				// The published reference must map to a document node, whose path and reference
				// become the navigation target.
				DocNodeInfo oDocinfo = oModel.DocManager.FindDocumentByReference( oResult.Reference );
				if( oDocinfo == null )
					throw new AlfaSolutionException( SolTr.Translate( "Object publication IDOC node was not found." ) );

				anInfo.NextOperation = ButtonOperation.Navigate;
				anInfo.ResultFile = oDocinfo.Path;
				anInfo.Reference = oDocinfo.Reference;
			}
		}		

		/// <summary>Metoda OnExecuteAction</summary>
		/// <remarks>
		/// Version History
		/// 4804
		/// * PT-21590
		/// </remarks>
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction( AlfaPresentationObject anObject,AlfaActionInfo anInfo )
		{
			try
			{
				// Names handled by the switch also fall through to the ChangeStereotype prefix
				// check below; names not in the switch reach only that check.
				switch ( anInfo.Name )
				{
					case "ChangeStatus":
						// With no release status to change to, an error is raised; otherwise the
						// framework goes on to edit the object.
						if ( Cntx.ReleaseStatusManager.GetChangeToReleaseStatuses( anObject.BaseReference ).Count == 0 )
							throw new AlfaSolutionException( SolTr.Translate( "The status cannot be changed." ) );

						anInfo.NextOperation = ButtonOperation.Edit;
						break;
					case "MarkReviewed":
						{
							// Marking as reviewed needs a Person for the current user; without one
							// an error is raised.
							AlfaReference oCurrPerson = PersonManager.GetCurrentPerson( Cntx );
							if( oCurrPerson.IsEmpty )
								throw new AlfaSolutionException( SolTr.Translate( "The current person has not been found." ) );

							DateTime dtRevDate = DateTime.Today;
							// Review date is today; the returned count is how many monitor entries
							// were updated.
							int iActCnt = MonitorManager.SetObjectReviewDate( Cntx , anObject.BaseReference , oCurrPerson , dtRevDate );

							
							anInfo.NextOperation = ButtonOperation.NoAction;

							String msg = "";
							// A count of 0 means the object is not covered by any inactivity
							// monitor, so a different message is shown and no date is reported.
							if( iActCnt > 0 )
								msg = SolTr.Translate( "The object has been marked as reviewed on: " ) + dtRevDate.ToShortDateString();
							else
								msg = SolTr.Translate( "The object is not monitored by inactivity monitors." );

							anInfo.Message = msg;
						}
						break;

					case "NotifyResponsible":
						{
							AlfaReference oCurrPerson = PersonManager.GetCurrentPerson( Cntx );
							if( oCurrPerson.IsEmpty )
								throw new AlfaSolutionException( SolTr.Translate( "The current person has not been found." ) );

							// Both the current person and a ResponsibleUser value are required
							// before an assignment is created.
							AlfaReference oResponsible = Cntx.GetRefValue( anObject.BaseReference , "ResponsibleUser" );
							if( oResponsible.IsEmpty )
								throw new AlfaSolutionException( SolTr.Translate( "The object has not been assigned a responsible user." ) );

							AssignmentConfigDef oAssignmentCfg = AssignmentConfigDef.GetFromDB( Cntx );
							// Expiry is today plus the configured period in days; with a period of
							// 7, an action run today expires in a week.
							DateTime dtExpiry = DateTime.Today.AddDays( oAssignmentCfg.NotifyResponsiblePeriod );

							// A new Assignment instance is created, linked from the current person
							// to the responsible user for this object, and handed back in
							// anInfo.Instance so the framework opens it for editing.
							AlfaInstance oAssignmentInstance = Cntx.CreateInstance( "Assignment" );
							AssignmentManager.CreateAssignment( Cntx , oAssignmentInstance.Reference , "" , AssignmentType.Optional , dtExpiry , anObject.BaseReference , oCurrPerson , oResponsible );
							anInfo.Instance = oAssignmentInstance;
							anInfo.NextOperation = ButtonOperation.Edit;							
						}

						break;

					case "ShiftTime":
						// The single base reference is wrapped in an array for the shift
						// preparation, which fills anInfo itself.
						ObjectLifeCycleManagerHelper.PrepareShiftOperation( Cntx , new AlfaRefArray( anObject.BaseReference ) , anInfo );
						break;
					default:
						break;
				}

				if ( anInfo.Name.StartsWith( "ChangeStereotype:" ) )
				{
					// "ChangeStereotype:Production" splits into two parts and the second is the
					// target stereotype; a name containing another colon gives more parts and
					// nothing is changed.
					AlfaStrArray arrName = new AlfaStrArray( anInfo.Name , ":" );
					if ( arrName.Count == 2 )
						artifactManager.ChangeStereotype( anObject.BaseReference , arrName[ 1 ] );
				}
			}
			catch ( Exception oEx )
			{
				anObject.ErrorState.Set( oEx );
			}
		}


		/// <summary>Metoda OnBeforeSendMail</summary>
		/// <remarks>
		/// Version History
		/// 4804
		/// </remarks>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeSendMail")]
		public void OnBeforeSendMail( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{		
				// An empty EMail value raises an error; otherwise the address is validated and
				// returned in anInfo.Message.
				string oEMail = Cntx.GetStrValue( anObject.BaseReference, "EMail" );
				if ( oEMail == "" )
					throw new AlfaSolutionException( SolTr.Translate( "Email addresses are not defined for the selected persons." ) );

				// An exception from validation ends in ErrorState and leaves Message unset.
				AlfaCore.SecurityUtils.ValidateEMail( oEMail );
				anInfo.Message = oEMail;
			}
			catch ( Exception oEx )
			{
				anObject.ErrorState.Set( oEx);
			}
		}

		#endregion
	}

	/// <summary> Handler for ALFA_PROJECT profiles. </summary>
	/// <remarks>
	/// Version History
	/// 4803
	/// </remarks>
	public class ProjectProfileHandler : ObjectProfileHandler_30
	{
		/// <summary>
		/// Both managers are created in OnGetProfileData and reused by OnExecuteAction.
		/// </summary>
		private JIRAIntegrationManagerBase jiraManager = null;
		private MicrosoftProjectIntegrationManagerBase mppManager = null;

		#region IAlfaObjectHandler Members

		/// <summary>Method OnInitObject</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnInitObject" )]
		public override void OnInitObject( AlfaPresentationObject anObject )
		{
			base.OnInitObject( anObject );
		}

		/// <summary>Method OnGetProfileData</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		/// 5801
		/// PC-06 JIRA management class refactoring
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
		public override void OnGetProfileData( AlfaPresentationProfile anObject )
		{
			// Base first, so Init's button rules run before the integration managers change
			// buttons.
			base.OnGetProfileData( anObject );

			AlfaExtensionManager extensionManager = new AlfaExtensionManager( Cntx.ModelSource );
			extensionManager.ReadXml();
			
			// Each integration is set up in its own try, so a failure in one does not stop the
			// other; errors are added to ErrorState.Details instead of replacing the error state.
			try
			{
				jiraManager = extensionManager.CreateSolutionManager<JIRAIntegrationManagerBase>( AlfaExtensions.JIRA , "AlfaProjectJIRAIntegrationManager" , true );
				// CreateSolutionManager may return null, in which case the buttons are left as
				// they are.
				jiraManager?.EnableButtons( anObject );
			}
			catch ( Exception e )
			{
				anObject.ErrorState.Details.Add( new ErrorState { Error = AppError.Error, Message = e.Message } );
			}

			try
			{
				mppManager = extensionManager.CreateSolutionManager<MicrosoftProjectIntegrationManagerBase>( AlfaExtensions.MSPP , "MPPIntegrationManager" , true );
				if ( mppManager != null )
				{
					mppManager.EnableButtons( anObject );
				}
			}
			catch ( Exception e )
			{
				anObject.ErrorState.Details.Add( new ErrorState { Error = AppError.Error, Message = e.Message } );
			}
		}

		/// <summary>Method OnExecuteAction</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		///
		/// 5801
		/// PC-06 JIRA management class refactoring
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnExecuteAction" )]
		public override void OnExecuteAction( AlfaPresentationObject anObject , AlfaActionInfo anInfo )
		{
			try
			{
				// The two sync actions go to the integration manager created during data load;
				// every other action goes to the base handler.
				switch ( anInfo.Name )
				{
					case "SyncWithJIRAStructure":
						jiraManager.SynchronizeWithJIRAStructure( anObject , anInfo );

						break;

					case "SyncWithJIRAData":
						jiraManager.SynchronizeWithJIRAData( anObject , anInfo );

						break;

					default:
						base.OnExecuteAction( anObject , anInfo );

						break;
				}
			}
			catch ( Exception oEx )
			{
				anObject.ErrorState.Set( oEx );
			}
		}

		/// <summary>Method OnAfterEdit</summary>
		/// <remarks>
		/// Version History
		/// 5802
		/// PC-22
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnAfterEdit" )]
		public override void OnAfterEdit( AlfaPresentationProfile anObject , AlfaActionInfo anInfo , bool bRes )
		{
			try
			{
				// The export case is checked before bRes is consulted; it navigates only when the
				// activator exists and its CreatedMPPFile global holds a non-blank path.
				if ( ( anInfo.Name == "ExportSelectedProjectAsMPP" ) ) 
				{
					if ( anObject.Activator != null )
					{
						string filePath = ( string ) anObject.Activator.Globals[ "CreatedMPPFile" ];

						if ( !string.IsNullOrWhiteSpace( filePath ) )
						{
							FileInfo fiOut = new FileInfo( filePath );
							anInfo.NextOperation = ButtonOperation.Navigate;
							// Only the file name, not its directory, is handed back as ResultFile.
							anInfo.ResultFile = fiOut.Name;
							return;
						}
					}               
				}
				
				// Any other case falls to the base, which does nothing when bRes is false.
				base.OnAfterEdit( anObject , anInfo , bRes );
			}
			catch ( Exception oEx )
			{
				anObject.ErrorState.Set( oEx );
			}
		}

        #endregion
    }

	/// <summary> Handler for ALFA_SPL profiles. </summary>
	/// <remarks>
	/// Version History
	/// 4802
	/// *JIRAService added
	/// </remarks>
	public class SPL_ProfileHandler: ObjectProfileHandler_30
	{
		/// <summary>
		/// Unlike the project handler, this class creates its integration manager in OnInitObject.
		/// </summary>
		private JIRAIntegrationManagerBase jiraManager = null;

		#region IAlfaObjectHandler Members

		/// <summary>Method OnInitObject</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		///
		/// 5801
		/// PC-06 JIRA management class refactoring
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnInitObject" )]
		public override void OnInitObject( AlfaPresentationObject anObject )
		{
			base.OnInitObject( anObject );

			AlfaExtensionManager extensionManager = new AlfaExtensionManager( Cntx.ModelSource );
			extensionManager.ReadXml();

			// A null result leaves the buttons unchanged; exceptions here are not caught.
			jiraManager = extensionManager.CreateSolutionManager<JIRAIntegrationManagerBase>( AlfaExtensions.JIRA , "JIRAVersionIntegrationManager" , true );
			jiraManager?.EnableButtons( anObject );
        }


		/// <summary>Method OnGetProfileData</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
		public override void OnGetProfileData( AlfaPresentationProfile anObject )
		{
			// Base first so Init runs; the version buttons below depend on the NextVersion and
			// PreviousVersion links.
			base.OnGetProfileData(anObject);

			// check to see if some item is already been replaced by this SPL
			// if so disable create new versions
			AlfaReference oNewVersionRef = Cntx.GetRefValue(anObject.BaseReference, "NextVersion");

			AlfaButton oButton = anObject.FindButtonByName("CreateNewVersion");
			if (oButton != null)
				oButton.Enabled = oNewVersionRef.IsEmpty;

			oButton = anObject.FindButtonByName("CreateNewVersionPredecessor");
			if (oButton != null)
				oButton.Enabled = !oNewVersionRef.IsEmpty;

			oButton = anObject.FindButtonByName("CreateNewVersionSuccessor");
			if( oButton != null )
			{
				// CreateNewVersionSuccessor is enabled only when the object has a PreviousVersion.
				AlfaReference oPrevVersionRef = Cntx.GetRefValue(anObject.BaseReference, "PreviousVersion");
				oButton.Enabled = !oPrevVersionRef.IsEmpty;
			}
		}

		/// <summary>Method OnCreateInstance</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnCreateInstance" )]
		public void OnCreateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				switch ( anInfo.Name )
				{
					case "CreateNewVersion":
						// anInfo.Reference is passed on as the second reference of the new-version
						// call.
						StandardPlatformManager.CreateNewVersion(Cntx, anObject.BaseReference, anInfo.Reference);
						break;

					case "CreateNewVersionPredecessor":
						StandardPlatformManager oManager = new StandardPlatformManager(Cntx);
						// The flag is true for the predecessor case and false in the successor
						// case below; otherwise the two calls are the same.
						oManager.CreateNewInterimVersion(anObject.BaseReference, anInfo.Reference, true);						
						break;

					case "CreateNewVersionSuccessor":
						StandardPlatformManager oManager1 = new StandardPlatformManager(Cntx);
						oManager1.CreateNewInterimVersion(anObject.BaseReference, anInfo.Reference, false);						
						break;

					default:
						break;
				}
			}
			catch ( Exception oEx )
			{
				anObject.ErrorState.Set( oEx );
			}
		}


		/// <summary>Method OnExecuteAction</summary>
		/// <remarks>
		/// Version History
		/// 4802
		/// *JIRAService added
		///
		/// 5801
		/// PC-06 JIRA management class refactoring
		/// </remarks>
        [ AlfaMethod( "PresentationObjectHandler" , "OnExecuteAction" ) ]
        public override void OnExecuteAction( AlfaPresentationObject anObject , AlfaActionInfo anInfo )
        {
            try
            {
                switch ( anInfo.Name )
                {
                    case "SyncWithJIRAStructure":
						jiraManager.SynchronizeWithJIRAStructure( anObject , anInfo );

						break;

                    case "SyncWithJIRAData":
                        jiraManager.SynchronizeWithJIRAData( anObject , anInfo );

                        break;

                    default:
                        base.OnExecuteAction( anObject , anInfo );

                        break;
                }
            }
            catch ( Exception oEx )
            {
                anObject.ErrorState.Set( oEx );
            }
        }

		#endregion
    }


	/// <summary>Handler for ITResource profiles. </summary>
	/// <remarks>
	/// Version History
	/// 4803
	/// * PT-21284
	/// </remarks>
	public class SPLEL_ProfileHandler: ObjectProfileHandler_30
	{
		#region IAlfaObjectHandler Members

		/// <summary>
		/// Set in OnInitObject and used by OnExecuteAction for the sync actions.
		/// </summary>
		private JIRAIntegrationManagerBase jiraManager = null;

		/// <summary>Method OnInitObject</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		///
		/// 5801
		/// PC-06 JIRA management class refactoring
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnInitObject" )]
		public override void OnInitObject( AlfaPresentationObject anObject )
		{
			base.OnInitObject( anObject );
			List< string > errors = new List< string >();

			AlfaExtensionManager extensionManager = new AlfaExtensionManager( Cntx.ModelSource );
			extensionManager.ReadXml();

			try
			{
				// Exceptions from creating the manager or enabling its buttons are collected into
				// the local errors list.
				jiraManager = extensionManager.CreateSolutionManager<JIRAIntegrationManagerBase>( AlfaExtensions.JIRA , "JIRAComponentIntegrationManager" , true );
				jiraManager?.EnableButtons( anObject );
			}
			catch ( Exception oEx )
			{
				errors.Add( oEx.Message );
			}
		}


		/// <summary>Method OnExecuteAction</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		///
		/// 5801
		/// PC-06 JIRA management class refactoring
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler" , "OnExecuteAction" )]
		public override void OnExecuteAction( AlfaPresentationObject anObject , AlfaActionInfo anInfo )
		{
			try
			{
				// The two sync actions go to the manager from OnInitObject; everything else goes
				// to the base handler.
				switch ( anInfo.Name )
				{
					case "SyncWithJIRAStructure":
						jiraManager.SynchronizeWithJIRAStructure( anObject , anInfo );

						break;

					case "SyncWithJIRAData":
						jiraManager.SynchronizeWithJIRAData( anObject , anInfo );

						break;

					default:
						base.OnExecuteAction( anObject , anInfo );

						break;
				}
			}
			catch ( Exception oEx )
			{
				anObject.ErrorState.Set( oEx );
			}
		}

        #endregion
    }


    /// <summary>Handler for ServiceProduct profiles. </summary>
	[AlfaClass( "PresentationObjectHandler" )]
	public class SRVPRD_ProfileHandler : ObjectProfileHandler_30
	{
		#region IAlfaObjectHandler Members

		/// <summary>Method OnGetProfileData</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
		public override void OnGetProfileData( AlfaPresentationProfile anObject )
		{
			// Base first; the SLA buttons then follow whether the product already references an
			// SLA.
			base.OnGetProfileData(anObject);

			// With no SLA, Create and Copy are enabled and Delete, Open and Edit disabled; with an
			// SLA it is the other way round.
			AlfaReference oSla = Cntx.GetRefValue(anObject.BaseReference, "SLA");

			AlfaButton oButton = anObject.FindButtonByName("CreateSLA");
			if (oButton != null)
				oButton.Enabled = oSla.IsEmpty;

			oButton = anObject.FindButtonByName("CopySLA");
			if (oButton != null)
				oButton.Enabled = oSla.IsEmpty;

			oButton = anObject.FindButtonByName("DeleteSLA");
			if (oButton != null)
				oButton.Enabled = !oSla.IsEmpty;

			oButton = anObject.FindButtonByName("OpenSLA");
			if (oButton != null)
				oButton.Enabled = !oSla.IsEmpty;

			oButton = anObject.FindButtonByName("EditSLA");
			if (oButton != null)
				oButton.Enabled = !oSla.IsEmpty;
		}

		/// <summary>Method OnBeforeEdit</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnBeforeEdit" )]
		public override void OnBeforeEdit( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				// EditSLA edits the referenced SLA instead of the product: Instance is cleared and
				// Reference points at the SLA; other actions keep the base self-edit check.
				if ( anInfo.Name == "EditSLA" )
				{
					anInfo.Instance = null;
					AlfaReference oSla = Cntx.GetRefValue( anObject.BaseReference , "SLA" );
					if ( oSla.IsEmpty )
						throw new AlfaSolutionException( SolTr.Translate( "Selected service product does not have service level agreement." ) );

					anInfo.Reference = oSla;
				}
				else
					base.OnBeforeEdit( anObject , anInfo );
			}
			catch ( Exception oEx )
			{
				anObject.ErrorState.Set( oEx );
			}
		}

		/// <summary>Method OnCreateInstance</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnCreateInstance" )]
		public void OnCreateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				// The new instance supplied by the framework in anInfo.Instance is turned into the
				// product's SLA.
				if ( anInfo.Name == "CreateSLA" )
				{
					ServiceProductManager oManager = new ServiceProductManager( Cntx );
					oManager.CreateSLA( anInfo.Instance , anObject.BaseReference );
				}

			}
			catch ( Exception oEx )
			{
				anObject.ErrorState.Set( oEx );
			}
		}

		/// <summary>Method OnAddInstance</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnAddInstance" )]
		public void OnAddInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				// anInfo.Reference holds the product picked in the CopySLA selector; the copy is
				// returned in anInfo.Instance.
				if ( anInfo.Name == "CopySLA" )
				{
					ServiceProductManager oManager = new ServiceProductManager( Cntx );
					anInfo.Instance = oManager.CopySLA( anObject.BaseReference , anInfo.Reference );
				}

			}
			catch ( Exception oEx )
			{
				anObject.ErrorState.Set( oEx );
			}
		}

		/// <summary>Method OnDeleteInstance</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnDeleteInstance" )]
		public void OnDeleteInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				if ( anInfo.Name == "DeleteSLA" )
				{
					// Deleting requires an existing SLA; Instance is cleared before the SLA
					// instance is deleted.
					AlfaReference oSla = Cntx.GetRefValue( anObject.BaseReference , "SLA" );
					if ( oSla.IsEmpty )
						throw new AlfaSolutionException( SolTr.Translate( "Selected service product does not have service level agreement." ) );

					anInfo.Instance = null;
					Cntx.DeleteInstance( oSla );
				}

			}
			catch ( Exception oEx )
			{
				anObject.ErrorState.Set( oEx );
			}
		}

		/// <summary>Method OnBeforeNavigate</summary>
		/// <remarks>
		/// Version History
		/// 4803
		/// Handler split to multiple smaller handlers.
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnBeforeNavigate" )]
		public void OnBeforeNavigate( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				// Navigation for OpenSLA is redirected to the SLA, with an error when the product
				// has none.
				if ( anInfo.Name == "OpenSLA" )
				{
					AlfaReference oSla = Cntx.GetRefValue( anObject.BaseReference , "SLA" );
					if ( oSla.IsEmpty )
						throw new AlfaSolutionException( SolTr.Translate( "Selected service product does not have service level agreement." ) );

					anInfo.Reference = oSla;
				}

			}
			catch ( Exception oEx )
			{
				anObject.ErrorState.Set( oEx );
			}
		}

        /// <summary>Method OnGetSelector</summary>
        /// <remarks>
        /// Version History
        /// 4803
        /// Handler split to multiple smaller handlers.
        /// </remarks>
        [ AlfaMethod( "PresentationObjectHandler" , "OnGetSelector" ) ]
        public void OnGetSelector( AlfaPresentationObject anObject , AlfaActionInfo anInfo )
        {
            try
            {
                // The CopySLA selector allows one pick among ServiceProduct instances whose SLA is
                // not null, which supplies the reference OnAddInstance copies from.
                if ( anInfo.Name == "CopySLA" )
                {
                    anInfo.SelectorInfo.MultiSelect = false;
                    anInfo.SelectorInfo.Caption = SolTr.Translate( "Select Service Product to Copy SLA From" );
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                    anInfo.SelectorInfo.SelectableClasses.Add( "ServiceProduct" );

                    anInfo.SelectorInfo.AddClassSql( "ServiceProduct" , "SLA IS NOT NULL" );
                }
            }
            catch ( Exception oEx )
            {
                anObject.ErrorState.Set( oEx );
            }
        }

        #endregion

    }

    /// <summary>Extension of ObjectProfileHandler that is specific to VP Profiles. contains Technopedia Assignment button.</summary>
    /// <remarks>
    /// Version History
    /// 4842
    /// * PT-35935
    /// </remarks>
    [AlfaClass( "PresentationObjectHandler" )]
	public class VDR_ProfileHandler : ObjectProfileHandler_30
	{
		#region IAlfaObjectHandler Members

		/// <summary>
		/// Null until the first OnGetData, so the manager is created and the buttons are set only
		/// once per handler instance.
		/// </summary>
		TechnopediaManager tpMngr = null;

			/// <summary>Method OnGetData</summary>
			/// <remarks>
			/// Version History
			/// 4842
			/// * PT-35935
			/// </remarks>
			[AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
		public override void OnGetProfileData(AlfaPresentationProfile anObject)
		{
			base.OnGetProfileData(anObject);

			if( tpMngr == null )
			{
				this.tpMngr = new TechnopediaManager( Cntx );
				// Button states follow tpMngr.IsActive and are set by
				// VP_ProfileHandler.EnableButtons.
				VP_ProfileHandler.EnableButtons( anObject , tpMngr.IsActive );
			}
		}

		/// <summary>Method OnAddInstance</summary>
		/// <remarks>
		/// Version History
		/// 4842
		/// * PT-35935
		/// </remarks>
		[AlfaMethod( "PresentationObjectHandler", "OnAddInstance" )]
		public void OnAddInstance( AlfaPresentationObject anObject , AlfaActionInfo anInfo )
		{
			try
			{
				if( anInfo.Name == "AssignToTechnopedia" )
					return;
			}
			catch ( Exception oEx )
			{
				anObject.ErrorState.Set( oEx );
			}
		}

		#endregion
	}
}
