/*
 * Maps .NET types and column kinds to ADO.NET DbType values, runs SQL through a reader into an
 * AlfaDataSet of typed values, deletes per-user object configuration rows, and migrates a class's
 * instance table when the class definition changes. The migration runs in a fixed order. It builds
 * a rebuild plan and, when only relation renames are needed, takes a shortcut. Otherwise it drops
 * the integrity and audit triggers and creates a temporary table. It then fills that table with
 * one INSERT ... SELECT whose source expressions come from ConvertField, rewrites reference and
 * encrypted columns in the temporary table, and finally drops the old table, renames the temporary
 * one and recreates its keys. The reference converters read either the old table or the RELATIONS
 * table into a Hashtable keyed by instance reference, then write one statement per key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore.ModelSource.ModelSourceServices;

namespace AlfaCore
	{
	public abstract partial class AlfaDatabase : AlfaCore.ModelSource.ModelSourceServices.IAlfaDatabaseQueryService, IDisposable
		{
		#region Type mapping
		/// <summary>
		/// Single and Int64 have their own TypeCode values but no case in the switch, so they reach
		/// the default branch and are matched by type identity there; any other unlisted type, such
		/// as Int16 (TypeCode.Int16) or Guid (TypeCode.Object), ends as Binary.
		/// </summary>
		public virtual DbType ToDbType(Type aType)
			{
			switch (System.Type.GetTypeCode(aType))
				{
				case TypeCode.Int32:
					return DbType.Int32;
				case TypeCode.Boolean:
					return DbType.Boolean;
				case TypeCode.Double:
					return DbType.Double;
				case TypeCode.String:
					return DbType.String;
				case TypeCode.Byte:
					return DbType.Byte;
				case TypeCode.DateTime:
					return DbType.DateTime;
				case TypeCode.Decimal:
					return DbType.Decimal;
				default:
					if (aType == Type.GetType("System.Single"))
						{
						return DbType.Single;
						}
					if (aType == Type.GetType("System.Int64"))
						{
						return DbType.Int64;
						}
					if (aType == Type.GetType("System.Byte[]"))
						{
						return DbType.Binary;
						}
					return DbType.Binary;
				}
			}
        /// <summary>
        /// Several column kinds share one DbType: Binary and Blob give Binary, Date and Timestamp
        /// give DateTime, and String and UnicodeString both give String; any unlisted value also
        /// falls back to Binary.
        /// </summary>
        public virtual DbType ToDbType(AlfaDbColumnType aType)
        {
            switch (aType)
            {
                case AlfaDbColumnType.Binary:
                    return DbType.Binary;
                case AlfaDbColumnType.Blob:
                    return DbType.Binary;
                case AlfaDbColumnType.Bool:
                    return DbType.Boolean;
                case AlfaDbColumnType.Date:
                    return DbType.DateTime;
                case AlfaDbColumnType.Double:
                    return DbType.Double;
                case AlfaDbColumnType.Integer:
                    return DbType.Int32;
                case AlfaDbColumnType.Long:
                    return DbType.Int64;
                case AlfaDbColumnType.Money:
                    return DbType.Currency;
                case AlfaDbColumnType.Short:
                    return DbType.Int16;
                case AlfaDbColumnType.String:
                    return DbType.String;
                case AlfaDbColumnType.Timestamp:
                    return DbType.DateTime;
                case AlfaDbColumnType.UnicodeString:
                    return DbType.String;
                default:
                    return DbType.Binary;
            }
        }
		
		/// <summary>
		/// Always throws a translated AlfaCoreException in this class, so a result can only come
		/// from an override.
		/// </summary>
		public virtual Type ToType(AlfaDbColumnType aType)
			{
			throw new AlfaCoreException(string.Format(Tr.Translate("Method {0} not supported."), 
				"AlfaDatabase.ToType(AlfaDbColumnType aType)"));
			}
		#endregion

		#region SQL Query Execution
		/// <summary>
		/// The SQL is first passed through GetDriverSpecificSql, and the reader is closed in the
		/// finally block even when execution or filling throws.
		/// </summary>
		public AlfaDataSet GetDataSet(string aSql)
		{
			var ds = new AlfaDataSet();

			AlfaDbReader dbCur = null;
			try
			{
				// The reader is created inside the try, so if CreateReader throws, dbCur stays
				// null and the finally block skips Close.
				dbCur = this.CreateReader();
				aSql = GetDriverSpecificSql(aSql);
				dbCur.Execute(aSql);
				FillDataSetWithData(dbCur, ds);
			}
			finally
			{
				if (dbCur != null)
				{
					dbCur.Close();
				}
			}

			// CreateValueTypes runs only when the set holds data; an empty result is returned with
			// its columns but no value types built.
			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				// Create Valuees
				ds.CreateValueTypes();
			}
			return ds;
		}

		/// <summary>
		/// Only the first row of the result is read; the return value is whatever
		/// GetBinaryFieldPart reports for the requested slice of that row's column, and the using
		/// block disposes the reader on every path.
		/// </summary>
		public int GetBlobSlice(string aSql, int aColumnIndex, long anOffset, byte[] aBuffer, int aStart, int aCount, out bool bIsNull)
		{
			using (var dbCur = CreateReader())
			{
				aSql = GetDriverSpecificSql(aSql);
				dbCur.Execute(aSql);
				if (dbCur.NextRecord())
				{
					return dbCur.GetBinaryFieldPart(aColumnIndex, out bIsNull, anOffset, aBuffer, aStart, aCount);
				}
				// With no row at all, the out flag still has to be assigned on this path, so it is
				// set to false and zero bytes are reported.
				bIsNull = false;
				return 0;
			}
		}

		/// <summary>
		/// Same flow as the string overload, but the command is executed as given, without passing
		/// its text through GetDriverSpecificSql.
		/// </summary>
		public AlfaDataSet GetDataSet(IDbCommand command)
		{
			var ds = new AlfaDataSet();

			AlfaDbReader dbCur = null;
			try
			{
				dbCur = this.CreateReader();
				dbCur.Execute(command);
				FillDataSetWithData(dbCur, ds);
			}
			finally
			{
				if (dbCur != null)
				{
					dbCur.Close();
				}
			}

			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				// Create Valuees
				ds.CreateValueTypes();
			}
			return ds;
		}
		/// <summary>
		/// Columns are added first from the field names, then each record becomes one row holding
		/// one AlfaValue per column in column order, so Values[i] always lines up with Columns[i];
		/// the concrete value class is chosen from the field's .NET type.
		/// </summary>
		private static void FillDataSetWithData(AlfaDbReader dbCur, AlfaDataSet ds)
		{
			// The column count is read once and reused for every record, so every row gets exactly
			// that many values.
			int colCount = dbCur.GetFieldsCount();
			for (int i = 0; i < colCount; ++i)
			{
				var fieldName = dbCur.GetFieldName(i);
				ds.Columns.Add(fieldName);
			}

			while (dbCur.NextRecord())
			{
				var dsRow = new AlfaDataSetRow();
				
				for (int i = 0; i < colCount; ++i)
				{
					AlfaValue value = null;
					// The field type is asked again for each field of each record, and the type
					// code picks the typed getter.
					Type aType = dbCur.GetFieldType(i);
					bool bIsNull;
					switch(Type.GetTypeCode(aType))
					{
						case TypeCode.String:
							var aStrValue = dbCur.GetStringField(i, out bIsNull);
							value = bIsNull ? new AlfaStrValue() : new AlfaStrValue(aStrValue);
							break;
						case TypeCode.DateTime:
                            var aDateValue = dbCur.GetDateTimeField(i, out bIsNull);
							value = bIsNull ? new AlfaDateTimeValue() : new AlfaDateTimeValue(aDateValue);
							break;
                        // Double and Decimal columns are both read through GetDoubleField into an
                        // AlfaRealValue.
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                            var aRealValue = dbCur.GetDoubleField(i, out bIsNull);
							value = bIsNull ? new AlfaRealValue() : new AlfaRealValue(aRealValue);
							break;
						case TypeCode.Int32:
                            var aIntValue = dbCur.GetIntField(i, out bIsNull);
							value = bIsNull ? new AlfaIntValue() : new AlfaIntValue(aIntValue);
							break;
						case TypeCode.Boolean:
                            var aBoolValue = dbCur.GetBoolField(i, out bIsNull);
							value = bIsNull ? new AlfaBoolValue() : new AlfaBoolValue(aBoolValue);
							break;
						default:
							if (aType == Type.GetType("System.Byte[]"))
							{
								// The buffer is disposed as soon as the buffer value has been
								// built from it.
								using (var aBuffer = new AlfaBuffer())
								{
									dbCur.GetBlobField(i, aBuffer, out bIsNull);
									value = bIsNull ? new AlfaBufferValue() : new AlfaBufferValue(aBuffer);
								}
							}
							break;
					}
					// Types with no case, for example a long column (TypeCode.Int64) or a byte
					// column, leave value null and arrive as the parameterless AlfaStrValue, the
					// same value used for a null string.
					if (value == null)
					{
						value = new AlfaStrValue();
					}
					dsRow.Values.Add(value);
				}
				ds.Rows.Add(dsRow);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Removes all AlfaObj_UsrConf configs.
		/// </summary>
		public void RemoveAllObjUsrConfs()
			{
			// Empties the whole table, removing the configuration rows of every user.
			EmptyTable("ALFA_OBJ_USR_CONF");
			}
		/// <summary>
		/// Removes all "AlfaObj_UsrConf" related to a specific user.
		/// </summary>
		/// <param name="anUserName">The user whose association are to be removed.</param>
		public void RemoveObjUsrConfs(string anUserName)
			{
			string sql = "DELETE FROM ALFA_OBJ_USR_CONF ";
			// The user name is escaped by AlfaSql.GetSqlString and compared for equality.
			sql += " WHERE USERNAME = '" + AlfaSql.GetSqlString(anUserName) + "'";
			ExecuteSql(sql);
			}
		/// <summary>
		/// Removes all "AlfaObj_UsrConf" related to a specific user and an specific object
		/// defined by anObjName and anObjType.
		/// </summary>
		/// <param name="anUserName">The user whose association are to be removed.</param>
		/// <param name="anObjName">The name of the object.</param>
		/// <param name="anObjType">The type of the object.</param>
		public void RemoveObjUsrConfs(string anUserName, string anObjName, string anObjType)
			{
			string sql = "DELETE FROM ALFA_OBJ_USR_CONF ";
			// The object name and type are compared with LIKE rather than equality, so any
			// wildcard characters that reach the pattern can match more than one object.
			sql += " WHERE USERNAME = '" + AlfaSql.GetSqlString(anUserName) + "' AND OBJECTNAME like '" + AlfaSql.GetSqlString(anObjName)
				+ "' AND OBJECTTYPE like '" + AlfaSql.GetSqlString(anObjType) + "'";
			ExecuteSql(sql);
			}

		/// <summary>
		/// This method must be applied when Transactions are not supported.
		/// </summary>
		/// <param name="aTrans">The transaction object which would be checked.
		/// </param>
		public void CheckTransaction(AlfaTransaction aTrans)
			{
			// do nothing here
			}

		#region Metaclasses

		/// <summary>
		/// Rebuilds the Instance Table of a class when it's granularity changes.
		/// </summary>
		public void RebuildInstanceTable(AlfaClass oldClass, AlfaClass newClass
			, AlfaIntArray oldCultures, AlfaIntArray newCultures)
			{
			#region Step 1 : Create temporary class table
			// create new class keys if it's missing
			newClass.CreateClassKeyTechNames();
			// The plan is built only after the new class has its key tech names, and it may be
			// null, which every later use checks for.
			AlfaClassRebuildPlan aPlan = oldClass.CreateRebuildPlan(newClass);
			// The shortcut needs all four conditions: equal culture lists, a plan that exists and
			// is trivial, and an unchanged instance translation flag. It then only applies
			// relation renames and leaves the instance table and its triggers untouched.
			if (oldCultures.Equals(newCultures) && aPlan != null && aPlan.IsTrivial() 
				&& oldClass.EnableInstanceTranslation == newClass.EnableInstanceTranslation)
				{
				// Check if we just need to change the order of the indexes,
				// if them we can simply execute the drop and recreate plan.
				// As a side we don't lock the instance table.
				RebuildInstanceTable(aPlan);
				return;
				}
			// Migration is necessary
			DeleteClassIntegrityTrigger(oldClass);
			// Both triggers are dropped before any data moves, and this method does not recreate
			// them.
			auditMngr.DeleteClassAuditTrigger(oldClass);

			string oldTableName = oldClass.DBTableName;
			// The temporary table gets the new class layout under DBTempTableName; the old table
			// stays in place and readable until step 4.
			string newTableName = newClass.DBTempTableName;
			this.CreateInstanceTable(newClass, newTableName, false);
			#endregion

			#region Step 2 : Copy the existent properties
			// The two lists are parallel: the expression at position i in sourceFields fills the
			// column at position i in targetFields, and REFSTR and INSTGUID always come first,
			// copied unchanged.
			AlfaStrArray sourceFields
				= new AlfaStrArray("REFSTR,INSTGUID");
			AlfaStrArray targetFields
				= new AlfaStrArray("REFSTR,INSTGUID");
			AlfaPropertyArray propsToConvert = new AlfaPropertyArray();
			AlfaPropertyArray encryptPropsToConvert = new AlfaPropertyArray();
			// Only non-static, persistent, non-calculated properties are considered on both sides;
			// the old property is looked up by name first and then by Guid, so a renamed property
			// still finds its old column.
			AlfaPropertyArray newProps = newClass.GlobalProperties;
			for (int i = 0; i < newProps.Count; ++i)
			{
				AlfaProperty newProp = newProps[i];

				if ((newProp.IsStatic == false) &&
					(newProp.IsPersistent == true) &&
					(newProp.IsCalculated == false))
				{
					AlfaProperty oldProp = oldClass.GetProperty(newProp.Name);
					if (oldProp == null)
					{
						oldProp = oldClass.GetPropertyByGuid(newProp.Guid);
					}

					if (oldProp != null)
					{
						if ((oldProp.IsStatic == false) &&
							(oldProp.IsPersistent == true) &&
							(oldProp.IsCalculated == false))
						{
							string opTargetField = newClass.DBFieldName(newProp);

							// Check for Reference to Class incompatibilities
							if (oldProp.IsReference() &&
								newProp.IsReference() &&
								!newProp.IsRefPropertyCompatible(oldProp))
							{
								// Incompatible references are left out of the INSERT entirely;
								// step 3 fills their columns in the temporary table.
								propsToConvert.Add(newProp);
							}
							else
							{
								// Check for encryption changes
								if (oldProp.IsEncrypted != newProp.IsEncrypted)
								{
									// The property is still copied as stored by the INSERT below;
									// step 3b then encrypts or decrypts the copied value in the
									// temporary table.
									encryptPropsToConvert.Add(newProp);
								}

								// We cannot convert to Shadow properties because the old AlfaProperty
								// Field contain the glob identifiers, wheras the New DB Field contains
								// just the id.
								if ((oldProp.Type == AlfaValueType.Relation && oldProp.HasRefSupport)
									|| newProp.Type == AlfaValueType.Reference && newProp.IsShadow
									|| oldProp.Type == AlfaValueType.Reference && oldProp.IsShadow)
								{
									// this property is not copied
								}
								else
								{
									// Culture -1 selects the base column with no culture suffix.
									// An empty result means the type pair has no conversion, so
									// the property is left out and its new column is not filled by
									// the INSERT.
									string opSourceField = ConvertField(newClass, newProp
										, oldClass, oldProp, -1, false);
									if (opSourceField != "")
									{
										// Verify if depending on translation properties too
										sourceFields.Add(opSourceField);
										targetFields.Add(opTargetField);
										// Per-culture columns are copied only for cultures present
										// in both lists; with old cultures 1 and 2 and new
										// cultures 2 and 3, only culture 2 is copied, from the old
										// column's suffixed name into <field>_2.
										if (newProp.IsTranslatable 
											&& newClass.EnableInstanceTranslation 
											&& oldClass.EnableInstanceTranslation
											&& oldProp.DataTranslation != AlfaProperty.DataTranslatableOption.None)
											{
											foreach (int aCultureId in newCultures)
												{
												if (oldCultures.IndexOf(aCultureId) != -1)
													{
													string aFieldName = opTargetField + "_" + aCultureId.ToString();
													// Rename it to the correct target field
													opSourceField = ConvertField(newClass, newProp
														, oldClass, oldProp, aCultureId, false);
													sourceFields.Add(opSourceField);
													targetFields.Add(aFieldName);
													}
												}
											}
										if (oldClass.GetEffectiveHasRichText(oldProp)
											&& newClass.GetEffectiveHasRichText(newProp))
											{
											// Copy Rich Text Columns Data
											int defaultBaseCulture 
												= this.modelSource.SourceManager.cultureManager.DefaultCulture.BaseCulture;
											if (defaultBaseCulture == System.Globalization.CultureInfo.InvariantCulture.LCID)
												{
												if (this.modelSource.SourceManager.cultureManager.MMCultures?.Count>0)
													{
													defaultBaseCulture 
														=this.modelSource.SourceManager.cultureManager.MMCultures[0].BaseCulture;
													}
												}
											// Because && binds tighter than ||, a culture is
											// copied when it is the default base culture, even if
											// the old list lacks it, or when it appears in both
											// the old and the new culture lists.
											foreach (int richTextCultureId 
												in DBSchemeManager.GetRichTextCultureIds(newCultures
												, oldClass.EnableInstanceTranslation && newClass.EnableInstanceTranslation 
												&& newProp.IsTranslatable && oldProp.DataTranslation != AlfaProperty.DataTranslatableOption.None, 
												defaultBaseCulture))
												{
												// Convert data of all cultures present on old schema, to new schema
												if (defaultBaseCulture == richTextCultureId
													|| oldCultures.IndexOf(richTextCultureId) != -1
													&& newCultures.IndexOf(richTextCultureId) != -1)
													{
													opSourceField 
														= ConvertField(newClass, newProp
														, oldClass, oldProp, richTextCultureId, true);
													sourceFields.Add(opSourceField);
													// The target column takes the rich text suffix for
													// the culture, while the source name was built by
													// ConvertField with its rich text flag set.
													targetFields.Add(opTargetField
														+ AlfaTranslationManager.GetDBColNameRTSufix(defaultBaseCulture, richTextCultureId));
													}
												}
											}
									}
								}
							}
						}
					}
				}
			}
			// MANDATEMASK and ALFA_INSTID are appended at the same positions to both lists,
			// keeping them equal in length and copying these columns unconverted.
			targetFields.Add("MANDATEMASK");
			targetFields.Add("ALFA_INSTID");
			sourceFields.Add("MANDATEMASK");
			sourceFields.Add("ALFA_INSTID");

			// Copy data to temp table
			string sql =
				$"INSERT INTO {newTableName}({targetFields.ToCommaString()}) "
				+ $"SELECT {sourceFields.ToCommaString()} "
				+ $"FROM {oldTableName}";

			// One INSERT ... SELECT copies every row of the old table into the temporary table, so
			// a failing conversion expression fails the whole copy before the old table is
			// touched.
			this.ExecuteSql(sql);

			#endregion

			#region Step 3 : Convert the incompatible References
			// At this point we already have the references copied to the new tables
			for (int i = 0; i < propsToConvert.Count; ++i)
			{
				AlfaProperty newProp = propsToConvert[i];
				AlfaProperty aSearchProp;
				// The old property is found again by name, then by Guid, exactly as in step 2,
				// where it had already been found for this property.
				aSearchProp = aSearchProp = oldClass.GetProperty(newProp.Name);
				if (aSearchProp == null)
				{
					aSearchProp = oldClass.GetPropertyByGuid(newProp.Guid);
				}

				// Shadow properties on either side get no conversion here, so their new columns
				// stay as the INSERT left them.
				if (!newProp.IsShadow && !aSearchProp.IsShadow)
				{
					// For Relation to Reference, the old property's HasRefSupport decides the
					// source: with support the targets are read from the RELATIONS table, without
					// it from the old table's column.
					if (aSearchProp.Type == AlfaValueType.Relation &&
						newProp.Type == AlfaValueType.Reference)
					{
						// Reference targets between class revisions
						// aren't comply anymore.
						// Move references from Relations to new AlfaProperty
						if (aSearchProp.HasRefSupport)
						{
							ConvertRelationsToReferences(oldClass, aSearchProp, newClass, newProp);
						}
						else
						{
							this.ConvertReferencesToReferences(oldClass, aSearchProp, newClass, newProp);
						}
					}
					else if (aSearchProp.Type == AlfaValueType.Reference &&
						newProp.Type == AlfaValueType.Relation)
					{
						if (newProp.HasRefSupport)
						{
							ConvertReferencesToRelations(oldClass, aSearchProp, newClass, newProp);
						}
						else
						{
							this.ConvertReferencesToReferences(oldClass, aSearchProp, newClass, newProp);
						}
					}
					else if (aSearchProp.Type == AlfaValueType.Relation &&
						newProp.Type == AlfaValueType.Relation)
					{
						if (aSearchProp.HasRefSupport && !newProp.HasRefSupport)
						{
							ConvertRelationsToReferences(oldClass, aSearchProp, newClass, newProp);
						}
						else if (!aSearchProp.HasRefSupport && newProp.HasRefSupport)
						{
							ConvertReferencesToRelations(oldClass, aSearchProp, newClass, newProp);
						}
						else if (aSearchProp.HasRefSupport && newProp.HasRefSupport && aSearchProp.Name != newProp.Name)
						{
							ConvertRelationName(oldClass, aSearchProp, newClass, newProp);
						}
					}
				}
			}
			#endregion

			#region Step 3b : Convert the incompatible Encrypted Fields
			// Each property is handled in two phases: all non-null values are read and converted
			// into a dictionary, and the UPDATE statements run only after the reader and command
			// are released.
			for (int i = 0; i < encryptPropsToConvert.Count; ++i)
			{
				var newProp = encryptPropsToConvert[i];

				var data = new Dictionary<AlfaReference, string>();

				// Read target table encrypted values
				IDataReader dbCur = null;
				IDbCommand dbCmd = null;
				try
				{
					sql = $"SELECT REFSTR, {newClass.DBFieldName(newProp)} FROM {newTableName}";
					dbCmd = CreateCommandObject(sql);
					// SequentialAccess requires the columns to be read in order, which is why
					// REFSTR (0) is read before the value (1).
					dbCur = ExecuteReader(dbCmd, CommandBehavior.SequentialAccess);
					while (dbCur.Read())
					{
						var obRef = new AlfaReference(dbCur.GetString(0));
						// Null values are neither converted nor rewritten, so they stay null in
						// the temporary table.
						if (!dbCur.IsDBNull(1))
						{
							string aValue = dbCur.GetString(1);
							string aNewValue = "";
							// The direction follows the new property: if it is now encrypted, the
							// copied plain text is encrypted; otherwise the copied cipher text is
							// decrypted.
							if (newProp.IsEncrypted)
							{
								aNewValue = AlfaSymmetricCryptographyManager.EncryptDataToString(aValue);
							}
							else
							{
								aNewValue = AlfaSymmetricCryptographyManager.DecryptDataFromString(aValue);
							}
							// Dictionary.Add throws if two rows produce equal AlfaReference keys,
							// which aborts the conversion through the catch below.
							data.Add(obRef, aNewValue);
						}
					}
				}
				catch (Exception ex)
				{
					// A failure while reading or converting is logged and rethrown, so no values
					// are written and the old table is kept.
					QuanoLix.LogHelper.TraceIgnoredException(ex);
					throw;
				}
				finally
				{
					if (dbCur != null)
					{
						dbCur.Close();
					}
					if (dbCur != null)
					{
						dbCur.Dispose();
					}
					if (dbCmd != null)
					{
						dbCmd.Dispose();
					}
				}

				// One UPDATE is sent per converted row, with the value escaped by
				// AlfaSql.GetSqlString and the row matched on REFSTR.
				foreach (var item in data)
				{
					var aRef = item.Key;
					var aValue = item.Value;
					sql =
						$"UPDATE {newTableName} "
							+ $"SET {newClass.DBFieldName(newProp)} = '{AlfaSql.GetSqlString(aValue)}' "
							+ $"WHERE REFSTR = {aRef.ToSqlString()}";
					this.ExecuteSql(sql);
				}
			}
			#endregion

			#region Step 4 : Drop the old table, and rename the temp table
			// The old table must be gone before the rename so its name is free; the primary key is
			// created only after the rename because CreateClassPrimaryKey uses DBTableName.
			this.DeleteTableIfExists(oldTableName);
			this.RenameTable(newTableName, newClass.DBTableName);
			this.CreateClassPrimaryKey(newClass);
			// Plan operations run after the table swap. RenameRelation rewrites names in RELATIONS
			// and RELATIONS_AU, DeleteRelation removes rows, and any other operation is ignored
			// here.
			if (aPlan != null)
				{
				for (int i=0; i<aPlan.Count; i++)
					{
					AlfaClassRebuildItem aRenameItem = aPlan[i];
					switch (aRenameItem.Operation)
						{
						case AlfaClassRebuildOperation.RenameRelation:
							// Rename the relation content in Relations and Reference AlfaProperty types
							ConvertRelationName(oldClass, aRenameItem.OldProp
								, newClass, aRenameItem.NewProp);
							break;
						case AlfaClassRebuildOperation.DeleteRelation:
							// Delete the relation content
							try
								{
								// FROMREF LIKE '<classId>-%' limits the delete to relations
								// starting from instances of the old class; for class 12 it
								// matches '12-...'.
								sql = $"DELETE FROM RELATIONS WHERE " 
									+ $"(FROMREF LIKE '{oldClass.Id.ToString()}-%' AND "
									+ $"PROPERTY = N'{aRenameItem.OldProp.Name}')";
								this.ExecuteSql(sql);
								}
							catch (Exception ex)
								{
								LogHelper.WriteDebug(LogSubjects.Database,
									ex.Message, ex);								
								}
							// Each table's delete has its own try, so a failure on RELATIONS is
							// only logged at debug level and does not stop the delete on
							// RELATIONS_AU or the rebuild.
							try
								{
								sql = $"DELETE FROM RELATIONS_AU WHERE " 
									+ $"(FROMREF LIKE '{oldClass.Id.ToString()}-%' AND "
									+ $"PROPERTY = N'{aRenameItem.OldProp.Name}')";
								this.ExecuteSql(sql);
								}
							catch (Exception ex)
								{
								LogHelper.WriteDebug(LogSubjects.Database,
									ex.Message, ex);								
								}
							break;
						}
					}
				}
			#endregion
			}

		/// <summary>
		/// Applies only the RenameRelation items of the plan; no table is copied and no trigger is
		/// dropped.
		/// </summary>
		private void RebuildInstanceTable(AlfaClassRebuildPlan aPlan)
			{
			AlfaClass oldClass = aPlan.OldClass;
			AlfaClass newClass = aPlan.NewClass;
			for (int i=0; i<aPlan.Count; i++)
				{
				AlfaClassRebuildItem aRenameItem = aPlan[i];
				if (aRenameItem.Operation == AlfaClassRebuildOperation.RenameRelation)
					{
					ConvertRelationName(oldClass, aRenameItem.OldProp
						, newClass, aRenameItem.NewProp);
					}
				}								
			}

		/// <summary>
		/// Adds a culture dependent name suffix.
		/// </summary>
		/// <param name="aFieldName">Field name without suffix.</param>
		/// <param name="iCulture">The culture of the field/param name.</param>
		protected string AddCultureDependentFieldNameSuffix(string aFieldName, int iCulture, bool bRichTextField)
			{
			// if no culture, exit
			if (iCulture == -1)
				{
				// Culture -1 means the field has no culture, so the plain column name is used.
				return aFieldName;
				}
			// The default base culture is resolved the same way as in RebuildInstanceTable
			// (invariant replaced by the first multi-culture entry), but read through
			// modelSource.MultiCultureManager.
			int defaultBaseCulture 
				= this.modelSource.MultiCultureManager.DefaultCulture.BaseCulture;
			if (defaultBaseCulture == CultureInfo.InvariantCulture.LCID)
				{
				if (this.modelSource.MultiCultureManager.MMCultures?.Count>0)
					{
					defaultBaseCulture 
						=this.modelSource.MultiCultureManager.MMCultures[0].BaseCulture;
					}
				}
			// Appending "" turns a null suffix into an empty string, so the result is always at
			// least the bare field name.
			string aSufix = AlfaTranslationManager.GetDBColNameSufix(defaultBaseCulture, iCulture, bRichTextField)
				+ "";
			return aFieldName + aSufix;
			}
		/// <summary>
		/// Generate the SQL that converts a field from and old class to a new class.
		/// </summary>
		public virtual string ConvertField(
			AlfaClass newClass, AlfaProperty newProp, 
			AlfaClass oldClass, AlfaProperty oldProp, 
			int iCulture, bool bRichTextField)
		{
			// The name of the old field will be the same as the new
			string aSourceField = AddCultureDependentFieldNameSuffix(oldClass.DBFieldName(oldProp), iCulture, bRichTextField);

			// Same type keeps the old column as is, except a string that shrinks: String 50 to
			// String 100 copies directly, while String 100 to String 50 falls through to the cast
			// to the new size below.
			if (newProp.Type == oldProp.Type &&
				((newProp.Type != AlfaValueType.String) ||
				(newProp.Size >= oldProp.Size)))
			{
				return aSourceField;
			}

            // Two date/time kinds are copied without a cast.
            if (newProp.IsDateTime && oldProp.IsDateTime)
            {
                // Any database can support DateTime columns 
                return aSourceField;
            }

			// Otherwise we need for each conversion a specific case
			if (newProp.Type == AlfaValueType.String)
			{
				switch (oldProp.Type)
				{
					case AlfaValueType.Boolean:
					case AlfaValueType.Date:
					case AlfaValueType.Timestamp:
					case AlfaValueType.Integer:
					case AlfaValueType.Real:
					case AlfaValueType.Reference:
					case AlfaValueType.String:
					case AlfaValueType.Text:
					case AlfaValueType.Time:
					case AlfaValueType.RichText:
					case AlfaValueType.ReferenceArray:
						return "CAST(" + aSourceField + " AS " + GetColumnTypeSqlName(
						AlfaDbColumnType.UnicodeString, newProp.Size, true) + ")";
				}
				return "";
			}
			// Rich text targets are cast to a Unicode string of a fixed size, independent of
			// newProp.Size.
			if (newProp.Type == AlfaValueType.RichText)
			{
				switch (oldProp.Type)
				{
					case AlfaValueType.Boolean:
					case AlfaValueType.Date:
					case AlfaValueType.Timestamp:
					case AlfaValueType.Integer:
					case AlfaValueType.Real:
					case AlfaValueType.Reference:
					case AlfaValueType.String:
					case AlfaValueType.Text:
					case AlfaValueType.Time:
					case AlfaValueType.RichText:
					case AlfaValueType.ReferenceArray:
						return "CAST(" + aSourceField + " AS " + GetColumnTypeSqlName(
							AlfaDbColumnType.UnicodeString, 0x201, true) + ")";
				}
				return "";
			}
			// Text and ReferenceArray targets are cast to the Text column type, and unlike the
			// string branches this list also accepts Relation.
			if (newProp.Type == AlfaValueType.Text ||
				newProp.Type == AlfaValueType.ReferenceArray ||
				newProp.Type == AlfaValueType.Text)
			{
				switch (oldProp.Type)
				{
					case AlfaValueType.Boolean:
					case AlfaValueType.Date:
					case AlfaValueType.Timestamp:
					case AlfaValueType.Integer:
					case AlfaValueType.Real:
					case AlfaValueType.Reference:
					case AlfaValueType.String:
					case AlfaValueType.Text:
					case AlfaValueType.Time:
					case AlfaValueType.RichText:
					case AlfaValueType.Relation:
					case AlfaValueType.ReferenceArray:
						return "CAST(" + aSourceField + " AS " + GetColumnTypeSqlName(
						AlfaDbColumnType.Text, 0, true) + ")";
				}
				return "";
			}
			// Integer is reached only from Real and Real only from Integer; every other old type
			// returns "", for example Boolean to Integer.
			if (newProp.Type == AlfaValueType.Integer)
			{
				if (oldProp.Type == AlfaValueType.Real)
				{
					return "CAST(" + aSourceField + " AS " + GetColumnTypeSqlName(
						AlfaDbColumnType.Integer, 0, true) + ")";
				}
				return "";
			}
			if (newProp.Type == AlfaValueType.Real)
			{
				if (oldProp.Type == AlfaValueType.Integer)
				{
					return "CAST(" + aSourceField + " AS " + GetColumnTypeSqlName(
						AlfaDbColumnType.Double, 0, true) + ")";
				}
				return "";
			}
			
			return "";
		}

		/// <summary>
		/// Converts the relation between two objects to a relation represented by
		/// a member of type Reference in the second class instance.
		/// </summary>
		public virtual void ConvertRelationsToReferences(AlfaClass oldClass, AlfaProperty oldProp,
			AlfaClass newClass, AlfaProperty newProp)
			{
			// Reads every non-null target stored in RELATIONS for the old property name from
			// instances of the old class, ordered by source reference.
			string sql = $"SELECT FROMREF,TOREF FROM RELATIONS "
						+ $"WHERE (FROMREF LIKE '{oldClass.Id}-%' "
						+ $"AND TOREF IS NOT NULL "
						+ $"AND PROPERTY = '{oldProp.Name}') "
						+ "ORDER BY FROMREF";
			// The results go into the temporary table, so this must run before step 4 renames it.
			string newTableName = newClass.DBTempTableName;
			string newFieldName = newClass.DBFieldName(newProp);
			var data = new System.Collections.Hashtable();
			AlfaDbReader aCur = null;
			try
			{
				aCur = this.CreateReader();
				aCur.Execute(sql);
				while (aCur.NextRecord())
				{
				    bool bIsNull;
                    var fromRef = aCur.GetStringField(0, out bIsNull);
                    var toRef = aCur.GetStringField(1, out bIsNull);
					// A Hashtable indexer returns null for a missing key, so the first target is
					// always stored. Later targets are appended only for a Relation type: with X
					// pointing to A and B, a Reference keeps "A" and a Relation gets "A B".
					var aValue = (string) data[fromRef];
					if (string.IsNullOrEmpty(aValue))
					{
						aValue = toRef;
						data[fromRef] = aValue;
					}
					else if (newProp.Type == AlfaValueType.Relation)
					{
						// The char literal inserts a single space, the separator that the
						// converters split on.
						data[fromRef] = $"{aValue}{' '}{toRef}";
						
					}
				}
			}
			finally
			{
				if (aCur != null)
				{
					aCur.Close();
				}
			}

			// Each source reference is used as the REFSTR key of the temporary table, giving one
			// UPDATE per instance.
			var aEnumer = data.GetEnumerator();
			while (aEnumer.MoveNext())
			{
				string aKey = (string) aEnumer.Key;
				string aValue = (string) aEnumer.Value;
				sql = $"UPDATE {newTableName} SET {newFieldName} = '{aValue}' "
					  + $"WHERE REFSTR = '{aKey}'";
				this.ExecuteSql(sql);
			}
		}

        /// <summary>
        /// Converts the relation between two objects to a relation represented by
        /// a member of type Reference in the first class instance.
        /// </summary>
        public virtual void ConvertReferencesToRelations(AlfaClass oldClass, AlfaProperty oldProp,
            AlfaClass newClass, AlfaProperty newProp)
        {
	        // Reads the old table, which still exists because step 3 runs before step 4 drops it.
	        string oldFieldName = oldClass.DBFieldName(oldProp);
	        string sql = $"SELECT REFSTR,{oldFieldName} FROM {oldClass.DBTableName} " 
                   + $"WHERE {oldFieldName} IS NOT NULL ORDER BY REFSTR";
            var data = new System.Collections.Hashtable();
            AlfaDbReader aCur = null;
            try
            {
                aCur = this.CreateReader();
                aCur.Execute(sql);
                var fromRef = "";
                var toRef = "";
                bool bIsNull = false;
                while (aCur.NextRecord())
                {
                    fromRef = aCur.GetStringField(0, out bIsNull);
                    toRef = aCur.GetStringField(1, out bIsNull);
                    // Only the first non-empty value per REFSTR is kept; later rows with the same
                    // key are ignored.
                    if (!string.IsNullOrEmpty(toRef) && string.IsNullOrEmpty((string) data[fromRef]))
                    {
	                    data[fromRef] = toRef;
                    }
                }
            }
            finally
            {
                if (aCur != null)
                {
                    aCur.Close();
                }
            }

            var aEnumer = data.GetEnumerator();
            while (aEnumer.MoveNext())
            {
                string aKey = (string)aEnumer.Key;
                string aValue = (string)aEnumer.Value;
                // A Reference value becomes one RELATIONS row. A Relation value is split on
                // spaces, one INSERT per entry, and the INSERTs are joined with CRLF into a single
                // batch: "A B" gives two rows.
                if (oldProp.Type == AlfaValueType.Reference)
                {
	                sql = "INSERT INTO " +
	                      $"RELATIONS (FROMREF,PROPERTY,TOREF) VALUES ('{aKey}', N'{newProp.Name}', '{aValue}')";
	                this.ExecuteSql(sql);
                }
                else if (oldProp.Type == AlfaValueType.Relation)
                {
                    var aRefs = new AlfaStrArray(aValue, ' ');
                    sql = "";
                    for (int i = 0; i < aRefs.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(sql))
                        {
	                        sql += "\r\n";
                        }
                        sql += "INSERT INTO " +
                              $"RELATIONS (FROMREF,PROPERTY,TOREF) VALUES ('{aKey}', N'{newProp.Name}', '{aRefs[i]}')";
                    }    
                    this.ExecuteSql(sql);
                }
            }
        }

        /// <summary>
        /// Converts references between two class instances, to references in
        /// other direction.
        /// </summary>
        public void ConvertReferencesToReferences(AlfaClass oldClass, AlfaProperty oldProp,
            AlfaClass newClass, AlfaProperty newProp)
        {
            // Reads the old table's column and writes the temporary table's column, so both tables
            // must exist when it runs.
            string newTableName = newClass.DBTempTableName;
            string newFieldName = newClass.DBFieldName(newProp);
            System.Collections.Hashtable data = new System.Collections.Hashtable();
            AlfaDbReader aCur = null;
            try
            {
	            string oldFieldName = oldClass.DBFieldName(oldProp);
                string sql = $"SELECT REFSTR,{oldFieldName} FROM {oldClass.DBTableName} " 
                           + $"WHERE {oldFieldName} IS NOT NULL";
                aCur = this.CreateReader();
                aCur.Execute(sql);
                var fromRef = "";
                var toRef = "";
                bool bIsNull = false;
                while (aCur.NextRecord())
                {
                    fromRef = aCur.GetStringField(0, out bIsNull);
                    toRef = aCur.GetStringField(1, out bIsNull);
                    if (!string.IsNullOrEmpty(toRef) && string.IsNullOrEmpty((string) data[fromRef]))
                    {
	                    data[fromRef] = toRef;
                    }
                }
            }
            finally
            {
                if (aCur != null)
                {
                    aCur.Close();
                }
            }

            var aEnumer = data.GetEnumerator();
            while (aEnumer.MoveNext())
            {
                string aKey = (string)aEnumer.Key;
                string aValue = (string)aEnumer.Value;
                // Relation to Reference keeps only the first space-separated entry ("A B" gives
                // "A"); Reference to Relation copies the value whole; any other type pair, or a
                // shadow target, writes nothing.
                if ((oldProp.Type == AlfaValueType.Relation &&
                    newProp.Type == AlfaValueType.Reference) &&
                    !newProp.IsShadow)
                {
                    var aRefs = new AlfaStrArray(aValue, ' ');
                    if (aRefs.Count > 0)
                    {
	                    string sSql = $"UPDATE {newTableName} SET {newFieldName} = '{aRefs[0]}' " 
	                               + $"WHERE REFSTR = '{aKey}'";
	                    this.ExecuteSql(sSql);
                    }
                }
                else if ((oldProp.Type == AlfaValueType.Reference &&
                    newProp.Type == AlfaValueType.Relation) &&
                    !newProp.IsShadow)
                {
					string sSql = $"UPDATE {newTableName} SET {newFieldName} = '{aValue}' " 
                               + $"WHERE REFSTR = '{aKey}'";
                    this.ExecuteSql(sSql);
                }                
            }
        }

        /// <summary>
        /// Converts a relation name to a new name.
        /// </summary>
        public virtual void ConvertRelationName(AlfaClass oldClass, AlfaProperty oldProp
            , AlfaClass newClass, AlfaProperty newProp)
            {
            // The content relation in the RELATIONS table must have the new name
            string sql
                = "UPDATE RELATIONS SET PROPERTY = N'" + newProp.Name + "'"
                + " WHERE (FROMREF LIKE '" + oldClass.Id.ToString() + "-%' AND "
                + "PROPERTY = N'" + oldProp.Name + "')";
            // Both tables are updated with the same FROMREF prefix and old name, so the audit rows
            // keep the same relation name as the live rows.
            ExecuteSql(sql);

            // The content relation in the RELATIONS_AU table must have the new name
            sql
                = "UPDATE RELATIONS_AU SET PROPERTY = N'" + newProp.Name + "'"
                + " WHERE (FROMREF LIKE '" + oldClass.Id.ToString() + "-%' AND "
                + "PROPERTY = N'" + oldProp.Name + "')";
            ExecuteSql(sql);
            }

		/// <summary>
		/// Rename a Class Table.
		/// </summary>
		public virtual void RenameClassTable(string anOldName, string aNewName)
		{
			// Delegates directly to RenameTable, with no extra handling here.
			RenameTable(anOldName, aNewName);
		}

		/// <summary>
		/// Creates the Class Instance table Primary key and normal key indexes.
		/// </summary>
		public void CreateClassPrimaryKey(AlfaClass aClass)
			{
			// Create indexes
			string sTableName = aClass.DBTableName;
			// The primary key is built on ALFA_INSTID under the class's DBPrimaryKey name, and a
			// failure here is not caught, so it propagates to the caller.
			string sPrimaryKeyName = aClass.DBPrimaryKey;

			// add a constraint
			string sQuery = $"ALTER TABLE {sTableName} ADD CONSTRAINT {sPrimaryKeyName} PRIMARY KEY (ALFA_INSTID)";
			this.ExecuteSql(sQuery);

			// create the index on refstr
			try
				{
				// The index name embeds the class id, for example CLASS_KEY_12_REF for class 12; a
				// failure is only logged at debug level, so a missing index does not abort the
				// rebuild.
				sQuery = $"CREATE INDEX CLASS_KEY_{aClass.Id}_REF ON {sTableName} (REFSTR)";
				try
					{
					this.ExecuteSql(sQuery);
					}
				catch (Exception ex)
					{
					LogHelper.WriteDebug(LogSubjects.Database,
						ex.Message, ex);
					}
				}
			catch (Exception ex)
				{
				LogHelper.WriteDebug(LogSubjects.Database,
						ex.Message, ex);
				}
			}
		#endregion
		#endregion
		}
	}
