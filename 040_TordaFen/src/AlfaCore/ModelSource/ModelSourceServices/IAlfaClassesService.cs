/*
 * Looks up model classes by name or numeric id, and resolves references to class names, turning
 * many references at once into a dictionary keyed by reference.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore.NativeSql;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IAlfaClassesService
    {
        public AlfaClass FindClassByName(string className);
        public AlfaClass FindClassById(int anId);
        public string GetClassName(AlfaReference aRef);
        public Dictionary<AlfaReference, string> GetClassAndStereotypeName(IEnumerable<AlfaReference> refs);
        public string GetImagePropertyNamesForClassAndStereotypeName(AlfaClass cls, string classAndStereotypeName);
    }
}
