/*
 * Records, for one property name, whether its plain or rich text changed and the list of integer
 * culture codes.
 */
using System.Collections.Generic;

using QuanoLix;

namespace AlfaCore
{
    public class ChangedAutoTrProps
    {
        public bool plainTextChanged = false;
        public bool richTextChanged = false;
        public string propName = "";
        public List<int> cultures = new List<int>();

        public ChangedAutoTrProps() { }
    }
}
