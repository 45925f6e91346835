/*
 * Builds an Application class with string, date, reference and reference-array properties and a
 * temporary instance of it. It then writes an in-memory Application record into that instance with
 * PutIntoInstance and reads the ICTObject reference and the Documents array back through the
 * context.
 */
using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// An application record writes its ICT object and its documents back into its instance.
    /// </summary>
    public class ApplicationTests
    {
        [Fact]
        public void PutIntoInstanceWritesTheIctObjectAndTheDocuments()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaClass appClass = new AlfaClass("Application", 3001);
            // The string and date properties are declared, though never asserted, so the write of
            // every field the record carries has a property to land in.
            foreach (string name in new[] { "Name", "ShortName", "Version", "Description" })
                appClass.AddProperty(new AlfaProperty(name, AlfaValueType.String, false));
            appClass.AddProperty(new AlfaProperty("StartDate", AlfaValueType.DateTime, false));
            appClass.AddProperty(new AlfaProperty("EndDate", AlfaValueType.DateTime, false));
            appClass.AddProperty(new AlfaProperty("ICTObject", AlfaValueType.Reference, false));
            appClass.AddProperty(new AlfaProperty("Documents", AlfaValueType.ReferenceArray, false));
            appClass.CreateGlobalProperties();
            ms.Classes.Add(appClass);
            ms.SourceManager.AddClassInHash(appClass);
            AlfaInstance inst = ms.CreateTmpInstance(appClass);
            // The references point at classes 3002 and 3003, which are not registered here; only
            // the stored reference values are checked, not what they point to.
            Application app = new Application { ICTObject = new AlfaReference(3002, 7), IDocs = new[] { new AlfaReference(3003, 8) } };

            app.PutIntoInstance(ms.Context, inst);

            // AlfaReference values are compared by equality, since the expected value is a fresh
            // object.
            Assert.Equal(new AlfaReference(3002, 7), ms.Context.GetRefValue(inst.Reference, "ICTObject"));
            // IDocs is stored under the property name Documents, as a one-element reference array.
            Assert.Equal(new AlfaReference(3003, 8), Assert.Single(ms.Context.GetRefArrayValue(inst.Reference, "Documents").ToBaseArray()));
        }
    }
}
