/*
 * Marks a control whose type is not implemented. Both constructors set Type to "NotImplemented",
 * and the record can also hold the full type name, control type and subtype.
 */
using System;

namespace TalleRia.Models.ClientContentModels
{
    public class NotImplementedClientModel : AlfaControlClientModelBase
    {
        public NotImplementedClientModel()
        {
            Type = "NotImplemented";
        }
        /// <summary>
        /// Chains to the parameterless constructor first, then stores the full name; a null type
        /// throws here.
        /// </summary>
        public NotImplementedClientModel(Type notImplementedType) : this()
        {
            NotImplementedTypeName = notImplementedType.FullName; 
        }

        public string? NotImplementedTypeName { get; set; }

        public string? ControlType { get; set; }
        public string? ControlSubtype { get; set; }
    }
}
