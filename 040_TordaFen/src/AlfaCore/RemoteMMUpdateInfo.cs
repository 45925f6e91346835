/*
 * Collects the names of classes, enums and references deleted by one or more RemoteMetaModelUpdate
 * objects, so calls to AddDeleteInfo accumulate deletions across updates.
 */
using System.Collections;

namespace AlfaCore;

public class RemoteMMUpdateInfo
{
    public Hashtable DeletedClasses = new();
    public RefHashArray DeletedRefs = new();
    public Hashtable DeletedEnums = new();
    public Hashtable RemoteMMPos = new();

    public RemoteMMUpdateInfo() { }
    
    public void AddDeleteInfo(RemoteMetaModelUpdate mmUpdate)
    {
        for(int i=0;i<mmUpdate.DeletedClasses.Count;i++)
        {
            string tmp = mmUpdate.DeletedClasses[i];
            // Each Hashtable maps a name to itself, and indexer assignment overwrites, so a name
            // repeated across updates stays one entry and does not throw.
            DeletedClasses[tmp] = tmp;
        }
        for(int i=0;i<mmUpdate.DeletedEnums.Count;i++)
        {
            string tmp = mmUpdate.DeletedEnums[i];
            DeletedEnums[tmp] = tmp;
        }
        DeletedRefs.Adjoin(mmUpdate.DeletedRefs);
    }
}
