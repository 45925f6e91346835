/*
 * Holds a list of strings under the name data, null until set.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    public class ArrayWrapper
    {
        public List<string> data { get; set; }
    }
}
