/*
 * Defines the parameters of the publication generation job, one nested class per parameter, each
 * holding an at-prefixed name and its declared AlfaValueType. Every parameter is a string except
 * ConcatenateDate, which is Boolean. The Report parameter uses the same "@Report" name as
 * RescanIndicatorParamsColumn.Report, so code that looks parameters up by name alone cannot tell
 * these two apart.
 */
using QuanoLix;
using AlfaCore;


namespace Briritor.Extensions.Core.JobSchedule
{
    public static class GeneratePublicationParamsColumn
    {
        public static class AttachToObjectsReport
        {
            public const string Name = "@AttachToObjectsReport";
            public const AlfaValueType Type = AlfaValueType.String;
        }

        public static class BaseObject
        {
            public const string Name = "@BaseObject";
            public const AlfaValueType Type = AlfaValueType.String;
        }

        /// <summary>
        /// The only Boolean parameter here, so it needs a boolean value where the others take text.
        /// </summary>
        public static class ConcatenateDate
        {
            public const string Name = "@ConcatenateDate";
            public const AlfaValueType Type = AlfaValueType.Boolean;
        }

        public static class DocCategoryForAttachment
        {
            public const string Name = "@DocCategoryForAttachment";
            public const AlfaValueType Type = AlfaValueType.String;
        }

        /// <summary>
        /// Holds a folder value as a plain string; nothing here checks its form.
        /// </summary>
        public static class IdocFolder
        {
            public const string Name = "@IdocFolder";
            public const AlfaValueType Type = AlfaValueType.String;
        }

        public static class PublicationFileName
        {
            public const string Name = "@PublicationFileName";
            public const AlfaValueType Type = AlfaValueType.String;
        }

        public static class PublicationName
        {
            public const string Name = "@PublicationName";
            public const AlfaValueType Type = AlfaValueType.String;
        }

        public static class Report
        {
            public const string Name = "@Report";
            public const AlfaValueType Type = AlfaValueType.String;
        }
    }
}
