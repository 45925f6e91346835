using QuanoLix;
using System;
using AlfaCore.GlobalFilterParams;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using static System.Text.Json.JsonNamingPolicy;
using System.Dynamic;
using System.Xml.XPath;
namespace AlfaCore
{
	/// <summary>
	/// Provides management of users global filter parameters
	/// </summary>

	public class UserGlobalFilterParamManager
	{
		private readonly AlfaModelSource ms;
		private readonly string ClassName = "ALFA_GLOBALFILTERPARAM_DATA";
		private readonly string ClassAttribute_UserDefGlobalParamData = "USERDEFGLOBALPARAMDATA";
		private readonly string ClassAttribute_UserRef = "USERREF";
		private List<GlobalFilterParameterUserData> _globalFilterUsersData = new List<GlobalFilterParameterUserData>();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aModelSource">The model source to work on</param>
		public UserGlobalFilterParamManager(AlfaModelSource aModelSource)
		{
			ms = aModelSource;
		}

		/// <summary>
		/// Creates a new User Global Data Instance provided one does not already exist in the database, for a specific user
		/// </summary>
		/// <param name="anUser">The User for whom to create the instance</param>
		public void CreateUserGlobalDataInstance(AlfaUser anUser)
		{
			// Direct SQL is used below, so this needs a database connection, which only the server
			// side has.
			if (ms.DB == null)
			{
				throw new AlfaCoreException(Tr.Translate("CreateUserGlobalDataInstance method cannot be run on the client side"));
			}

			if (anUser.Reference.IsEmpty)
				return;

			try
			{
				// Looks up "UserGlobalData", not the class name held in ClassName that the rest of
				// this manager uses.
				AlfaClass alfaClass = ms.FindClassByName("UserGlobalData");
				if (alfaClass == null || !alfaClass.HasTable)
					return;

				string sQuery = $"SELECT COUNT(REFSTR) FROM {alfaClass.DBTableName} WHERE {ClassAttribute_UserRef} = {anUser.Reference.ToSqlString()}";
				object existingRecord = ms.DB.ExecuteScalar(sQuery);

				// Returns on a null or non-int count as well as on an existing row, so an
				// unexpected scalar type never inserts.
				if (existingRecord == null || !(existingRecord is int) || (int)existingRecord > 0)
					return; // there already exists a record for the user;



				// Reserves the id before the insert; a failed insert leaves that id unused.
				int instanceId = ms.ReserveInstanceId(alfaClass, 1);
				AlfaReference newReference = new AlfaReference(alfaClass.Id, instanceId, 0);

				sQuery = $"INSERT INTO {alfaClass.DBTableName} (REFSTR, ALFA_INSTID, INSTGUID, {ClassAttribute_UserRef}, MANDATEMASK) " +
					$"VALUES( {newReference.ToSqlString()}, {instanceId}, '{AlfaGuid.New()}', {anUser.Reference.ToSqlString()}, 1 )";

				sQuery = String.Format(sQuery);
				ms.DB.StartTransactionInternal();
				bool bSql = false;
				try
				{
					ms.DB.ExecuteSql(sQuery);
					bSql = true;
				}
				finally
				{
					ms.DB.EndTransactionInternal(bSql);
				}


			}
			catch (Exception ex)
			{
				// All failures here are logged at debug level and swallowed; the caller gets no
				// signal.
				LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
			}
		}

		/// <summary>
		/// Updates the user global data
		/// </summary>
		/// <param name="dtUpdatedControls">List of updated controls</param>
		public void UpdateInstanceIntoDB(Dictionary<string, AlfaValue> dtUpdatedControls)
		{
			// Always works on the current session user, not a passed-in user.
			AlfaReference currentUserReference = ms.User.Reference;
			AlfaClass alfaClass = ms.FindClassByName(ClassName);
			bool bNewInstanceCreated = false;

			// Nothing is created or updated for an empty set of changes, so a user gets a row only
			// once a global filter is used.
			if (alfaClass == null || !dtUpdatedControls.Any())
				return;

			try
			{
				ms.StartInMemoryTransaction(true);
				AlfaInstance userInstance = GetExistingInstanceFromDB(alfaClass, currentUserReference.ToSqlString());

				if (userInstance == null) //The instance is created only when there is some global filter used in the screen
				{
					long newInstanceId = ms.ReserveInstanceId(alfaClass, 1);
					// Returning here still ends the in-memory transaction in the finally,
					// committing nothing written.
					if (newInstanceId <= 0)
						return;

					userInstance = alfaClass.CreateInstance(newInstanceId);
					bNewInstanceCreated = true;
				}
				else
					userInstance = ms.GetInstanceForUpdate(userInstance.Reference);

				if (userInstance == null)
					return;
				
				userInstance.PutValue(ClassAttribute_UserRef, currentUserReference);
				GlobalFilterParameterUserData globalFilterParamUserData = new GlobalFilterParameterUserData();
				List<GlobalFilterParameterData> anlstGlobalFilterParamdata = new List<GlobalFilterParameterData>();

				dtUpdatedControls.DoForEach((item) =>
				{
					var globalFilterParamData = new GlobalFilterParameterData()
					{
						ParamName = item.Key,
						CurrentValue = item.Value
					};
					// A null value keeps its name with no type or text; a defined value stores its
					// type and its datum as text, an undefined one a null text.
					if (globalFilterParamData.CurrentValue != null)
					{
						AlfaValue alfaValue = item.Value;
						globalFilterParamData.ParamType = alfaValue.Type;
						globalFilterParamData.ParamValue = alfaValue.Defined() ? alfaValue.Datum.ToString() : null;
					}
					anlstGlobalFilterParamdata.Add(globalFilterParamData);
				});

				globalFilterParamUserData.anUserReference = currentUserReference;
				globalFilterParamUserData.parametersData = anlstGlobalFilterParamdata;

				GlobalFilterParameterUserData userGlobalData = GetExistingGlobalParamdata(userInstance);
				// New values are merged with the stored ones, so parameters not in this update
				// keep their earlier values.
				if (userGlobalData != null && userGlobalData.parametersData != null && userGlobalData.parametersData.Any()) // Merge Global paramdata only if there has been previous data
					globalFilterParamUserData.MergeParameters(userGlobalData.parametersData);

				// Refreshes the cache before saving, so later reads in this manager see the new
				// values without the database.
				AddInstanceIntoGlobal(globalFilterParamUserData);

				string sXmlGlobalFilterParamUserData = XmlSerializableUtils.WriteXml(globalFilterParamUserData);
				userInstance.PutValue(ClassAttribute_UserDefGlobalParamData, sXmlGlobalFilterParamUserData);

				if (bNewInstanceCreated)
				{
					AlfaInstArray anInstArray = new AlfaInstArray();
					anInstArray.Add(userInstance);
					ms.InsertInstancesIntoDatabase(anInstArray);
				}
				ms.AddInstanceIntoMemory(userInstance, false);
			}
			finally
			{
				// Always commits, even after an early return; the transaction is started
				// unconditionally, unlike SaveIntoDatabase.
				ms.EndInMemoryTransaction(true, false);
			}
		}

		/// <summary>
		/// Gets the user global data
		/// </summary>
		/// <returns>GlobalFilterParameterUserData which stores the deserialized user global data</returns>
		public GlobalFilterParameterUserData ReadUserGlobalFilterData()
		{
			AlfaReference currentUserReference = ms.User.Reference;
			(bool isUserFilterAvailable, GlobalFilterParameterUserData globalFilters) = IsUserFiltersAvailable();
			GlobalFilterParameterUserData globalFiltersOfUsers = isUserFilterAvailable ? globalFilters : null;
			if (globalFiltersOfUsers != null)
				return globalFiltersOfUsers;

			AlfaClass alfaClass = ms.FindClassByName(ClassName);
			if (alfaClass == null)
				return null;

			AlfaInstance userInstance = GetExistingInstanceFromDB(alfaClass, currentUserReference.ToSqlString());
			var globalFiltersData = GetExistingGlobalParamdata(userInstance);
			// Only non-empty data is cached, so a user with no stored parameters is queried on
			// every call.
			if (globalFiltersData != null && globalFiltersData.parametersData != null && globalFiltersData.parametersData.Any())
			{
				globalFiltersData.anUserReference = currentUserReference;
				_globalFilterUsersData.Add(globalFiltersData);
			}
			return globalFiltersData;
		}

		/// <summary>
		/// Checks if any existing filter is present for a user
		/// </summary>
		/// <returns>Whether filters are present, and the filters found</returns>
		public (bool, GlobalFilterParameterUserData) IsUserFiltersAvailable(AlfaReference anUserRef = null)
		{
			AlfaReference anCurrentUser = anUserRef == null ? ms.User.Reference : anUserRef;
			// Cache lookup by reference equality; the first match wins.
			GlobalFilterParameterUserData existingGlobalFilter = _globalFilterUsersData.Find(item => item.anUserReference.Equals(anCurrentUser));
			return (existingGlobalFilter != null, existingGlobalFilter);
		}

		/// <summary>
		/// Gets the instance of the class from database
		/// </summary>
		/// <param name="aClass">Alfaclass for which to get the instance</param>
		/// <param name="sCurrentUserID">Current user</param>
		/// <returns>The instance found, or null</returns>
		public AlfaInstance GetExistingInstanceFromDB(AlfaClass aClass, string sCurrentUserID)
		{

			AlfaSql sql = new AlfaSql(aClass.Name, string.Empty, string.Empty);
			sql.Where = $" {ClassAttribute_UserRef} = {sCurrentUserID}";
			AlfaDataSet ds = ms.GetDataSet(sql);
			// Only the first matching row is used if several exist for a user.
			return ds.Count <= 0 ? null : ms.GetInstance(ds[0].Reference);
		}

		/// <summary>
		/// Gets customdata from existing instance
		/// </summary>
		/// <param name="anInstance">The instance holding the data</param>
		/// <returns>The deserialized data, or null</returns>
		public GlobalFilterParameterUserData GetExistingGlobalParamdata(AlfaInstance anInstance)
		{
			AlfaValue alfaValDefUserParamData = ms.GetValue(anInstance, ClassAttribute_UserDefGlobalParamData);

			// A value with empty or blank text still gives a non-null object with no parameters,
			// never null.
			if (alfaValDefUserParamData == null)
				return null;

			var sXmlGlobalParamData = alfaValDefUserParamData.Datum?.ToString();
			GlobalFilterParameterUserData globalFilterParamUserData = new GlobalFilterParameterUserData();
			if (!string.IsNullOrWhiteSpace(sXmlGlobalParamData))
				XmlSerializableUtils.ReadXml(globalFilterParamUserData, sXmlGlobalParamData);

			return globalFilterParamUserData;
		}

		/// <summary>
		/// Gets the current value for the global parameter
		/// </summary>
		/// <param name="sParamName">The parameter name</param>
		/// <returns>The current value, or null</returns>
		public AlfaValue GetValueFromGlobalFilter(string sParamName)
		{
			var lstGlobalFilterParamData = ReadUserGlobalFilterData()?.parametersData;
			if (lstGlobalFilterParamData == null)
				return null;

			var obGlobalFilterParamData = lstGlobalFilterParamData.FirstOrDefault(item => string.Equals(item.ParamName, sParamName, StringComparison.OrdinalIgnoreCase));
			if (obGlobalFilterParamData == null)
				return null;


			// A copy is returned so callers cannot change the cached value; a null value becomes
			// an empty value of the stored type.
			return obGlobalFilterParamData.CurrentValue != null ? obGlobalFilterParamData.CurrentValue.GetCopy() : AlfaValue.MakeValue(obGlobalFilterParamData.ParamType);
		}

		/// <summary>
		/// Checks if the parameters is a global filter
		/// </summary>
		/// <param name="sParamName">The parameter name</param>
		/// <returns>True if the parameter is a global filter</returns>
		public bool IsGlobalFilter(string sParamName)
		{
			if (string.IsNullOrWhiteSpace(sParamName))
				return false;

			// True for any named parameter found, even one whose value is undefined.
			return GetValueFromGlobalFilter(sParamName) != null ? true : false;
		}

		/// <summary>
		/// Adds Instance in the global collection
		/// </summary>
		/// <param name="anGlobalFilterParamUserData">The user data to add or replace</param>
		private void AddInstanceIntoGlobal(GlobalFilterParameterUserData anGlobalFilterParamUserData)
		{
			(bool isUserFilterAvailable, GlobalFilterParameterUserData globalFilters) = IsUserFiltersAvailable(anGlobalFilterParamUserData.anUserReference);
			if (!isUserFilterAvailable)
			{
				_globalFilterUsersData.Add(anGlobalFilterParamUserData);
				return;
			}

			// Replaces the cached entry in place so each user has at most one entry in the list.
			int index = _globalFilterUsersData.FindIndex(item => item.anUserReference.Equals(anGlobalFilterParamUserData.anUserReference));

			if (index != -1)
				_globalFilterUsersData[index] = anGlobalFilterParamUserData;
		}
	}
}
