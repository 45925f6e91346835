/*
 * Registers an ArisApiConfig XML object with one connection named Prod, plus a DB connection class
 * and a diagram link class. It creates a link whose DB connection names Prod and loads
 * ITPlanSolution.ArisDiagramLink_ClassHandler from the ITPlan assembly by name. Calling its
 * OnGetNavigationButton on the link must return a button named Navigate whose View is the ARIS
 * client address built from that connection.
 */
using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The navigation button of an ARIS diagram link, found by name as the engine finds a class
    /// handler: the link's database connection names a configured ARIS connection (the
    /// ArisApiConfig XML object), and the button opens the link's model in the ARIS client at that
    /// connection's service, tenant and database, the model's GUID compressed.
    /// </summary>
    public class ArisDiagramLinkTests
    {
        [Fact]
        public void TheNavigationButtonOpensTheModelInTheArisClientOfItsConnection()
        {
            // This initializes the engine's assembly manager, which InitCodeExecutor later takes
            // from ms.AssemblyManager to load the handler type.
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true) { Alias = new AlfaMSAlias() };
            // The handler reads the connection settings from this view-manager XML object, not
            // from the model.
            ms.ViewManager.XmlObjects.Add(new AlfaXmlObject
            {
                Name = "ArisApiConfig",
                XmlDef = "<ArisApiConfig active=\"true\"><ArisApiConnection name=\"Prod\" service=\"http://aris.local/\" "
                    + "aris_db=\"United Motor Group\" auth_tenant=\"default\" link_view=\"item\" /></ArisApiConfig>"
            });
            // Only Connection is given a value; the other DB connection properties exist but stay
            // unset.
            AlfaClass dbConnClass = new AlfaClass("ARIS_DBConnection", 2001);
            foreach (string name in new[] { "Connection", "Database", "Tenant", "MethodFilter", "VersioningState" })
                dbConnClass.AddProperty(new AlfaProperty(name, AlfaValueType.String, false));
            dbConnClass.AddProperty(new AlfaProperty("ChangeListNumber", AlfaValueType.Integer, false));
            dbConnClass.CreateGlobalProperties();
            AlfaClass linkClass = new AlfaClass("ArisDiagramLink", 2002);
            linkClass.AddProperty(new AlfaProperty("ARIS_DBCONNECTION", AlfaValueType.Reference, false));
            linkClass.AddProperty(new AlfaProperty("ARIS_GUID", AlfaValueType.String, false));
            linkClass.AddProperty(new AlfaProperty("ARIS_TYPE", AlfaValueType.String, false));
            linkClass.CreateGlobalProperties();
            ms.Classes.Add(dbConnClass);
            ms.Classes.Add(linkClass);
            AlfaInstance dbConn = ms.CreateTmpInstance(dbConnClass);
            // The value Prod must equal the name attribute of the ArisApiConnection in the XML
            // object.
            dbConn.PutValue("Connection", "Prod");
            AlfaInstance link = ms.CreateTmpInstance(linkClass);
            link.PutValue("ARIS_DBCONNECTION", dbConn.Reference);
            // The expected View carries this GUID only in its compressed form.
            link.PutValue("ARIS_GUID", "ff");
            link.PutValue("ARIS_TYPE", "MT_EEPC");

            // The handler type is named only as strings, which is how the engine finds a class
            // handler at run time.
            AlfaCodeHandler_AutoMethods handler = new AlfaCodeHandler_AutoMethods("ClassHandler", "OnGetNavigationButton")
            {
                AssemblyName = "ITPlan",
                AssemblyClass = "ITPlanSolution.ArisDiagramLink_ClassHandler"
            };
            handler.InitCodeExecutor(ms.AssemblyManager);
            // The link instance is the single argument, and the result is typed as an AlfaButton.
            AlfaButton button = handler.Execute<AlfaButton>(ms.Context, "OnGetNavigationButton", new object[] { link });

            Assert.NotNull(button);
            Assert.Equal("Navigate", button.Name);
            // From the config, the expected address is the service, then # and auth_tenant, then
            // link_view, then the aris_db value with its spaces percent-encoded, then the
            // compressed GUID.
            Assert.Equal("http://aris.local/#default/item/c.process.United%20Motor%20Group._w.-1", button.View);
        }
    }
}
