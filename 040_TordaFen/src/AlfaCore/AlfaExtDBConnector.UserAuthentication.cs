using System;
using System.Data;
using QuanoLix;
using AlfaCore.Authentication;

namespace AlfaCore
{
	public partial class AlfaExtDBConnector
	{
		private const string PERSON_CLASS = "Person";
		private const string USER_NAME_PROP = "USER_NAME";
		private const string LOGIN_PARAM = "LOGINNAME";

		/// <summary>
		/// Finds the row of the login name in the table of the Person mapping (its login columns,
		/// see GetUserNameWhereStatement). A database source holds no credential the connector can
		/// verify, so a login whose password must be checked is refused here rather than passed on
		/// unchecked. In actualize mode the login name becomes the source's USER_NAME value.
		/// </summary>
		public override void AuthenticateUser(AuthConfiguration authConfig, AlfaLoginInfo anInfo)
		{
			LogHelper.WriteDebug(LogSubjects.Authentication, "DB.AuthenticateUser: '" + anInfo.Username + "'");
			AlfaExternalAttribute userNameAttr = FindPersonUserNameMapping();

			if (string.IsNullOrWhiteSpace(anInfo.Username))
			{
				ThrowNewLoginException();
			}
			// The caller stops checking the repository's password once this returns, and the
			// mapping gives no way to check one against the database: refuse the login.
			if (anInfo.IsCheckPassword)
			{
				LogHelper.WriteDebug(LogSubjects.Authentication, "DB.AuthenticateUser: a database external source cannot check the password.");
				ThrowNewLoginException();
			}

			AlfaDataSet ds = null;
			try
			{
				Open();
				ds = GetUserDataSet(anInfo.Username);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Authentication, "DB.SearchUser Error: '" + e.Message + "'");
				if (e is AlfaLoginException || e is AlfaSystemException)
				{
					throw;
				}
				ThrowNewSystemException(e.Message);
			}
			finally
			{
				Close();
			}

			if (ds == null || ds.Count == 0)
			{
				ThrowNewLoginException();
			}
			anInfo.IsSSOUser = currExtObject.CreateIfNotFound;

			if (authConfig.ActualizationMode == ActualizationModes.ExternalSource)
			{
				string sUserName = ds.GetString(0, userNameAttr.ExternalName);
				if (!string.IsNullOrWhiteSpace(sUserName))
				{
					anInfo.Username = sUserName;
				}
			}
		}

		/// <summary>
		/// Reads the source's row of the login name, then creates the Person from it (only for SSO
		/// users and when the alias allows anonymous users; the new user gets a generated initial
		/// password) or copies the mapped attributes to the existing Person.
		/// </summary>
		public override void ActualizeUser(AuthConfiguration authConfig, AlfaLoginInfo anInfo)
		{
			LogHelper.WriteDebug(LogSubjects.Authentication, "DB.ActualizeUser: '" + anInfo.Username + "'");

			if (modelSource.FindClassByName(PERSON_CLASS) == null)
			{
				ThrowNewSystemException(Tr.Translate("Class 'Person' not found"));
			}
			AlfaExternalAttribute userNameAttr = FindPersonUserNameMapping();

			// "DOMAIN\user" is looked up by its user part.
			string sDomain = "";
			string currUserName = anInfo.Username;
			AlfaStrArray arrUserName = new AlfaStrArray(anInfo.Username, '\\');
			if (arrUserName.Count > 1)
			{
				sDomain = arrUserName[0];
				currUserName = arrUserName[1];
			}
			if (string.IsNullOrWhiteSpace(currUserName))
			{
				ThrowNewLoginException();
			}

			try
			{
				Open();
				AlfaDataSet ds = GetUserDataSet(currUserName);
				if (ds == null || ds.Count == 0)
				{
					ThrowNewLoginException();
				}
				string extUserName = ds.GetString(0, userNameAttr.ExternalName);
				if (string.IsNullOrWhiteSpace(extUserName))
				{
					ThrowNewSystemException(Tr.Translate("No value is specified for the USER_NAME attribute."));
				}
				currUserName = sDomain != "" ? anInfo.Username : extUserName;

				AlfaSql personQuery = new AlfaSql(PERSON_CLASS, "");
				personQuery.MatchCase = false;
				personQuery.Where = USER_NAME_PROP + " = '" + AlfaSql.GetSqlString(currUserName) + "'";
				AlfaDataSet personDS = modelSource.GetDataSet(personQuery);
				AlfaReference aRef = (personDS != null && personDS.Count > 0) ? personDS[0].Reference : AlfaReference.Empty;

				if (aRef.IsEmpty)
				{
					if ((anInfo.IsSSOUser == false) || (modelSource.Alias.AllowAnonymousUser == false))
					{
						ThrowNewLoginException();
					}
					AlfaInstance instNew = CreateBriritorInstance(ds, 0);
					if (instNew == null)
					{
						ThrowNewLoginException();
					}
					AlfaReference refLdetails = modelSource.Context.GetRefValue(instNew, "LOGINDETAIL");
					AlfaInstance instLdetails = modelSource.Context.GetInstance(refLdetails);

					instNew.PutValue(USER_NAME_PROP, currUserName);
					instNew.PutValue("TYPE", (int)UserType.Anonymous);
					anInfo.Username = currUserName;

					AlfaInstArray lstCreatedInstances = new AlfaInstArray();
					lstCreatedInstances.Add(instNew);
					if (instLdetails != null)
					{
						lstCreatedInstances.Add(instLdetails);
					}
					modelSource.InsertInstancesIntoDatabase(lstCreatedInstances, true);
				}
				else
				{
					AlfaInstance humanInst = modelSource.GetActualInstance(aRef);
					if (humanInst != null)
					{
						anInfo.Username = modelSource.Context.GetStrValue(humanInst, USER_NAME_PROP);
						// Written only when a mapped value differs.
						if (UpdateBriritorInstance(ds, 0, humanInst))
						{
							AlfaInstArray lstUpdatedInstances = new AlfaInstArray();
							lstUpdatedInstances.Add(humanInst);
							modelSource.UpdateInstancesDirect(lstUpdatedInstances, false, true);
						}
					}
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Authentication, "DB.ActualizeUser Error: '" + e.Message + "'");
				throw;
			}
			finally
			{
				Close();
			}
		}

		/// <summary>
		/// ORs one equality term per login column of the current mapping, with the user name as a
		/// quoted literal, e.g. "( LOGIN = 'jdoe' OR MAIL = 'jdoe' )"; upper-cased on both sides for
		/// case-insensitive sources. Having no login column is a configuration error and throws.
		/// The sign-in lookups bind the name as a parameter instead (GetUserDataSet).
		/// </summary>
		public override string GetUserNameWhereStatement(string extUserName)
		{
			AlfaExternalAttributeArray loginAttrs = GetLoginAttributes();
			AlfaStrArray terms = new AlfaStrArray();
			for (int i = 0; i < loginAttrs.Count; i++)
			{
				string literal = "'" + (extUserName ?? "").Replace("'", "''") + "'";
				if (string.Equals(loginAttrs[i].AttrType, "NVARCHAR"))
				{
					literal = "N" + literal;
				}
				terms.Add(GetEqualsTerm(loginAttrs[i].ExternalName, literal));
			}
			return "( " + terms.ToString(" OR ") + " )";
		}

		/// <summary>
		/// Selects the mapped columns of the rows whose login columns equal the user name, which
		/// goes in as a parameter (one per login column, so positional drivers work too).
		/// </summary>
		private AlfaDataSet GetUserDataSet(string aUserName)
		{
			if (db == null || !db.IsOpen())
			{
				ThrowNewSystemException(Tr.Translate("Invalid connection"));
			}
			if (string.IsNullOrWhiteSpace(currExtObject.ExternalName))
			{
				ThrowNewSystemException(Tr.Translate("The class mapping for the class Person has no external table."));
			}

			AlfaExternalAttributeArray loginAttrs = GetLoginAttributes();
			AlfaStrArray terms = new AlfaStrArray();
			for (int i = 0; i < loginAttrs.Count; i++)
			{
				terms.Add(GetEqualsTerm(loginAttrs[i].ExternalName, db.ParamPrefix + LOGIN_PARAM + i));
			}

			AlfaStrArray sl = currExtObject.GetMappingExternalNames();
			sl.RemoveDuplications();
			string sq = "SELECT " + sl.ToCommaString() + " FROM " + currExtObject.ExternalName +
				" WHERE ( " + terms.ToString(" OR ") + " )";
			if (!string.IsNullOrWhiteSpace(currExtObject.AdditionalCondition))
			{
				sq = sq + " AND ( " + currExtObject.AdditionalCondition + " )";
			}
			LogHelper.WriteDebug(LogSubjects.Authentication, "DB.SearchUser: '" + sq + "'");

			IDbCommand command = null;
			try
			{
				command = db.CreateCommandObject(sq);
				for (int i = 0; i < loginAttrs.Count; i++)
				{
					IDbDataParameter param = db.CreateParameterObject();
					param.ParameterName = db.ParamPrefix + LOGIN_PARAM + i;
					param.DbType = DbType.String;
					param.Direction = ParameterDirection.Input;
					param.Value = aUserName;
					command.Parameters.Add(param);
				}
				return db.GetDataSet(command);
			}
			finally
			{
				command?.Dispose();
			}
		}

		private string GetEqualsTerm(string aColumn, string aValueSql)
		{
			if (bCaseSensitive)
			{
				return aColumn + " = " + aValueSql;
			}
			return "UPPER(" + aColumn + ") = UPPER(" + aValueSql + ")";
		}

		private AlfaExternalAttributeArray GetLoginAttributes()
		{
			AlfaExternalAttributeArray loginAttrs = new AlfaExternalAttributeArray();
			for (int i = 0; i < currExtObject.Attributes.Count; i++)
			{
				if (currExtObject.Attributes[i].UseForLogin)
				{
					loginAttrs.Add(currExtObject.Attributes[i]);
				}
			}
			if (loginAttrs.Count == 0)
			{
				ThrowNewSystemException(Tr.Translate("No attributes have been defined for the login."));
			}
			return loginAttrs;
		}

		/// <summary>
		/// Selects the Person mapping as the current one and returns its USER_NAME attribute, which
		/// must be a class key.
		/// </summary>
		private AlfaExternalAttribute FindPersonUserNameMapping()
		{
			currExtObject = source.Objects.FindFirstMapping(PERSON_CLASS);
			if (currExtObject == null)
			{
				ThrowNewSystemException(Tr.Translate("Cannot find class mapping for the class Person."));
			}
			AlfaExternalAttribute userNameAttr = currExtObject.Attributes.FindByAlfaProp(USER_NAME_PROP);
			if (userNameAttr == null)
			{
				ThrowNewSystemException(Tr.Translate("Cannot find attribute mapping for the attribute USER_NAME."));
			}
			if (!userNameAttr.IsKey)
			{
				ThrowNewSystemException(Tr.Translate("The attribute USER_NAME is not defined as a class key."));
			}
			return userNameAttr;
		}

		private void ThrowNewSystemException(string anError)
		{
			throw new AlfaSystemException(string.Format(Tr.Translate("{0} external source access: {1}"),
				source.Name, anError));
		}

		private void ThrowNewLoginException()
		{
			throw new AlfaLoginException(AlfaError.AlfaDatabaseLoginFailed,
				string.Format(Tr.Translate("{0} external source access: {1}"),
				source.Name, AlfaException.GetMessage(AlfaError.AlfaDatabaseLoginFailed)), "");
		}
	}
}
