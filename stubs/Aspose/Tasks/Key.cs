// Stand-in for the property keys of Aspose.Tasks (paid licence, not to use): a key names one property of a task, project or assignment.
using System;

namespace Aspose.Tasks
{
    public sealed class Key<TKey> where TKey : struct, Enum
    {
        public Key(TKey keyType)
        {
            KeyType = keyType;
        }

        public TKey KeyType { get; }

        public override string ToString() => KeyType.ToString();
    }
}
