using AlfaCore;
using QuanoLix;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 085: the LDAP hook, found as the engine finds a class's code (the Person class names the
    /// hook's assembly and class, its methods by name, AlfaClass.InitCodeExecutor), names the
    /// persons the directory import writes: "Name, FirstName", else from the e-mail's local part,
    /// "(extern)" for user names with the external prefix.
    /// </summary>
    public class IXVIVANTests
    {
        [Fact]
        public void LdapHookNamesThePersonFromItsNamesOrItsEMail()
        {
            var host = new ExtensionHost();
            host.MS.AssemblyManager.AddAssembly(typeof(Briritor.CustomCode.IXVIVAN.LoginClass).Assembly);
            var person = new AlfaClass("Person", 2001)
            {
                AssemblyName = "BriritorCustomCodeIXVIVAN",
                AssemblyClass = "Briritor.CustomCode.IXVIVAN.LDAPAccessHook"
            };
            foreach (string name in new[] { "Name", "FirstName", "USER_NAME", "EMail", "TECH_NAME" })
                person.AddProperty(new AlfaProperty(name, AlfaValueType.String, false));
            person.CreateGlobalProperties();
            person.Methods.Add(new AlfaMethod("OnCreateLDAPInstance", "OnCreateLDAPInstance"));
            person.Methods.Add(new AlfaMethod("OnUpdateLDAPInstance", "OnUpdateLDAPInstance"));
            host.MS.Classes.Add(person);
            person.InitCodeExecutor(host.MS.AssemblyManager);
            var classMap = new AlfaExternalObject { AlfaClass = "Person" };

            AlfaInstance named = host.MS.CreateTmpInstance(person);
            named.PutValue("Name", "smith");
            named.PutValue("FirstName", "anna");
            named.PutValue("USER_NAME", "asmith");
            person.CodeExecutor.Execute(host.MS.Context, person.FindMethodByType("OnCreateLDAPInstance").MethodInfo, new object[] { named.Reference, classMap }, null);
            Assert.Equal("Smith, Anna", host.MS.Context.GetStrValue(named.Reference, "TECH_NAME"));

            AlfaInstance mailed = host.MS.CreateTmpInstance(person);
            mailed.PutValue("EMail", "john.doe@example.org");
            mailed.PutValue("USER_NAME", "QX4711");
            person.CodeExecutor.Execute(host.MS.Context, person.FindMethodByType("OnUpdateLDAPInstance").MethodInfo, new object[] { mailed.Reference, classMap }, null);
            Assert.Equal("Doe, John (extern)", host.MS.Context.GetStrValue(mailed.Reference, "TECH_NAME"));
            Assert.Equal("John", host.MS.Context.GetStrValue(mailed.Reference, "FirstName"));
            Assert.Equal("Doe", host.MS.Context.GetStrValue(mailed.Reference, "Name"));
        }
    }
}
