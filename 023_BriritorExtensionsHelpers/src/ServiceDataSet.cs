using System;
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// The service registry's data set: the services read from a registry, with the connection
    /// each one is used through, its deviation report and its preview.
    /// </summary>
    public static class ServiceDataSet
    {
        /// <summary>
        /// The service columns (registry key, name, stereotype, version, description, and the
        /// registry's own: Briritor stereotype, GUID, revision, creation and update dates as the
        /// registry writes them, status, organization and its key, namespace, owner, environment)
        /// followed by the connection columns of <see cref="AddColumns"/>.
        /// </summary>
        public static void ConstructDataSet(IAlfaContext aCntx, AlfaDataSet ds)
        {
            ds.IsTree = true;
            ds.AddColumn("SR_ServiceKey", AlfaValueType.String);
            ds.AddColumn("Name", AlfaValueType.String);
            ds.AddColumn("Stereotype", AlfaValueType.String);
            ds.AddColumn("Version", AlfaValueType.String);
            ds.AddColumn("Description", AlfaValueType.Text);
            ds.AddColumn("aStereotype", AlfaValueType.String);
            ds.AddColumn("Guid", AlfaValueType.String);
            ds.AddColumn("Revision", AlfaValueType.String);
            ds.AddColumn("CREATION_DATE", AlfaValueType.String);
            ds.AddColumn("LAST_UPDATE", AlfaValueType.String);
            ds.AddColumn("Status", AlfaValueType.String);
            ds.AddColumn("Organization", AlfaValueType.String);
            ds.AddColumn("OrganizationKey", AlfaValueType.String);
            ds.AddColumn("Namespace", AlfaValueType.String);
            ds.AddColumn("Owner", AlfaValueType.String);
            ds.AddColumn("Environment", AlfaValueType.String);
            ds.Info.CreateColInfo(aCntx.GetPropertyCaption("Service", "Name"), ds.GetColIndex("Name"));
            ds.Info.CreateColInfo(aCntx.GetPropertyCaption("Service", "Stereotype"), ds.GetColIndex("Stereotype"));
            ds.Info.CreateColInfo(aCntx.GetPropertyCaption("Service", "Version"), ds.GetColIndex("Version"));
            ds.Info.CreateColInfo(aCntx.GetPropertyCaption("Service", "Description"), ds.GetColIndex("Description"));
            AddColumns(ds);
        }

        /// <summary>
        /// The columns that name the connection a service row is used through: the connection's
        /// name and reference, the usage's reference and whether the usage is the master record.
        /// </summary>
        public static void AddColumns(AlfaDataSet ds)
        {
            ds.AddColumn("DBConnection", AlfaValueType.String);
            ds.AddColumn("DBConnRef", AlfaValueType.Reference);
            ds.AddColumn("ICURef", AlfaValueType.Reference);
            ds.AddColumn("IsMasterRepositoryRecord", AlfaValueType.Boolean);
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Database Connection"), ds.GetColIndex("DBConnection"));
        }

        /// <summary>
        /// The deviation report's columns (filled by APIExManager.GetMasterDeviationReport): the
        /// kind of object, its value in the repository and its value in the master registry.
        /// </summary>
        public static void ConstructServiceDeviationDataSet(AlfaDataSet ds)
        {
            ds.IsTree = true;
            ds.AddColumn("Object", AlfaValueType.String);
            ds.AddColumn("BriritorValue", AlfaValueType.String);
            ds.AddColumn("MasterValue", AlfaValueType.String);
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Object"), ds.GetColIndex("Object"));
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Briritor Value"), ds.GetColIndex("BriritorValue"));
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Master Value"), ds.GetColIndex("MasterValue"));
        }

        /// <summary>
        /// The preview of one registry service: its registry key and one column for each of the
        /// given preview properties of the class Service, of the property's type.
        /// </summary>
        public static void ConstructPreviewDataSet(IAlfaContext aCntx, AlfaDataSet ds, AlfaStrArray properties)
        {
            ds.AddColumn("SR_ServiceKey", AlfaValueType.String);
            for (int i = 0; i < properties.Count; i++)
            {
                AlfaProperty prop = aCntx.FindProperty("Service", properties[i]);
                if (prop == null || ds.GetColIndex(prop.Name) > -1)
                    continue;
                ds.AddColumn(prop.Name, prop.Type);
                ds.Info.CreateColInfo(prop.Caption, ds.GetColIndex(prop.Name));
            }
        }
    }
}
