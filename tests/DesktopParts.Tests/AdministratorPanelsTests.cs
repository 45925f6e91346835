using System.Linq;
using System.Windows.Forms;
using AlfaCore;
using QuanoLix;
using Xunit;
using ZalraNo;

namespace DesktopParts.Tests
{
	/// <summary>
	/// 005's panels on the local repository (the shipped alias file beside the tests): the Users
	/// panel's listing (Person joined to each user's login detail) and the logins that read their
	/// passwords from that login detail; and the alias dialog's storage and e-mail mode combos.
	/// </summary>
	public class AdministratorPanelsTests
	{
		[Fact]
		public void TheUsersPanelListsTheUsersWithTheirLoginDetailAndTheirPasswordsStillCheck()
		{
			AlfaModelSource ms = AssembliesPanelTests.OpenModelSource();
			try
			{
				// AlfaUserDataSetPanel.GetDataSet's join and columns
				string detail = AlfaUserManager.CLASS_USERLOGIN_DETAIL;
				AlfaSql sql = new AlfaSql(AlfaUser.AlfaClass, "Person.USER_NAME,Person.PROFILES," + detail + ".LASTLOGIN", "Person.USER_NAME");
				sql.Join = $"LEFTJOIN {detail} ON {detail}.USER = Person.RefStr";
				sql.Where = $"(OR Person.TYPE IS NULL Person.TYPE <> {UserType.System.GetHashCode()} )";
				AlfaDataSet users = ms.Context.GetDataSet(sql);
				int batch = users.GetString(0, "Person.USER_NAME") == "BATCH" ? 0 : 1;
				Assert.Equal("ADMIN", users.GetString(1 - batch, "Person.USER_NAME"));
				Assert.Empty(users.GetRefArray(batch, "Person.PROFILES"));

				bool bChange;
				Assert.True(ms.UserManager.CheckPassword(ms.UserManager.ReadUser("ADMIN"), "admin", out bChange));
				Assert.False(ms.UserManager.CheckPassword(ms.UserManager.ReadUser("BATCH"), "admin", out bChange));
			}
			finally
			{
				ms.Clear();
			}
		}

		[Fact]
		public void TheAliasDialogsStorageComboShowsAnAliasWithNoStorageSetAndSavesItBack()
		{
			AlfaMSAlias alias = new AlfaMSAlias();
			string item = AlfaAdminAliasDialog.StorageTypeComboItems.GetItemStringByType(alias.DocStorageType);

			Assert.Equal("IDoc", item);
			Assert.Equal(alias.DocStorageType, AlfaAdminAliasDialog.StorageTypeComboItems.GetTypeByItemString(item));
		}

		[Fact]
		public void TheAliasDialogSelectsTheMSGraphModeOfAnAliasThatUsesIt()
		{
			AssembliesPanelTests.EnsureDisplay();
			AlfaMSAlias alias = new AlfaMSAlias { Name = "Mail" };
			alias.ServerOptions.EmailMode = EmailModes.EmailModesEnum.MSGraphAPI;
			using (AlfaAdminAliasDialog dialog = new AlfaAdminAliasDialog(alias, new AlfaMSAliasManager()))
			{
				// the mode that OK stores back into the alias
				ComboBox mode = (ComboBox)dialog.Controls.Find("cmbEmailMode", true).Single();
				Assert.Equal(EmailModes.EmailModesEnum.MSGraphAPI, ((NamedTObject<EmailModes.EmailModesEnum>)mode.SelectedItem).Object);
			}
		}
	}
}
