/*
 * Holds four public string fields and has no behaviour of its own.
 */
using System;
using QuanoLix;

namespace Briritor.Extensions.Helpers
{
    public class AlfaLegend
    {
        public string DatabaseConnName;
        public string Color;
        public string ForeColor;
        public string Type;
    }
}
