/*
 * Anonymizes selected columns of a class's table in passes over windows of ALFA_INSTID, then
 * rewrites the class's open audit rows so they match the anonymized rows. Each pass asks
 * GetMaxIdNextChunk or GetMaxIdNextChunkAudit for the lowest and highest id in the next window,
 * builds a BETWEEN filter from them and runs UPDATE, MERGE or DELETE statements through ms.
 * User-name columns get a person's REFSTR or a value from TMP_ANON_USER_TABLE, and other
 * properties are set to a key, set to NULL or randomized. The chunkSize field is shared by all
 * these loops and is reset at the start of each one, so passes must not be interleaved.
 */
namespace AlfaCore;
using System;
using System.Collections.Concurrent;
using QuanoLix;

public partial class AlfaAnonymizationManager : AlfaExecutable, IAlfaAnonymizationManager, IDisposable
{
  /// <summary>
  /// After anonymize the data, the audit could contain sensitive information (from the old rows)
  /// This method copy the anonymized data to the audit tables
  /// </summary>
  private void CopyToAudit(
    PropertyAnonymizationInfoArray aProperties,
    AlfaClass aClass,
    int total
  ) {
    // A null or empty property list means there is nothing to copy, so no SQL is run.
    if (aProperties == null || aProperties.Count == 0) {
      return;
    }
    // Collects the base culture code of every instance-translated culture except the default one.
    // Each code names an extra column of a translatable property, such as NAME_3 for field NAME
    // and code 3.
    AlfaIntArray instTransCodes = new AlfaIntArray();
    for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++) {
      if (
        ms.MultiCultureManager.MMCultures[i].IsInstTrans
        && !(ms.MultiCultureManager.MMCultures[i].IsDefault)
      ) {
        instTransCodes.Add(
          ms.MultiCultureManager.MMCultures[i].BaseCulture
        );
      }
    }
    int ini = 0;
    // A chunkSize of 0 means one pass over the whole table with no id filter. Chunking starts only
    // when total is larger than maxChunkSize.
    chunkSize = 0;
    if (total > maxChunkSize) {
      chunkSize = maxChunkSize;
    }
    // maxAuditId starts at 0 so that the while loop below runs exactly once when there is no
    // chunking; that pass then sets it to -1.
    int maxAuditId = 0;
    int minId = -1;
    ini = 0;
    string filter = "";
    if (chunkSize > 0) {
      // Windows that hold no open audit row return -1, so the search moves on one window at a time
      // until it finds rows or ini reaches total. With chunkSize 10000 and an empty first window,
      // the next query covers ids 10001 to 20000.
      GetMaxIdNextChunkAudit(ini, chunkSize, aClass.AuditTableName, out minId, out maxAuditId);
      while (maxAuditId == -1 && ini < total) {
        ini += chunkSize;
        GetMaxIdNextChunkAudit(ini, chunkSize, aClass.AuditTableName, out minId, out maxAuditId);
      }
    }
    // These four strings are built once, from the first pass, and reused for every chunk: SQL
    // Server SET pairs, the target column list, the matching C. column list and the OR of
    // per-column difference tests.
    string setPropertyText = "";
    string setPropertyColumnText = "";
    string setPropertyOriginText = "";
    string filterPropertyNull = "";
    while (maxAuditId > -1) {
      // Stops when a window reports a lowest id above its highest id, so no empty BETWEEN range is
      // run.
      if (minId > maxAuditId && chunkSize > 0) {
        break;
      }
      if (chunkSize > 0) {
        // The id window found in the audit table is applied to the source row C, so each pass only
        // joins audit rows against source rows in the same id range.
        filter =
          " AND C.ALFA_INSTID BETWEEN "
          + minId.ToString()
          + " AND "
          + maxAuditId.ToString();
      }
      // For the Person class this filter replaces the id range with the list of selected REFSTR
      // values. Only rows of those persons are copied.
      if (SomePersonRefsToAnonymize && aClass.Name == "Person") {
        filter = " AND C.REFSTR IN " + this.personRefsToAnonymize.ToString_NativeSql();
      }
      // Only the first pass fills the column lists. Later chunks reuse them.
      if (string.IsNullOrEmpty(setPropertyText)) {
        for (int i = 0; i < aProperties.Count; i++) {
          AlfaProperty property = aClass.GetProperty(aProperties[i].PropName);
          // Only auditable properties of the class are copied. Names in the list that the class
          // cannot resolve are skipped.
          if (property != null && property.Auditable) {
            if (!string.IsNullOrEmpty(setPropertyText)) {
              setPropertyOriginText += ", ";
              setPropertyColumnText += ", ";
              setPropertyText += ", ";
              filterPropertyNull += " OR ";
            }
            setPropertyText +=
              aClass.DBFieldName(property) + " = C." + aClass.DBFieldName(property);
            setPropertyOriginText += " " + aClass.DBFieldName(property);
            setPropertyColumnText += " C." + aClass.DBFieldName(property);
            // Builds a test that is true when the audit value and the source value differ. The two
            // IS NULL branches are needed because != between NULL and a value is not true, so a
            // value changed to or from NULL would otherwise not be seen.
            string propertyText = " ( ";
            // On drivers other than SQL Server, Text columns are compared through TO_CHAR on both
            // sides instead of directly.
            if (
              ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer
              && property.Type == AlfaValueType.Text
            ) {
              propertyText +=
                " TO_CHAR(" + aClass.AuditTableName + "." + aClass.DBFieldName(property) + ") != TO_CHAR(C." + aClass.DBFieldName(property) + ") ";
            } else {
              propertyText +=
                aClass.AuditTableName
                + "."
                + aClass.DBFieldName(property)
                + " != C."
                + aClass.DBFieldName(property)
                + " ";
            }
            propertyText +=
              " OR ("
              + aClass.AuditTableName
              + "."
              + aClass.DBFieldName(property)
              + " IS NULL AND C."
              + aClass.DBFieldName(property)
              + " IS NOT NULL ) ";
            propertyText +=
              " OR ("
              + aClass.AuditTableName
              + "."
              + aClass.DBFieldName(property)
              + " IS NOT NULL AND C."
              + aClass.DBFieldName(property)
              + " IS NULL ) ";
            propertyText += " )";
            filterPropertyNull += propertyText;
            // String and Text properties of a class with instance translation also have one column
            // per translated culture. Each of those gets the same SET entry and the same
            // difference test.
            if (property.Type == AlfaValueType.String || property.Type == AlfaValueType.Text) {
              if (aClass.EnableInstanceTranslation && property.IsTranslatable) {
                for (int j = 0; j < instTransCodes.Count; j++) {
                  if (!string.IsNullOrEmpty(setPropertyText)) {
                    setPropertyText += ", ";
                    setPropertyOriginText += ", ";
                    setPropertyColumnText += ", ";
                    filterPropertyNull += " OR ";
                  }
                  // Translated column names are the field name plus an underscore and the culture
                  // code, for example DESCR_5 = C.DESCR_5.
                  setPropertyText +=
                    aClass.DBFieldName(property)
                    + "_"
                    + instTransCodes[j].ToString()
                    + " = C."
                    + aClass.DBFieldName(property)
                    + "_"
                    + instTransCodes[j].ToString();
                  setPropertyOriginText +=
                    " " + aClass.DBFieldName(property) + "_" + instTransCodes[j].ToString();
                  setPropertyColumnText +=
                    " C." + aClass.DBFieldName(property) + "_" + instTransCodes[j].ToString();
                  propertyText = " ( ";
                  if (
                    ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer
                    && property.Type == AlfaValueType.Text
                  ) {
                    propertyText +=
                      "TO_CHAR("
                      + aClass.AuditTableName
                      + "."
                      + aClass.DBFieldName(property)
                      + "_"
                      + instTransCodes[j].ToString()
                      + ") != TO_CHAR(C."
                      + aClass.DBFieldName(property)
                      + "_"
                      + instTransCodes[j].ToString()
                      + ") ";
                  } else {
                    propertyText +=
                      aClass.AuditTableName
                      + "."
                      + aClass.DBFieldName(property)
                      + "_"
                      + instTransCodes[j].ToString()
                      + " != C."
                      + aClass.DBFieldName(property)
                      + "_"
                      + instTransCodes[j].ToString()
                      + " ";
                  }
                  propertyText +=
                    " OR ("
                    + aClass.AuditTableName
                    + "."
                    + aClass.DBFieldName(property)
                    + "_"
                    + instTransCodes[j].ToString()
                    + " IS NULL AND C."
                    + aClass.DBFieldName(property)
                    + "_"
                    + instTransCodes[j].ToString()
                    + " IS NOT NULL ) ";
                  propertyText +=
                    " OR ("
                    + aClass.AuditTableName
                    + "."
                    + aClass.DBFieldName(property)
                    + "_"
                    + instTransCodes[j].ToString()
                    + " IS NOT NULL AND C."
                    + aClass.DBFieldName(property)
                    + "_"
                    + instTransCodes[j].ToString()
                    + " IS NULL ) ";
                  propertyText += " )";
                  filterPropertyNull += propertyText;
                }
              }
            }
          }
        }
      }
      // SQL Server uses UPDATE ... SET col = C.col FROM source C. The other drivers set the column
      // tuple from a correlated subquery over the source table.
      string sql = "UPDATE " + aClass.AuditTableName + " SET ";
      if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer) {
        sql += setPropertyText;
      } else {
        sql +=
          "(" + setPropertyOriginText + ") = ( SELECT " + setPropertyColumnText + " ";
      }
      // An audit row is paired with its source row by REFSTR. Only audit rows with a NULL
      // AUDIT_TIME2 are changed, and only when at least one copied column differs.
      sql += " FROM " + aClass.TechName + " C ";
      sql +=
        " WHERE C.REFSTR = "
        + aClass.AuditTableName
        + ".REFSTR AND "
        + aClass.AuditTableName
        + ".AUDIT_TIME2 IS NULL "
        + filter;
      sql += " AND ( " + filterPropertyNull + ") ";
      if (ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer) {
        // ROWNUM < 2 keeps the subquery to at most one source row, since a tuple assignment fails
        // when the subquery returns more than one row.
        sql += " AND ROWNUM < 2 )";

        // The EXISTS test repeats the subquery so that only audit rows with a matching, differing
        // source row are updated. Without it, rows with no match would have their columns set to
        // NULL.
        sql += " WHERE EXISTS ( SELECT " + setPropertyColumnText + " ";
        sql += " FROM " + aClass.TechName + " C ";
        sql +=
          " WHERE C.REFSTR = "
          + aClass.AuditTableName
          + ".REFSTR AND "
          + aClass.AuditTableName
          + ".AUDIT_TIME2 IS NULL "
          + filter;
        sql += " AND ( " + filterPropertyNull + ")) ";
      }
      // The statement is run with true as the second argument of ExecuteNativeSqlDirect.
      ms.ExecuteNativeSqlDirect(sql, true);
      // Moves ini to the start of the next window, then repeats the search that skips empty
      // windows.
      ini += chunkSize;
      if (chunkSize > 0) {
        GetMaxIdNextChunkAudit(
          ini,
          chunkSize,
          aClass.AuditTableName,
          out minId,
          out maxAuditId
        );
        while (maxAuditId == -1 && ini < total) {
          ini += chunkSize;
          GetMaxIdNextChunkAudit(
            ini,
            chunkSize,
            aClass.AuditTableName,
            out minId,
            out maxAuditId
          );
        }
      } else {
        // Without chunking, the single pass has already covered every row, so -1 ends the loop.
        maxAuditId = -1;
      }
    }
  }

  /// <summary>
  /// This method replaces the user name properties of the class with anonymized values
  /// in the model source database
  /// </summary>
  /// <param name="aClass">Class to get the records</param>
  public bool AnonimyzeUserNameProperties(
    AlfaClass aClass,
    int total,
    DateTime currentDate,
    bool deleteNewAudit = true    
  ) {
    // maxInstID starts at 0 so that an unchunked property still gets one pass through the while
    // loop below.
    int maxInstID = 0;
    int minIDInst = -1;
    int ini = 0;
    bool isAnonymized = false;
    // The audit flag is read once, before any update runs, and that value later decides whether
    // audit rows are deleted and rewritten.
    bool auditActive = ms.IsAuditActive;

    AlfaStrArray userProperties=new AlfaStrArray();
    PropertyAnonymizationInfoArray auditProperties = new PropertyAnonymizationInfoArray();
    
    // The two user columns are rewritten from the person's USER_NAME only when persons are
    // anonymized and AliasUserName is set. Each one found is also recorded for the audit copy.
    if (this.IsPersonAnonymized && this.AliasUserName && aClass.GlobalProperties.Contains("CREATION_USER")) { 
      userProperties.Add("CREATION_USER");
      var info = new PropertyAnonymizationInfo();
      info.PropName = "CREATION_USER";
      auditProperties.Add(info);
    }
    if (this.IsPersonAnonymized && this.AliasUserName && aClass.GlobalProperties.Contains("LAST_UPDATE_USER")) {
      userProperties.Add("LAST_UPDATE_USER");
      var info= new PropertyAnonymizationInfo();      
      info.PropName = "LAST_UPDATE_USER";
      auditProperties.Add(info);
    }

    // When AliasUserName is off and persons are anonymized by tech name, that work runs first. It
    // returns the user properties it handled, so they can be added to the audit copy.
    PropertyAnonymizationInfoArray pAuditTechProps = new PropertyAnonymizationInfoArray();
    if (!this.AliasUserName && this.IsPersonAnonymizedByTechName) {
      pAuditTechProps = this.AnonimyzeUserTechNameProperties(aClass, total);
    }

    if(userProperties.Count>0) {          
      for (int j = 0; j < userProperties.Count; j++) {
        bool isRandom = false;
        // isRandom is true only when no list of person refs was given. It is passed on as the
        // second argument of every ExecuteNativeSqlDirect call in this loop.
        if (!this.SomePersonRefsToAnonymize) {
          isRandom = true;
        }
        // Chunk state is reset for each user property, because every property runs its own pass
        // over the whole id range.
        chunkSize = 0;
        if (total > this.maxChunkSize) {
          chunkSize = this.maxChunkSize;
        }
        ini = 0;
        maxInstID = 0;
        minIDInst = -1;
        
        // Properties listed here were checked with Contains, so Find is expected to return them. A
        // null result just skips the property.
        AlfaProperty property = aClass.GlobalProperties.Find(userProperties[j]);

        if (property != null) {
          string filter = "";

          if (chunkSize > 0) {
            this.GetMaxIdNextChunk(
              ini,
              chunkSize,
              aClass.DBTableName,
              aClass.DBFieldName(property),
              out minIDInst,
              out maxInstID
            );
            while (maxInstID == -1 && ini < total) {
              ini += chunkSize;
              GetMaxIdNextChunk(
                ini,
                chunkSize,
                aClass.DBTableName,
                aClass.DBFieldName(property),
                out minIDInst,
                out maxInstID
              );
            }
          }

          while (maxInstID > -1) {
            if (minIDInst > maxInstID && chunkSize > 0) {
              break;
            }
            if (chunkSize > 0) {
              filter =
                " AND "
                + aClass.DBTableName
                + ".ALFA_INSTID BETWEEN "
                + minIDInst.ToString()
                + " AND "
                + maxInstID.ToString();
            }
            // Any pass that is entered counts as an anonymization, even if the UPDATE changes no
            // row.
            isAnonymized = true;
            string sql = "";
            // When no list of person refs was given, values found in the current window are first
            // added to the temporary user table and replaced with that table's RANDOM value.
            if (!this.SomePersonRefsToAnonymize) {
              this.InsertNewUsersInTmp(aClass.DBTableName, aClass.DBFieldName(property), filter);
              if (ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer) {
                this.AnonymizeNoPersonUserOracle(
                  aClass.DBTableName,
                  aClass.DBFieldName(property),
                  filter,
                  isRandom
                );
              } else {
                // The SQL Server update joins through USER_TEXT. Rows whose column is NULL are
                // left alone.
                sql =
                  "UPDATE " + aClass.DBTableName;
                sql +=
                  " SET "
                  + aClass.DBTableName
                  + "."
                  + aClass.DBFieldName(property)
                  + " = TMP.RANDOM ";
                sql += " FROM " + this.TMP_ANON_USER_TABLE + " TMP ";
                sql +=
                  " WHERE "
                  + aClass.DBTableName
                  + "."
                  + aClass.DBFieldName(property)
                  + " = TMP.USER_TEXT ";
                sql +=
                  " AND "
                  + aClass.DBTableName
                  + "."
                  + aClass.DBFieldName(property)
                  + " IS NOT NULL ";
                if (!string.IsNullOrEmpty(filter)) {
                  sql += filter;
                }
                ms.ExecuteNativeSqlDirect(sql, isRandom);
              }
            }

            // In every case, values that match a person's USER_NAME are then replaced with that
            // person's REFSTR, using the MERGE helper on drivers other than SQL Server.
            if (ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer) {
              this.AnonymizeInPersonUserOracle(
                aClass.DBTableName,
                aClass.DBFieldName(property),
                filter,
                "USER_NAME",
                isRandom
              );
            } else {
              sql = "";
              sql += "UPDATE " + aClass.DBTableName;
              sql +=
                " SET " + aClass.DBFieldName(property) + " = P.REFSTR ";
              sql += " FROM PERSON P ";
              sql +=
                " WHERE " + aClass.DBTableName + "." + aClass.DBFieldName(property) + " = P.USER_NAME ";
              // Persons flagged as excluded from anonymization keep their user name in these
              // columns. A NULL flag counts as not excluded.
              sql += " AND (P.EXCLUDEDFROMANONYMIZATION IS NULL OR P.EXCLUDEDFROMANONYMIZATION = 0 ) ";
              sql +=
                " AND " + aClass.DBTableName + "." + aClass.DBFieldName(property) + " IS NOT NULL ";
              if (!string.IsNullOrEmpty(filter)) {
                sql += filter;
              }
              // When refs are given, only the user names of those persons are replaced.
              if (SomePersonRefsToAnonymize) {
                sql += " AND P.REFSTR IN " + this.personRefsToAnonymize.ToString_NativeSql();
              }
              ms.ExecuteNativeSqlDirect(sql, isRandom);
            }
            ini += chunkSize;
            if (chunkSize > 0) {
              GetMaxIdNextChunk(
                ini,
                chunkSize,
                aClass.DBTableName,
                aClass.DBFieldName(property),
                out minIDInst,
                out maxInstID
              );
              while (maxInstID == -1 && ini < total) {
                ini += chunkSize;
                GetMaxIdNextChunk(
                  ini,
                  chunkSize,
                  aClass.DBTableName,
                  aClass.DBFieldName(property),
                  out minIDInst,
                  out maxInstID
                );
              }
            } else {
              maxInstID = -1;
            }
          }
        }
      }
    }

    // The audit step runs only when the caller asks for it. Tech-name properties count toward the
    // return value only inside this branch.
    if (deleteNewAudit) {
      if (pAuditTechProps != null && pAuditTechProps.Count > 0) {
        isAnonymized = true;

        //Buscar las propiedades originales en el array auditProperties
        for (int j = 0; j < pAuditTechProps.Count; j++) {
          // Adds each tech-name property whose PropName is not in auditProperties yet, so a column
          // is listed at most once in the audit update.
          bool searchItem = true;
          for (int i = 0; i < auditProperties.Count; i++) {
            if (auditProperties[i].PropName == pAuditTechProps[j].PropName) {
              searchItem = false;
              break;
            }
          }
          if (searchItem) {
            auditProperties.Add(pAuditTechProps[j]);
          }
        }
      }

      // Removes audit rows whose AUDIT_TIME1 is later than currentDate and whose AUDIT_TIME2 is
      // set, then copies the anonymized values into the open audit rows.
      if (isAnonymized && aClass.Audit && auditActive) {
        string deleteSql =
          "DELETE FROM "
          + aClass.AuditTableName
          + " WHERE AUDIT_TIME1 > "
          + AlfaSql.GetDateTimeSql(currentDate, ms.Alias.DatabaseDriver)
          + " AND AUDIT_TIME2 IS NOT NULL ";
        ms.ExecuteNativeSqlDirect(deleteSql, false);

        // Both the user-name and the tech-name properties reach CopyToAudit through
        // auditProperties, and total sets its chunking.
        CopyToAudit(auditProperties, aClass, total);
      }
    }

    // True when at least one user property had a pass, or when tech-name properties were found and
    // deleteNewAudit is true.
    return isAnonymized;
  }

  /// <summary>
  /// Replaces the values of one column that match TMP_ANON_USER_TABLE.USER_TEXT with that table's
  /// RANDOM value. It first snapshots the matches as ROWID and new-value pairs in a temporary
  /// table, then merges them back by ROWID.
  /// </summary>
  private void AnonymizeNoPersonUserOracle(string tableName, string colName, string aFilter, bool bOpenTrans, bool bToNchar=false) {
    // The temporary name is TMP plus the first 15 characters of a GUID with its dashes removed, 18
    // characters in all, so separate calls do not collide.
    string tempTableName = "TMP" + AlfaGuid.New().Replace("-", "").Substring(0, 15);
    //borrar la tabla temporal al iniciar el debug o cuando no ha terminado bien
    string sql = "";
    // Drops any table left under the same name before creating it.
    ms.DB.DeleteTableIfExists(tempTableName);

    // CREATE TABLE AS SELECT stores each matching row's ROWID as RID together with its replacement
    // value.
    sql += " CREATE TABLE " + tempTableName + " AS SELECT " + tableName + ".ROWID AS RID, B.RANDOM  \r\n";
    sql += " FROM " + tableName + ", " + this.TMP_ANON_USER_TABLE + " B	  \r\n";
    // With bToNchar the column is converted by TO_NCHAR before it is compared with USER_TEXT.
    if (bToNchar) {
      sql += " WHERE TO_NCHAR(" + tableName + "." + colName + ") = B.USER_TEXT ";
    } else {
      sql += " WHERE B.USER_TEXT = " + tableName + "." + colName + "\r\n";
    }
    // The chunk filter is appended as it is. An empty filter leaves the whole table in scope.
    sql += aFilter;

    ms.ExecuteNativeSqlDirect(sql, bOpenTrans);

    //Actualizar la tabla en el chunk actual
    sql = "";
    // The MERGE matches target rows by ROWID, so only the rows snapshotted above are changed. Then
    // the temporary table is dropped.
    sql += " MERGE INTO " + tableName + " \r\n";
    sql += " USING(SELECT * FROM " + tempTableName + ") T2 \r\n";
    sql += " ON(" + tableName + ".ROWID = T2.RID \r\n";
    sql += " )  \r\n";
    sql +=
      " WHEN MATCHED THEN UPDATE SET "
      + tableName
      + "."
      + colName
      + " = T2.RANDOM  \r\n";
    ms.ExecuteNativeSqlDirect(sql, bOpenTrans);
    ms.DB.DeleteTableIfExists(tempTableName);
  }

  /// <summary>
  /// Same two-step snapshot and MERGE, but the column value is matched against a PERSON column
  /// given by personColName, and each match is replaced with that person's REFSTR.
  /// </summary>
  private void AnonymizeInPersonUserOracle(string tableName, string colName, string aFilter, string personColName, bool bOpenTrans, bool bToNchar = false)
  {
    string tempTableName = "TMP" + AlfaGuid.New().Replace("-", "").Substring(0, 15);
    //borrar la tabla temporal al iniciar el debug o cuando no ha terminado bien
    string sql = "";
    ms.DB.DeleteTableIfExists(tempTableName);

    // P.REFSTR is stored under the RANDOM alias so the MERGE statement can read it the same way as
    // in the temporary-user helper.
    sql += " CREATE TABLE " + tempTableName + " AS SELECT " + tableName + ".ROWID AS RID, P.REFSTR AS RANDOM  \r\n";
    sql += " FROM " + tableName + ", PERSON P	  \r\n";
    if (bToNchar) {
      sql += " WHERE TO_NCHAR(" + tableName + "." + colName + ") = P." + personColName + " ";
    } else {
      sql += " WHERE " + tableName + "." + colName + " = P." + personColName + " ";
    }
    // Persons flagged as excluded are left out of the snapshot, so their rows keep the original
    // value.
    sql += " AND (P.EXCLUDEDFROMANONYMIZATION IS NULL OR P.EXCLUDEDFROMANONYMIZATION = 0 ) ";
    if (!string.IsNullOrEmpty(aFilter))
    {
      sql += aFilter;
    }
    // With a list of person refs, only the rows that name those persons are rewritten.
    if (SomePersonRefsToAnonymize)
    {
      sql += " AND P.REFSTR IN " + this.personRefsToAnonymize.ToString_NativeSql();
    }

    ms.ExecuteNativeSqlDirect(sql, bOpenTrans);

    //Actualizar la tabla en el chunk actual
    sql = "";
    // Applies the snapshot by ROWID, then removes the temporary table whether or not any row
    // matched.
    sql += " MERGE INTO " + tableName + " \r\n";
    sql += " USING(SELECT * FROM " + tempTableName + ") T2 \r\n";
    sql += " ON(" + tableName + ".ROWID = T2.RID \r\n";
    sql += " )  \r\n";
    sql +=
      " WHEN MATCHED THEN UPDATE SET "
      + tableName
      + "."
      + colName
      + " = T2.RANDOM  \r\n";
    ms.ExecuteNativeSqlDirect(sql, bOpenTrans);
    ms.DB.DeleteTableIfExists(tempTableName);
  }

  /// <summary>
  /// Rewrites CREATION_USER and LAST_UPDATE_USER by matching them against PERSON.TECH_NAME instead
  /// of USER_NAME. It returns the list of properties the class has, which the caller merges into
  /// its audit copy.
  /// </summary>
  private PropertyAnonymizationInfoArray AnonimyzeUserTechNameProperties(
    AlfaClass aClass,
    int total
  ) {
    PropertyAnonymizationInfoArray aPropAudits =
      new PropertyAnonymizationInfoArray();

    // Repeats the caller's condition, so a direct call in any other mode returns an empty list and
    // changes nothing.
    if (this.AliasUserName || !this.IsPersonAnonymizedByTechName) {
      return aPropAudits;
    }

    int maxInstID = 0;
    int minIDInst = -1;
    int ini = 0;

    AlfaStrArray userProperties = new AlfaStrArray();
    // A property is recorded for the audit copy as soon as the class has it, whether or not any
    // row is later changed.
    if (aClass.GlobalProperties.Contains("CREATION_USER")) {
      userProperties.Add("CREATION_USER");
      var info=new PropertyAnonymizationInfo();
      info.PropName = "CREATION_USER";
      aPropAudits.Add(info);
    }
    if (aClass.GlobalProperties.Contains("LAST_UPDATE_USER")) {
      userProperties.Add("LAST_UPDATE_USER");
      var info = new PropertyAnonymizationInfo();
      info.PropName = "LAST_UPDATE_USER";
      aPropAudits.Add(info);
    }
    // A class with neither user column needs no pass.
    if (userProperties.Count == 0) {
      return aPropAudits;
    }

    // Each user column gets its own chunked pass, with chunk state reset as in
    // AnonimyzeUserNameProperties.
    for (int j = 0; j < userProperties.Count; j++) {
      bool isRandom = false;
      if (!this.SomePersonRefsToAnonymize) {
        isRandom = true;
      }
      chunkSize = 0;
      if (total > this.maxChunkSize) {
        chunkSize = this.maxChunkSize;
      }

      ini = 0;
      maxInstID = 0;
      minIDInst = -1;

      AlfaProperty property = aClass.GlobalProperties.Find(userProperties[j]);

      if (property != null) {
        string filter = "";

        if (chunkSize > 0) {
          this.GetMaxIdNextChunk(
            ini,
            chunkSize,
            aClass.DBTableName,
            aClass.DBFieldName(property),
            out minIDInst,
            out maxInstID
          );
          while (maxInstID == -1 && ini < total) {
            ini += chunkSize;
            this.GetMaxIdNextChunk(
              ini,
              chunkSize,
              aClass.DBTableName,
              aClass.DBFieldName(property),
              out minIDInst,
              out maxInstID
            );
          }
        }

        while (maxInstID > -1) {
          if (minIDInst > maxInstID && chunkSize > 0) {
            break;
          }
          if (chunkSize > 0) {
            filter =
              " AND "
              + aClass.DBTableName
              + ".ALFA_INSTID BETWEEN "
              + minIDInst.ToString()
              + " AND "
              + maxInstID.ToString();
          }

          string sql = "";
          // Without a person list, values are first swapped through the temporary user table,
          // exactly as in the USER_NAME variant.
          if (!this.SomePersonRefsToAnonymize) {
            this.InsertNewUsersInTmp(
              aClass.DBTableName,
              aClass.DBFieldName(property),
              filter
            );
            if (ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer) {
              this.AnonymizeNoPersonUserOracle(
                aClass.DBTableName,
                aClass.DBFieldName(property),
                filter,
                isRandom
              );
            } else {
              sql = "UPDATE " + aClass.DBTableName;
              sql +=
                " SET "
                + aClass.DBTableName
                + "."
                + aClass.DBFieldName(property)
                + " = TMP.RANDOM ";
              sql += " FROM " + this.TMP_ANON_USER_TABLE + " TMP ";
              sql +=
                " WHERE "
                + aClass.DBTableName
                + "."
                + aClass.DBFieldName(property)
                + " = TMP.USER_TEXT ";
              sql +=
                " AND "
                + aClass.DBTableName
                + "."
                + aClass.DBFieldName(property)
                + " IS NOT NULL ";
              if (!string.IsNullOrEmpty(filter)) {
                sql += filter;
              }

              ms.ExecuteNativeSqlDirect(sql, isRandom);
            }
          }

          // Matches the column against PERSON.TECH_NAME, and on SQL Server the UPDATE below does
          // the same join.
          if (ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer) {
            this.AnonymizeInPersonUserOracle(
              aClass.DBTableName,
              aClass.DBFieldName(property),
              filter,
              "TECH_NAME",
              isRandom           
      );
          } else {
            sql = "";
            sql += "UPDATE " + aClass.DBTableName;
            sql +=
              " SET " + aClass.DBFieldName(property) + " = P.REFSTR ";
            sql += " FROM PERSON P ";
            sql +=
              " WHERE " + aClass.DBTableName + "." + aClass.DBFieldName(property) + " = P.TECH_NAME ";
            sql += " AND (P.EXCLUDEDFROMANONYMIZATION IS NULL OR P.EXCLUDEDFROMANONYMIZATION = 0 ) ";
            sql +=
              " AND " + aClass.DBTableName + "." + aClass.DBFieldName(property) + " IS NOT NULL ";
            if (!string.IsNullOrEmpty(filter)) {
              sql += filter;
            }
            if (SomePersonRefsToAnonymize) {
              sql += " AND P.REFSTR IN " + this.personRefsToAnonymize.ToString_NativeSql();
            }

            ms.ExecuteNativeSqlDirect(sql, isRandom);
          }

          ini += chunkSize;
          if (chunkSize > 0) {
            GetMaxIdNextChunk(
              ini,
              chunkSize,
              aClass.DBTableName,
              aClass.DBFieldName(property),
              out minIDInst,
              out maxInstID
            );
            while (maxInstID == -1 && ini < total) {
              ini += chunkSize;
              GetMaxIdNextChunk(
                ini,
                chunkSize,
                aClass.DBTableName,
                aClass.DBFieldName(property),
                out minIDInst,
                out maxInstID
              );
            }
          } else {
            maxInstID = -1;
          }
        }
      }
    }

    // Returns both properties found, even when no rows matched in any chunk.
    return aPropAudits;
  }

  /// <summary>
  /// Anonymizes one property of aClass in chunks, according to its configured type. The value can
  /// be set to the row's REFSTR, set to NULL, or replaced with a random text. Translated and
  /// rich-text columns are handled along with the main column.
  /// </summary>
  private void AnonymizeProperty(AlfaProperty aProperty, AlfaClass aClass, int total) {
    // instTransCodes holds the translated-column codes, while instTransAndRichCodes holds the
    // codes used to name rich-text columns.
    AlfaIntArray instTransCodes = new AlfaIntArray();
    AlfaIntArray instTransAndRichCodes = new AlfaIntArray();

    // The default or configured culture code always comes first, so at least one rich-text column
    // is updated.
    instTransAndRichCodes.Add(ms.MultiCultureManager.DefaultOrConfigCultureCode);

    for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++) {
      if (
        ms.MultiCultureManager.MMCultures[i].IsInstTrans
        && !(ms.MultiCultureManager.MMCultures[i].IsDefault)
      ) {
        instTransCodes.Add(
          ms.MultiCultureManager.MMCultures[i].BaseCulture
        );
        // Translated culture codes are added to the rich-text list only when both the class and
        // the property allow instance translation.
        if (aClass.EnableInstanceTranslation && aProperty.IsTranslatable) {
          instTransAndRichCodes.Add(
            ms.MultiCultureManager.MMCultures[i].BaseCulture
          );
        }
      }
    }

    int ini = 0;

    // A property with no anonymization info for this class is left unchanged.
    PropertyAnonymizationInfo pInfo =
      this.GetClassAnonymizationProperties(aClass).GetItem(aProperty.Name);
    if (pInfo == null) {
      return;
    }
    // isRandom is true only when no list of person refs was given. It is passed on as the second
    // argument of every ExecuteNativeSqlDirect call here.
    bool isRandom = false;
    if (!SomePersonRefsToAnonymize) {
      isRandom = true;
    }
    chunkSize = 0;
    if (total > this.maxChunkSize) {
      chunkSize = this.maxChunkSize;
    }

    int maxInstID = 0;
    int minIDInst = -1;
    ini = 0;
    // The value drawn by rand.Next lies from 0 to TEXT_TABLE_RECORDS - 2. It is drawn once per
    // property and passed to every chunk's randomizing call.
    int waysecd = rand.Next(TEXT_TABLE_RECORDS - 1);

    string filter = "";

    if (chunkSize > 0) {
      this.GetMaxIdNextChunk(
        ini,
        chunkSize,
        aClass.DBTableName,
        aClass.DBFieldName(aProperty),
        out minIDInst,
        out maxInstID
      );
      while (maxInstID == -1 && ini < total) {
        ini += chunkSize;
        this.GetMaxIdNextChunk(
          ini,
          chunkSize,
          aClass.DBTableName,
          aClass.DBFieldName(aProperty),
          out minIDInst,
          out maxInstID
        );
      }
    }
    // Each pass handles one id window, or the whole table once when chunkSize is 0.
    while (maxInstID > -1) {
      if (minIDInst > maxInstID && chunkSize > 0) {
        break;
      }
      if (chunkSize > 0) {
        filter =
          " AND "
          + aClass.DBTableName
          + ".ALFA_INSTID BETWEEN "
          + minIDInst.ToString()
          + " AND "
          + maxInstID.ToString();
      }

      // For Person rows, excluded persons are always skipped, and a given ref list narrows the
      // update further.
      if (aClass.Name == "Person") {
        filter +=
          " AND (EXCLUDEDFROMANONYMIZATION = 0 OR EXCLUDEDFROMANONYMIZATION IS NULL) ";
        if (this.SomePersonRefsToAnonymize) {
          filter +=
            " AND "
            + aClass.DBTableName
            + ".REFSTR IN "
            + this.personRefsToAnonymize.ToString_NativeSql();
        }
      }

      // For key replacement, the new value is the row's own REFSTR.
      if (pInfo.AnonymType == AnonymizationType.ToBeReplacedByKey) {
        string pRefStr = "REFSTR";
        // String columns get only as many characters of REFSTR as the property size allows. With
        // Size 10, SQL Server runs SUBSTRING(REFSTR, 0, 11), and because a start of 0 counts one
        // position before the first character, both that and Oracle's SUBSTR(REFSTR, 1, 10) keep
        // characters 1 to 10.
        if (aProperty.Type == AlfaValueType.String) {
          if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer) {
            pRefStr =
              " SUBSTRING(REFSTR, 0, " + aProperty.Size.ToString() + "+1) ";
          } else {
            pRefStr =
              " SUBSTR(REFSTR, 1, " + aProperty.Size.ToString() + ") ";
          }
        }
        string sql = "";
        // Rich-text properties are stored in columns named by AlfaTranslationManager.GetDBColName.
        // One column is updated per code in instTransAndRichCodes.
        if (aClass.GetEffectiveHasRichText(aProperty)) {
          for (int j = 0; j < instTransAndRichCodes.Count; j++) {
            string colName =
              AlfaTranslationManager.GetDBColName(
                ms.MultiCultureManager.DefaultOrConfigCultureCode,
                instTransAndRichCodes[j],
                aProperty,
                true
              );
            sql =
              "UPDATE "
              + aClass.DBTableName
              + " SET "
              + colName
              + "="
              + pRefStr
              + " WHERE "
              + colName
              + " IS NOT NULL ";
            sql += filter;
            ms.ExecuteNativeSqlDirect(sql, isRandom);
          }
        }
        // Translated columns use the name FIELD_code, and only non-NULL values are overwritten.
        if (aClass.EnableInstanceTranslation && aProperty.IsTranslatable) {
          for (int j = 0; j < instTransCodes.Count; j++) {
            sql =
              "UPDATE "
              + aClass.DBTableName
              + " SET "
              + aClass.DBFieldName(aProperty)
              + "_"
              + instTransCodes[j].ToString()
              + "="
              + pRefStr
              + " WHERE "
              + aClass.DBFieldName(aProperty)
              + "_"
              + instTransCodes[j].ToString()
              + " IS NOT NULL ";
            sql += filter;
            ms.ExecuteNativeSqlDirect(sql, isRandom);
          }
        }
        // The main column is updated last. IS NOT NULL keeps empty cells empty.
        sql =
          "UPDATE "
          + aClass.DBTableName
          + " SET "
          + aClass.DBFieldName(aProperty)
          + "="
          + pRefStr
          + " WHERE "
          + aClass.DBFieldName(aProperty)
          + " IS NOT NULL ";
        sql += filter;
        ms.ExecuteNativeSqlDirect(sql, isRandom);
      } else if (pInfo.AnonymType == AnonymizationType.ToBeNullified) {
        // Nullifying runs the same three groups of columns in the same order, setting each
        // non-NULL value to NULL.
        string sql = "";
        if (aClass.GetEffectiveHasRichText(aProperty)) {
          for (int j = 0; j < instTransAndRichCodes.Count; j++) {
            string colName =
              AlfaTranslationManager.GetDBColName(
                ms.MultiCultureManager.DefaultOrConfigCultureCode,
                instTransAndRichCodes[j],
                aProperty,
                true
              );
            sql =
              "UPDATE "
              + aClass.DBTableName
              + " SET "
              + colName
              + "=NULL WHERE "
              + colName
              + " IS NOT NULL ";
            sql += filter;
            ms.ExecuteNativeSqlDirect(sql, isRandom);
          }
        }
        if (aClass.EnableInstanceTranslation && aProperty.IsTranslatable) {
          for (int j = 0; j < instTransCodes.Count; j++) {
            sql =
              "UPDATE "
              + aClass.DBTableName
              + " SET "
              + aClass.DBFieldName(aProperty)
              + "_"
              + instTransCodes[j].ToString()
              + "=NULL WHERE "
              + aClass.DBFieldName(aProperty)
              + "_"
              + instTransCodes[j].ToString()
              + " IS NOT NULL ";
            sql += filter;
            ms.ExecuteNativeSqlDirect(sql, isRandom);
          }
        }
        sql =
          "UPDATE "
          + aClass.DBTableName
          + " SET "
          + aClass.DBFieldName(aProperty)
          + "=NULL WHERE "
          + aClass.DBFieldName(aProperty)
          + " IS NOT NULL ";
        sql += filter;
        ms.ExecuteNativeSqlDirect(sql, isRandom);
      } else if (pInfo.AnonymType == AnonymizationType.ToBeRandomized) {
        // Randomizing is handed over to UpdateTextFieldWithRandomValue, with the current filter,
        // the translated codes and the value drawn once above.
        UpdateTextFieldWithRandomValue(
          aClass,
          aProperty,
          false,
          filter,
          isRandom,
          instTransCodes,
          waysecd
        );
      }
      // Moves to the next window and skips windows with no non-NULL value in the column, until
      // rows are found or ini reaches total.
      ini += chunkSize;

      if (chunkSize > 0) {
        GetMaxIdNextChunk(
          ini,
          chunkSize,
          aClass.DBTableName,
          aClass.DBFieldName(aProperty),
          out minIDInst,
          out maxInstID
        );
        while (maxInstID == -1 && ini < total) {
          ini += chunkSize;
          GetMaxIdNextChunk(
            ini,
            chunkSize,
            aClass.DBTableName,
            aClass.DBFieldName(aProperty),
            out minIDInst,
            out maxInstID
          );
        }
      } else {
        maxInstID = -1;
      }
    }
  }

  /// <summary>
  /// Finds the lowest and highest ALFA_INSTID in the window ini + 1 to ini + block. With ini 20000
  /// and block 10000 that is ids 20001 to 30000. When the window has no rows, maxId is -1 and minId
  /// is 0.
  /// </summary>
  private void GetMaxIdNextChunk(int ini, int block, string aDBTableName, string fieldNameNotNull, out int minId, out int maxId) {
    // Keeps the defaults of -1 and 0 when the query returns no rows.
    maxId = -1;
    minId = 0;
    string sql = "";
    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer) {
      // On SQL Server, ISNULL turns the NULL aggregates of an empty window into 0 and -1, so the
      // caller sees -1 and moves on.
      sql =
        " SELECT ISNULL(MIN(P.ALFA_INSTID),0) as MINID, ISNULL(MAX(P.ALFA_INSTID),-1) as MAXID ";
      sql += " FROM " + aDBTableName + " P ";
      sql +=
        " WHERE P.ALFA_INSTID BETWEEN "
        + (ini + 1).ToString()
        + " AND "
        + (ini + block).ToString()
        + " ";
      // Counting only rows with a non-NULL column narrows the window to ids that need an update,
      // and skips windows where every value is NULL.
      if (!string.IsNullOrEmpty(fieldNameNotNull)) {
        sql += " AND  P." + fieldNameNotNull + " IS NOT NULL ";
      }
    } else {
      string ALFA_INSTID = "ALFA_INSTID";

      string minInt = "0";

      string maxInt = "-1";
      // On the other drivers, NVL gives the same 0 and -1 fallbacks.
      sql =
        "SELECT NVL(MIN("
        + ALFA_INSTID
        + ")," + minInt + ") as MINID, NVL(MAX("
        + ALFA_INSTID
        + ")," + maxInt + ") as MAXID ";
      sql +=
        " FROM "
        + aDBTableName
        + " WHERE "
        + ALFA_INSTID
        + " BETWEEN "
        + (ini + 1).ToString()
        + " AND "
        + (ini + block).ToString()
        + " ";

      if (!string.IsNullOrEmpty(fieldNameNotNull)) {
        sql += " AND  " + fieldNameNotNull + " IS NOT NULL ";
      }
    }
    AlfaNativeSql aSql = new AlfaNativeSql(sql);
    AlfaDataSet ds = ms.GetDataSetSql(aSql);
    // The aggregate returns one row, which is read here, and the value from the last row wins if
    // there are more.
    if (!AlfaDataSet.IsNullOrEmpty(ds) && ds.Count > 0) {
      maxId = ds.GetInt(ds.Count - 1, "MAXID");
      minId = ds.GetInt(ds.Count - 1, "MINID");
    }
  }

  /// <summary>
  /// Same window search as GetMaxIdNextChunk, but over an audit table, counting only rows whose
  /// AUDIT_TIME2 is NULL, which are the rows CopyToAudit updates.
  /// </summary>
  private void GetMaxIdNextChunkAudit(
    int ini,
    int block,
    string aDBTableName,
    out int minId,
    out int maxId
  ) {
    maxId = -1;
    minId = 0;
    string sql = "";
    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer) {
      sql =
        " SELECT ISNULL(MIN(P.ALFA_INSTID),0) as MINID, ISNULL(MAX(P.ALFA_INSTID),-1) as MAXID ";
      sql += " FROM " + aDBTableName + " P ";
      sql +=
        " WHERE P.ALFA_INSTID BETWEEN "
        + (ini + 1).ToString()
        + " AND "
        + (ini + block).ToString()
        + " ";

      // Closed audit rows do not count, so a window that holds only closed rows returns -1 and is
      // skipped.
      sql += " AND  P.AUDIT_TIME2 IS NULL ";
    } else {
      string ALFA_INSTID = "ALFA_INSTID";

      string minInt = "0";

      string maxInt = "-1";
      sql =
        "SELECT NVL(MIN("
        + ALFA_INSTID
        + ")," + minInt + ") as MINID, NVL(MAX("
        + ALFA_INSTID
        + ")," + maxInt + ") as MAXID ";
      sql += " FROM " + aDBTableName + " WHERE ";
      sql +=
        ALFA_INSTID
        + " BETWEEN "
        + (ini + 1).ToString()
        + " AND "
        + (ini + block).ToString()
        + " ";

      sql += " AND AUDIT_TIME2 IS NULL ";
    }
    AlfaNativeSql aSql = new AlfaNativeSql(sql);
    AlfaDataSet ds = ms.GetDataSetSql(aSql);
    if (!AlfaDataSet.IsNullOrEmpty(ds) && ds.Count > 0) {
      maxId = ds.GetInt(ds.Count - 1, "MAXID");
      minId = ds.GetInt(ds.Count - 1, "MINID");
    }
  }
}
