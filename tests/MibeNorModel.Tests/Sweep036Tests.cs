using System.Collections.Generic;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class Sweep036Tests
{
    /// <summary>
    /// The default Delete operation of a class acts on the marked rows. It was created with a
    /// selection mode (MARKED) that neither the delete button nor GetSource knew, so it got no
    /// multi-select and no selection source.
    /// </summary>
    [Fact]
    public void DefaultDeleteOperationWorksOnTheSelection()
    {
        AlfaClass cls = new AlfaClass("Application", 1);
        new ClassOperationCreateService(new OneClass(cls)).CreateDefaultClassOperations(new[] { "Application" });

        ClassOperation delete = cls.Operations.Find(o => o.Type == ButtonOperation.Delete);
        Assert.Equal(ClassOperSources.Selection, delete.GetSource());
    }

    private class OneClass : IAlfaClassesService
    {
        private readonly AlfaClass cls;
        public OneClass(AlfaClass aClass) { cls = aClass; }
        public AlfaClass FindClassByName(string className) => className == cls.Name ? cls : null;
        public AlfaClass FindClassById(int anId) => null;
        public string GetClassName(AlfaReference aRef) => null;
        public Dictionary<AlfaReference, string> GetClassAndStereotypeName(IEnumerable<AlfaReference> refs) => null;
        public string GetImagePropertyNamesForClassAndStereotypeName(AlfaClass aClass, string classAndStereotypeName) => null;
    }
}
