/*
 * Holds the enums an ADIF scheme uses: the XML node kind, whether UI work may run and in what way,
 * which import error occurred, and which update step to apply.
 */
namespace AlfaCore
{
    using System;

    using QuanoLix;

    public enum ADIF_XmlType
    {
        Undefined,
        Attribute,
        Element,
    }

    public enum ADIF_UIExecution
    {
        NotAllowed,
        Synchronously,
        Asynchronously,
    }

    public enum ADIF_StandardImportError
    {
        None,
        Import_InvalidFileType,
        Import_InvalidFileFormat,
        Import_NoWaterSign,
        Import_InvalidWaterSign,
        Import_ErrorReadingSchema,
    }

    public enum ADIF_UpdateOperation
    {
        None,
        DeleteIndicator,
        RenameIndicatorValue,
        RenameEnum,
        RenameStatus,
        RenameObjectState,
        RenameLifeCycle,
        /// <summary>
        /// RenameLifeCycle is 6 by position, so setting RenameMilestone to 8 leaves 7 naming no
        /// member.
        /// </summary>
        RenameMilestone = 8,
    }
}
