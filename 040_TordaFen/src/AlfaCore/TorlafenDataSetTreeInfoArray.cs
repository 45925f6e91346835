/*
 * Plain list of tree entries; the sized constructor only sets the initial capacity and leaves the
 * list empty.
 */
using System.Collections.Generic;

namespace AlfaCore
{
    public class AlfaDataSetTreeInfoArray : List<AlfaDataSetTreeInfo>
    {
        public AlfaDataSetTreeInfoArray() : base()
        {
        }

        public AlfaDataSetTreeInfoArray(int aSize) : base(aSize)
        {
        }
    }
}
