using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaReportManager
    {
        /// <summary>Reads all reports of the context's model source from the database.</summary>
        public static AlfaReportArray ReadReports(IAlfaContext context)
        {
            AlfaReportManager manager = new AlfaReportManager(context.ModelSource);
            manager.ReadFromDatabaseForRuntime();
            return manager.reports;
        }

        /// <summary>
        /// Reads the reports for a class: those without base classes, those with a base class that
        /// the class derives from and those applied to the class itself.
        /// </summary>
        public static AlfaReportArray ReadReports(IAlfaContext context, string aClassName)
        {
            AlfaClass cls = context.ModelSource.FindClassByName(aClassName);
            AlfaReportArray all = ReadReports(context);
            AlfaReportArray result = new AlfaReportArray();
            for (int i = 0; i < all.Count; i++)
            {
                AlfaReport report = all[i];
                bool match = report.BaseClasses.Count == 0 || report.ApplyToClass == aClassName;
                for (int j = 0; !match && cls != null && j < report.BaseClasses.Count; j++)
                    match = cls.HasParent(report.BaseClasses[j]);
                if (match)
                    result.Add(report);
            }
            return result;
        }

        /// <summary>
        /// True when an object's profile offers reports: a report applied to the object's class
        /// (with or without its stereotype) of one of the engine report types, as the object's
        /// report selector (ObjectReportsDataSet) lists them.
        /// </summary>
        public static bool HasObjectProfileReports(IAlfaContext context, AlfaReference anObjectRef)
        {
            AlfaInstance instance = context.GetInstance(anObjectRef);
            if (instance == null)
                return false;
            string className = instance.ClassAndStereotypeName;
            string stereotype = "";
            string plainClassName = AlfaClass.ParseClassName(className, ref stereotype);
            AlfaReportArray all = ReadReports(context);
            for (int i = 0; i < all.Count; i++)
            {
                AlfaReport report = all[i];
                if (report.ApplyToClass != plainClassName && report.ApplyToClass != className)
                    continue;
                AlfaReport.Types type = report.Type;
                if (type == AlfaReport.Types.Custom || type == AlfaReport.Types.Custom || type == AlfaReport.Types.Custom
                    || type == AlfaReport.Types.Custom || type == AlfaReport.Types.Custom)
                    return true;
            }
            return false;
        }

        /// <summary>Stores one usage entry (see the array form).</summary>
        public static void UpdateUsage(IAlfaContext context, AlfaReportUsage aUsage)
        {
            AlfaReportUsageArray usages = new AlfaReportUsageArray();
            usages.Add(aUsage);
            UpdateUsage(context, usages);
        }

        /// <summary>
        /// Stores the owner, report and type of the usage entries in one transaction; an entry
        /// without a reference is created and takes the new instance's reference.
        /// </summary>
        public static void UpdateUsage(IAlfaContext context, AlfaReportUsageArray aUsages)
        {
            AlfaModelSource aMS = context.ModelSource;
            bool startTransaction = aMS.GetActiveTransaction() == null;
            if (startTransaction)
                aMS.StartInMemoryTransaction(true);
            bool commit = false;
            try
            {
                foreach (AlfaReportUsage usage in aUsages)
                {
                    AlfaInstance anInst = AlfaReference.IsNullOrEmpty(usage.Reference)
                        ? context.CreateInstance(AlfaReportUsage.CLASS_REPORTUSAGE)
                        : context.GetInstanceForUpdate(usage.Reference);
                    anInst.PutValue("OWNER", usage.Owner);
                    anInst.PutValue("REPORT", usage.Report);
                    anInst.PutValue("TYPE", usage.Type.ToString());
                    usage.Reference = anInst.Reference;
                }
                commit = true;
            }
            finally
            {
                if (startTransaction)
                    aMS.EndInMemoryTransaction(commit);
            }
        }
    }
}
