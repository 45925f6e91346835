/*
 * Offers a static method that directly constructs the HelpPage view-start page; the private
 * constructor keeps the holder itself from being instantiated.
 */
namespace __ASP {
    internal class FastObjectFactory_app_web_015r3yzc {
        private FastObjectFactory_app_web_015r3yzc() {
        }
        private static object Create_ASP__Page_Areas_HelpPage_Views__ViewStart_cshtml() {
            return new global::ASP._Page_Areas_HelpPage_Views__ViewStart_cshtml();
        }
    }
}
