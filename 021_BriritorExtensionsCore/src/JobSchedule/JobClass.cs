/*
 * Registers the job classes a schedule can use. Each nested static class pairs a constant key with
 * a caption from ExtensionsTr.Translate. The static constructor copies every pair into one shared
 * key-to-caption dictionary, and GetJobClasses turns that dictionary into a one-column data set.
 * The dictionary is filled when JobClass is first touched, so each nested caption is computed at
 * that moment and stays fixed afterwards.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.Helpers;
namespace Briritor.Extensions.Core.JobSchedule
{
    public static class JobClass
    {
        /// <summary>
        /// Each key is a nested class's Value and each entry is its Caption. The field is public
        /// and writable, so GetJobClasses reflects whatever it holds when called, not only the ten
        /// entries added below.
        /// </summary>
        public static Dictionary<string,string> JobClasses;
        static JobClass()
        {
            // Add throws on a repeated key, so every nested Value must be distinct or type
            // initialization fails and JobClass cannot be used at all.
            JobClasses = new Dictionary<string,string>();
            JobClasses.Add(AssignmentJob.Value, AssignmentJob.Caption);
            JobClasses.Add(ObjectDateMonitor.Value, ObjectDateMonitor.Caption);
            JobClasses.Add(ObjectActivityMonitor.Value, ObjectActivityMonitor.Caption);
            JobClasses.Add(ObjectInactivityMonitor.Value, ObjectInactivityMonitor.Caption);
            JobClasses.Add(ConsistencyMonitor.Value, ConsistencyMonitor.Caption);
            JobClasses.Add(NotificationMonitor.Value, NotificationMonitor.Caption);
            JobClasses.Add(SystemDateMonitor.Value, SystemDateMonitor.Caption);
            JobClasses.Add(OrganizationalChange.Value, OrganizationalChange.Caption);
            JobClasses.Add(BusinessProcessChange.Value, BusinessProcessChange.Caption);
            JobClasses.Add(ExpiredReportDeletionJob.Value, ExpiredReportDeletionJob.Caption);

        }
        /// <summary>
        /// Builds a new data set on every call, with one String column named Name and one row per
        /// dictionary entry. The caller gets a separate object rather than a view of JobClasses.
        /// </summary>
        public static AlfaCore.AlfaDataSet GetJobClasses()
        {
            AlfaCore.AlfaDataSet dataSet = new AlfaCore.AlfaDataSet();
            dataSet.AddColumn("Name", QuanoLix.AlfaValueType.String, false);
            dataSet.Info = new AlfaCore.AlfaDataSetInfo();
            // Column info for Name is registered at index 0, the same slot each row fills through
            // Values[0] below.
            dataSet.Info.CreateColInfo("Name", 0);
            foreach (string jobClass in JobClass.JobClasses.Keys)
            {
                AlfaCore.AlfaDataSetRow row = dataSet.AddEmptyRow();
                // Each value carries both the key and its caption, for example "AssignmentJob"
                // together with the translated "Assignment Job".
                AlfaCore.AlfaValue val = new AlfaCore.AlfaStrValue(jobClass, JobClass.JobClasses[jobClass]);
                row.Values[0].Set(val);

            }
            return dataSet;

        }

        public static class AssignmentJob
        {
            /// <summary>
            /// Only this constant key is stored in the dictionary and data set. Caption is static
            /// readonly, so it is evaluated once, when this nested class is first initialized.
            /// </summary>
            public const string Value = "AssignmentJob";
            public static readonly string Caption = ExtensionsTr.Translate("Assignment Job", true);

        }
        public static class ObjectDateMonitor
        {
            public const string Value = "ObjectDateMonitor";
            public static readonly string Caption = ExtensionsTr.Translate("Object Date Monitor", true);
        }

        public static class ObjectActivityMonitor
        {
            public const string Value = "ObjectActivityMonitor";
            public static readonly string Caption = ExtensionsTr.Translate("Object Activity Monitor", true);
        }

        public static class ObjectInactivityMonitor
        {
            public const string Value = "ObjectInactivityMonitor";
            public static readonly string Caption = ExtensionsTr.Translate("Object Inactivity Monitor", true);

        }

        public static class ConsistencyMonitor
        {
            public const string Value = "ConsistencyMonitor";
            public static readonly string Caption = ExtensionsTr.Translate("Consistency Monitor", true);

        }

        public static class NotificationMonitor
        {
            public const string Value = "NotificationMonitor";
            public static readonly string Caption = ExtensionsTr.Translate("Notification Monitor", true);
        }

        public static class SystemDateMonitor
        {
            public const string Value = "SystemDateMonitor";
            public static readonly string Caption = ExtensionsTr.Translate("System Date Monitor", true);
        }

        public static class OrganizationalChange
        {
            public const string Value = "OrganizationalChange";
            public static readonly string Caption = ExtensionsTr.Translate("Organizational Change", true);
        }

        public static class BusinessProcessChange
        {
            public const string Value = "BusinessProcessChange";
            public static readonly string Caption = ExtensionsTr.Translate("Business Process Change", true);
        }

        public static class ExpiredReportDeletionJob
        {
            public const string Value = "ExpiredReportDeletionJob";
            public static readonly string Caption = ExtensionsTr.Translate("Expired Report Deletion Job", true);
        }

    }
}
