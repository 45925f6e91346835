/*
 * A list of script file names whose Adjoin adds a name only when it is absent.
 */
using System.Collections.Generic;

namespace TelbeVo
{
    public class JsFiles : List<string>
    {
        public void Adjoin(string aFileName)
        {
            if (!Contains(aFileName))
                Add(aFileName);
        }
    }
}
