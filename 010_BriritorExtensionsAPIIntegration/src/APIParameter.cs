/*
 * Describes one API parameter: name, caption, whether it is mandatory, type and subtype, default
 * and current values both as AlfaValue and as strings, and its extension text.
 */
using QuanoLix;
using AlfaCore;
using System;

namespace Briritor.Extensions.APIIntegration
{
    public class APIParameter
    {
        public string Name { get; set; }

        public string Caption { get; set; }

        public AlfaValue DefaultValue { get; set; }

        public bool Mandatory { get; set; }
        
        public AlfaValue Value { get; set; }

        public AlfaValueType Type { get; set; }

        public ParameterSubType SubType { get; set; }

        public string  StrDefaultValue { get; set; }
        public string StrValue { get; set; }
        public string Extentions { get; set; }
    }
}
