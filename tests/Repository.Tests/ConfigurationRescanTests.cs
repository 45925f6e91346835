using System;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// The user settings' rescan (AlfaPOConfigurationManager.Rescan, 047's database maintenance)
	/// removes the setting of a screen object that no longer exists, and no other; a setting
	/// stored under the user's name (as the web client stores them) is read as well.
	/// </summary>
	public class ConfigurationRescanTests
	{
		[Fact]
		public void RescanRemovesOnlyTheSettingOfTheMissingObject()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			string name = "NoSuchView" + Guid.NewGuid().ToString("N");
			string user = ms.UserManager.ReadUser("ADMIN").Reference.ToString();
			AlfaPOConfigurationManager mgr = ms.POConfigurationManager;
			try
			{
				mgr.WriteToDB("ADMIN", "PersonList", "View", "kept", true);
				mgr.WriteToDB(user, name, "Report", "kept", true);
				mgr.WriteToDB(user, name, "View", "stale", true);

				mgr.Rescan();

				AlfaDataSet ds = ms.DB.GetDataSet("SELECT OBJECTNAME, OBJECTTYPE FROM ALFA_OBJECTUSERSETTINGS WHERE OBJECTNAME IN ('PersonList', '" + name + "') ORDER BY OBJECTTYPE");
				Assert.Equal(2, ds.GetRowsCount());
				Assert.Equal("Report", ds.GetString(0, "OBJECTTYPE"));
				Assert.Equal("PersonList", ds.GetString(1, "OBJECTNAME"));
			}
			finally
			{
				ms.DB.ExecuteSql("DELETE FROM ALFA_OBJECTUSERSETTINGS WHERE OBJECTNAME = '" + name + "' OR (USERNAME = 'ADMIN' AND OBJECTNAME = 'PersonList' AND OBJECTTYPE = 'View')");
				ms.Clear();
			}
		}
	}
}
