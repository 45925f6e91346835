using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using ITPlanSolution;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Common
{
    /// <summary>
    /// Repository side of the integration: the JIRA_DBConnection instances, the
    /// IntegrationConnectionUsage records that tie repository objects to tracker objects through
    /// them, and the reports of the JIRA integration use case categories. Values of new queries are
    /// handed to the model source as parameters.
    /// </summary>
    public static class JIRAContext
    {
        public const string CLASS_CONNECTION = "JIRA_DBConnection";
        public const string CLASS_USAGE = "IntegrationConnectionUsage";

        private const string USAGE_PROPERTIES = "Name,Object,Connection,ExternalID,UseCase,IsMasterRepositoryRecord";

        #region Integration connections

        /// <summary>
        /// Every integration connection of the repository, ordered by name.
        /// </summary>
        public static List<JIRADBConnection> GetIntegrationConnections(IAlfaContext aCntx)
        {
            List<JIRADBConnection> connections = new List<JIRADBConnection>();

            AlfaSql sql = new AlfaSql(CLASS_CONNECTION, "Name", "Name");
            AlfaDataSet ds = aCntx.ModelSource.GetDataSet(sql);

            for (int i = 0; i < ds.Count; i++)
            {
                connections.Add(GetIntegrationConnection(aCntx, ds[i].Reference));
            }

            return connections;
        }

        /// <summary>
        /// Reads one integration connection with its pattern classes, stereotypes, filter reports,
        /// class properties and sync event templates.
        /// </summary>
        public static JIRADBConnection GetIntegrationConnection(IAlfaContext aCntx, AlfaReference connRef)
        {
            return new JIRADBConnection
            {
                Reference = connRef,
                Name = aCntx.GetStrValue(connRef, "Name"),
                Description = aCntx.GetStrValue(connRef, "Description"),
                DataConnection = aCntx.GetStrValue(connRef, "DataConnection"),
                ProjectFilter = aCntx.GetStrValue(connRef, "ProjectFilter"),

                Level1PatternClass = aCntx.GetStrValue(connRef, "Level1PatternClass"),
                Level1ProjectStereotypes = aCntx.GetStrArrayValue(connRef, "Level1ProjectStereotypes"),
                Level1PatternClassStereotypes = aCntx.GetStrArrayValue(connRef, "Level1PatternClassStereotypes"),
                Level1ObjectFilterReport = aCntx.GetStrValue(connRef, "Level1ObjectFilterReport"),

                Level2PatternClass = aCntx.GetStrValue(connRef, "Level2PatternClass"),
                Level2ProjectStereotypes = aCntx.GetStrArrayValue(connRef, "Level2ProjectStereotypes"),
                Level2PatternClassStereotypes = aCntx.GetStrArrayValue(connRef, "Level2PatternClassStereotypes"),
                Level2ObjectFilterReport = aCntx.GetStrValue(connRef, "Level2ObjectFilterReport"),

                Level3PatternClass = aCntx.GetStrValue(connRef, "Level3PatternClass"),
                Level3ProjectStereotypes = aCntx.GetStrArrayValue(connRef, "Level3ProjectStereotypes"),
                Level3PatternClassStereotypes = aCntx.GetStrArrayValue(connRef, "Level3PatternClassStereotypes"),
                Level3ObjectFilterReport = aCntx.GetStrValue(connRef, "Level3ObjectFilterReport"),

                ProjectIDClassProperty = aCntx.GetStrValue(connRef, "ProjectIDClassProperty"),
                ProjectKeyClassProperty = aCntx.GetStrValue(connRef, "ProjectKeyClassProperty"),
                ProjectNameClassProperty = aCntx.GetStrValue(connRef, "ProjectNameClassProperty"),

                VersionIDClassProperty = aCntx.GetStrValue(connRef, "VersionIDClassProperty"),
                VersionNameClassProperty = aCntx.GetStrValue(connRef, "VersionNameClassProperty"),
                SyncVersionNameClassProperty = aCntx.GetStrValue(connRef, "SyncVersionNameClassProperty"),

                ComponentIDClassProperty = aCntx.GetStrValue(connRef, "ComponentIDClassProperty"),
                ComponentNameClassProperty = aCntx.GetStrValue(connRef, "ComponentNameClassProperty"),
                SyncComponentNameClassProperty = aCntx.GetStrValue(connRef, "SyncComponentNameClassProperty"),

                SyncEventTemplates = aCntx.GetStrArrayValue(connRef, "SyncEventTemplates")
            };
        }

        #endregion Integration connections

        #region Connection usage records

        /// <summary>
        /// The usage records of an object that go through an integration connection.
        /// </summary>
        public static IntegrationConnectionUsageArray GetIntegrationConnectionUsageRecords(IAlfaContext aCntx, AlfaReference objRef)
        {
            AlfaSql sql = new AlfaSql(CLASS_USAGE, USAGE_PROPERTIES, "");
            sql.Where = "(AND Object = @OBJECT Type = @TYPE)";
            sql.SetParam("@OBJECT", ToSqlValue(objRef.ToString()));
            sql.SetParam("@TYPE", ToSqlValue(CLASS_CONNECTION));

            return ReadUsages(aCntx, sql);
        }

        /// <summary>
        /// The usage records of several objects that go through an integration connection.
        /// </summary>
        public static IntegrationConnectionUsageArray GetIntegrationConnectionUsageRecords(IAlfaContext aCntx, List<AlfaReference> objRefs)
        {
            IntegrationConnectionUsageArray usages = new IntegrationConnectionUsageArray();
            foreach (AlfaReference objRef in objRefs)
            {
                usages.AddRange(GetIntegrationConnectionUsageRecords(aCntx, objRef));
            }

            return usages;
        }

        /// <summary>
        /// The usage records of an object for one use case (JIRAProject, JIRAVersion,
        /// JIRAComponent).
        /// </summary>
        public static IntegrationConnectionUsageArray GetIntegrationConnectionUsageRecords(IAlfaContext aCntx, AlfaReference objRef, string useCase)
        {
            AlfaSql sql = new AlfaSql(CLASS_USAGE, USAGE_PROPERTIES, "");
            sql.Where = "(AND Object = @OBJECT Type = @TYPE UseCase = @USECASE)";
            sql.SetParam("@OBJECT", ToSqlValue(objRef.ToString()));
            sql.SetParam("@TYPE", ToSqlValue(CLASS_CONNECTION));
            sql.SetParam("@USECASE", ToSqlValue(useCase));

            return ReadUsages(aCntx, sql);
        }

        /// <summary>
        /// The usage records that link any object to the tracker object with the given id for
        /// one use case.
        /// </summary>
        public static IntegrationConnectionUsageArray GetIntegrationConnectionUsageRecords(IAlfaContext aCntx, string externalId, string useCase)
        {
            AlfaSql sql = new AlfaSql(CLASS_USAGE, USAGE_PROPERTIES, "");
            sql.Where = "(AND ExternalID = @EXTERNALID Type = @TYPE UseCase = @USECASE)";
            sql.SetParam("@EXTERNALID", ToSqlValue(externalId));
            sql.SetParam("@TYPE", ToSqlValue(CLASS_CONNECTION));
            sql.SetParam("@USECASE", ToSqlValue(useCase));

            return ReadUsages(aCntx, sql);
        }

        /// <summary>
        /// All usage records of one use case, whatever object they belong to.
        /// </summary>
        public static IntegrationConnectionUsageArray GetIntegrationConnectionUsageRecords(IAlfaContext aCntx, string useCase)
        {
            AlfaSql sql = new AlfaSql(CLASS_USAGE, USAGE_PROPERTIES, "");
            sql.Where = "(AND Type = @TYPE UseCase = @USECASE)";
            sql.SetParam("@TYPE", ToSqlValue(CLASS_CONNECTION));
            sql.SetParam("@USECASE", ToSqlValue(useCase));

            return ReadUsages(aCntx, sql);
        }

        /// <summary>
        /// Links the object to the tracker object through the connection: an existing record of
        /// the object, connection and use case gets the new external id, else a record is created.
        /// </summary>
        public static void CreateOrSaveIntegrationConnUsageInstance(IAlfaContext aCntx, AlfaReference connRef, AlfaReference objRef, string externalId, string useCase)
        {
            IntegrationConnectionUsage existing = GetIntegrationConnectionUsageRecords(aCntx, objRef, useCase).FindUsageByConnection(connRef);

            if (existing != null)
            {
                aCntx.PutValue(existing.Reference, "ExternalID", externalId);
                return;
            }

            AlfaInstance usageInst = IntegrationConnectionManager.CreateUsageInstance(aCntx, objRef, connRef, externalId);
            aCntx.PutValue(usageInst.Reference, "UseCase", useCase);
        }

        public static void CreateOrSaveIntegrationConnUsageInstance(IAlfaContext aCntx, JIRADBConnection connection, AlfaReference objRef, string externalId, string useCase)
        {
            CreateOrSaveIntegrationConnUsageInstance(aCntx, connection.Reference, objRef, externalId, useCase);
        }

        private static IntegrationConnectionUsageArray ReadUsages(IAlfaContext aCntx, AlfaSql sql)
        {
            AlfaDataSet ds = aCntx.ModelSource.GetDataSet(sql);

            IntegrationConnectionUsageArray usages = new IntegrationConnectionUsageArray(ds.Count);

            for (int i = 0; i < ds.Count; i++)
            {
                IntegrationConnectionUsage usage = new IntegrationConnectionUsage();
                usage.Reference = ds[i].Reference;
                usage.Object = ds.GetReference(i, "Object");
                usage.Connection = ds.GetReference(i, "Connection");
                usage.ConnectionClass = CLASS_CONNECTION;
                usage.ExternalID = ds.GetString(i, "ExternalID");
                usage.Name = ds.GetString(i, "Name");
                usage.UseCase = ds.GetString(i, "UseCase");
                usage.IsMaster = ds.GetBool(i, "IsMasterRepositoryRecord");
                usages.Add(usage);
            }

            return usages;
        }

        /// <summary>
        /// A parameter value as a quoted literal; the model source puts parameter values into the
        /// query as they are given.
        /// </summary>
        private static string ToSqlValue(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        #endregion Connection usage records

        #region Reports

        /// <summary>
        /// Reports of the JIRA integration use case categories of the scope: report name to
        /// translated caption.
        /// </summary>
        public static Dictionary<string, string> GetJIRAUseCaseCategoryReports(IAlfaContext aCntx, MMUseCaseManager.Scopes scope)
        {
            AlfaStrArray categories = MMUseCaseManager.GetCategories(aCntx.ModelSource, MMUseCaseManager.UseCases.JIRAIntegration, scope);
            return GetJIRAReports(aCntx, categories);
        }

        /// <summary>
        /// Applicable reports of the categories, read category by category: report name to translated caption (the name where
        /// a report has no caption).
        /// </summary>
        public static Dictionary<string, string> GetJIRAReports(IAlfaContext aCntx, AlfaStrArray categories)
        {
            Dictionary<string, string> reports = new Dictionary<string, string>();
            if (categories == null || categories.Count == 0)
            {
                return reports;
            }

            foreach (string category in categories)
            {
                AlfaSql sql = new AlfaSql("ALFA_REPORT", "NAME,CAPTION", "NAME");
                sql.Where = "(AND CATEGORY = @CATEGORY STATE = @STATE)";
                sql.SetParam("@CATEGORY", ToSqlValue(category));
                sql.SetParam("@STATE", ToSqlValue(AlfaReport.States.Active.ToString()));

                AlfaDataSet ds = aCntx.ModelSource.GetDataSet(sql);
                for (int i = 0; i < ds.Count; i++)
                {
                    string name = ds.GetString(i, "NAME");
                    string caption = ds.GetString(i, "CAPTION");
                    reports[name] = Tr.TranslateMM(string.IsNullOrEmpty(caption) ? name : caption);
                }
            }

            return reports;
        }

        #endregion Reports

        /// <summary>
        /// The object references handed to a run in its internal arguments (separated by commas,
        /// semicolons or line breaks); empty when none are given, meaning every object.
        /// </summary>
        public static List<string> GetObjectsRefsFromInternalArgs(string internalArgs)
        {
            List<string> objectRefs = new List<string>();
            if (string.IsNullOrWhiteSpace(internalArgs))
            {
                return objectRefs;
            }

            foreach (string part in internalArgs.Split(new[] { ',', ';', '\r', '\n', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                AlfaReference objRef = new AlfaReference(part);
                if (!objRef.IsEmpty && !objectRefs.Contains(part))
                {
                    objectRefs.Add(part);
                }
            }

            return objectRefs;
        }
    }
}
