/*
 * Plain data holder for an indicator type with no behaviour; several values are kept in more than
 * one form, and nothing here keeps those forms in step.
 */
using System;
using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    public class DCTIndicatorType
    {
        /// <summary>
        /// pName, pEvaluationType, pRange and pHideNumbers match properties below by text;
        /// pDescription, pValue and pComputationRules name no property of this class.
        /// </summary>
        public const string pName = "Name";
        public const string pDescription = "Description";
        public const string pEvaluationType = "EvaluationType";
        public const string pValue = "Value";
        public const string pRange = "Range";
        public const string pComputationRules = "ComputationRules";
        public const string pHideNumbers = "HideNumbers";

        public string Name { get; set; }
        public AlfaValue? AlfaName { get; set; }
        public string Range { get; set; }
        public string[] RangeArray { get; set; }
        public string RefStr { get; set; }
        public AlfaReference? Reference { get; set; }
        public AlfaReference? EvaluationType { get; set; }
        public bool HideNumbers { get; set; }
        public string EvaluationTypeName { get; set; }
        public AlfaValue? AlfaEvaluationTypeName { get; set; }
        public AlfaDataSet RangeDataSet { get; set; }
        public string UniqueKey { get; set; }
        public bool Customer { get; set;  }
    }
}
