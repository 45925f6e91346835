/*
 * Backs three configuration screens. CONF_BusinessQuestionsOptOut lists business questions with a
 * flag that shows whether any opt-out record exists for each one. It creates or deletes those
 * records per profile or per user, using SQL built against the opt-out class's table.
 * CONF_ClassSettingsDataSet swaps the relation grid for a single message row when cost or income
 * relations are opened for anything other than a plain Project class. CONF_ConsistencyMonitors
 * lists monitors, fills defaults on creation and sets the visibility of a reference-data button.
 * Each attributed entry point catches exceptions and records them in the presentation object's
 * error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest;
using PrideRen;

namespace ITPlanSolution
{
		
	
	
	/// <summary>
	/// Configuration for BusinessQuestions OPT OUT
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class CONF_BusinessQuestionsOptOut : AlfaExecutable
	{
		
		/// <summary>
		/// Both class handles are resolved by name in Initialize; they stay null until it has run.
		/// </summary>
		protected AlfaClass aBusinessQuestionClass;
		protected AlfaClass aBusinessQuestionOptOutClass;
		/// <summary>
		/// User profiles cached by Initialize; OptOutAllProfiles writes one record per entry, so an
		/// empty list writes nothing.
		/// </summary>
		protected AlfaUserProfileArray profiles = new AlfaUserProfileArray();
		/// <summary>
		/// Set to false after the first Initialize, so later calls skip every lookup, including
		/// retrying a class lookup that returned null.
		/// </summary>
		protected bool bInit = true;

		public CONF_BusinessQuestionsOptOut()
		{
		}
		
		/// <summary>
		/// Resolves the model classes and the profile list once per handler instance. OnGetData
		/// calls it before building the grid.
		/// </summary>
		protected void Initialize()
		{
			if (bInit)
			{
				if (this.aBusinessQuestionClass == null)
					{this.aBusinessQuestionClass = this.Cntx.ModelSource.FindClassByName("BusinessQuestion");}
				if (this.aBusinessQuestionOptOutClass == null)
					{this.aBusinessQuestionOptOutClass = this.Cntx.ModelSource.FindClassByName("BusinessQuestionOptOut");}
				if(this.profiles.Count == 0)
				{
					// Profiles are read from the database only when the user manager has none
					// loaded yet.
					if(this.Cntx.ModelSource.UserManager.Profiles.Count == 0)
					{
						this.Cntx.ModelSource.UserManager.ReadFromDatabase();
					}
					this.profiles = this.Cntx.ModelSource.UserManager.Profiles;
				}
				this.bInit = false;				
			}
		}
	
		
		/// <summary>
		/// Doubles single quotes so the reference text can sit inside a quoted SQL literal, e.g.
		/// a'b becomes a''b.
		/// </summary>
		private static string SqlValue(AlfaReference aRef)
		{
			return aRef.ToString().Replace("'", "''");
		}
			
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Clearing first means that an early return or an exception leaves the view empty
				// rather than showing the previous grid.
				anObject.DataSet = null;
				Initialize();
				AlfaDataSet ds = this.GetBusinessQuestionsOptOut(anObject);				
				if (ds == null)
					{return;}				
				ds.Info = new AlfaDataSetInfo();
				string headerName = Tr.TranslateMM(aBusinessQuestionClass.Caption);
				// Falls back to the raw class name when the translated caption is empty.
				if (String.IsNullOrEmpty(headerName)) {headerName = aBusinessQuestionClass.Name;}
				ds.Info.CreateColInfo(headerName + " " + aBusinessQuestionClass.GetPropertyCaption("ID",true), ds.GetColIndex("ID"), 8);
				ds.Info.CreateColInfo(headerName + " " + aBusinessQuestionClass.GetPropertyCaption("Name",true), ds.GetColIndex("Name"), 25);
				ds.Info.CreateColInfo(headerName + " " + aBusinessQuestionClass.GetPropertyCaption("ShortName",true), ds.GetColIndex("ShortName"), 20);
				ds.Info.CreateColInfo(SolTr.Translate("Opted Out"), ds.GetColIndex("OptedOut"), 12);
				anObject.DataSet = ds;
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);				
			}			
		}
		
		
		protected virtual AlfaDataSet GetBusinessQuestionsOptOut(AlfaPresentationObject anObject)
		{
			AlfaSql query = new AlfaSql(aBusinessQuestionClass.Name, "ID,Name,ShortName", "ID,Name,ShortName");
			AlfaDataSet ds = Cntx.GetDataSet(query);			
			// Added after the query because the flag is computed per row below, not read from the
			// table.
			ds.AddColumn("OptedOut", AlfaValueType.Boolean, true);
			
			// Runs one SQL query per question row, so cost grows with the number of questions.
			for (Int32 i = 0; i < ds.Count; i++)
			{
				AlfaReference aBQRef = ds[i].Reference;
				// Any row for the question counts, whether it is profile-wide or user-specific;
				// GROUP BY only collapses duplicates per profile, and just the count matters.
				string sql = " SELECT USERPROFILE FROM " + aBusinessQuestionOptOutClass.DBTableName + " WHERE BUSINESSQUESTION ='" + SqlValue(aBQRef) + "' GROUP BY USERPROFILE";
				AlfaDataSet x = Cntx.ModelSource.GetDataSetSql(sql);
				if(x.Count > 0)
					{ds.PutValue(i, "OptedOut", true);}
				else
					{ds.PutValue(i, "OptedOut", false);}
			}
			return ds;
		}
		
				
		
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public virtual void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaRefArray selected = anObject.GetSelection();
 
				// Only the "OptOutProfile" action is handled. The action's reference is used as
				// the profile and each selected row as a business question.
				if(anInfo.Name == "OptOutProfile")
				{				
					for (Int32 i = 0; i < selected.Count; i++)
						{this.OptOutProfile(anInfo.Reference, selected[i]);} 
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);			
			}
		}

		/// <summary>
		/// Returns Person rows whose PROFILES value contains the given profile reference.
		/// </summary>
		protected AlfaDataSet GetProfileUsers(AlfaReference aUserProfile)
		{
			AlfaSql query = new AlfaSql("Person", "PROFILES","");
			query.Where = " PROFILES CONTAINS '" + SqlValue(aUserProfile) + "'";
			return Cntx.GetDataSet(query);
		}
		
		
		/// <summary>
		/// Opts every cached profile out of one question; it depends on profiles having been loaded
		/// by Initialize.
		/// </summary>
		protected void OptOutAllProfiles(AlfaReference aBusinessQuestion)
		{
			for(Int32 i=0; i < this.profiles.Count; i++)
			{
				AlfaUserProfile profile = this.profiles[i];
				OptOutProfile(profile.Reference, aBusinessQuestion);
			}
		}
		
		
		protected void OptOutProfile(AlfaReference aUserProfile, AlfaReference aBusinessQuestion)
		{
			// Looks only for a profile-wide record (A_USER empty), so a user-specific record for
			// the same profile does not block creating one.
			string sql = $"SELECT 1 AS TOTAL FROM {aBusinessQuestionOptOutClass.DBTableName} WHERE BUSINESSQUESTION='{SqlValue(aBusinessQuestion)}' AND A_USER IS NULL AND USERPROFILE='{SqlValue(aUserProfile)}'";
			AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sql);
			if (ds.Count == 0)
			{
				// Values are written to a new instance of the opt-out class; no user is set, which
				// marks the record as profile-wide.
				AlfaInstance instOptOut = this.Cntx.ModelSource.CreateInstance(aBusinessQuestionOptOutClass);
				instOptOut.PutValue("BusinessQuestion", aBusinessQuestion);
				instOptOut.PutValue("UserProfile", aUserProfile);
				instOptOut.PutValue("OptOutDate", DateTime.Now);
			}
		}
			
		
		/// <summary>
		/// Opts one user out of a question for every profile the user can execute; an unknown user
		/// returns without writing.
		/// </summary>
		protected void OptOutUser(AlfaReference aBusinessQuestion, AlfaReference aUserRef)
		{		
			AlfaUser user = this.Cntx.ModelSource.UserManager.ReadUser(aUserRef);
			if(user == null)
				{return;}
			for (Int32 i = 0; i < user.ExecutableProfiles.Count; i++)
			{
				AlfaReference aUserProfileRef = user.ExecutableProfiles[i].Reference;
				// A profile-wide record already covers the user, so either kind of existing row
				// suppresses a duplicate.
				string sql = $"SELECT 1 AS TOTAL FROM {aBusinessQuestionOptOutClass.DBTableName} WHERE BUSINESSQUESTION='{SqlValue(aBusinessQuestion)}' AND (A_USER IS NULL OR A_USER = '{SqlValue(aUserRef)}') AND USERPROFILE='{SqlValue(aUserProfileRef)}'";
				AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sql);
				if (ds.Count == 0)
				{
					AlfaInstance instOptOut = this.Cntx.ModelSource.CreateInstance(aBusinessQuestionOptOutClass);
					instOptOut.PutValue("BusinessQuestion", aBusinessQuestion);
					instOptOut.PutValue("UserProfile", aUserProfileRef);
					instOptOut.PutValue("User", aUserRef);
					instOptOut.PutValue("OptOutDate", DateTime.Now);
				}
			}													
		}
		
		
		/// <summary>
		/// Like OptOutUser but for the logged-in user, restricted to the one given profile; a null
		/// or empty profile returns at once.
		/// </summary>
		protected void OptOutCurrentUserForProfile(AlfaReference aBusinessQuestion, AlfaReference aUserProfile)
		{
			AlfaUser aUser = this.Cntx.ModelSource.User;
			if (AlfaReference.IsNullOrEmpty(aUserProfile)) 
				{return;}
			for (Int32 i = 0; i < aUser.ExecutableProfiles.Count; i++)
			{				
				// Profiles are matched by their string form, so only the entry equal to
				// aUserProfile is processed.
				if(aUser.ExecutableProfiles[i].Reference.ToString() != aUserProfile.ToString())
					{continue;}
				string sql = $"SELECT 1 AS TOTAL FROM {aBusinessQuestionOptOutClass.DBTableName} WHERE BUSINESSQUESTION='{SqlValue(aBusinessQuestion)}' AND (A_USER IS NULL OR A_USER = '{SqlValue(aUser.Reference)}') AND USERPROFILE='{SqlValue(aUserProfile)}'";
				AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sql);
				if (ds.Count == 0)
				{
					AlfaInstance instOptOut = this.Cntx.ModelSource.CreateInstance(aBusinessQuestionOptOutClass);
					instOptOut.PutValue("BusinessQuestion", aBusinessQuestion);
					instOptOut.PutValue("UserProfile", aUserProfile);
					instOptOut.PutValue("User", aUser.Reference);
					instOptOut.PutValue("OptOutDate", DateTime.Now);
				}
			}													
		}



		/// <summary>
		/// Deletes only profile-wide records for the question; user-specific opt-outs remain.
		/// </summary>
		private void RevokeOptOutAllProfiles(AlfaReference aBusinessQuestion)
		{
			string sql = $"SELECT REFSTR FROM {aBusinessQuestionOptOutClass.DBTableName} WHERE BUSINESSQUESTION='{SqlValue(aBusinessQuestion)}' AND A_USER IS NULL ";
			AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sql);
			for (Int32 i = 0; i<ds.Count; i++)
			{
				AlfaReference aRef = ds.GetReference(i, "REFSTR");
				this.Cntx.ModelSource.DeleteInstance(aRef);
			}
		}
		
		/// <summary>
		/// Deletes profile-wide records for one profile and question, leaving user-specific rows
		/// untouched.
		/// </summary>
		protected void RevokeForProfile(AlfaReference aProfile, AlfaReference aBusinessQuestion)
		{
			string sql = $"SELECT REFSTR FROM {aBusinessQuestionOptOutClass.DBTableName} WHERE BUSINESSQUESTION='{SqlValue(aBusinessQuestion)}' AND A_USER IS NULL AND USERPROFILE = '{SqlValue(aProfile)}'";
			AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sql);
			for (Int32 i = 0; i<ds.Count; i++)
			{
				AlfaReference aRef = ds.GetReference(i, "REFSTR");
				this.Cntx.ModelSource.DeleteInstance(aRef);
			}
		}
		
		/// <summary>
		/// Deletes only the user-specific records matching profile, user and question; a
		/// profile-wide record still applies afterwards.
		/// </summary>
		protected void RevokeForUser(AlfaReference aProfile, AlfaReference aUser, AlfaReference aBusinessQuestion)
		{
			string sql = $"SELECT REFSTR FROM {aBusinessQuestionOptOutClass.DBTableName} WHERE BUSINESSQUESTION='{SqlValue(aBusinessQuestion)}' AND USERPROFILE = '{SqlValue(aProfile)}' AND A_USER = '{SqlValue(aUser)}'";
			AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sql);
			for (Int32 i = 0; i<ds.Count; i++)
			{
				AlfaReference aRef = ds.GetReference(i, "REFSTR");
				this.Cntx.ModelSource.DeleteInstance(aRef);
			}
		}
		
		
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public virtual void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaRefArray selected = anObject.GetSelection();
 
				// Each selected row is a business question. The two action checks are independent,
				// so at most one branch runs for a given name.
				if(anInfo.Name == "OptOutAllProfiles")
				{				
					for (Int32 i = 0; i < selected.Count; i++)					
						{this.OptOutAllProfiles(selected[i]);} 		
				}
				if(anInfo.Name == "RevokeAllProfiles")
				{				
					for (Int32 i = 0; i < selected.Count; i++)
						{this.RevokeOptOutAllProfiles(selected[i]);} 
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);			
			}
			
		}
	
	}
	
	
	[AlfaClass("PresentationObjectHandler")]
	public class CONF_ClassSettingsDataSet: ObjectRelationDataSet
	{
		public CONF_ClassSettingsDataSet()
		{

		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				this.ReadDefinition(anObject);
				// Only named relations are checked; otherwise control falls through to the base
				// handler.
				if(vx.Relation != "")
				{
					string sourceClass = this.Cntx.GetStrValue(anObject.BaseReference, "ClassName");
					string sourceStereotype = this.Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
					bool bNotSupported = false;
					// These three relations are supported only when ClassName is "Project" and
					// Stereotype is empty; e.g. Project with stereotype "X" is rejected.
					if( vx.Relation == "CostTypes" || vx.Relation == "MaintenanceCostTypes" || vx.Relation == "IncomeTypes")
					{                                     
						if(sourceClass != "Project"  || sourceStereotype != "")
							{bNotSupported = true;}
					}
					if(bNotSupported)
					{
						// Disables the buttons, shows a single message row and returns without
						// calling the base, so no relation data is loaded.
						anObject.EnableAllButtons(false);
						AlfaDataSet ds = this.Cntx.CreateDataSet("", "");
						ds.AddColumn("Info", AlfaValueType.String, false);
						ds.AddEmptyRow();						
						ds.SetValue(0, "Info", SolTr.Translate("Settings of this type are not supported."));
						ds.Info = new AlfaDataSetInfo();
						ds.Info.FixedColCount = vx.NumberOfFixedColumns;						
						ds.Info.ShowRowNumbers = false;
						ds.Info.CreateColInfo("Info", 0, 100, true);		
						anObject.DataSet = ds;
						return;
					}
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
			
			// Reached both on the normal path and after a caught exception; only the unsupported
			// branch skips it.
			base.OnGetData(anObject);
		}
	}	
/// <summary>
/// Configuration for Consistency Monitors
/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class CONF_ConsistencyMonitors : MON_MonitorsDataSet
	{

		public CONF_ConsistencyMonitors()
		{
		}
		
		
		/// <summary>
		/// Sets the button's visibility on every data load, before querying monitor rows.
		/// </summary>
		protected override AlfaDataSet GetMonitors(AlfaPresentationObject anObject)
		{
			this.EnableButtons(anObject);
			AlfaSql query = new AlfaSql("ConsistencyMonitor", "ID,Name,StartDate,EndDate,Frequency,Status", "Name");			
			return this.Cntx.GetDataSet(query);						
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// After creating the system monitor, it defaults to running weekly from today
				// until one year later.
				MonitorManager.CreateSystemMonitor(this.Cntx, anInfo.Reference);
				this.Cntx.PutValue(anInfo.Reference, "StartDate", DateTime.Today);
				this.Cntx.PutValue(anInfo.Reference, "EndDate", DateTime.Today.AddYears(1));
				this.Cntx.PutValue(anInfo.Reference, "Frequency", "Weekly");
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}


		/// <summary>
		/// Returns early and leaves visibility unchanged when the button is missing, settings are
		/// absent or updates by external reference data are off. Otherwise the button is shown only
		/// when the reference data manager is active and both the user and the alias allow
		/// UpdateObjects over REST.
		/// </summary>
		private void EnableButtons(AlfaPresentationObject anObj)
		{
			AlfaButton button = anObj.FindButtonByName("RefData");
			if (button == null)
				{return;}
			AlfaClassSettings classSettings = this.Cntx.GetClassSettings("ConsistencyMonitor");
			if(classSettings == null)
				{return;}		
			if(!classSettings.AllowUpdateByExtRefData)
				{return;}

			ReferenceDataManager aRefDataMgr = new ReferenceDataManager(Cntx.ModelSource);
			aRefDataMgr.Init();
			AlfaUser user = Cntx.GetCurrentUser();
			button.Visible = (aRefDataMgr.IsActive && user.RestUsage.HasAccess(RestEndPointMethods.UpdateObjects) && Cntx.ModelSource.Alias.RestAPIPermissions.HasAccess(RestEndPointMethods.UpdateObjects));
		}
	}



}
