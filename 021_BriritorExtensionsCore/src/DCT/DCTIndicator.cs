/*
 * Plain data holder for one indicator record, with six string constants and seven settable
 * properties and no behaviour of its own.
 */
using System;
using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    public class DCTIndicator
    {
        /// <summary>
        /// Each p-prefixed constant holds the exact name of one property below; RefStr has no
        /// matching constant.
        /// </summary>
        public const string pName = "Name";
        public const string pValue = "Value";
        public const string pEvaluationType = "EvaluationType";
        public const string pIndicatorType = "IndicatorType";
        public const string pObject = "Object";
        public const string pSemanticValue = "SemanticValue";
        public string Name { get; set; }
        public string Value { get; set; }
        public AlfaReference? IndicatorType { get; set; }
        public AlfaReference? Object { get; set; }
        public string RefStr { get; set; }
        public string SemanticValue { get; set; }
        public AlfaReference? EvaluationType { get; set; }
    }
}
