/*
 * Manages login users, user profiles and mandates against the model source. Profiles and mandates
 * are loaded into in-memory lists by ReadFromDatabase, edited there, and written together with
 * queued deletions by SaveIntoDatabase in one in-memory transaction. LoginUser drives
 * authentication through CheckUser, ReadUser and CheckPassword, then records login details and
 * builds the session user; password generation, criteria checks, recent-password history and
 * activation mails serve the change and reset paths. Most write methods open an in-memory
 * transaction only when none is active and commit in finally only if a success flag was reached,
 * so they can run inside a caller's transaction. CreateBookmarkSubMenu builds a bookmark menu tree
 * from stored folder and bookmark rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore.Infrastructure.WidspreadChanges;
using AlfaCore.Authentication;
using AlfaCore.Events;
using Microsoft.Extensions.DependencyInjection;
using System.Text;

namespace AlfaCore
{
	/// <summary>
	/// This class manages all activities that deal with the access to your model and its instance data.
	/// You can manage system users and profiles. 
	/// </summary>
	public class AlfaUserManager
	{
		public static readonly string BRIRITOR_SYSADMIN = "BRIRITOR_SYSADMIN";
		/// <summary>
		/// Comma-joined column list used as the select list in GetUserAdditionalProps; every name
		/// added here must also exist in ALFA_USER_ADDITIONAL_PROPS, since that method only checks
		/// for BOOKMARKS_ORDER before querying.
		/// </summary>
		private static readonly string _userAdditionalShowProps = string.Join(",", new string[] {
			"LASTCHECKEVENTSDATE", "BOOKMARKS_ORDER" 
		});

		/// <summary>
		/// This static utility class provides methods for retrieving information about the Windows environment (machine).
		/// It includes methods to get the current user and machine domain.
		/// </summary>
		public static class Machine
		{
			/// <summary>
			/// Retrieves the username of the currently logged-in user.
			/// </summary>
			/// <returns>
			/// A string representing the username of the currently logged-in user. 
			/// Returns null if the username cannot be determined.
			/// </returns>
			public static String User()
			{
				// USERNAME is the Windows variable and USER the Unix one; when neither is set the
				// result is null.
				return System.Environment.GetEnvironmentVariable("USERNAME") ?? System.Environment.GetEnvironmentVariable("USER");
			}

			/// <summary>
			/// Retrieves the domain (or computer name on non-domain systems) of the machine the application is running on.
			/// </summary>
			/// <returns>A string representing the domain or computer name.</returns>
			public static String Domain()
			{
				// USERDOMAIN is set on Windows sessions and HOSTNAME is the fallback elsewhere;
				// when neither exists the result is null.
				return System.Environment.GetEnvironmentVariable("USERDOMAIN") ?? System.Environment.GetEnvironmentVariable("HOSTNAME");
			}
		}

		public const int DEFAULT_APITOKEN_DURATION = 20;
		/// <summary>
		/// Model source through which every query, instance edit and transaction in this class
		/// runs; it is fixed at construction.
		/// </summary>
		private readonly AlfaModelSource ms;
		/// <summary>
		/// Authorization definition, read again from XML each time Init runs.
		/// </summary>
		private AlfaMSAliasWinAthorization anAuthDef = null;
		/// <summary>
		/// In-memory profile list filled by ReadFromDatabase and edited by CreateProfile and
		/// RemoveProfile; changes reach the database only through SaveIntoDatabase.
		/// </summary>
		private AlfaUserProfileArray profiles = new AlfaUserProfileArray();
		/// <summary>
		/// In-memory mandate list with the same lifecycle as the profiles; CheckMandateCount caps
		/// it at 31 entries.
		/// </summary>
		private AlfaMandateArray mandates = new AlfaMandateArray();
		/// <summary>
		/// References of saved profiles and mandates that were removed in memory; SaveIntoDatabase
		/// cascade-deletes them and empties the list only after every delete has run.
		/// </summary>
		private AlfaRefArray removedObjects = new AlfaRefArray();
		/// <summary>
		/// Random per-instance token: an old password equal to it makes ChangePassword fail and
		/// count the attempt as a failed login.
		/// </summary>
		private string nullOldPwdTocken = AlfaGuid.New();
		/// <summary>
		/// Held by CreateActivationMail around its whole sequence, so two regenerations through the
		/// same manager instance do not interleave; it does not lock across manager instances.
		/// </summary>
		private readonly object _UserObjLock = new object();


		/// <summary>
		/// Model class names used in queries and instance creation below; CLASS_USER is the Person
		/// class that holds login users.
		/// </summary>
		public static String CLASS_USER = "Person";
		public static String CLASS_USERLOGIN_DETAIL = "ALFA_USERLOGIN_DETAIL";
		public static String CLASS_ANONYMOUSLOGIN_DETAIL = "ALFA_ANONYMOUSLOGIN_DETAIL";
		public static String CLASS_USERRECENTPASSWORD = "ALFA_USERLOGIN_PWD";
		public static String STEREORYPE_USER = "User";
		public static String STEREORYPE_CONTACT = "Contact";

		public AlfaUserManager(AlfaModelSource aModelSource)
		{
			this.ms = aModelSource;
		}

		public AlfaModelSource ModelSource { get { return this.ms; } }

		public AlfaUserProfileArray Profiles { get { return this.profiles; } }

		public AlfaMandateArray Mandates { get { return this.mandates; } }

		public string NullOldPwdTocken { get => nullOldPwdTocken; set => nullOldPwdTocken = value; }

		/// <summary>
		/// Drops the in-memory profiles, mandates and pending removals without touching the
		/// database, so any unsaved edit or queued delete is lost.
		/// </summary>
		public void Clear()
		{
			profiles.Clear();
			mandates.Clear();
			removedObjects.Clear();
		}

		public void ReadFromDatabase()
		{
			// Clearing first keeps a second call from duplicating entries; Init then makes sure
			// the expand profile exists, so it is loaded in the same pass.
			this.Clear();

			this.Init();

			// Prima cosa legge i profili utente...
			if (ms.FindClassByName("ALFA_USERPROFILE") == null)
			{
				// Without the profile class nothing is loaded, and mandates are skipped too
				// because this return comes first.
				return;
			}
			// GetClassProperties returns the column list that ReadFromDataSet expects, so the two
			// must stay in step.
			string ss = AlfaUserProfile.GetClassProperties(ms);
			AlfaSql sql = new AlfaSql("ALFA_USERPROFILE", ss, "");
			AlfaDataSet ds = ms.GetDataSet(sql); //può essere un'operazione lunga
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaUserProfile p = new AlfaUserProfile();
				p.ReadFromDataSet(ds, i);
				// The help file is attached to each profile while loading.
				p.GetHelpFile(ms);
				profiles.Add(p);
			}
			// Profiles are sorted after loading by the list's own ordering; mandates below keep
			// the database order by ID.
			profiles.Sort();

			// Quindi legge i mandati utente...
			if (ms.FindClassByName("ALFA_MANDATE") == null)
			{
				// A missing mandate class leaves the mandate list empty but keeps the profiles
				// already read.
				return;
			}
			sql = new AlfaSql("ALFA_MANDATE", "NAME,ID,SECURITY,DESCRIPTION", "ID");
			ds = ms.GetDataSet(sql); //può essere un'operazione lunga
			for (int i = 0; i < ds.Count; i++)
			{
				// Row reference, NAME, ID and SECURITY fill the mandate; DESCRIPTION is set
				// separately.
				AlfaMandate m = new AlfaMandate(ds[i].Reference, ds.GetString(i, "NAME"), ds.GetInt(i, "ID"), ds.GetString(i, "SECURITY"));
				m.Description = ds.GetString(i, "DESCRIPTION");
				mandates.Add(m);
			}
		}

		/// <summary>
		/// Create a tree in T profile menu from the T bookmarks
		/// </summary>
		/// <param name="aMenu">target menu existing menu profile</param>
		/// <param name="aUserRef">the user for whom we are creating the menu. needed to determine if a shared bookmark is shared by me</param>
		public void CreateBookmarkSubMenu(ProfileMenu aMenu, AlfaReference aUserRef)
		{
			// Only the first menu item of type Bookmarks is rebuilt; a menu without one gets no
			// bookmark tree.
			ProfileMenuItem bookmarkRoot = aMenu.Items.FirstOrDefault(it => it.Type == ProfileMenuItem.Types.Bookmarks);

			if (bookmarkRoot == null)
			{
				return;
			}

			// Old children are dropped so the tree is rebuilt from scratch on every call rather
			// than appended to.
			bookmarkRoot.Items.Clear();

			// will keep pairs "Folder Reference" => ProfileMenuItem object
			Dictionary<AlfaReference, ProfileMenuItem> folders = new Dictionary<AlfaReference, ProfileMenuItem>();

			// Read the folders that are either mine or shared
			AlfaSql folderMenuSql = new AlfaSql(AppBookMark.FolderClass, "NAME,BELONGSTO,USER, PUBLIC", "NAME,CREATION_DATE");
			// Filter in the query object's prefix form: rows that are public or belong to
			// aUserRef. The bookmark query below uses the same filter, so other users' private
			// items never appear.
			folderMenuSql.Where = $"(OR PUBLIC=1 USER = {aUserRef.ToSqlString()})";

			AlfaDataSet foldersDS = ms.GetDataSet(folderMenuSql);

			// A null settings object leaves folders with a null default picture; shared folders
			// get their own icons in CreateBookmarkFolder.
			AlfaClassSettings folderIconSettings = ms.ViewManager.GetDefaultClassSettings(AppBookMark.FolderClass);

			// Read the bookmarks that are either mine or shared
			AlfaSql bookmarkSql = new AlfaSql(AppBookMark.BookmarkClass, "NAME,BELONGSTO,CONTENT,USER, PUBLIC", "NAME,CREATION_DATE");
			bookmarkSql.Where = $"(OR PUBLIC=1 USER = {aUserRef.ToSqlString()})";

			AlfaDataSet bookmarksDS = ms.GetDataSet(bookmarkSql);

			AlfaClassSettings bookmarkIconSettings = ms.ViewManager.GetDefaultClassSettings(AppBookMark.BookmarkClass);
			// Created lazily by GetOrCreatePublicFolder on the first item shared by someone else,
			// then passed back in, so all such items share one public root node.
			ProfileMenuItem publicrootProfileMenuItem = null;

			// CreateBookmarkFolder recurses into children, so this loop places every folder and
			// registers it in the lookup before any bookmark is placed.
			for (int i = 0; i < foldersDS.Count; i++)
			{
				AlfaDataSetRow row = foldersDS[i];
				AlfaReference beneathRef = foldersDS.GetReference(i, "BELONGSTO");
				AlfaReference ownerRef = foldersDS.GetReference(i, "USER");
				bool isPublic = foldersDS.GetBool(i, "PUBLIC");

				// Folders that sit inside another folder are skipped here and reached through the
				// recursion started from their root.
				if (beneathRef.IsEmpty)
				{
					// this is a root folder
					ProfileMenuItem parentProfileMenuItem;

					// see if this is a public folder: create new or get from already created
					if (isPublic && ownerRef != aUserRef)
					{
						// this folder belongs to '<Public Favorites>'
						parentProfileMenuItem = GetOrCreatePublicFolder(publicrootProfileMenuItem, bookmarkRoot); // call create the public root folder if it is needed
						// Keeps the node returned above so the next public item reuses it rather
						// than creating a second public root.
						publicrootProfileMenuItem = parentProfileMenuItem;
					}
					else
					{
						// we have our customary folder
						if (!beneathRef.IsEmpty && folders.TryGetValue(beneathRef, out var it))
						{
							// go _beneath_ the parent folder
							parentProfileMenuItem = it;
						}
						else
						{
							// go beneath the root folder
							parentProfileMenuItem = bookmarkRoot;
						}
					}

					// Adds the folder with its whole subtree: a public root folder owned by
					// someone else hangs under the public root, any other root folder directly
					// under bookmarkRoot.
					CreateBookmarkFolder(parentProfileMenuItem, foldersDS, row, folders, folderIconSettings?.Picture);
				}
			}

			// Bookmarks are placed after all folders exist, so a BELONGSTO lookup can find folders
			// at any depth.
			for (int j = 0; j < bookmarksDS.Count; j++)
			{
				AlfaReference beneathRef = bookmarksDS.GetReference(j, "BELONGSTO");
				AlfaReference ownerRef = bookmarksDS.GetReference(j, "USER");
				// Public here means shared by another user; the user's own shared bookmarks are
				// treated like private ones. Example: PUBLIC=1 with USER equal to aUserRef gives
				// false.
				bool isPublic = bookmarksDS.GetBool(j, "PUBLIC") && ownerRef != aUserRef;

				ProfileMenuItem itemsCollection;

				// see if this is a public bookmark residing in a specific folder
				if (isPublic && !beneathRef.IsEmpty && folders.TryGetValue(beneathRef, out ProfileMenuItem it))
				{
					// it resides in a specific folder
					itemsCollection = it;
				}
				else
				{
					// A bookmark shared by someone else whose folder is empty or unknown goes to
					// the public root; the user's own bookmark goes to its folder when found,
					// otherwise to bookmarkRoot.
					if (isPublic)
					{
						// this bookmark belongs to the root---public bookmark
						itemsCollection = GetOrCreatePublicFolder(publicrootProfileMenuItem, bookmarkRoot); //just pack it directly into menu
						publicrootProfileMenuItem = itemsCollection;
					}
					else
					{
						// if nothing found put it into the root
						itemsCollection = folders.TryGetValue(beneathRef, out ProfileMenuItem item) ? item : bookmarkRoot;
					}
				}

				// Rows with no CONTENT produce no menu item, since CreateBookmarkItem returns null
				// for them.
				CreateBookmarkItem(itemsCollection, bookmarksDS, j, bookmarkIconSettings?.Picture);
			}
		}

		/// <summary>Creates a <Public Bookmarks> object and adds it to the main menu
		/// 
		/// </summary>
		private ProfileMenuItem GetOrCreatePublicFolder(ProfileMenuItem publicFolder, ProfileMenuItem mi)
		{
			// The caption falls back to an empty string when no translation text exists.
			string publicFolderTxt = AlfaUIControlTexts.Bookmark_RootPublicFolderName.GetDescription() ?? "";

			if (publicFolder == null)
			{
				// The node is created only once; a non-null publicFolder is returned unchanged, so
				// callers must store the result and pass it back next time.
				string picture = ms.GetIconInfoByIconName(AppBookMark.Bookmark_BriritorPublicFolder, AlfaIconType.ProfileMenuIcon).picName;

				// create new public root folder object
				publicFolder = mi.CreateSubItem(publicFolderTxt, ProfileMenuItem.Types.Common);
				publicFolder.Icon = picture;
				publicFolder.CanDrag = false; //do not drag and drop Public Favorites folder!
				// The public root is owned by the session user of the model source, not by any
				// bookmark owner.
				publicFolder.Owner = ms.User.Reference;
			}
			return publicFolder;
		}

		/// <summary>
		/// Creates a <see cref="ProfileMenuItem"/> for the row with given reference
		/// recursively adds subfolders
		/// </summary>
		/// <param name="mi">profile menu item where the item is attached to</param>
		/// <param name="folderDS">dataset of folders</param>
		/// <param name="row">current row we are proccessing</param>
		/// <param name="folders">lookup table for references are converted into profile menu items</param>
		private void CreateBookmarkFolder(ProfileMenuItem mi,
										  AlfaDataSet folderDS,
										  AlfaDataSetRow row,
										  Dictionary<AlfaReference, ProfileMenuItem> folders,
										  string sPicture)
		{
			// Column index is looked up on each recursive call; the same dataset is passed down
			// the whole tree.
			int nameColumn = folderDS.GetColIndex("NAME");

			// The folder caption comes from NAME and the item is created under the given parent.
			ProfileMenuItem folder = mi.CreateSubItem(row.GetString(nameColumn, true), ProfileMenuItem.Types.Common);

			// BaseReference keeps the database row, which is also the key used in the folders
			// lookup.
			folder.BaseReference = row.Reference;
			folder.Owner = row.GetReference(folderDS.GetColIndex("USER"));
			folder.Icon = sPicture;
			// Public folders get an icon that tells whether the session user shared them or
			// someone else did; private ones keep sPicture.
			if (row.GetBool(folderDS.GetColIndex("PUBLIC")))
			{
				folder.Icon =
					folder.Owner.Equals(ms.User.Reference)
					? ms.GetIconInfoByIconName(AppBookMark.FavoritesFolder_SharedByMe, AlfaIconType.ProfileMenuIcon).picName
					: ms.GetIconInfoByIconName(AppBookMark.FavoritesFolder_SharedByOthers, AlfaIconType.ProfileMenuIcon).picName;
			}

			// Dictionary.Add throws if the same folder reference is added twice, so each folder
			// row must be reached by exactly one path.
			folders.Add(row.Reference, folder);

			//get the children and go deeper
			AlfaDataSetRowArray childrenRows = folderDS.FindRowsByValue("BELONGSTO", row.Reference);
			// Children are every row whose BELONGSTO equals this folder; recursion is depth-first,
			// so a parent is always registered before its children.
			for (int i = 0; i < childrenRows.Count; i++)
			{
				CreateBookmarkFolder(folder, folderDS, childrenRows[i], folders, sPicture);
			}
		}


		/// <summary>
		/// Creates a <see cref="ProfileMenuItem"/> for the data set row, belonging to the given item.
		/// If the given data set row does not have the content , does not create. 
		/// </summary>
		/// <param name="mi">menu profile item the bookmark is created beneath</param>
		/// <param name="ds"> db data set containing the bookmarks</param>
		/// <param name="iRow"> current row index to process</param>
		private ProfileMenuItem CreateBookmarkItem(ProfileMenuItem mi, AlfaDataSet ds, int iRow, string sPicture)
		{
			// CONTENT holds the bookmark definition as XML.
			string bookmarkContent = ds.GetString(iRow, "CONTENT");

			// no content? no bookmark
			if (string.IsNullOrWhiteSpace(bookmarkContent))
			{
				return null;
			}

			AppBookMark bm = new AppBookMark();
			// Parsing the XML yields the bookmark's base reference, used as TargetReference below.
			bm.ReadXml(ms, bookmarkContent);

			// The row's own reference identifies the bookmark: it becomes both Target, as text,
			// and BaseReference.
			AlfaReference bookmarkRef = new AlfaReference(ds.Rows[iRow].Reference);
			ProfileMenuItem bookmark = mi.CreateSubItem(ds.GetString(iRow, "NAME"), ProfileMenuItem.Types.Common);

			bookmark.Target = bookmarkRef.ToString();
			bookmark.TargetType = AlfaViewType.Bookmark;
			bookmark.BaseReference = bookmarkRef;

			bookmark.Owner = ds.GetReference(iRow, "USER");
			bookmark.Icon = sPicture;

			// Shared bookmarks get an owner-dependent icon, like folders: shared by me versus
			// shared by others.
			if (ds.GetBool(iRow, "PUBLIC"))
			{
				bookmark.Icon =
					bookmark.Owner.Equals(ms.User.Reference)
					? ms.GetIconInfoByIconName(AppBookMark.Bookmark_SharedByMe, AlfaIconType.ProfileMenuIcon).picName
					: ms.GetIconInfoByIconName(AppBookMark.Bookmark_SharedByOthers, AlfaIconType.ProfileMenuIcon).picName;
			}

			// Bookmark items can be dragged, unlike the public root folder.
			bookmark.CanDrag = true;
			bookmark.DragId = 0;
			// TargetReference points at the object the bookmark refers to, while BaseReference
			// points at the bookmark row itself.
			bookmark.TargetReference = new AlfaReference(bm.BaseReference);

			return bookmark;
		}

		public void SaveIntoDatabase()
		{
			// Without the profile class the save silently does nothing, whereas a missing mandate
			// class is an error.
			AlfaClass asource = ms.FindClassByName("ALFA_USERPROFILE");
			if (asource == null)
			{
				return;
			}
			AlfaClass mandateClass = ms.FindClassByName("ALFA_MANDATE");
			if (mandateClass == null)
			{
				throw new AlfaCoreException(String.Format(Tr.Translate("The class {0} does not exist."), "ALFA_MANDATE"));
			}

			ms.FlushClassInstances(asource); //clear cache, if we load profiles twice for viewscheme

			// Profiles, mandates and deletions all go into one in-memory transaction; the finally
			// block commits only when bOk was reached, so any exception rolls back every step.
			ms.StartInMemoryTransaction(true);
			bool bOk = false;
			try
			{
				for (int i = 0; i < profiles.Count; i++)
				{
					AlfaUserProfile p = profiles[i];
					// Saved and unchanged profiles are skipped; new ones, with an empty reference,
					// are always written.
					if (!p.Reference.IsEmpty && !p.Changed)
					{
						continue;
					}

					AlfaInstance instance = null;

					if (p.Reference.IsEmpty)
					{
						instance = ms.CreateInstance(asource);
					}
					else
					{
						AlfaInstRef aInstRef = new AlfaInstRef(p.Reference);
						ms.GetInstanceForUpdate(aInstRef);
						instance = aInstRef.Instance;
					}
					// NAME is read before and after SaveIntoInstance to detect a rename.
					string oldName = ms.Context.GetStrValue(instance, "NAME");
					p.SaveIntoInstance(instance);
					string newName = ms.Context.GetStrValue(instance, "NAME");

					//Tell that the profile is used (name change)
					if (!oldName.Equals(newName))
					{
						// A rename rewrites every DEFAULT_PROFILE setting that pointed at the old
						// name. Example: renaming Sales to Sales_1 turns rows with DEFAULT_PROFILE
						// 'Sales' into 'Sales_1'.
						AlfaUpdateSql sql = new AlfaUpdateSql("ALFA_USER_SETTINGS");
#pragma warning disable CS0618 // Type or member is obsolete
						sql.Update = string.Format("DEFAULT_PROFILE = '{0}'", AlfaSql.GetSqlString(newName));
						sql.Where = string.Format("DEFAULT_PROFILE = '{0}'", AlfaSql.GetSqlString(oldName));
#pragma warning restore CS0618 // Type or member is obsolete
						ms.ExecuteCommandSql(sql);
						// The session user's cached profile list and default profile are patched
						// too, because both hold the name rather than the reference.
						if (ms.User != null)
						{
							AlfaUserProfileInfo upDefault = ms.User.ExecutableProfiles.Find(oldName);
							if (upDefault != null)
							{
								upDefault.Name = newName;
							}
							if (ms.User.UserSettings.DefaultProfile.Equals(oldName))
							{
								ms.User.UserSettings.DefaultProfile = newName;
							}
						}
					}
				}

				//Save mandates now..
				AlfaSql mandatesql = new AlfaSql("ALFA_MANDATE", "NAME,ID");
				AlfaDataSet mandateds = ms.GetDataSet(mandatesql);
				// The table limit is 31 rows, checked against the database as it was before this
				// save, whether or not a new mandate is pending.
				if (mandateds.Count >= 31)
				{
					throw new AlfaCoreException(Tr.Translate("The maximum number of mandates has been exhausted."));
				}

				for (int i = 0; i < mandates.Count; i++)
				{
					AlfaMandate m = mandates[i];
					// Same skip rule as for profiles: only new or changed mandates are written.
					if (!m.Reference.IsEmpty && !m.Changed)
					{
						continue;
					}

					AlfaInstance instance = null;

					if (m.Reference.IsEmpty)
					{
						// The in-memory Id set by CreateMandate is replaced here by the first free
						// Id in the database, and a name already stored throws.
						m.Id = this.GetNextMandateId(mandateds, m.Name);
#pragma warning disable CS0618 // Type or member is obsolete
						instance = ms.CreateInstance(mandateClass);
						m.Reference = instance.Reference;
						instance.PutValue("ID", m.Id);
						instance.PutValue("NAME", m.Name);
#pragma warning restore CS0618 // Type or member is obsolete
						// Adding the new row to mandateds marks its Id as used, so a second new
						// mandate in the same save gets the next free one.
						mandateds.AddRow(instance);
					}
					else
					{
						AlfaInstRef aInstRef = new AlfaInstRef(m.Reference);
						ms.GetInstanceForUpdate(aInstRef);
						instance = aInstRef.Instance;
#pragma warning disable CS0618 // Type or member is obsolete
						// Existing mandates keep their Id; only NAME, and SECURITY and DESCRIPTION
						// below, are updated.
						instance.PutValue("NAME", m.Name);
#pragma warning restore CS0618 // Type or member is obsolete
					}
#pragma warning disable CS0618 // Type or member is obsolete
					instance.PutValue("SECURITY", m.Security);
					instance.PutValue("DESCRIPTION", m.Description);
#pragma warning restore CS0618 // Type or member is obsolete
				}

				//Remove objects...
				for (int i = 0; i < removedObjects.Count; i++)
				{
					// Each queued reference is deleted together with its dependent data.
					ms.DeleteInstanceCascade(new AlfaInstRef(removedObjects[i]));
				}
				// Cleared only after every delete has succeeded; on failure the queue stays for
				// the next save.
				removedObjects.Clear();


				bOk = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(bOk, false);
			}
		}

		private int GetNextMandateId(AlfaDataSet ds, string aNewName)
		{
			// Slot i holds i+1 when that Id is taken and zero when it is free; Ids are limited to
			// 1..31.
			int[] usedIds = new int[31];
			for (int i = 0; i < usedIds.Length; i++)
			{
				usedIds[i] = 0;
			}
			for (int i = 0; i < ds.Count; i++)
			{
				// A new name that already exists among the stored mandates aborts the whole save.
				if (ds.GetString(i, "NAME") == aNewName)
				{
					throw new AlfaCoreException(String.Format(Tr.Translate("The mandate {0} already exists."), aNewName));
				}
				int id = ds.GetInt(i, "ID");
				// Stored Ids outside 1..31 do not occupy a slot.
				if (id < 1 || id > 31)
				{
					continue;
				}
				int j = id - 1;
				usedIds[j] = id;
			}

			int nextId = 0;
			// Returns the lowest free Id. Example: stored Ids 1, 2 and 4 fill slots 0, 1 and 3,
			// slot 2 is the first zero, so the result is 3.
			for (int i = 0; i < usedIds.Length; i++)
			{
				if (usedIds[i] == 0)
				{
					nextId = i + 1;
					break;
				}
			}
			// With all 31 slots taken, nextId stays 0 and the method throws.
			if (nextId == 0)
			{
				throw new AlfaCoreException(Tr.Translate("Cannot generate an ID for the mandate."));
			}
			return nextId;
		}

		public void RemoveMandate(AlfaMandate aMandate)
		{
			// Only a saved mandate needs a database delete; an unsaved one just leaves the list.
			if (!aMandate.Reference.IsEmpty)
			{
				removedObjects.Add(aMandate.Reference);
			}
			mandates.RemoveObject(aMandate);
		}

		public void RemoveProfile(AlfaUserProfile aProfile)
		{
			// Only a saved profile is queued for deletion; an unsaved one just leaves the list.
			if (!aProfile.Reference.IsEmpty)
			{
				removedObjects.Add(aProfile.Reference);
			}
			profiles.RemoveObject(aProfile);
			// Web products publish a change naming the users that hold the profile; the relation
			// rows still exist at this point, because nothing is deleted until SaveIntoDatabase.
			if (ms.AlfaProduct == AlfaProducts.WebApplication || ms.AlfaProduct == AlfaProducts.ExpandWeb)
			{
				var wsce = ms.ServiceProvider.GetService<IWidespreadChangesCollection>();
				var wsc = new WidespreadChangeUserProfile(ms.WebSessionID, aProfile.Reference, UsersWithProfile(aProfile.Reference));
				wsce.Add(wsc);
			}
		}

		public string GetProfileUniqueName(string aPrefix)
		{
			// Names are keys in a case-sensitive Hashtable, and the first free candidate wins.
			Hashtable names = new Hashtable();
			for (int i = 0; i < profiles.Count; i++)
			{
				names[profiles[i].Name] = profiles[i];
			}
			if (names[aPrefix] == null)
			{
				return aPrefix;
			}
			// Suffixes are tried from _1 upward. Example: with Admin and Admin_1 taken, the prefix
			// Admin yields Admin_2.
			int k = 1;
			while (true)
			{
				string aProfileName = aPrefix + "_" + k.ToString(CultureInfo.InvariantCulture);
				if (names[aProfileName] == null)
				{
					return aProfileName;
				}
				k++;
			}
		}

		public string GetMandateUniqueName(string aPrefix)
		{
			// Same scheme as GetProfileUniqueName over the in-memory mandates only;
			// SaveIntoDatabase still rejects names that are already stored.
			Hashtable names = new Hashtable();
			for (int i = 0; i < mandates.Count; i++)
			{
				names[mandates[i].Name] = mandates[i];
			}
			if (names[aPrefix] == null)
			{
				return aPrefix;
			}
			int k = 1;
			while (true)
			{
				string aMandateName = aPrefix + "_" + k.ToString(CultureInfo.InvariantCulture);
				if (names[aMandateName] == null)
				{
					return aMandateName;
				}
				k++;
			}
		}

		/// <summary>
		/// Creates a new mandate object IN THE MEMORY.
		/// </summary>
		/// <param name="aNewName"></param>
		/// <returns></returns>
		public AlfaMandate CreateMandate(string aNewName)
		{
			// Throws before anything changes when either the in-memory list or the stored table
			// already holds 31 mandates.
			this.CheckMandateCount();

			AlfaMandate mandate = new AlfaMandate();
			mandate.Name = this.GetMandateUniqueName(aNewName);
			mandates.Add(mandate);

			// Find a proper Id...
			for (int i = 1; i < 32; i++)
			{
				// The loop picks the lowest Id from 1 to 31 not used in memory. Example: in-memory
				// Ids 1 and 3 give 2. The Id is provisional, because SaveIntoDatabase assigns a
				// new one from the database to unsaved mandates.
				bool bfind = false;
				for (int j = 0; j < mandates.Count; j++)
				{
					if (mandates[j].Id == i)
					{
						bfind = true;
						break;
					}
				}
				if (!bfind)
				{
					mandate.Id = i;
					break;
				}
			}


			return mandate;
		}

		/// <summary>
		/// Creates a new profile object IN THE MEMORY.
		/// </summary>
		/// <param name="aNewName"></param>
		/// <returns></returns>
		public AlfaUserProfile CreateProfile(string aNewName)
		{
			// Nothing is written until SaveIntoDatabase; the name gets a numeric suffix if it is
			// already in use in memory.
			AlfaUserProfile p = new AlfaUserProfile();
			p.Name = this.GetProfileUniqueName(aNewName);
			profiles.Add(p);
			return p;
		}

		public void CheckMandateCount()
		{
			// Both limits are 31: the in-memory list and the stored table are checked separately,
			// as either may hold mandates the other lacks.
			if (mandates.Count >= 31)
			{
				throw new AlfaCoreException(Tr.Translate("The maximum number of mandates has been exhausted."));
			}
			AlfaSql sql = new AlfaSql("ALFA_MANDATE", "NAME,ID");
			AlfaDataSet ds = ms.GetDataSet(sql);
			if (ds.Count >= 31)
			{
				throw new AlfaCoreException(Tr.Translate("The maximum number of mandates has been exhausted."));
			}
		}

		public void Init()
		{
			// The authorization definition is reloaded from XML, then the expand profile is
			// created if it is missing; ReadFromDatabase calls this before loading profiles.
			this.anAuthDef = new AlfaMSAliasWinAthorization();
			this.anAuthDef.ReadXml();

			this.CreateExpandProfile();
		}

		protected void CreateExpandProfile()
		{
			if (ms.FindClassByName("ALFA_USERPROFILE") == null)
			{
				return;
			}
			AlfaSql sql = new AlfaSql("ALFA_USERPROFILE", "NAME", "NAME");
			// An existing profile with the fixed expand name stops here, so the profile is created
			// at most once per database.
			sql.Where = "NAME like 'Briritor Expand'";
			AlfaDataSet ds = ms.GetDataSet(sql);
			if (ds != null && ds.Count > 0)
			{
				return;
			}

			AlfaClass asource = ms.FindClassByName("ALFA_USERPROFILE");
			if (asource == null)
			{
				return;
			}
			// Databases whose profile class lacks IS_EXPAND never get this profile.
			if (!asource.GlobalProperties.Contains("IS_EXPAND"))
			{
				return;
			}

			AlfaInstance instance = null;
			// The instance is created and committed in its own transaction, so it has a stored
			// reference before SaveProfile below writes the menu into it.
			ms.StartInMemoryTransaction(true);
			bool bOk = false;
			try
			{
#pragma warning disable CS0618 // Type or member is obsolete
				instance = ms.CreateInstance(asource);
				instance.PutValue("NAME", "Briritor Expand");
				instance.PutValue("TYPE", UserProfileType.ReadWrite);
				instance.PutValue("IS_EXPAND", true);
#pragma warning restore CS0618 // Type or member is obsolete
				bOk = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(bOk, false);
			}

			// Builds the in-memory profile for the new instance: read-write, the Administration
			// view scheme, and a menu with a Home entry and a separator.
			AlfaUserProfile aProfile = new AlfaUserProfile();
			aProfile.Reference = instance.Reference;
			aProfile.Name = "Briritor Expand";
			aProfile.IsExpand = true;
			aProfile.Type = UserProfileType.ReadWrite;
			aProfile.ViewScheme = "Administration";
			aProfile.Menu.Items
				.Add(new ProfileMenuItem()
				{
					Caption = "Home",
					Icon = "Home Black Outline",
					Target = "Home_Empty_ContentArea_Standard",
					TargetType = AlfaViewType.ContentArea
				});
			aProfile.Menu.Items
				.Add(new ProfileMenuItem()
				{
					Type=ProfileMenuItem.Types.Separator
				});
			// SaveProfile opens a second transaction and overwrites the instance with the full
			// profile definition.
			ms.UserManager.SaveProfile(aProfile);
		}

		public void RescanProfilesUserActivityType()
		{
			if (ms.FindClassByName("ALFA_USERPROFILE") == null)
			{
				return;
			}
			// Only NAME is selected; each profile is then read in full by its reference.
			AlfaSql sql = new AlfaSql("ALFA_USERPROFILE", "NAME");
			AlfaDataSet ds = ms.GetDataSet(sql);
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaUserProfile p = this.ReadProfile(ds[i].Reference);
				RescanProfileUserActivityType(p);
			}
		}

		public bool RescanProfileUserActivityType(AlfaUserProfile aProfile)
		{
			// The profile is saved only when the computed maximum usage type differs from the
			// stored one; the return value tells whether it was saved.
			QuanoLix.FunctionUsageType t = ms.UserActivityTracking.GetMaxType(aProfile);
			if (aProfile.UserActivityType != t)
			{
				aProfile.UserActivityType = t;
				this.SaveProfile(aProfile);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Restituisce la delle mail degli utenti con flag di SuperUser impostato a true, separati da ;
		/// </summary>
		/// <returns></returns>
		public string GetSuperUserEmails()
		{
			string emails = "";
			try
			{
				// Selects, with direct SQL, the EMAIL of every person with SUPERUSER = 1 and a
				// non-null address.
				AlfaDataSet ds = ms.GetDataSetSql("SELECT EMAIL FROM PERSON WHERE EMAIL IS NOT NULL AND SUPERUSER = 1");
				for (int i = 0; i < ds.Count; i++)
				{
					// The separator goes before every address but the first. Example: rows A and B
					// give A;B.
					if (!string.IsNullOrEmpty(emails))
						emails += ";";
					emails += ds.GetString(i, "EMAIL");
				}
			}
			catch (Exception)
			{

			}
			// Any query error is swallowed, so an empty string can mean either no super users or a
			// failed query.
			return emails;
		}


		public static AlfaLoginInfo GetWindowsUserInformation()
		{
			AlfaLoginInfo anInfo = new AlfaLoginInfo();

			// Fills a new login info through the overload below.
			GetWindowsUserInformation(anInfo);

			return anInfo;
		}


		/// <summary>
		/// Legge il nome dell'utente Windows corrente
		/// </summary>
		/// <param name="anInfo">the structure that has to be filled with the user name</param>
		public static void GetWindowsUserInformation(AlfaLoginInfo anInfo)
		{

			WindowsIdentity aLocalWindowsUser = WindowsIdentity.GetCurrent();
			anInfo.Username = aLocalWindowsUser.Name;

			// Only an empty identity name falls back to the environment variables read by Machine.
			if (anInfo.Username == "")
			{
				String domainName = Machine.Domain();
				String userName = Machine.User();

				if (domainName != "")
				{
					anInfo.Username = domainName + "\\" + userName;
				}
				else
				{
					anInfo.Username = userName;
				}
			}

			// The result is always flagged as single sign-on, which makes CheckUser skip the
			// password check.
			anInfo.IsSSOUser = true;
		}

		/// <summary>
		/// Controlla se nel model source è gia presente un altro utente con lo stesso nome
		/// </summary>
		/// <param name="anUserRef">Il riferimento dell'utente per il quale deve essere effettuato il controllo, se corrispondente al risultato
		/// della sql viene considerato valido</param>
		/// <param name="aUserName">Lo username dell'utente per il quale deve essere effettuato il controllo</param>
		public void CheckUserName(AlfaReference anUserRef, String aUserName)
		{
			// An empty name is rejected up front.
			if (aUserName == "")
			{
				throw new AlfaCoreException(Tr.Translate("You must define a user name."));
			}

			AlfaSql sql = new AlfaSql(AlfaUser.AlfaClass, "");
#pragma warning disable CS0618 // Type or member is obsolete
			sql.Where = "USER_NAME = '" + AlfaSql.GetSqlString(aUserName) + "'";
#pragma warning restore CS0618 // Type or member is obsolete

			AlfaDataSet ds = ms.GetDataSet(sql);
			// No row with this name means the name is free.
			if (ds.Count == 0)
			{
				return;
			}
			// One row is accepted only when it is the user being checked, so saving a user under
			// its own name passes; two or more rows always fail.
			if (ds.Count > 1 || !anUserRef.Equals(ds[0].Reference))
			{
				throw new AlfaCoreException(Tr.Translate("User with name '") + aUserName + "' " + Tr.Translate("already exists."));
			}
		}

		/// <summary>
		/// Controlla se nel model source è gia presente un altro utente con lo stesso nome
		/// </summary>
		/// <param name="anUserRef">Il riferimento dell'utente per il quale deve essere effettuato il controllo, se corrispondente al risultato
		/// della sql viene considerato valido</param>
		/// <param name="aUserName">Lo username dell'utente per il quale deve essere effettuato il controllo</param>
		public void CheckSystemUserName(AlfaReference anUserRef, String aUserName)
		{
			if (aUserName == "")
			{
				throw new AlfaCoreException(Tr.Translate("You must define a user name."));
			}

			// Same rule as CheckUserName, applied to the system user class.
			AlfaSql sql = new AlfaSql(AlfaSystemUser.CLASS_NAME, "");
#pragma warning disable CS0618 // Type or member is obsolete
			sql.Where = "USER_NAME = '" + AlfaSql.GetSqlString(aUserName) + "'";
#pragma warning restore CS0618 // Type or member is obsolete

			AlfaDataSet ds = ms.GetDataSet(sql);
			if (ds.Count == 0)
			{
				return;
			}
			if (ds.Count > 1 || !anUserRef.Equals(ds[0].Reference))
			{
				throw new AlfaCoreException(Tr.Translate("User with name '") + aUserName + "' " + Tr.Translate("already exists."));
			}

		}

		/// <summary>
		/// Controlla se esiste più di un profilo con lo stesso nome
		/// </summary>
		/// <param name="aProfileRef">riferimento al profilo oggetto dell'operazione</param>
		/// <param name="aProfileName">nome del profilo oggetto dell'operazione</param>
		public void CheckProfileName(AlfaReference aProfileRef, String aProfileName)
		{
			if (aProfileName == "")
			{
				throw new AlfaCoreException(Tr.Translate("A name must be defined for the user profile. Please enter a name for the user profile."));
			}
			// Same uniqueness rule against stored profiles: one match is allowed only if it is
			// aProfileRef itself.
			AlfaSql sql = new AlfaSql("ALFA_USERPROFILE", "");
#pragma warning disable CS0618 // Type or member is obsolete
			sql.Where = "NAME = '" + AlfaSql.GetSqlString(aProfileName) + "'";
#pragma warning restore CS0618 // Type or member is obsolete

			AlfaDataSet ds = ms.GetDataSet(sql);
			if (ds.Count == 0)
			{
				return;
			}

			if (ds.Count > 1 || !aProfileRef.Equals(ds[0].Reference))
			{
				throw new AlfaCoreException(Tr.Translate("User profile with name '") + aProfileName + "' " + Tr.Translate("already exists."));
			}
		}

		/// <summary>
		/// Crea le istanze associate e valorizza il campo LOGINDETAIL in person
		/// </summary>
		/// <param name="userRef">Riferimento al Person target</param>
		public (AlfaReference userLoginDetailRef, AlfaReference userAdditionalInfoRef) CreateAssociatedInstances(AlfaReference userRef)
		{
			// Both helpers reuse existing rows, so calling this for a user that already has them
			// returns the existing references without creating new ones.
			var userLoginDetailRef = CreateUserLoginDetailInstance(userRef);
			var userAdditionalInfoRef = CreateUserAdditionalInfo(userRef);

			return (userLoginDetailRef, userAdditionalInfoRef);
		}

		private AlfaReference CreateUserLoginDetailInstance(AlfaReference userRef)
		{
			// A user that already has a login detail keeps it unchanged.
			AlfaReference uldRef = ms.Context.GetRefValue(userRef, "LOGINDETAIL");
			if (uldRef.IsEmpty)
			{
				//occorre creare istanza in ALFA_USERLOGIN_DETAIL e impostarla in LOGINDETAIL di Person
				AlfaInstance aInstance = ms.Context.CreateInstance(CLASS_USERLOGIN_DETAIL);
				if (aInstance == null)
				{
					throw new AlfaModelSourceException(AlfaExceptions.CLASS_NOT_FOUND_EXCEPTION, CLASS_USERLOGIN_DETAIL);
				}
				uldRef = aInstance.Reference;
				//collego il nuovo ALFA_USERLOGIN_DETAIL al Person
				ms.PutValue(uldRef, "USER", userRef);
				// The link is written both ways: the detail's USER points at the person and the
				// person's LOGINDETAIL at the detail.
				ms.PutValue(userRef, "LOGINDETAIL", uldRef);

				//any new ALFA_USERLOGIN_DETAIL instance should have at least a valid password
				string initPassword = GenerateInitPasswordAndCheckEnforceCriteria(ms, userRef, out string encPwd, out string salt);

				// A generated password is hashed with a fresh salt and only the hash and salt are
				// stored; PASSWORD takes the hash and PASSWORD_ID the salt, the pairing
				// CheckPassword reads.
				aInstance.PutValue("PASSWORD", encPwd);
				aInstance.PutValue("PASSWORD_ID", salt);
			}

			return uldRef;
		}

		private AlfaReference CreateUserAdditionalInfo(AlfaReference userRef)
		{
			// check if User additional info instance already exists
			var checkSqlobj = new AlfaSql("ALFA_USER_ADDITIONAL_PROPS", string.Empty)
			{
				Where = $"USER_REF = {userRef.ToSqlString()}"
			};

			// At most one props row per user is created: an existing one is returned as it is.
			var existingProps = ms.GetDataSet(checkSqlobj);

			if(!AlfaDataSet.IsNullOrEmpty(existingProps))
			{
				return existingProps[0].Reference;
			}

			AlfaInstance aInstance = ms.Context.CreateInstance("ALFA_USER_ADDITIONAL_PROPS");

			// USER_REF is set as a relation; it is the column StoreUserLastCheckedEventsTime and
			// GetUserAdditionalProps filter on.
			ms.AddRelation(aInstance.Reference, "USER_REF", userRef);
			return aInstance.Reference;
		}

		public AlfaInstance GetUserLoginDetailInstanceForUpdate(AlfaUser aUser)
		{
			// The cached LoginDetailReference avoids reading Person; without it the lookup goes
			// through the person's LOGINDETAIL.
			if (!aUser.LoginDetailReference.IsEmpty)
			{
				return ms.GetInstanceForUpdate(aUser.LoginDetailReference);
			}
			return GetUserLoginDetailInstanceForUpdate(aUser.Reference);
		}
		public AlfaInstance GetUserLoginDetailInstanceForUpdate(AlfaReference userRef)
		{
			AlfaInstance aInstance = null;
			// Schemas without the login detail class keep password fields on Person itself, so the
			// Person instance is edited instead.
			if (ms.FindClassByName(CLASS_USERLOGIN_DETAIL) == null)
			{
				aInstance = ms.GetInstanceForUpdate(userRef);
			}
			else
			{
				AlfaReference uldRef = ms.Context.GetRefValue(userRef, "LOGINDETAIL");
				if (!uldRef.IsEmpty)
				{
					aInstance = ms.GetInstanceForUpdate(uldRef);
				}
			}
			// An empty LOGINDETAIL leaves no instance, which is an error for every caller.
			if (aInstance == null)
			{
				throw new AlfaSystemException(AlfaExceptions.INVALID_OBJECT_REFERENCE);
			}
			return aInstance;
		}

		/// <summary>
		/// Save user info on instance in session
		/// </summary>
		/// <param name="user">oggetto utente, read from db, modified and to unread</param>
		/// <param name="bNew"> nuovo utente</param>
		/// <param name="bUpdateLastLogin">save last login data time</param>
		public void UpdateUserLoginDetail(AlfaUser user, bool bNew = false, bool bUpdateLastLogin = true)
		{
			// The system administrator has no stored login detail, so nothing is written for it.
			if (user.IsSysAdmin) return;

			// A transaction is opened only when none is active; inside a caller's transaction the
			// caller decides whether to commit or roll back.
			bool bNeedCommit = (ms.GetActiveTransaction() == null);
			if (bNeedCommit)
			{
				ms.StartInMemoryTransaction(true);
			}
			QuanoLix.LogHelper.WriteInfo(QuanoLix.LogSubjects.Settings, "UpdateUserLoginDetail - started.", nameof(UpdateUserLoginDetail));
			bool bOk = false;
			try
			{
				AlfaInstance aInstance = GetUserLoginDetailInstanceForUpdate(user);

				ms.Context.PutValue(aInstance, "PWDLASTUPDATE", user.PasswordLastUpdate);
				ms.Context.PutValue(aInstance, "PWDEXPIREDATE", user.PasswordExpireDate);
				ms.Context.PutValue(aInstance, "PASSWORDTIME", user.PasswordTime);
				// LASTLOGIN is written only when bUpdateLastLogin is true; the other fields are
				// always written.
				if (bUpdateLastLogin)
				{
					ms.Context.PutValue(aInstance, "LASTLOGIN", user.CurrentLogin);
				}
				ms.Context.PutValue(aInstance, "LAST_LOGIN_IP", user.LoginIp);
				ms.Context.PutValue(aInstance, "CHANGEPASSWORD", user.ChangePassword);
				ms.Context.PutValue(aInstance, "FAILED_LOGIN_COUNT", user.FailedLoginCount);
				ms.Context.PutValue(aInstance, "PWD_REGENERATION_COUNT", user.PwdRegenerationCount);
				ms.Context.PutValue(aInstance, "PAT", user.PersonalAccessToken);
				// Save the user's Teams token to the database
				ms.Context.PutValue(aInstance, "TEAMS_REFRESH_TOKEN", user.teamsInfo.TeamsRefreshToken);
				// The token date is cleared when it is unset or when there is no refresh token, so
				// a stored date always comes with a token.
				if (user.teamsInfo.TeamsTokenDate == default || user.teamsInfo.TeamsTokenDate == DateTime.MinValue || string.IsNullOrEmpty(user.teamsInfo.TeamsRefreshToken))
				{
					ms.Context.ClearValue(aInstance, "TEAMS_TOKEN_DATE");
				}
				else
				{
					ms.Context.PutValue(aInstance, "TEAMS_TOKEN_DATE", user.teamsInfo.TeamsTokenDate);
				}
				ms.Context.PutValue(aInstance, "TEAMS_TOKEN_SCOPES", user.teamsInfo.TeamsTokenScopes); 
				// Save the user's login session id to the database
				ms.Context.PutValue(aInstance, "LOGIN_SESSIONID", user.LoginSessionID);
				ms.Context.PutValue(aInstance, "LOGIN_SOURCE", ms.AlfaProduct.ToString());
				// The license policy is blanked here; UpdateUserLoginDetail_LassAccess writes the
				// actual policy.
				ms.Context.PutValue(aInstance, "ALFA_LICENSE_POLICY", AlfaReference.Empty);
				ms.Context.PutValue(aInstance, "REPO_USERNAME", user.RepositoryUserName);

				// save encrypted repo account password
				var newSalt = AlfaGuid.New();
				// Every save encrypts the repository password with a new random salt, and the salt
				// itself is stored encrypted in REPO_PASSWORD_ID, so both columns must be read and
				// written together.
				var encPassword = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.EncryptDataToString(user.RepositoryPassword, newSalt);
				ms.Context.PutValue(aInstance, "REPO_PASSWORD", encPassword);
				var encSalt = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.EncryptDataToString(newSalt);
				ms.Context.PutValue(aInstance, "REPO_PASSWORD_ID", encSalt);

				bOk = true;
			}
			finally
			{
				if (bNeedCommit)
				{
					ms.EndInMemoryTransaction(bOk, false);
				}
				// The completion log entry is written even when the update fails.
				QuanoLix.LogHelper.WriteInfo(QuanoLix.LogSubjects.Settings, "UpdateUserLoginDetail - completed.", nameof(UpdateUserLoginDetail));
			}
		}

		public void UpdateUserLoginDetail_DisableExpandCultureWarning(AlfaUser user)
		{
			try
			{
				// Applies only in expand mode; the flag is stored and mirrored on the user object,
				// and any error is only logged.
				if (ms.ExpandManager == null || !ms.ExpandManager.IsExpand)
				{
					return;
				}
				if (user.IsSysAdmin)
					return;
				bool bNeedCommit = (ms.GetActiveTransaction() == null);
				if (bNeedCommit)
				{
					ms.StartInMemoryTransaction(true);
				}
				bool bOk = false;
				try
				{
					AlfaInstance aInstance = GetUserLoginDetailInstanceForUpdate(user);
					ms.Context.PutValue(aInstance, "DISABLEEXPANDCULTUREWARNING", true);
					user.DisableExpandCultureWarning = true;
					bOk = true;
				}
				finally
				{
					if (bNeedCommit)
					{
						ms.EndInMemoryTransaction(bOk, false);
					}
				}
			}
			catch (Exception error)
			{
				QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, $"UpdateUserLoginDetail_DisableExpandCultureWarning error {error.Message}");
			}
		}
		/// <summary>
		/// Save info about last access on instance in session
		/// </summary>
		/// <param name="user">current user object</param>
		public void UpdateUserLoginDetail_LassAccess(AlfaUser user)
		{
			try
			{
				if (user.IsSysAdmin) return;

				bool bNeedCommit = (ms.GetActiveTransaction() == null);
				if (bNeedCommit)
				{
					ms.StartInMemoryTransaction(true);
				}
				QuanoLix.LogHelper.WriteInfo(QuanoLix.LogSubjects.Settings, "UpdateProfileToLoginSession - started.", nameof(UpdateUserLoginDetail_LassAccess));

				bool bOk = false;
				try
				{
					AlfaInstance aInstance = GetUserLoginDetailInstanceForUpdate(user);
					// In expand mode the culture goes to a separate column, so expand and normal
					// sessions each keep their own last culture.
					if (ms.ExpandManager != null && ms.ExpandManager.IsExpand)
					{
						ms.Context.PutValue(aInstance, "LASTEXPANDUSERCULTURE", ms.MMCulture);
					}
					else
					{
						ms.Context.PutValue(aInstance, "LASTUSERCULTURE", ms.MMCulture);
					}
					// A current profile is assumed; a missing one raises an error that the outer
					// catch only logs.
					ms.Context.PutValue(aInstance, "LASTUSERPROFILE", user.CurrentProfile.Reference);
					// A user without a license validation state stores an empty policy reference.
					var policy = user.LicenseValidationState != null ? user.LicenseValidationState.PolicyReference : AlfaReference.Empty;
					ms.Context.PutValue(aInstance, "ALFA_LICENSE_POLICY", policy);
					ms.Context.PutValue(aInstance, "LOGIN_MESSAGE", user?.LicenseValidationState?.Message);
					ms.Context.PutValue(aInstance, "LOGIN_SOURCE", ms.AlfaProduct.ToString());
					// The user object is updated to match what was written.
					if (ms.ExpandManager != null && ms.ExpandManager.IsExpand)
					{
						user.LastExpandLoginCulture = ms.MMCulture;
					}
					else
					{
						user.LastLoginCulture = ms.MMCulture;
					}
					user.LastLoginProfile = user.CurrentProfile.Reference;
					bOk = true;
				}
				finally
				{
					if (bNeedCommit)
					{
						ms.EndInMemoryTransaction(bOk, false);
					}
					QuanoLix.LogHelper.WriteInfo(QuanoLix.LogSubjects.Settings, "UpdateProfileToLoginSession - completed.", nameof(UpdateUserLoginDetail_LassAccess));
				}
			}
			catch (Exception error)
			{
				QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, $"UpdateUserLoginDetail_LassAccess error {error.Message}");
			}
		}

		public AlfaUserAdditionalProps GetUserAdditionalProps(AlfaUser user)
		{
			// Every early exit returns a fresh empty props object, never null.
			AlfaUserAdditionalProps emptyResult() => new AlfaUserAdditionalProps();

			if (user.IsSysAdmin) return emptyResult();

			AlfaClass aClass = ms.FindClassByName("ALFA_USER_ADDITIONAL_PROPS");
			if (aClass == null)
				return emptyResult();

			// Schemas without BOOKMARKS_ORDER are treated as having no props.
			if (!aClass.HasProperty("BOOKMARKS_ORDER"))
				return emptyResult();

			AlfaSql sql = new AlfaSql("ALFA_USER_ADDITIONAL_PROPS", _userAdditionalShowProps);
			// A null user reference is queried as the empty reference.
			sql.Where = $"USER_REF = {user.Reference?.ToSqlString() ?? AlfaReference.Empty.ToSqlString()}";
			AlfaDataSet ds = ms.GetDataSet(sql);

			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				// if there's no record, it will be inserted when we store the user
				return emptyResult();
			}

			// there will be at most 1 record
			AlfaDateTimeValue lastCheckedEventsMoment = ds.GetValue(0, "LASTCHECKEVENTSDATE") as AlfaDateTimeValue;

			// An undefined LASTCHECKEVENTSDATE becomes null rather than a default date.
			var props = new AlfaUserAdditionalProps
			{
				Reference = ds[0].Reference,
				LastCheckedEventsMoment = lastCheckedEventsMoment != null && lastCheckedEventsMoment.Defined() ? lastCheckedEventsMoment.Datum : (DateTime?)null,
				BookmarksOrder = ds.GetString(0, "BOOKMARKS_ORDER", false) //we tolerate null db values
			};

			return props;
		}

		/// <summary>
		/// sets the user's last checked record time 
		/// </summary>
		public void StoreUserLastCheckedEventsTime(AlfaUser user, DateTime moment)
		{
			AlfaReference userRef = user?.Reference;

			// Without a user reference or the props class there is nothing to store.
			if (AlfaReference.IsNullOrEmpty(userRef) || ms.FindClassByName("ALFA_USER_ADDITIONAL_PROPS") == null)
				return;

			// Updated through SQL directly, outside any transaction opened here; a user without a
			// props row is left as it is, since the update matches no row.
			AlfaUpdateSql sql = new AlfaUpdateSql("ALFA_USER_ADDITIONAL_PROPS")
			{
				Update = $"LASTCHECKEVENTSDATE = {AlfaSql.GetDateTimeSql(moment, ms.DatabaseDriver)}",
				Where = $"USER_REF IN ({userRef.ToSqlString()})"
			};

			ms.ExecuteCommandSqlDirect(sql);
		}

		/// <summary>
		/// Takes user's custom bookmarks sorting string (JS) and saves it to db
		/// </summary>
		public void SaveUserBookmarksOrder(AlfaUser user, IEnumerable<AlfaReference> bookmarksSequence)
		{
			// The order is stored as the reference strings joined by commas. Example: three
			// bookmarks give one string with two commas.
			string bookmarksOrderString = string.Join(",", bookmarksSequence.Select(alfaRef => alfaRef.ToString()));

			AlfaUserAdditionalProps props = user.AdditionalProps;

			// No props row, or an unchanged order, means no write.
			if (AlfaReference.IsNullOrEmpty(props.Reference) || props.BookmarksOrder == bookmarksOrderString)
				return;

			// The cached props on the user are updated first, so the next call with the same
			// sequence finds the same string and skips the write.
			props.BookmarksOrder = bookmarksOrderString;

			AlfaObjectUpdateSql sql = new AlfaObjectUpdateSql("ALFA_USER_ADDITIONAL_PROPS", props.Reference)
			{
				Update = $"BOOKMARKS_ORDER = '{bookmarksOrderString}'",
				StrongCheck = false //we do not care if the event has been edited during our work.
			};

			ms.ExecuteCommandSqlDirect(sql);
		}

		/// <summary>
		/// update login info after first login 
		/// </summary>
		/// <param name="user">identifier di user</param>
		/// <param name="alfaProduct">identificativo del form che ha effettuato il login</param>
		public void UpdateUserLoginDetail_LoginSource(AlfaReference user, AlfaProducts alfaProduct)
		{
			// Runs a raw UPDATE on the login detail table keyed by A_USER, outside the instance
			// edits and transactions of the model source.
			string query = $"UPDATE {CLASS_USERLOGIN_DETAIL} SET LOGIN_SOURCE = '{alfaProduct.ToString()}' WHERE A_USER = {user.ToSqlString()}";
			ms.DB.ExecuteSql(query);
		}

		public void UpdateUserTermsConfirmationTime(AlfaUser user)
		{
			if (user.IsSysAdmin) return;

			bool bNeedCommit = (ms.GetActiveTransaction() == null);
			if (bNeedCommit)
			{
				ms.StartInMemoryTransaction(true);
			}
			QuanoLix.LogHelper.WriteInfo(QuanoLix.LogSubjects.Settings, "UpdateUserTermsConfirmationTime - started.", nameof(UpdateUserTermsConfirmationTime));
			bool bOk = false;
			try
			{
				AlfaInstance aInstance = GetUserLoginDetailInstanceForUpdate(user);
				// Stores the local server time of the confirmation.
				ms.Context.PutValue(aInstance, "USAGETERMSCONFIRMATIONTIME", DateTime.Now);
				bOk = true;
			}
			finally
			{
				if (bNeedCommit)
				{
					ms.EndInMemoryTransaction(bOk, false);
				}
				QuanoLix.LogHelper.WriteInfo(QuanoLix.LogSubjects.Settings, "UpdateUserTermsConfirmationTime - completed.", nameof(UpdateUserTermsConfirmationTime));
			}
		}
		/// <summary>
		/// Check the user's password against the list of recently used passwords (from ALFA_USERLOGIN_PWD)
		/// and store the active/new password on ALFA_USERLOGIN_PWD
		/// </summary>
		/// <param name="user">Target user</param>
		/// <param name="newPlainPwd">Password to be compared with</param>
		/// <exception cref="AlfaException">thrown if the password matches one of the recently used passwords</exception>
		public void CheckAndSaveUserRecentPasswords(AlfaUser user, string newPlainPwd)
		{
			// With criteria off, no history is checked or kept.
			if (!ms.Alias.ServerOptions.EnforcePasswordCriteria)
				return;


			// Number of last N-number of stored passwords that are to be checked against 
			int n = ms.Alias.ServerOptions.RecentPasswordsNumber;

			string encPwd, salt;

			// to read recently stored password values from the ALFA_USERLOGIN_PWD
			bool bNeedCommit = (ms.GetActiveTransaction() == null);
			if (bNeedCommit)
			{
				ms.StartInMemoryTransaction(true);
			}
			bool bOk = false;
			try
			{
				// History rows of the user, newest first by PWDLASTUPDATE.
				AlfaSql sql = new AlfaSql(CLASS_USERRECENTPASSWORD, "PASSWORD,PASSWORD_ID", "PWDLASTUPDATE");
				sql.Where = $"USER = {user.Reference.ToSqlString()}";
				sql.SortOrder = SqlSortOrder.Descending;//order by PWDLASTUPDATE descending
				AlfaDataSet ds = ms.GetDataSet(sql);
				//board as many records as instructed, so we will not go above that limit
				for (int i = 0; i < ds.Count; i++)
				{
					// check only the last N stored password
					if (i <= n)
					{
						// Rows at indexes 0 to n are compared with the new password. Example: with
						// n = 3 and four stored rows, all four are compared.
						string salt2compare = ds.GetString(i, "PASSWORD_ID");
						string pwd2compare = ds.GetString(i, "PASSWORD");
						//if plaintext password match with an hashed/salted stored one then reject as duplicated
						if (AlfaPasswordCryptoUtils.Equals(newPlainPwd, salt2compare, pwd2compare))
						{
							//do not save to ALFA_USERLOGIN_PWD
							throw new AlfaException(string.Format(Tr.Translate("Do not enter a password that has already been used as one of the following number of previous passwords: {0}"), n));
						}
					}
					//loose passwords from db, if the history passwords are longer than n
					if ((i + 1) >= n)
					{
						// delete instance
						ms.DeleteInstance(ds[i].Reference);
					}
				}
				//not duplicated, so save the password, without updating USERLOGINDETAIL.PASSWORD
				//encrypt and store at ALFA_USERLOGIN_PWD with current Date
				// this will enable generation of random salt
				encPwd = ""; //random generation done within method!!
				// EncryptNewPassword returns the hash and outputs a new salt; the salt goes to
				// PASSWORD_ID and the hash to PASSWORD.
				string encPwdRes = AlfaPasswordCryptoUtils.EncryptNewPassword(newPlainPwd, out encPwd);
				AlfaInstance instPwd = ms.Context.CreateInstance(CLASS_USERRECENTPASSWORD);
				ms.Context.PutValue(instPwd, "USER", user.Reference);
				// The row is stamped with user.PasswordLastUpdate, the value the history is
				// ordered by.
				ms.Context.PutValue(instPwd, "PWDLASTUPDATE", user.PasswordLastUpdate);
				ms.Context.PutValue(instPwd, "PASSWORD_ID", encPwd);
				ms.Context.PutValue(instPwd, "PASSWORD", encPwdRes);

				bOk = true;
			}
			finally
			{
				if (bNeedCommit)
				{
					ms.EndInMemoryTransaction(bOk, false);
				}
			}
		}

		public void RegisterUserSession(AlfaUser user)
		{
			// The session ID is the model source's Guid; LoginUser calls this only when no
			// password change is pending.
			user.LoginSessionID = ms.Guid;
		}

		public void UnregisterUserSession(string sessionID)
		{
		}

		/// <summary>
		/// Imposta l'utente indicato come utente in grado di eseguire eventi di tipo selfreflective
		/// Rimuovendo l'impostazione da eventuali altri utenti
		/// </summary>
		/// <param name="userRef"></param>
		/// <returns></returns>
		public bool SetAsSelfReflectiveUser(AlfaReference userRef)
		{
			bool bResult = false;
			// The current holder is found first, so its flag can be cleared in the same
			// transaction.
			AlfaUser previousSelfReflectiveUser = ReadUserForSelfReflectiveEvents();
			ReadUser(userRef);
			bool bNeedCommit = (ms.GetActiveTransaction() == null);
			if (bNeedCommit)
			{
				ms.StartInMemoryTransaction(true);
			}
			Exception exError = null;
			try
			{
				// Sets the flag on the target through the model, then clears it on the previous
				// holder.
				ms.GetInstanceForUpdate(userRef).PutValue("EXEC_SELFREFLECTIVE_EVENTS", true);
				if (previousSelfReflectiveUser != null)
				{
					ms.GetInstanceForUpdate(previousSelfReflectiveUser.Reference).PutValue("EXEC_SELFREFLECTIVE_EVENTS", false);
				}
				// A direct SQL pass clears the flag on every other person row, so after commit
				// only the target holds it, even if several rows had it set.
				string sql = "UPDATE PERSON SET EXEC_SELFREFLECTIVE_EVENTS = 0 WHERE EXEC_SELFREFLECTIVE_EVENTS = 1 AND REFSTR != '" + userRef.ToString() + "'";
				ms.ExecuteNativeSqlDirect(sql);
				bResult = true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (bNeedCommit)
				{
					// Commits only when bResult was reached.
					ms.EndInMemoryTransaction(bResult, false);
				}
			}
			if (exError != null)
			{
				throw exError;
			}
			return bResult;
		}

		public bool IsInternalUser(AlfaReference userRef)
		{
			AlfaUser alfaUser = ReadUser(userRef);
			if (alfaUser == null)
			{
				// An unknown reference counts as neither internal nor external: both methods
				// return false for it.
				return false;
			}
			return alfaUser.IsBriritor;
		}

		public bool IsExternalUser(AlfaReference userRef)
		{
			AlfaUser alfaUser = ReadUser(userRef);
			if (alfaUser == null)
			{
				return false;
			}
			return !alfaUser.IsBriritor;
		}

		public bool SetAsInternalUser(AlfaReference userRef, bool bInternaluser)
		{
			bool bResult = false;
			ReadUser(userRef);
			bool bNeedCommit = (ms.GetActiveTransaction() == null);
			if (bNeedCommit)
			{
				ms.StartInMemoryTransaction(true);
			}
			Exception exError = null;
			try
			{
				AlfaInstance instance = ms.GetInstanceForUpdate(userRef);
				// Writes the internal-user flag; turning it on also clears the external source,
				// sync time and id, so the person no longer carries external sync data.
				instance.PutValue("IS_BRIRITOR", bInternaluser);
				if (bInternaluser)
				{
					instance.ClearValue("EXTERNAL_SOURCE");
					instance.ClearValue("EXTERNAL_SYNCTIME");
					instance.ClearValue("EXTERNAL_ID");
				}
				bResult = true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (bNeedCommit)
				{
					ms.EndInMemoryTransaction(bResult, false);
				}
			}
			if (exError != null)
			{
				throw exError;
			}
			return bResult;
		}

		/// <summary>
		/// Contols if it should notify the user by email that a new access is configured
		/// </summary>
		/// <param name="user"></param>
		/// <returns></returns>
		public bool OnboardingMailForUser(AlfaUser user)
		{
			// Mail is wanted only when the solution option is on, the user has the internal-user
			// flag and the user type allows access.
			if (user == null) return false;

			if (!SolutionOptionsManager.GetOptions(ms.Context).SendUserOnboardingMail)
				return false;

			if (!user.IsBriritor || user.Type == UserType.NoAccess)
				return false;

			return true;
		}

		/// <summary>
		/// Send the onboarding email to a user
		/// </summary>
		/// <param name="user"></param>
		public void SendUserOnboardingMail(AlfaUser user)
		{
			if (!OnboardingMailForUser(user))
				return;

			QuanoLix.LogHelper.WriteDebug(LogSubjects.Email, "SendUserOnboardingMail Started");

			// An internal user without an email cannot receive the mail, so the call throws;
			// inside SaveUser this rolls back a new user when SaveUser owns the transaction.
			if (string.IsNullOrEmpty(user.EMail))
			{
				string errMessage = Tr.Translate("An Briritor-managed user cannot be created without a proper email address.");
				QuanoLix.LogHelper.WriteError(LogSubjects.Email, "SendUserOnboardingMail: " + errMessage);
				throw new AlfaCoreException(errMessage);
			}
			else
			{
				try
				{
					// Reset mode skips the failed-login and regeneration limits and zeroes both
					// counters.
					CreateActivationMail(user.Reference, true);
				}
				catch (Exception mailEx)
				{
					QuanoLix.LogHelper.WriteError(LogSubjects.Email, "SendUserOnboardingMail.CreateActivationMail: " + mailEx.Message);
					throw new AlfaCoreException(String.Format(Tr.Translate("Error generating the user onboarding email: {0}"), mailEx.Message));
				}
			}

		}

		/// <summary>
		/// Used to control max login number for briritor users
		/// </summary>
		/// <param name="aUserRef"></param>
		/// <returns></returns>
		public bool CheckFailedLoginCount(AlfaReference aUserRef)
		{
			// Returns true or throws; an unknown user and a limit of 0 both pass. Example: a limit
			// of 5 with 5 failures throws.
			AlfaUser user = ReadUser(aUserRef);
			if (user == null)
			{
				return true;
			}
			if (ms.Alias.ServerOptions.MaxFailedLogins > 0)
			{
				if (user.FailedLoginCount >= ms.Alias.ServerOptions.MaxFailedLogins)
				{
					throw new AlfaCoreException(Tr.Translate("The password cannot be regenerated. The selected user has reached the limit for failed login attempts."));
				}
			}
			return true;
		}

		public bool CreateActivationMail(AlfaReference userRef, bool bResetFailedLoginCount = false)
		{
			bool bResult = false;
			Exception exError = null;
			// The whole read, check, write and send sequence runs under the lock.
			lock (this._UserObjLock)
			{
				AlfaUser user = this.ReadUser(userRef);
				bool bNeedCommit = (ms.GetActiveTransaction() == null);
				if (bNeedCommit)
				{
					ms.StartInMemoryTransaction(true);
				}

				try
				{
					// Checks run in this order: access type, email, internal-user flag, then the
					// two limits that reset mode skips.
					if (user.Type == UserType.NoAccess)
					{
						throw new AlfaCoreException(Tr.Translate("Password cannot be regenerated for 'NoAccess' users."));
					}
					if (user.EMail == "")
					{
						throw new AlfaCoreException(Tr.Translate("User email address is mandatory to send the activation email."));
					}
					if (!user.IsBriritor)
					{
						throw new AlfaCoreException(Tr.Translate("Activation email function is only valid for Briritor users."));
					}
					if (!bResetFailedLoginCount && ms.Alias.ServerOptions.MaxFailedLogins > 0)
					{
						if (user.FailedLoginCount >= ms.Alias.ServerOptions.MaxFailedLogins)
						{
							throw new AlfaCoreException(Tr.Translate("The password cannot be regenerated. The selected user has reached the limit for failed login attempts."));
						}
					}
					// A MaxPwdRegenerations of -1 disables the limit, while 0 blocks every
					// regeneration. Example: limit 3 with count 3 throws; count 2 passes and
					// becomes 3 below.
					if (!bResetFailedLoginCount && ms.Alias.ServerOptions.MaxPwdRegenerations > -1)
					{
						if (user.PwdRegenerationCount >= ms.Alias.ServerOptions.MaxPwdRegenerations)
						{
							throw new AlfaCoreException(string.Format(Tr.Translate("The password cannot be regenerated more than {0} times."), ms.Alias.ServerOptions.MaxPwdRegenerations));
						}
					}
					//aggiorno la info dati dell'utente se necessario...
					AlfaUser loggedUser = null;
					string sSender = "";
					// The sender is the logged-in user's email; when no such user is found the
					// system mail account is used. The check throws only when every candidate
					// address is empty.
					loggedUser = ReadUser(ms.User.Reference);
					if (loggedUser == null)
					{
						if (ms.Alias.ServerOptions.SystemMailAccount == "" && ms.Alias.ServerOptions.FailoverMailAccount == "")
						{
							throw new AlfaCoreException(Tr.Translate("Sender email not valid"));
						}
						sSender = ms.Alias.ServerOptions.SystemMailAccount;
					}
					else
					{
						if (loggedUser.EMail == "" && ms.Alias.ServerOptions.SystemMailAccount == "" && ms.Alias.ServerOptions.FailoverMailAccount == "")
						{
							throw new AlfaCoreException(Tr.Translate("Sender email not valid"));
						}
						sSender = loggedUser.EMail;
					}
					// A person without a login detail cannot get a new password.
					AlfaReference aPersonLoginDetailRef = ms.Context.GetRefValue(userRef, "LOGINDETAIL");
					if (aPersonLoginDetailRef.IsEmpty)
					{
						throw new AlfaSystemException(AlfaExceptions.INVALID_OBJECT_REFERENCE);
					}
					//aggiorno le info del login detail
					AlfaInstance aPersonLoginDetailInst = ms.GetInstanceForUpdate(aPersonLoginDetailRef);

					// Generate a password that will satisfy the conditions that might be applied.
					string initPassword = GenerateInitPasswordAndCheckEnforceCriteria(this.ms, userRef, out string dummy, out string salt);

					//verify if the new plain password against ALFA_USERLOGIN_PWD history
					CheckAndSaveUserRecentPasswords(user, initPassword);

					//Encrypt of the generated password with the same algorithm as for login (AlfaPasswordCryptoUtils)
					string encPwd = "";
					// The generated password meets the configured criteria and has already been
					// checked against and added to the recent-password history; the hash returned
					// by the generator is not stored, and the password is hashed here again with a
					// new salt.
					string encPwdRes = AlfaPasswordCryptoUtils.EncryptNewPassword(initPassword, out encPwd);
					aPersonLoginDetailInst.PutValue("PASSWORD", encPwdRes);
					aPersonLoginDetailInst.PutValue("PASSWORD_ID", encPwd);
					aPersonLoginDetailInst.PutValue("PWDLASTUPDATE", System.DateTime.Now);

					// Forces a password change at the next login.
					aPersonLoginDetailInst.PutValue("CHANGEPASSWORD", true);

					// Reset mode zeroes both counters on the object and the row; otherwise the
					// regeneration count goes up by one.
					if (bResetFailedLoginCount)
					{
						user.FailedLoginCount = 0;
						aPersonLoginDetailInst.PutValue("FAILED_LOGIN_COUNT", user.FailedLoginCount);
						user.PwdRegenerationCount = 0;
						aPersonLoginDetailInst.PutValue("PWD_REGENERATION_COUNT", user.PwdRegenerationCount);
					}
					else
					{
						aPersonLoginDetailInst.PutValue("PWD_REGENERATION_COUNT", ++user.PwdRegenerationCount);
					}

					// Two mails are built: the first carries the link, the second the new plain
					// password.
					EMailInfoArray sEmails = new EMailInfoArray(2);
					string strWebServer = ms.GetWebServer();
					if (string.IsNullOrEmpty(strWebServer))
					{
						throw new AlfaCoreException(Tr.Translate("The activation link cannot be generated. Web Server URL is not defined in the server alias."));
					}

					string textTemplateName = "";
					SolutionOptions options = SolutionOptionsManager.GetOptions(this.ms.Context);
					textTemplateName = "ActivationEmailURLLink";
					// A template named in the solution options replaces the built-in
					// ActivationEmailURLLink only when that template exists.
					if (!string.IsNullOrEmpty(options.GeneratePassWordMailTemplate_Link) &&
						this.ms.ViewManager.GetTextTemplate(options.GeneratePassWordMailTemplate_Link) != null)
						textTemplateName = options.GeneratePassWordMailTemplate_Link;

					TextTemplateConverter converter = new TextTemplateConverter(this.ms.Context.ModelSource, textTemplateName, user.PreferredLanguage);
					// Link and its HTML-encoded form are filled with the web server address, along
					// with the user name and the Person fields.
					converter["Link"] = strWebServer;
					converter["HtmlEncoded:Link"] = strWebServer;
					converter["UserName"] = user.Name;
					converter.AddObjectPrefix(userRef, "Person");

					EMailInfo email = new EMailInfo();
					email.FromEMail = sSender;
					email.ToEMail = user.EMail;
					email.Subject = converter.Caption;
					email.IsHtml = converter.IsHtml;
					email.Body = converter.Convert();
					sEmails.Add(email);

					textTemplateName = "ActivationEmailNewPassword";
					// Same override rule for the password mail template.
					if (!string.IsNullOrEmpty(options.GeneratePassWordMailTemplate_Pass) &&
						this.ms.ViewManager.GetTextTemplate(options.GeneratePassWordMailTemplate_Pass) != null)
						textTemplateName = options.GeneratePassWordMailTemplate_Pass;

					converter = new TextTemplateConverter(this.ms.Context.ModelSource, textTemplateName, user.PreferredLanguage);
					converter.AddObjectPrefix(userRef, "Person");
					converter["NewPassword"] = initPassword;
					email = new EMailInfo();
					email.FromEMail = sSender;
					email.ToEMail = user.EMail;
					email.Subject = converter.Caption;
					email.IsHtml = converter.IsHtml;
					email.Body = converter.Convert();
					sEmails.Add(email);

					//la creazione è andata a buon fine, posso spedire le email prima del commit...
					//in caso di errore di invio annullo tutto.
					for (int i = 0; i < sEmails.Count; i++)
					{
						// Mails go out before the commit; if the second send fails, the first may
						// already be delivered while the password change is rolled back.
						ms.SendMail("", sEmails[i].FromEMail, sEmails[i].ToEMail, sEmails[i].Subject, sEmails[i].Body, sEmails[i].IsHtml);
					}
					bResult = true;
					QuanoLix.LogHelper.WriteInfo(LogSubjects.Email, "(" + Tr.Translate("User Name:") + user.Name + ") " + Tr.Translate("Password Regenerated."));

					// Other sessions are told that the user's password changed whenever the change
					// collection service is available.
					var wsce = ms.ServiceProvider?.GetService<IWidespreadChangesCollection>();
					if (wsce != null)
					{
						var wsc = new WidespreadChangeUserPassword(ms.WebSessionID, user.Name);
						wsce.Add(wsc);
					}
				}
				catch (Exception ex)
				{
					// Failures are logged with the user name and rethrown; the finally block then
					// rolls back if this method opened the transaction.
					QuanoLix.LogHelper.WriteError(LogSubjects.Email, "(" + Tr.Translate("User Name:") + user.Name + ") " + Tr.Translate("Regenerate Password Error: ") + ex.Message);
					throw ex;
				}
				finally
				{
					if (bNeedCommit)
					{
						this.ms.EndInMemoryTransaction(bResult, false);
					}
				}
			}
			if (exError != null)
			{
				throw exError;
			}
			return bResult;

		}

		/// <summary>
		/// Get a substring of the specified length made of characters randomly taken from a string
		/// </summary>
		/// <param name="chars"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		private static string GetRandomSubstring(string chars, int len)
		{
			// Sorts the characters by fresh random GUID keys, then takes the first len. No
			// position is used twice, so a len above chars.Length returns the whole shuffled
			// string. Example: abc with len 2 returns two of its three characters in random order.
			return new string(chars.ToCharArray().OrderBy(x => Guid.NewGuid()).Take(len).ToArray());
		}
		/// <summary>
		/// check the user's password against the list of recently used passwords (from ALFA_USERLOGIN_PWD)
		/// </summary>
		/// <param name="ms"></param>
		/// <param name="aUserRef"></param>
		/// <param name="newPlainPwd"></param>
		/// <returns></returns>
		private static bool CheckUserRecentPasswords(AlfaModelSource ms, AlfaReference aUserRef, string newPlainPwd)
		{
			// True means the password may be used; with criteria off, or n of 0 or less, the check
			// is skipped.
			bool ok2procced = true;

			if (ms.Alias.ServerOptions.EnforcePasswordCriteria)
			{
				// Number of last N-number of stored passwords that are to be checked against 
				int n = ms.Alias.ServerOptions.RecentPasswordsNumber;
				//Do the check only if the instruction is given
				//by a proper configuration variable
				if (n > 0)
				{
					AlfaSql sql = new AlfaSql(CLASS_USERRECENTPASSWORD, "PASSWORD,PASSWORD_ID", "PWDLASTUPDATE");
					sql.Where = $"USER = {aUserRef.ToSqlString()}";
					sql.SortOrder = SqlSortOrder.Descending;//order by PWDLASTUPDATE descending
					AlfaDataSet ds = ms.GetDataSet(sql);
					//board as many records as instructed, so we will not go above that limit
					for (int i = 0; i < ds.Count; i++)
					{
						// Stops after index n, so at most n+1 stored rows are compared; nothing is
						// written or deleted here.
						if (i > n)
							break;

						string salt2compare = ds.GetString(i, "PASSWORD_ID");
						string pwd2compare = ds.GetString(i, "PASSWORD");

						// if plaintext password matches with an stored HASHED/SALTEDpassword then reject as duplicated
						if (AlfaPasswordCryptoUtils.Equals(newPlainPwd, salt2compare, pwd2compare))
						{
							// The first match ends the search with false.
							ok2procced = false;
							break;
						}
					}
				}
			}
			return ok2procced;
		}

		public static string GenerateInitPasswordAndCheckEnforceCriteria(AlfaModelSource ms, AlfaReference aUserRef, out string encPwd, out string salt)
		{
			String initPassword = "";

			if (ms.Alias.ServerOptions.EnforcePasswordCriteria)
			{
				bool ok2procced = false;
				// Up to five candidates are generated; if all five are found in the history, the
				// last one is still returned.
				int maxTries = 5;
				for (int i = 0; (!ok2procced && i < maxTries); i++)
				{

					initPassword = "";
					// Sums the per-class minimums so the target length below covers them all.
					int minimumCountSpecific = 0;

					int minPasswordLength = ms.Alias.ServerOptions.MinimumPasswordLength;

					int pWDMinSpecialCharacters = ms.Alias.ServerOptions.PWDMinSpecialCharacters;
					if (pWDMinSpecialCharacters > 0)
					{
						minimumCountSpecific += pWDMinSpecialCharacters;
						// Takes pWDMinSpecialCharacters characters from a generated string of that
						// length plus 10.
						string specials = RandomPasswordGenerator.GeneratePassword(pWDMinSpecialCharacters + 10, pWDMinSpecialCharacters + 10);
						initPassword += GetRandomSubstring(specials, pWDMinSpecialCharacters);
					}
					string lowers = "";
					int pWDMinLowerCaseLetters = ms.Alias.ServerOptions.PWDMinLowerCaseLetters;
					if (pWDMinLowerCaseLetters > 0)
					{
						minimumCountSpecific += pWDMinLowerCaseLetters;
						// Generates a long string, keeps only a-z, and pads with 'a' if filtering
						// left too few.
						lowers = RandomPasswordGenerator.GeneratePassword(pWDMinLowerCaseLetters + 100, 0).ToLower();
						lowers = Regex.Replace(lowers, "[^a-z]", m => "");//only lowercase letters
						if (lowers.Length < pWDMinLowerCaseLetters)
							lowers = lowers.PadRight(pWDMinLowerCaseLetters, 'a');
						initPassword += GetRandomSubstring(lowers, pWDMinLowerCaseLetters);
					}
					int pWDMinUpperCaseLetters = ms.Alias.ServerOptions.PWDMinUpperCaseLetters;
					if (pWDMinUpperCaseLetters > 0)
					{
						minimumCountSpecific += pWDMinUpperCaseLetters;
						// Upper-case letters reuse the lower-case pool upper-cased when it is long
						// enough; otherwise a new A-Z pool is built the same way. With no
						// lower-case rule that pool is empty, so a new one is always built.
						if (lowers.Length < pWDMinUpperCaseLetters)
						{	//need more chars, generate random and filter only uppercase letters
							lowers = RandomPasswordGenerator.GeneratePassword(pWDMinUpperCaseLetters + 100, 0).ToUpper();
							lowers = Regex.Replace(lowers, "[^A-Z]", m => "");//only uppercase letters
							if (lowers.Length < pWDMinUpperCaseLetters)
								lowers = lowers.PadRight(pWDMinUpperCaseLetters, 'A');
						}
						else
						{//all set to transform to upper
							lowers = lowers.ToUpper();
						}

						initPassword += GetRandomSubstring(lowers, pWDMinUpperCaseLetters);
					}
					int pWDMinDigits = ms.Alias.ServerOptions.PWDMinDigits;
					if (pWDMinDigits > 0)
					{
						minimumCountSpecific += pWDMinDigits;
						// Digit pool of thirty characters, padded with '0' when more digits are
						// required and shuffled before the pick.
						string nums = "012345678901234567890123456789";
						nums = nums.PadRight(pWDMinDigits, '0');
						nums = new string(nums.ToCharArray().OrderBy(x => Guid.NewGuid()).ToArray());
						initPassword += GetRandomSubstring(nums, pWDMinDigits);
					}
					// The target length is the larger of the minimum length and the per-class
					// total.
					int maxPasswordLength = Math.Max(minPasswordLength, minimumCountSpecific);


					// GetInt32 excludes its upper bound, so the length falls in [max, 2*max).
					// Example: minimum length 8 with rules of 1 special, 2 lower, 2 upper and 2
					// digits gives a total of 7, a max of 8 and a length from 8 to 15; the seven
					// class characters are then topped up with 1 to 8 letters or digits.
					int passwordLength = maxPasswordLength > 0 ? System.Security.Cryptography.RandomNumberGenerator.GetInt32(maxPasswordLength, maxPasswordLength * 2) : maxPasswordLength;
					if (initPassword.Length < passwordLength)
					{
						int moreCharsNeeded = passwordLength - initPassword.Length;
						string more = RandomPasswordGenerator.GeneratePassword(50, 0);
						more = Regex.Replace(more, "[^a-zA-Z0-9]", m => "");
						more = more.PadRight(moreCharsNeeded, 'e');//just to fill space
						more = GetRandomSubstring(more, moreCharsNeeded);
						initPassword += more;
					}
					// A final shuffle keeps the character classes from being grouped in generation
					// order.
					initPassword = new string(initPassword.ToCharArray().OrderBy(x => Guid.NewGuid()).ToArray());
					// Only the history is checked, since the criteria are met by construction.
					ok2procced = CheckUserRecentPasswords(ms, aUserRef, initPassword);
				}

			}
			else
			{
				// Without criteria the password is 8 to 15 letters and digits taken from the start
				// of a filtered generated string.
				int charCount = System.Security.Cryptography.RandomNumberGenerator.GetInt32(8, 16);
				initPassword = RandomPasswordGenerator.GeneratePassword(50, 0);
				initPassword = Regex.Replace(initPassword, "[^a-zA-Z0-9]", m => "");
				initPassword = initPassword.Substring(0, charCount);
			}

			// Both outputs come from one call: encPwd is the hash and salt the new salt.
			encPwd = AlfaPasswordCryptoUtils.EncryptNewPassword(initPassword, out salt);
			return initPassword;
		}

		/// <summary>
		///  Ricarica l'oggetto utente dal db corrente...
		/// </summary>
		/// <param name="aUser"></param>
		/// <returns></returns>
		public AlfaUser RefreshUser(AlfaUser aUser)
		{
			if (aUser == null || AlfaReference.IsNullOrEmpty(aUser.Reference))
			{
				throw new AlfaCoreException(Tr.Translate("Invalid user"));
			}
			// Re-reads the stored instance into the same object, so every holder of aUser sees the
			// new values.
			AlfaInstance aInstance = ms.GetActualInstance(aUser.Reference);
			if (aInstance == null)
			{
				throw new AlfaCoreException(Tr.Translate("Cannot read the user instance from the database."));
			}
			aUser.ReadFromInstance(aInstance, this);
			return aUser;
		}

		public AlfaUser ReadUser(string anUserName)
		{
			if (anUserName == "")
			{
				throw new AlfaCoreException(Tr.Translate("You must define a user name."));
			}

			// Looks up by exact USER_NAME; when several rows match, the first in USER_NAME order
			// is used.
			AlfaSql sql = new AlfaSql(AlfaUser.AlfaClass, "USER_NAME", "USER_NAME");
#pragma warning disable CS0618 // Type or member is obsolete
			sql.Where = "USER_NAME = '" + AlfaSql.GetSqlString(anUserName) + "'";
#pragma warning restore CS0618 // Type or member is obsolete
			AlfaDataSet ds = ms.GetDataSet(sql);
			if (ds.Count == 0)
			{
				// An unknown name returns null, but a found row whose instance cannot be read
				// throws.
				return null;
			}
			AlfaInstance aInstance = ms.GetActualInstance(ds[0].Reference);
			if (aInstance == null)
			{
				throw new AlfaCoreException(Tr.Translate("Cannot read the user instance from the database."));
			}
			AlfaUser aUser = new AlfaUser();
			aUser.ReadFromInstance(aInstance, this);
			return aUser;
		}

		public AlfaUser ReadUserForSelfReflectiveEvents()
		{
			AlfaUser aUser = null;
			try
			{
				// Takes the first person with the flag set; any error is logged and yields null.
				string sqlCommand = $"SELECT REFSTR FROM PERSON WHERE EXEC_SELFREFLECTIVE_EVENTS = 1 ";
				AlfaNativeSql sql = new AlfaNativeSql(sqlCommand);
				AlfaDataSet ds = ms.Context.ModelSource.GetDataSetSql(sql);
				if (ds.Count > 0)
				{
					aUser = ReadUser(ds.GetReference(0, "REFSTR"));
				}
			}
			catch (Exception ex)
			{
				QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
			}
			return aUser;
		}

		public AlfaUser ReadUser(AlfaReference aUserRef)
		{
			AlfaInstance aInstance = this.ms.GetActualInstance(aUserRef);
			if (aInstance == null)
			{
				// Null for a reference with no instance; unlike the name overload, this never
				// throws for a missing user.
				return null;
			}
			AlfaUser aUser = new AlfaUser();
			aUser.ReadFromInstance(aInstance, this);
			return aUser;
		}

		public AlfaSystemUser ReadSystemUser(string anUserName)
		{
			if (anUserName == "")
			{
				throw new AlfaCoreException(Tr.Translate("You must define a user name."));
			}

			// Selects every property of the system user class, so ReadFromDatabase has all its
			// columns.
			AlfaSql sql = new AlfaSql(AlfaSystemUser.CLASS_NAME, this.ms.GetClassPropertiesForSql(AlfaSystemUser.CLASS_NAME).ToCommaString(), "");
#pragma warning disable CS0618 // Type or member is obsolete
			sql.Where = "USER_NAME = '" + AlfaSql.GetSqlString(anUserName) + "'";
#pragma warning restore CS0618 // Type or member is obsolete
			AlfaDataSet ds = this.ms.GetDataSet(sql);
			if (ds.Count == 0)
			{
				// Null when no system user has this name.
				return null;
			}
			AlfaSystemUser aUser = new AlfaSystemUser();
			aUser.ReadFromDatabase(ms, ds, 0);
			return aUser;
		}

		public AlfaSystemUser ReadSystemUser(AlfaReference aRef)
		{
			AlfaStrArray pList = this.ms.GetClassPropertiesForSql(AlfaSystemUser.CLASS_NAME);
			// Reads the single row for aRef with the class's property list.
			AlfaSelectSql sql = new AlfaSelectSql(AlfaSystemUser.CLASS_NAME, aRef, pList.ToString());
			AlfaDataSet ds = this.ms.GetDataSet(sql);
			if (ds.Count == 0)
			{
				return null;
			}

			AlfaSystemUser aUser = new AlfaSystemUser();
			aUser.ReadFromDatabase(ms, ds, 0);
			return aUser;
		}

		public AlfaUserProfile ReadProfile(string aProfileName)
		{
			if (aProfileName == "")
			{
				throw new AlfaCoreException(Tr.Translate("You must define a name for the user profile."));
			}

			AlfaSql sql = new AlfaSql("ALFA_USERPROFILE", "");
#pragma warning disable CS0618 // Type or member is obsolete
			sql.Where = "NAME = '" + AlfaSql.GetSqlString(aProfileName) + "'";
#pragma warning restore CS0618 // Type or member is obsolete
			AlfaDataSet ds = ms.GetDataSet(sql);
			if (ds.Count == 0)
			{
				// A missing profile throws instead of returning null.
				throw new AlfaCoreException(String.Format(Tr.Translate("The user profile has not been found {0}."), aProfileName));
			}

			return ReadProfile(ds[0].Reference);
		}

		public AlfaUserProfile ReadProfile(AlfaReference aProfileRef)
		{
			AlfaInstance aInstance = ms.GetActualInstance(aProfileRef);
			if (aInstance == null)
			{
				// A reference without a stored instance throws as well.
				throw new AlfaCoreException(Tr.Translate("Cannot read the user profile instance from the database."));
			}
			AlfaUserProfile p = new AlfaUserProfile();
			p.ReadFromInstance(aInstance, ms);
			return p;
		}

		public AlfaUserProfile ReadProfile(int ProfileId)
		{
			int iClassId = ms.FindClassByName("ALFA_USERPROFILE").Id;
			// Builds the reference from the profile class Id and the given instance Id.
			AlfaReference aProfileRef = new AlfaReference(iClassId, ProfileId);
			return ReadProfile(aProfileRef);
		}

		public void SaveProfile(AlfaUserProfile aProfile)
		{
			if (aProfile == null)
			{
				// A null profile is ignored.
				return;
			}
			Exception ex = null;
			ms.StartInMemoryTransaction(true);
			try
			{
				AlfaInstanceAccessor eha = new AlfaInstanceAccessor(ms);
				// GetInstanceForEdit returns null on failure and reports the reason in Error,
				// which becomes the exception message.
				AlfaInstance aInstance = eha.GetInstanceForEdit(aProfile.Reference, false);
				if (aInstance == null)
				{
					throw new AlfaCoreException(eha.Error);
				}
				aProfile.SaveIntoInstance(aInstance);
			}
			catch (Exception error)
			{
				// Errors are held so the transaction can be closed first; a failing commit
				// replaces the original error.
				ex = error;
			}
			finally
			{
				try
				{
					ms.EndInMemoryTransaction(ex == null, false);
				}
				catch (Exception eEnd)
				{
					ex = eEnd;
				}
			}
			if (ex != null)
			{
				// After a failure the profile is read back from the database before the error is
				// rethrown; that read can itself throw.
				this.ReadProfile(aProfile.Reference);
				throw ex;
			}
		}

		public AlfaRefArray GetUserProfileReferences(AlfaReference anUserRef)
		{
			AlfaRefArray cRefs = new AlfaRefArray();

			// Reads the user's PROFILES relation; a user with no row gives an empty array.
			AlfaDataSet ds = ms.GetDataSet(new AlfaRefArray(anUserRef), "PROFILES", "");
			if (ds.Count == 0)
			{
				return cRefs;
			}

			return ds.GetRefArray(0, "PROFILES");
		}

		public AlfaStrArray GetUserProfileNames(AlfaReference anUserRef)
		{
			AlfaStrArray profileNames = new AlfaStrArray();
			AlfaRefArray profileRefs = GetUserProfileReferences(anUserRef);
			// A user without profiles gives an empty list; otherwise the names are read in NAME
			// order.
			if (profileRefs.Count == 0)
			{
				return profileNames;
			}

			// legge i nomi dei profili...
			AlfaDataSet ds = ms.GetDataSet(profileRefs, "NAME", "NAME");

			// converte il dataset  in un array di stringhe...
			return ds.GetColumnStrArray("NAME");
		}

		public AlfaStrArray GetUserProfileNames(string aUserName)
		{
			AlfaStrArray profileNames = new AlfaStrArray();
			if (aUserName == "")
			{
				return profileNames;
			}

			// legge i nomi dei profili...
			AlfaSql sql = new AlfaSql(AlfaUser.AlfaClass, "ALFA_USERPROFILE.NAME");
			// Joins Person to profiles through the PROFILES relation, giving one row per profile
			// of the user.
			sql.Join = "InnerJoin ALFA_USERPROFILE ON (AND Person.PROFILES = ALFA_USERPROFILE.RefStr)";
#pragma warning disable CS0618 // Type or member is obsolete
			sql.Where = "Person.USER_NAME = '" + AlfaSql.GetSqlString(aUserName) + "'";
#pragma warning restore CS0618 // Type or member is obsolete

			AlfaDataSet ds = ms.GetDataSet(sql);
			if (ds.Count == 0)
			{
				return profileNames;
			}
			string colName = "ALFA_USERPROFILE.NAME";
			// Duplicates from the join are removed below.
			profileNames = ds.GetColumnStrArray(colName);

			// unisce i profili dopo aver rimosso i doppioni...
			profileNames.RemoveDuplications();
			return profileNames;
		}

		public void AttachProfile(AlfaReference anUserRef, AlfaReference aProfileRef)
		{
			Exception ex = null;
			ms.StartInMemoryTransaction(true);
			try
			{
				// Adds the relation in its own transaction; a failing commit replaces the original
				// error.
				ms.AddRelation(anUserRef, "PROFILES", aProfileRef);
			}
			catch (Exception error)
			{
				ex = error;
			}
			finally
			{
				try
				{
					ms.EndInMemoryTransaction(ex == null, false);
				}
				catch (Exception eEnd)
				{
					ex = eEnd;
				}
			}
			if (ex != null)
			{
				throw ex;
			}
			// When the session user is the one changed, its executable profiles are rescanned at
			// once.
			if (ms.User != null && ms.User.Reference.Equals(anUserRef))
			{
				ms.User.RescanProfiles(ms);
			}
		}

		public void DetachProfile(AlfaReference anUserRef, AlfaReference aProfileRef)
		{
			Exception exError = null;
			// Uses the context transaction rather than an in-memory one.
			ms.Context.StartTransaction();
			try
			{
				ms.RemoveRelation(anUserRef, "PROFILES", aProfileRef);
			}
			catch (Exception ex)
			{
				exError = ex;
			}
			finally
			{
				try
				{
					ms.Context.EndTransaction(exError == null);
				}
				catch (Exception exEnd)
				{
					exError = exEnd;
				}
			}
			if (exError != null)
			{
				throw exError;
			}
			// Web application sessions learn of the detach through a widespread change that
			// carries the user name, or - when it cannot be read; other products rescan the
			// session user directly when it is the one changed.
			if (ms.AlfaProduct == AlfaProducts.WebApplication)
			{
				var wsce = ms.ServiceProvider.GetService<IWidespreadChangesCollection>();
				if (wsce != null && ms.User != null)
				{
					string uName = "-";
					try
					{
						var userInstance = ms.GetActualInstance(anUserRef);
						if (userInstance != null)
						{
							var aStrValue = userInstance.GetStrValue("USER_NAME");
							if (aStrValue != null && aStrValue.Defined())
							{
								uName = aStrValue.Datum;
							}
						}
					}
					catch (Exception ex)
					{
						QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
					}
					var wsc = new WidespreadChangeUserProfile(ms.WebSessionID, aProfileRef, uName, anUserRef);
					wsce.Add(wsc);
				} 
			}
			else
			{
				if (ms.User != null && ms.User.Reference.Equals(anUserRef))
				{
					ms.User.RescanProfilesAfterDeletion(ms, aProfileRef);
				}
			}
		}

		public void RemoveUser(AlfaReference anUserRef)
		{
			Exception ex = null;
			ms.StartInMemoryTransaction(true);
			bool bOk = false;
			try
			{
				// A false return from DeleteInstance rolls back without throwing.
				bOk = ms.DeleteInstance(anUserRef);
			}
			catch (Exception error)
			{
				ex = error;
			}
			finally
			{
				try
				{
					ms.EndInMemoryTransaction(bOk && ex == null, false);
				}
				catch (Exception eEnd)
				{
					ex = eEnd;
				}
			}
			if (ex != null)
			{
				throw ex;
			}
		}

		public void RemoveProfile(AlfaReference aProfileRef)
		{
			Exception ex = null;
			ms.StartInMemoryTransaction(true);
			bool bOk = false;
			try
			{
				// Deletes the profile, then removes it from the PROFILES list of every user whose
				// list contains it; the commit requires the delete to have returned true.
				bOk = ms.DeleteInstance(aProfileRef);
				AlfaSql sql = new AlfaSql(AlfaUser.AlfaClass, "", "");
				sql.Where = "PROFILES CONTAINS '" + aProfileRef.ToRefString() + "'";
				AlfaDataSet ds = ms.GetDataSet(sql);
				for (int i = 0; i < ds.Count; i++)
				{
					ms.RemoveRelation(ds[i].Reference, "PROFILES", aProfileRef);
				}
			}
			catch (Exception error)
			{
				ex = error;
			}
			finally
			{
				try
				{
					ms.EndInMemoryTransaction(bOk && ex == null, false);
				}
				catch (Exception eEnd)
				{
					ex = eEnd;
				}
			}
			if (ex != null)
			{
				throw ex;
			}
			//Widespread change chiamata per cancellazioni
			if (ms.AlfaProduct == AlfaProducts.WebApplication || ms.AlfaProduct == AlfaProducts.ExpandWeb)
			{
				// Web products then publish a widespread change for the profile.
				var wsce = ms.ServiceProvider.GetService<IWidespreadChangesCollection>();
				var wsc = new WidespreadChangeUserProfile(ms.WebSessionID, aProfileRef, UsersWithProfile(aProfileRef));
				wsce.Add(wsc);
			}
		}

		protected AlfaStrArray UsersWithProfile(AlfaReference aProfileRef)
		{
			AlfaStrArray users = new AlfaStrArray();
			if (AlfaReference.IsNullOrEmpty(aProfileRef))
			{
				return users;
			}
			try
			{
				// Native SQL over RELATIONS finds the users whose PROFILES relation points at the
				// profile.
				string sql = "SELECT P.USER_NAME FROM RELATIONS R, PERSON P WHERE P.REFSTR = R.FROMREF AND R.PROPERTY = 'PROFILES' AND R.TOREF = '" + aProfileRef.ToString() + "' ";
				AlfaDataSet ds = ms.GetDataSetSql(sql);
				for (int i = 0; i < ds.Count; i++)
				{
					string URef = ds.GetString(i, "USER_NAME");
					users.Add(URef);
				}
				// Blank names and duplicates are dropped; any query error is swallowed and yields
				// whatever was collected.
				users.RemoveAllEmptyLines();
				users.RemoveDuplications();
			}
			catch (Exception)
			{

			}
			return users;
		}


		protected string GetPasswordErrorMsg(AlfaServerOptions srvOptions, int errMask)
		{
			// One line per configured rule, with (!) after each rule the mask marks as failed.
			// Bits: 1 length, 4 lower case, 8 upper case, 16 digits, 32 special. Example: mask 12
			// marks the lower- and upper-case lines.
			string passwordError = Tr.Translate("Your password does not meet the criteria set out in the rules.");
			if (srvOptions.MinimumPasswordLength > 0)
			{
				passwordError += "\r\n";
				passwordError += Tr.Translate("Use at least") + " " + srvOptions.MinimumPasswordLength.ToString() + " " + Tr.Translate("characters");
				if ((errMask & 1) > 0)
				{
					passwordError += " (!) ";
				}
			}
			if (srvOptions.PWDMinLowerCaseLetters > 0)
			{
				passwordError += "\r\n";
				passwordError += Tr.Translate("Use a minimum of the following number of lower-case characters:") + " " + srvOptions.PWDMinLowerCaseLetters.ToString();
				if ((errMask & 4) > 0)
				{
					passwordError += " (!) ";
				}
			}
			if (srvOptions.PWDMinUpperCaseLetters > 0)
			{
				passwordError += "\r\n";
				passwordError += Tr.Translate("Use a minimum of the following number of upper-case characters:") + " " + srvOptions.PWDMinUpperCaseLetters.ToString();
				if ((errMask & 8) > 0)
				{
					passwordError += " (!) ";
				}
			}
			if (srvOptions.PWDMinDigits > 0)
			{
				passwordError += "\r\n";
				passwordError += Tr.Translate("Use a minimum of the following number of digits:") + " " + srvOptions.PWDMinDigits.ToString();
				if ((errMask & 16) > 0)
				{
					passwordError += " (!) ";
				}
			}
			if (srvOptions.PWDMinSpecialCharacters > 0)
			{
				passwordError += "\r\n";
				passwordError += Tr.Translate("Use a minimum of the following number of special characters:") + " " + srvOptions.PWDMinSpecialCharacters.ToString();
				if ((errMask & 32) > 0)
				{
					passwordError += " (!) ";
				}
			}
			return passwordError;
		}

		/// <summary>
		/// Exception if criterias are not successfully applied
		/// </summary>
		/// <param name="newPwd"></param>
		public void CheckPasswordCriteria(string newPwd)
		{
			AlfaServerOptions srvOptions = this.ms.GetServerOptions();
			// Missing options or criteria switched off accept any password.
			if (srvOptions == null) return;
			if (!srvOptions.EnforcePasswordCriteria) return;

			int pwdOptionsErrMask = 0;
			int pwdLen = srvOptions.MinimumPasswordLength;
			if (pwdLen > 0)
			{
				if (newPwd.Length < pwdLen)
				{
					pwdOptionsErrMask |= 1;
				}
			}
			int lowerCaseCount = 0;
			int upperCaseCount = 0;
			int digitCount = 0;
			int specialsCount = 0;
			// Each character is counted once, in the first class that matches: digit, lower,
			// upper, else special, so a letter without case counts as special. Example: Ab1! gives
			// one of each.
			for (int i = 0; i < newPwd.Length; i++)
			{
				if (char.IsDigit(newPwd, i))
				{
					digitCount++;
				}
				else if (char.IsLower(newPwd, i))
				{
					lowerCaseCount++;
				}
				else if (char.IsUpper(newPwd, i))
				{
					upperCaseCount++;
				}
				else
				{
					specialsCount++;
				}
			}

			if (srvOptions.PWDMinLowerCaseLetters > 0 && lowerCaseCount < srvOptions.PWDMinLowerCaseLetters)
			{
				pwdOptionsErrMask |= 4;
			}
			if (srvOptions.PWDMinUpperCaseLetters > 0 && upperCaseCount < srvOptions.PWDMinUpperCaseLetters)
			{
				pwdOptionsErrMask |= 8;
			}
			if (srvOptions.PWDMinDigits > 0 && digitCount < srvOptions.PWDMinDigits)
			{
				pwdOptionsErrMask |= 16;
			}
			if (srvOptions.PWDMinSpecialCharacters > 0 && specialsCount < srvOptions.PWDMinSpecialCharacters)
			{
				pwdOptionsErrMask |= 32;
			}
			// Any failed rule throws with the full rule list, the failed ones marked.
			if (pwdOptionsErrMask > 0)
			{
				string msg = GetPasswordErrorMsg(srvOptions, pwdOptionsErrMask);
				throw new AlfaLoginException(AlfaExceptions.PASSWORD_CRITERIAS, msg, "");
			}
		}

		public void SaveUser(AlfaUser aUser, AlfaRefArray mandates = null, bool bUpdateLastLogin = false, bool bUpdateUserLoginDetail = false)
		{
			// Joins a caller's transaction when one is active.
			bool bNeedCommit = (ms.GetActiveTransaction() == null);
			if (bNeedCommit)
			{
				ms.StartInMemoryTransaction(true);
			}
			bool bOk = false;
			try
			{
				AlfaInstance aInstance = null;
				// An empty reference means a new user: the Person instance, the login detail and
				// the additional props are created before the fields are written.
				bool bnewUser = aUser.Reference.IsEmpty;
				if (bnewUser)
				{
					aInstance = ms.Context.CreateInstance(AlfaUser.AlfaClass);
					aUser.Reference = aInstance.Reference;
					ms.UserManager.CreateAssociatedInstances(aInstance.Reference);
				}
				else
				{
					aInstance = ms.Context.GetInstanceForUpdate(aUser.Reference);
				}
				aUser.SaveIntoInstance(ms, aInstance, bnewUser, bUpdateLastLogin, bUpdateUserLoginDetail);

				// The cast to object makes the null test a plain reference comparison. A non-null
				// list replaces the MANDATES relations: those in aUser.Mandates are removed, then
				// the given ones are added; null leaves them unchanged.
				if ((object)mandates != null)
				{
					for (int i = 0; i < aUser.Mandates.Count; i++)
					{
						AlfaReference oldMandateRef = aUser.Mandates[i];
						ms.RemoveRelation(aInstance.Reference, "MANDATES", oldMandateRef);
					}
					for (int i = 0; i < mandates.Count; i++)
					{
						AlfaReference newMandateRef = mandates[i];
						ms.AddRelation(aInstance.Reference, "MANDATES", newMandateRef);
					}
				}

				// Anonymous users lose every stored profile relation on each save;
				// AttachProfilesToAnonymousUser assigns their profiles at login instead.
				UpdateAnonymousUserProfiles(aUser);

				if (bnewUser)
				{
					// The onboarding mail runs inside the transaction, so a mail failure keeps a
					// new user from being committed when this method owns the transaction.
					SendUserOnboardingMail(aUser);
				}

				bOk = true;
			}
			finally
			{
				if (bNeedCommit)
				{
					ms.EndInMemoryTransaction(bOk, false);
				}
			}
		}

		private void UpdateAnonymousUserProfiles(AlfaUser aUser)
		{
			// Only saved anonymous users are touched.
			if (aUser == null
				|| AlfaReference.IsNullOrEmpty(aUser.Reference)
				|| aUser.Type != UserType.Anonymous)
			{
				return;
			}

			AlfaRefArray profileRefs = GetUserProfileReferences(aUser.Reference);

			if (profileRefs is null || !profileRefs.Any())
			{
				return;
			}

			foreach (AlfaReference aRef in profileRefs)
			{
				// Each detach runs its own context transaction and may notify other sessions.
				DetachProfile(aUser.Reference, aRef);
			}
		}

		public void SaveSystemUser(AlfaSystemUser aUser)
		{
			// Always opens its own transaction; a new system user gets its reference set before
			// the fields are saved.
			ms.StartInMemoryTransaction(true);
			bool bOk = false;
			try
			{
				AlfaInstance aInstance = null;
				if (aUser.Reference.IsEmpty)
				{
					aInstance = ms.Context.CreateInstance(AlfaSystemUser.CLASS_NAME);
					aUser.Reference = aInstance.Reference;
				}
				else
				{
					aInstance = ms.Context.GetInstanceForUpdate(aUser.Reference);
				}
				aUser.SaveIntoDatabase(ms, aInstance);
				bOk = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(bOk, false);
			}
		}

		public void ClearUserRecentPasswords(AlfaReference anUserRef)
		{
			ms.StartInMemoryTransaction(true);
			Exception exError = null;
			try
			{
				AlfaDeleteSql sql = new AlfaDeleteSql(CLASS_USERRECENTPASSWORD);
				//delete the whole history of user's recent passwords
				sql.Where = $"USER = {anUserRef.ToSqlString()}";
				// A direct delete removes every history row of the user, so the next history check
				// accepts any earlier password.
				ms.ExecuteCommandSqlDirect(sql);
			}
			catch (Exception error)
			{
				exError = error;
			}
			finally
			{
				try
				{
					ms.EndInMemoryTransaction(exError == null, false);
				}
				catch (Exception eEnd)
				{
					exError = eEnd;
				}
			}
			if (exError != null)
			{
				// Any failure, including a failing commit, is rethrown wrapped with its message.
				throw new AlfaCoreException(exError.Message, exError);
			}
		}

		public void RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk aType, AlfaRefArray userRefs = null, string aSchemeName = "AdminUserPasswords")
		{
			ADIF_Arguments args = new ADIF_Arguments();
			// Each call gets a new GUID and runs asynchronously, with commit.
			args.Guid = QuanoLix.AlfaGuid.New();
			args.Scheme = aSchemeName;
			args.Verbose = true;
			args.WithoutCommit = false;
			args.Synchron = false;

			ADIF_ImportScheme scheme = ADIF_SchemeManager.ReadScheme(this.ms.Context, args.Scheme) as ADIF_ImportScheme;

			// The ADIF scheme must exist under the given name, otherwise nothing is registered.
			if (scheme == null)
			{
				throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("ADIF import scheme {0} not found."), args.Scheme));
			}

			// The operation name and, when given, the comma-joined user references reach the
			// scheme as @Operation and @UserRefs.
			args.UserArgs.Add("@Operation", aType.ToString());
			if (userRefs != null && userRefs.Count > 0)
			{
				args.UserArgs.Add("@UserRefs", userRefs.ToCommaString());
			}

			AEMF_AdifImportEventTemplate etEvent = ADIF_SchemeManager.CreateAdifImportEventTemplate(scheme, args);
			etEvent.ParseUserArgs = true;

			this.ms.EventManager.RegisterEvent(etEvent, null, null, null, args.GetUserArgs(), "", DateTime.MinValue, 0, EventTriggerTypes.BRIRITOR);
		}

		/// <summary>
		/// Clear the password of a user.
		/// Actually, It generates a password with a void string.
		/// </summary>
		/// <param name="anUserRef"></param>
		/// <exception cref="AlfaCoreException"></exception>
		public void ResetPassword(AlfaReference anUserRef)
		{
			ms.Context.StartTransaction();
			Exception exError = null;
			string sUserName = "";
			try
			{
				// A missing Person throws; a Person that ReadUser cannot turn into a user returns
				// early, and the empty transaction then commits.
				AlfaInstance aInstance = ms.Context.GetInstanceForUpdate(anUserRef);
				if (aInstance == null)
				{
					throw new AlfaCoreException(Tr.Translate("The Person instance has not been found."));
				}
				AlfaUser aUser = ReadUser(anUserRef);
				if (aUser == null)
				{
					return;
				}
				// A user locked by failed logins cannot be reset.
				if (ms.Alias.ServerOptions.MaxFailedLogins > 0)
				{
					if (aUser.FailedLoginCount >= ms.Alias.ServerOptions.MaxFailedLogins)
					{
						throw new AlfaCoreException(Tr.Translate("The password cannot be reset. The selected user has reached the limit for failed login attempts."));
					}
				}
				sUserName = aUser.Name;

				AlfaReference aPersonLoginDetailRef = ms.Context.GetRefValue(anUserRef, "LOGINDETAIL");
				if (aPersonLoginDetailRef.IsEmpty)
				{
					throw new AlfaSystemException(AlfaExceptions.INVALID_OBJECT_REFERENCE);
				}
				AlfaInstance aPersonLoginDetailInst = ms.Context.ModelSource.GetInstanceForUpdate(aPersonLoginDetailRef);
				string encPwd;
				// The stored hash becomes that of the empty string with a new salt, so
				// IsUserPasswordEmpty returns true afterwards and CheckPassword accepts an empty
				// login password.
				string encPwdRes = AlfaPasswordCryptoUtils.EncryptNewPassword("", out encPwd);
				ms.Context.ModelSource.ClearValue(aPersonLoginDetailInst, "PASSWORD");
				aPersonLoginDetailInst.PutValue("PASSWORD_ID", encPwd);
				aPersonLoginDetailInst.PutValue("PASSWORD", encPwdRes);
				// The regeneration count restarts at 0.
				aPersonLoginDetailInst.PutValue("PWD_REGENERATION_COUNT", 0);

				QuanoLix.LogHelper.WriteInfo(QuanoLix.LogSubjects.Email, "(" + Tr.Translate("User Name:") + sUserName + ") " + Tr.Translate("Password Reset."));
			}
			catch (Exception ex)
			{
				QuanoLix.LogHelper.WriteError(LogSubjects.Email, "(" + Tr.Translate("User Name:") + sUserName + ") " + Tr.Translate("Clear Password Error: ") + ex.Message);
				exError = ex;
			}
			finally
			{
				try
				{
					ms.Context.EndTransaction(exError == null);
				}
				catch (Exception exEnd)
				{
					exError = exEnd;
				}
			}

			if (exError != null)
			{
				// Every error is rethrown wrapped, after the transaction is closed.
				throw new AlfaCoreException(exError.Message, exError);
			}
		}

		public void ChangePassword(AlfaUser user, string newPlainPwd, string confirmPwd, string oldPwd, DateTime pwdLastUpdate, bool bExecuteSql = false, bool bClearUsession = true)
		{
			// Set only in the token and wrong-old-password cases; only those count as failed
			// logins.
			bool bReduceMaxFailure = false;
			try
			{
				// An old password equal to the instance token always fails.
				if (oldPwd == this.nullOldPwdTocken)
				{
					bReduceMaxFailure = true;
					throw new AlfaLoginException(AlfaExceptions.UNMANAGED_LOGIN_EXCEPTION, Tr.Translate("The attempt to change the password has failed."), "");
				}
				if (newPlainPwd != confirmPwd)
				{
					throw new AlfaLoginException(AlfaExceptions.UNMANAGED_LOGIN_EXCEPTION, Tr.Translate("The attempt to change the password has failed.") + " " + Tr.Translate("The confirmed password does not match the new password. Please re-enter your password."), "");
				}

				bool bChangePwd;
				// A null old password skips the check against the stored one.
				if (oldPwd != null && !CheckPassword(user, oldPwd, out bChangePwd))
				{
					bReduceMaxFailure = true;
					throw new AlfaLoginException(AlfaExceptions.UNMANAGED_LOGIN_EXCEPTION, Tr.Translate("The attempt to change the password has failed.") + " " + Tr.Translate("The old password that you have entered does not match the existing user password."), "");
				}

				if (string.IsNullOrEmpty(newPlainPwd))
				{
					throw new AlfaLoginException(AlfaExceptions.UNMANAGED_LOGIN_EXCEPTION, Tr.Translate("The attempt to change the password has failed.") + " " + Tr.Translate("The new password cannot be empty."), "");
				}
				try
				{
					//if new password does not satisfy criterias AlfaExceptions.PASSWORD_CRITERIAS is thrown
					CheckPasswordCriteria(newPlainPwd);
				}
				catch (AlfaLoginException ex)
				{
					// Criteria failures keep their error code and get the standard failure prefix.
					throw new AlfaLoginException(ex.Error, Tr.Translate("The attempt to change the password has failed.") + " " + ex.Message, "");
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
			catch (Exception)
			{
				//mi aggiorno solo se il server richiede questo tracking sui failure password
				if (bReduceMaxFailure && ms.Alias.ServerOptions.MaxFailedLogins > 0 && ms.User.Reference.ToString() == user.Reference.ToString())
				{
					// Counted only when failure tracking is on and the user is the session user;
					// the original exception is then rethrown.
					ChangeUserMaxFailedLoginCount(user, bExecuteSql);
				}
				throw;
			}

			// Validation above runs outside the transaction; the history check and the writes
			// below run inside one context transaction.
			ms.Context.StartTransaction();
			Exception exError = null;
			try
			{
				//if new password is the same as one of the last n-number unsafe passwords throw and exception
				try
				{
					// A reused password throws here, before anything is written.
					CheckAndSaveUserRecentPasswords(user, newPlainPwd);
				}
				catch (AlfaException alfaEx)
				{
					throw new AlfaException(Tr.Translate("The attempt to change the password has failed.") + " " + alfaEx.Message);
				}
				catch (Exception ex)
				{
					throw ex;
				}


				AlfaInstance aInstance = null;
				AlfaReference aPersonLoginDetailRef = ms.Context.GetRefValue(user.Reference, "LOGINDETAIL");
				if (!aPersonLoginDetailRef.IsEmpty)
				{
					aInstance = ms.Context.GetInstanceForUpdate(aPersonLoginDetailRef);
				}
				if (aInstance == null)
				{
					throw new AlfaSystemException(Tr.Translate("The attempt to change the password has failed.") + " " + AlfaExceptions.INVALID_OBJECT_REFERENCE.ToString());
				}

				string encPwd;
				// The new hash and salt go to PASSWORD and PASSWORD_ID, and the change flag and
				// regeneration count are reset.
				string encPwdRes = AlfaPasswordCryptoUtils.EncryptNewPassword(newPlainPwd, out encPwd);
				aInstance.PutValue("PASSWORD", encPwdRes);
				aInstance.PutValue("PASSWORD_ID", encPwd);
				aInstance.PutValue("PWDLASTUPDATE", pwdLastUpdate);

				aInstance.PutValue("CHANGEPASSWORD", false);
				aInstance.PutValue("PWD_REGENERATION_COUNT", 0);
				// Only the session user's failed-login count is zeroed.
				if (ms.Alias.ServerOptions.MaxFailedLogins > 0 && ms.User.Reference.ToString() == user.Reference.ToString())
				{
					//azzero il conteggio delle login fallite...
					user.FailedLoginCount = 0;
					aInstance.PutValue("FAILED_LOGIN_COUNT", 0);
				}

				// PWDEXPIREDATE is cleared, so the next login computes a new expiry from
				// PasswordInterval in CheckUser.
				aInstance.PutValue("PWDEXPIREDATE", DateTime.MinValue);
				var wsce = ms.ServiceProvider.GetService<IWidespreadChangesCollection>();
				// Other sessions of the user are notified unless bClearUsession is false.
				if (wsce != null && bClearUsession)
				{
					var wsc = new WidespreadChangeUserPassword(ms.WebSessionID, user.Name); 
					wsce.Add(wsc);
				}

			}
			catch (Exception ex)
			{
				exError = ex;
			}
			finally
			{
				try
				{
					ms.Context.EndTransaction(exError == null);
				}
				catch (Exception exEnd)
				{
					exError = exEnd;
				}
			}
			if (exError != null)
			{
				throw exError;
			}
		}

		/// <summary>
		/// Update failedloginCount if the user provide a wrong oldPassword
		/// </summary>
		/// <param name="user"></param>
		/// <param name="bExecuteSql"></param>
		private void ChangeUserMaxFailedLoginCount(AlfaUser user, bool bExecuteSql = false)
		{
			// Increments with the configured maximum passed in, then mirrors the count on the
			// session user when it is the same person.
			user.IncrementFailedLoginCount(ms.Alias.ServerOptions.MaxFailedLogins);
			if (user.Reference.ToString() == ms.User.Reference.ToString())
			{
				ms.User.FailedLoginCount = user.FailedLoginCount;
			}
			// bExecuteSql writes the count with raw SQL; otherwise it goes through the login
			// detail instance in a context transaction. Errors on either path are only logged.
			if (bExecuteSql)
			{
				try
				{
					string sql = $"UPDATE {CLASS_USERLOGIN_DETAIL} SET FAILEDLOGINCOUNT = {user.FailedLoginCount} WHERE A_USER = '{user.Reference.ToString()}'";
					ms.DB.ExecuteSql(sql);
				}
				catch (Exception exEnd)
				{
					QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, "ChangeUserMaxFailedLoginCount: " + exEnd.Message);
				}
			}
			else
			{
				bool bOk = false;
				ms.Context.StartTransaction();
				try
				{
					AlfaInstance aInstance = null;
					AlfaReference aPersonLoginDetailRef = ms.Context.GetRefValue(user.Reference, "LOGINDETAIL");
					if (!aPersonLoginDetailRef.IsEmpty)
					{
						aInstance = ms.Context.GetInstanceForUpdate(aPersonLoginDetailRef);
					}
					if (aInstance == null)
					{
						throw new AlfaSystemException(Tr.Translate("The attempt to change the password has failed.") + " " + AlfaExceptions.INVALID_OBJECT_REFERENCE.ToString());
					}
					aInstance.PutValue("FAILED_LOGIN_COUNT", user.FailedLoginCount);
					bOk = true;
				}
				catch (Exception exEnd)
				{
					QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, "ChangeUserMaxFailedLoginCount: " + exEnd.Message);
				}
				finally
				{
					ms.Context.EndTransaction(bOk);
				}
			}
		}

		/// <summary>
		/// Changes user PAT (password)
		/// </summary>
		/// <param name="user"></param>
		/// <param name="pat"></param>
		public void ChangePat(AlfaUser user, string pat)
		{
			if (user.IsSysAdmin) return;

			// The in-memory token changes before the write and stays changed if the write fails.
			user.PersonalAccessToken = pat;

			bool bNeedCommit = (ms.GetActiveTransaction() == null);
			if (bNeedCommit)
			{
				ms.StartInMemoryTransaction(true);
			}

			bool bOk = false;

			try
			{
				AlfaInstance aInstance = GetUserLoginDetailInstanceForUpdate(user);
				ms.Context.PutValue(aInstance, "PAT", pat);
				bOk = true;
			}
			finally
			{
				if (bNeedCommit)
				{
					ms.EndInMemoryTransaction(bOk, false);
				}
			}
		}

		/// <summary>
		/// Changes users TEAMS_REFRESH_TOKEN
		/// </summary>
		/// <param name="user"></param>
		/// <param name="refreshToken"></param>
		/// <param name="scopes"></param>
		public void ChangeTeamsRefreshToken(AlfaUser user, string refreshToken, string scopes)
		{
			if (user.IsSysAdmin)
				return;

			bool bNeedCommit = (ms.GetActiveTransaction() == null);
			if (bNeedCommit)
			{
				ms.StartInMemoryTransaction(true);
			}

			bool bOk = false;

			try
			{
				AlfaInstance aInstance = GetUserLoginDetailInstanceForUpdate(user);
				// An empty token or empty scopes clear the column instead of storing an empty
				// string; the token date is always set to now.
				if (!string.IsNullOrEmpty(refreshToken))
				{
					ms.Context.PutValue(aInstance, "TEAMS_REFRESH_TOKEN", refreshToken);
				}
				else
				{
					ms.Context.ClearValue(aInstance, "TEAMS_REFRESH_TOKEN");
				}
				if (!string.IsNullOrEmpty(scopes))
				{
					ms.Context.PutValue(aInstance, "TEAMS_TOKEN_SCOPES", scopes);
				}
				else
				{
					ms.Context.ClearValue(aInstance, "TEAMS_TOKEN_SCOPES");
				}
				ms.Context.PutValue(aInstance, "TEAMS_TOKEN_DATE", DateTime.Now);
				// The session user's copy is updated when it has the same reference, and the
				// passed user is always updated.
				if (ms.User.Reference == user.Reference)
				{
					ms.User.teamsInfo.TeamsRefreshToken = refreshToken;
					ms.User.teamsInfo.TeamsTokenScopes = scopes;
				}

				user.teamsInfo.TeamsRefreshToken = refreshToken;
				user.teamsInfo.TeamsTokenScopes = scopes;

				bOk = true;
			}
			finally
			{
				if (bNeedCommit)
				{
					ms.EndInMemoryTransaction(bOk, false);
				}
			}
		}

		public void InsertUser(AlfaUser anUser)
		{
			AlfaClass asource = ms.FindClassByName(AlfaUser.AlfaClass);
			if (asource == null)
			{
				// Without the Person class nothing is inserted.
				return;
			}

			ms.StartInMemoryTransaction(true);
			bool bOk = false;
			try
			{
				AlfaInstance aInstance = ms.CreateInstance(asource);
				if (aInstance == null)
				{
					throw new AlfaCoreException(Tr.Translate("Cannot create the instance of ") + " \"" + AlfaUser.AlfaClass + "\"");
				}

				// Saves with the last-login and login-detail updates on and the new-user flag off.
				anUser.SaveIntoInstance(ms, aInstance, false, true, true);
				bOk = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(bOk, false);
			}
		}

		/// <summary>
		/// Set the default or first profile of user or the last used profile
		/// </summary>
		/// <param name="aUser"></param>
		public void SetUserCurrentProfile(AlfaUser aUser)
		{
			// Users with no executable profiles keep their current profile.
			if (aUser.ExecutableProfiles.Count == 0)
				return;

			string profileName = "";
			//1 Prima di tutto controllo che sia impostato il profilo default nei settings
			if (!string.IsNullOrWhiteSpace(aUser.UserSettings.DefaultProfile)
				&& aUser.ExecutableProfiles.Contains(aUser.UserSettings.DefaultProfile))
			{
				// First choice: the default profile in the user's settings, when the user can run
				// it.
				profileName = aUser.UserSettings.DefaultProfile;
			}

			//2 Provo l'ultimo profilo utilizzato
			if (string.IsNullOrWhiteSpace(profileName))
			{
				// Second choice: the profile used at the last login.
				if (!aUser.LastLoginProfile.IsEmpty && aUser.ExecutableProfiles.Contains(aUser.LastLoginProfile))
				{
					profileName = aUser.ExecutableProfiles.Find(aUser.LastLoginProfile).Name;
				}
			}

			if (string.IsNullOrWhiteSpace(profileName))
			{
				// Third choice: the default profile of the solution-wide default settings.
				AlfaUserSettings us = AlfaUserSettings.GetDefaultUserSettings(ms);
				if (us != null)
				{
					if (!string.IsNullOrWhiteSpace(us.DefaultProfile) && aUser.ExecutableProfiles.Contains(us.DefaultProfile))
					{
						profileName = us.DefaultProfile;
					}
				}
			}

			//N) Metto il primo in elenco
			if (string.IsNullOrWhiteSpace(profileName))
			{
				// Last choice: the first executable profile. Example: no defaults and no last
				// login with profiles listed as B, A gives B.
				profileName = aUser.ExecutableProfiles[0].Name;
			}

			// The chosen name is read from the database and applied.
			AlfaUserProfile aProfile = ReadProfile(profileName);
			if (aProfile != null)
			{
				this.SetUserCurrentProfile(aUser, aProfile);
			}
		}

		public void SetUserCurrentProfile(AlfaUser anUser, AlfaReference aProfileRef)
		{
			AlfaUserProfile aProfile = this.ReadProfile(aProfileRef);
			if (aProfile != null)
			{
				SetUserCurrentProfile(anUser, aProfile);
			}
			else
			{
				throw new AlfaCoreException(Tr.Translate("User profile has not been found."));
			}
		}

		public void SetUserCurrentProfile(AlfaUser anUser, string aProfileName)
		{
			AlfaUserProfile aProfile = this.ReadProfile(aProfileName);
			if (aProfile != null)
			{
				// Profiles chosen by name must have a view scheme.
				if (string.IsNullOrEmpty(aProfile.ViewScheme))
				{
					throw new AlfaCoreException(Tr.Translate("A view scheme is not assigned to your user profile. Please contact your solution administrator to correct this issue."));
				}
				this.SetUserCurrentProfile(anUser, aProfile);
			}
			else
			{
				throw new AlfaCoreException(Tr.Translate("User profile has not been found."));
			}
		}

		public void SetUserCurrentProfile(AlfaUser anUser, AlfaUserProfile aProfile)
		{
			// Applies the profile through the user object with this model source.
			anUser.SetCurrentProfile(aProfile, this.ms);
		}

		public void AttachProfilesToAnonymousUser(AlfaUser anUser)
		{
			// Replaces the user's executable profiles.
			anUser.ExecutableProfiles.Clear();
			AlfaSql sql = new AlfaSql(AlfaUserProfile.AlfaClass, "NAME,ANONYMOUS,DESCRIPTION", "NAME");
#pragma warning disable CS0618 // Type or member is obsolete
			sql.Where = "ANONYMOUS = 1";
#pragma warning restore CS0618 // Type or member is obsolete
			AlfaDataSet ds = ms.GetDataSet(sql);
			// When anonymous profiles exist, only the first by NAME is attached.
			if (ds.Count > 0)
			{
				AlfaUserProfileInfo p = new AlfaUserProfileInfo();
				p.Name = ds.GetString(0, "NAME");
				p.Reference = ds[0].Reference;
				p.Description = ds.GetString(0, "DESCRIPTION");
				anUser.ExecutableProfiles.Add(p);
				return;
			}

			//Se non ci sono profili anonymous attacco i normali...
			sql = new AlfaSql(AlfaUserProfile.AlfaClass, "NAME,ANONYMOUS,DESCRIPTION", "NAME");
#pragma warning disable CS0618 // Type or member is obsolete
			// Otherwise every read-only profile is attached, in NAME order.
			sql.Where = "TYPE = " + ((int)UserProfileType.ReadOnly).ToString();
#pragma warning restore CS0618 // Type or member is obsolete
			ds = ms.GetDataSet(sql);
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaUserProfileInfo p = new AlfaUserProfileInfo();
				p.Name = ds.GetString(i, "NAME");
				p.Reference = ds[i].Reference;
				p.Description = ds.GetString(i, "DESCRIPTION");
				anUser.ExecutableProfiles.Add(p);
			}
		}

		/// <summary>
		/// identificazione dell'utente, con popolazione delle properties di AlfaUser e AlfaLoginInfo
		/// </summary>
		/// <param name="anInfo">l'oggetto AlfaLoginInfo popolato dall'interfaccia utente che richiede il login dell'utente</param>
		/// <returns>AlfaUser con oggetto popolato per il successivo accesso alla sessione</returns>
		public AlfaUser LoginUser(AlfaLoginInfo anInfo)
        {
            // Authentication preprocessing runs before the user is checked.
            AuthenticationManager.PreprocessLogin(this.ms, anInfo);

			AlfaUser anUser = null;
			try
			{
				anUser = this.CheckUser(anInfo);
				if (anUser != null)
				{
					//se l'utente è di SSO evitiamo il cambio password
					if (anInfo.Alias.AuthConfiguration.IsSingleSignOn)
					{
						// Single sign-on users never have to change their password.
						anUser.ChangePassword = false;
					}
					else if (anInfo.Alias.ServerOptions.EnforcePasswordCriteria && !anUser.ChangePassword && anInfo.IsCheckPassword)
					{
						try
						{
							// A password that no longer meets the current criteria forces a
							// change.
							this.ms.UserManager.CheckPasswordCriteria(anInfo.Password);
						}
						catch (Exception)
						{
							anUser.ChangePassword = true;
						}
					}
					// The session ID is registered only when no password change is pending.
					if (!anUser.ChangePassword)
					{
						RegisterUserSession(anUser);
					}
				}
				string userName = ms.GetUserTrackingName(anUser);
				string msg = string.Format(Tr.Translate("The user {0} has logged in successfully."), userName);
				QuanoLix.LogHelper.WriteInfo(QuanoLix.LogSubjects.Security, msg);
			}
			catch (Exception ex)
			{
				// A failed system administrator login still returns a fresh sysadmin user instead
				// of throwing.
				if (anInfo.IsSysAdmin)
				{
					anUser = AlfaUser.CreateSysAdmin();
					return anUser;
				}

				string msg = string.Format(Tr.Translate("The login of user {0} has failed."), anInfo.Username);
				QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Security, msg, ex);
				// Login errors pass through unchanged, license errors become
				// LICENSE_NUMBER_EXCEEDED, and anything else is wrapped in a generic login error.
				if (ex is AlfaLoginException)
				{
					throw;
				}

				if (ex is AlfaLicenseException)
				{
					throw new AlfaLicenseException(AlfaExceptions.LICENSE_NUMBER_EXCEEDED);
				}

				throw new AlfaLoginException(AlfaExceptions.LOGIN_EXCEPTION, ex);
			}
			return anUser;
		}

		/// <summary>
		/// Returns the internal user name
		/// </summary>
		/// <param name="anUsername">Username from input</param>
		/// <param name="bIgnoreUserDomain">if true then all characters up to and including the last domain separator char ['\' original database format]
		/// will be discarded</param>
		/// <returns></returns>
		public static string GetInternalUserName(string anUsername, bool bIgnoreUserDomain)
		{
			// Without domain stripping the name is only trimmed.
			if (!bIgnoreUserDomain)
			{
				return anUsername.Trim();
			}
			AlfaStrArray user_domain = new AlfaStrArray(anUsername, '\\');
			if (user_domain.Count > 1)
			{
				anUsername = user_domain[user_domain.Count - 1];
			}

			// Only the stripped form is checked for emptiness, so a name ending in a backslash
			// fails here.
			if (anUsername == "")
			{
				throw new AlfaLoginException(AlfaExceptions.INVALID_USERNAME);
			}

			return anUsername.Trim();
		}

		private AlfaUser CheckUser(AlfaLoginInfo anInfo)
		{
			AlfaUser anUser = null;
			if (anInfo.IsVisitor)
			{
				// Visitors need anonymous access on the alias and get an in-memory read-only user
				// that is never stored.
				if (!anInfo.Alias.AllowAnonymousUser)
				{
					throw new AlfaLoginException(AlfaExceptions.UNMANAGED_LOGIN_EXCEPTION, Tr.Translate("Login for anonymous user has been denied."), "");
				}
				anUser = new AlfaUser("VISITOR");
				anUser.CurrentProfile.Name = "VISITOR";
				anUser.TechName = "VISITOR";
				anUser.CurrentProfile.Type = UserProfileType.ReadOnly;
				anUser.Type = UserType.Visitor;
				anUser.ID = AlfaGuid.New();//Is necessary for managing visitor session with cross model (avoid to change sessionid)
				anUser.LoginIp = anInfo.LoginIp;
				return anUser;
			}
			if (anInfo.IsSysAdmin)
			{
				// The system administrator skips the lookup and password checks; only the default
				// mandate is set.
				AlfaUser sysAdmin = AlfaUser.CreateSysAdmin();
				this.ms.MandateManager.SetDefaultMandate(sysAdmin);
				return sysAdmin;
			}
			// The name is normalized before the lookup, which also updates anInfo.
			anInfo.Username = GetInternalUserName(anInfo.Username, anInfo.Alias.ServerOptions.IgnoreUserDomain);
			anUser = this.ReadUser(anInfo.Username);
			try
			{
				// SSO users skip the password check below.
				bool bCheckUserPassword = anInfo.IsSSOUser;
				if (anUser == null)
				{
					// An unknown name is an error unless the login is single sign-on and anonymous
					// users are allowed.
					if (!anInfo.IsSSOUser)
					{
						throw new AlfaLoginException(AlfaExceptions.INVALID_USERNAME);
					}
					if (!anInfo.Alias.AllowAnonymousUser)
					{
						throw new AlfaLoginException(AlfaExceptions.INVALID_USERNAME_ADEXCEPTION);
					}
					// Unknown SSO users are stored as Anonymous with a generated password whose
					// plain value is not returned, then given profiles.
					anUser = new AlfaUser(anInfo.Username);
					anUser.Type = UserType.Anonymous;
					anUser.CurrentLogin = DateTime.Now;
					anUser.PersonName = anInfo.Username;
					anUser.LoginIp = anInfo.LoginIp;
					this.InsertUser(anUser);

					if (!anUser.IsSysAdmin)
					{
						// Writes the generated hash and salt to the new user's login detail in a
						// separate transaction.
						ms.StartInMemoryTransaction(true);
						bool okCommit = false;
						try
						{
							AlfaInstance aInstance = GetUserLoginDetailInstanceForUpdate(anUser);
							if (aInstance != null)
							{
								string enPwd, salt;
								GenerateInitPasswordAndCheckEnforceCriteria(ms, anUser.Reference, out enPwd, out salt);

								aInstance.PutValue("PASSWORD", enPwd);
								aInstance.PutValue("PASSWORD_ID", salt);
							}
							okCommit = true;
						}
						finally
						{
							ms.EndInMemoryTransaction(okCommit, false);
						}

					}

					try
					{
						// Profile errors are only logged, so the login still succeeds.
						this.AttachProfilesToAnonymousUser(anUser);
					}
					catch (Exception ex)
					{
						QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
					}
					return anUser.CreateSessionUser();
				}

				// NoAccess users are refused; stored Anonymous users still need anonymous access
				// allowed on the alias.
				if (anUser.Type == UserType.NoAccess)
				{
					throw new AlfaLoginException(AlfaExceptions.VISITOR_LOGIN_DENIED);
				}
				if (anUser.Type == UserType.Anonymous)
				{
					//Con external security?
					if (!anInfo.Alias.AllowAnonymousUser)
					{
						throw new AlfaLoginException(AlfaExceptions.INVALID_USERNAME_ADEXCEPTION);
					}
					try
					{
						this.AttachProfilesToAnonymousUser(anUser);
					}
					catch (Exception ex)
					{
						QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
					}
				}
				//User Found
				anUser.CurrentLogin = DateTime.Now;
				anUser.LoginIp = anInfo.LoginIp;
				// An ExpireDate before today ends the login; MinValue means no expiry.
				if (anUser.ExpireDate != DateTime.MinValue)
				{
					if (DateTime.Today > anUser.ExpireDate)
						throw new AlfaLoginException(AlfaExceptions.UNMANAGED_LOGIN_EXCEPTION, Tr.Translate("Your trial account has expired."), "");
				}
				// Se devo controllare la password...
				if (anInfo.IsCheckPassword && !bCheckUserPassword)
				{
					// At or above the failed-login limit the login is locked before the password
					// is even checked.
					if (ms.Alias.ServerOptions.MaxFailedLogins > 0 && anUser.FailedLoginCount >= ms.Alias.ServerOptions.MaxFailedLogins)
					{
						//login bloccato
						throw new AlfaLoginException(AlfaExceptions.LOGIN_LOCKED);
					}
					bool bChangePassword = false;
					bool bValidPassword = this.CheckPassword(anUser, anInfo.Password, out bChangePassword);
					if (!bValidPassword)
					{
						//Se il server lo richiede aumento il conteggio delle login fallite e lo salvo..
						if (ms.Alias.ServerOptions.MaxFailedLogins > 0)
						{
							// A wrong password raises the count and saves it when the caller wants
							// the login detail updated.
							anUser.IncrementFailedLoginCount(ms.Alias.ServerOptions.MaxFailedLogins);
							if (anInfo.UpdateUserLoginDetail)
							{
								this.UpdateUserLoginDetail(anUser, false);
							}
						}
						throw new AlfaLoginException(AlfaExceptions.INVALID_PASSWORD_EXCEPTION);
					}
					// A correct password resets a non-zero count.
					if (ms.Alias.ServerOptions.MaxFailedLogins > 0 && anUser.FailedLoginCount > 0)
					{
						anUser.FailedLoginCount = 0;
						if (anInfo.UpdateUserLoginDetail)
						{
							this.UpdateUserLoginDetail(anUser, false);
						}
					}
					//Se sono vere una delle due, forzo il change password
					anUser.ChangePassword = anUser.ChangePassword || bChangePassword;
					// With a password interval, a user with no expiry date gets one. Example: an
					// interval of 90 on an unset date gives today plus 90 days; a date on or
					// before today forces a change.
					int num = anInfo.Alias.ServerOptions.PasswordInterval;
					if (num > 0)
					{
						if (anUser.PasswordExpireDate == DateTime.MinValue)
						{
							anUser.PasswordExpireDate = System.DateTime.Today.AddDays(num);
						}
					}

					if (anUser.PasswordExpireDate != DateTime.MinValue)
					{
						if (anUser.PasswordExpireDate <= DateTime.Today)
						{
							anUser.ChangePassword = true;
						}
					}
				}

				//Aggiorno le info sul login detail
				try
				{
					// Errors while updating the login detail are logged, not thrown.
					if (anInfo.UpdateUserLoginDetail)
					{
						this.UpdateUserLoginDetail(anUser);
					}
				}
				catch (Exception ex)
				{
					QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.General, ex.Message, ex);
				}
				//aggiorno le info sui dati globali
				
				ms.GlobalFilterManager.CreateUserGlobalDataInstance(anUser);

				//Creo un oggetto che verrà memorizzato nella User Session
				anUser = anUser.CreateSessionUser();

				//Eseguo il login
				ms.MandateManager.SetDefaultMandate(anUser);
				return anUser;
			}
			finally
			{
				if (anUser != null)
				{
					// Clears a default profile the user may not run, on whatever object anUser
					// holds when leaving, including after an exception.
					if (!anUser.ExecutableProfiles.Contains(anUser.UserSettings.DefaultProfile))
					{
						anUser.UserSettings.DefaultProfile = "";
					}
				}
			}
		}

		public bool CheckPassword(AlfaUser user, string plainPassword, out bool bChangePassword)
		{
			string dbPassword = "";
			string dbSalt = "";
			bChangePassword = false;


			// carica dal DB le password associate all'utente...
			if (ms.FindClassByName(CLASS_USERLOGIN_DETAIL) == null)
			{
				// Without the login detail class the hash lives on Person, with PASSWORD_ID only
				// when that column exists.
				bool bPasswordId = ms.Context.HasProperty("Person", "PASSWORD_ID");
				string pidString = "";
				if (bPasswordId)
				{
					pidString = "PASSWORD, PASSWORD_ID";
				}
				else
				{
					pidString = "PASSWORD";
				}
				string sql = "SELECT " + pidString + " FROM PERSON WHERE REFSTR = " + user.Reference.ToSqlString();
				AlfaDataSet ds = ms.GetDataSetSql(sql);
				if (ds.Count == 0)
				{
					throw new AlfaLoginException(AlfaExceptions.INVALID_OBJECT_REFERENCE);
				}

				dbPassword = ds.GetString(0, "PASSWORD");
				dbSalt = "";
				if (bPasswordId)
				{
					dbSalt = ds.GetString(0, "PASSWORD_ID");
				}
			}
			else
			{
				// With the class, hash and salt come from the user's login detail row; a missing
				// link or row throws.
				AlfaReference loginUserDetailRef = ms.Context.GetRefValue(user.Reference, "LOGINDETAIL");
				if (loginUserDetailRef.IsEmpty)
				{
					throw new AlfaLoginException(AlfaExceptions.USER_LOGIN_DETAILS_NOT_AVAILABLE);
				}
				string sql = "SELECT PASSWORD, PASSWORD_ID FROM " + CLASS_USERLOGIN_DETAIL + " WHERE REFSTR = " + loginUserDetailRef.ToSqlString();
				AlfaDataSet ds = ms.GetDataSetSql(sql);
				if (ds.Count > 0)
				{
					dbPassword = ds.GetString(0, "PASSWORD");
					dbSalt = ds.GetString(0, "PASSWORD_ID");
				}
				else
				{
					throw new AlfaLoginException(AlfaExceptions.USER_LOGIN_DETAILS_NOT_AVAILABLE);
				}
			}

			// An empty input against an empty stored hash is accepted.
			if (string.IsNullOrWhiteSpace(plainPassword) && string.IsNullOrWhiteSpace(dbPassword))
			{//both are empty
				return true;
			}

			//controllo se le due password sono uguali...
			bool bCheckResult = false;

			//"new user" case, both password and salt are non empty
			if (!string.IsNullOrWhiteSpace(dbSalt))
			{
				//Ensamble and check against salted and hashed input from db/hashed plain password
				bCheckResult = AlfaPasswordCryptoUtils.Equals(plainPassword, dbSalt, dbPassword);
			}
			//"user created before release 11.9.1.0" case
			//caso di aggiornamento alla 11.7.5.3, avevamo apportato una modifica per la gestione della codifica
			//per alcuni caratteri speciali: se la password generata è uguale tentiamo anche il match con la stringa codificata
			else
			{
				// This unsalted path sets bChangePassword whether or not the passwords match; the
				// next ChangePassword then stores a salted hash.
				string encryptedPwd = QuanoLix.AlfaCryptographyManager.EncryptPasswordToString(plainPassword);

				//matching encrypted plain against db value
				bCheckResult = QuanoLix.AlfaCryptographyManager.Equals(encryptedPwd, dbPassword);
				if (!bCheckResult)
				{
					//maybe db value got invalid XML chars, so remove them to get a potential match...
					encryptedPwd = encryptedPwd.CleanInvalidXmlChars();
					bCheckResult = QuanoLix.AlfaCryptographyManager.Equals(dbPassword, encryptedPwd);
				}
				//per utenze create prima della modifica "with random salt generation" forziamo il cambio password
				bChangePassword = true;
			}

			return bCheckResult;
		}

		/// <summary>
		/// checks whether credential are valid for "empty" password comparison
		/// </summary>
		/// <param name="userReference"></param>
		/// <returns></returns>
		/// <exception cref="AlfaLoginException"></exception>
		public bool IsUserPasswordEmpty(AlfaReference userReference)
		{
			// carica dal DB le password associate all'utente...
			string dbPassword = "";
			string dbSalt = "";
			// Compares the empty string against the stored hash with the same lookup and rules as
			// CheckPassword, but without the change flag.
			string loginPassword = "";

			//based on "new"/"old" user
			if (ms.FindClassByName(CLASS_USERLOGIN_DETAIL) == null)
			{
				//"old" user
				bool bPasswordId = ms.Context.HasProperty("Person", "PASSWORD_ID");
				string pidString = "";
				if (bPasswordId)
				{
					pidString = "PASSWORD, PASSWORD_ID";
				}
				else
				{
					pidString = "PASSWORD";
				}
				string sql = "SELECT " + pidString + " FROM PERSON WHERE REFSTR = " + userReference.ToSqlString();
				AlfaDataSet ds = ms.GetDataSetSql(sql);
				if (ds.Count == 0)
				{
					throw new AlfaLoginException(AlfaExceptions.INVALID_OBJECT_REFERENCE);
				}

				dbPassword = ds.GetString(0, "PASSWORD");
				dbSalt = "";
				if (bPasswordId)
				{
					dbSalt = ds.GetString(0, "PASSWORD_ID");
				}
			}
			else
			{
				//"new" user
				AlfaReference loginUserDetailRef = ms.Context.GetRefValue(userReference, "LOGINDETAIL");
				if (loginUserDetailRef.IsEmpty)
				{
					throw new AlfaLoginException(AlfaExceptions.USER_LOGIN_DETAILS_NOT_AVAILABLE);
				}
				string sql = "SELECT PASSWORD, PASSWORD_ID FROM " + CLASS_USERLOGIN_DETAIL + " WHERE REFSTR = " + loginUserDetailRef.ToSqlString();
				AlfaDataSet ds = ms.GetDataSetSql(sql);
				if (ds.Count > 0)
				{
					dbPassword = ds.GetString(0, "PASSWORD");
					dbSalt = ds.GetString(0, "PASSWORD_ID");
				}
				else
				{
					throw new AlfaLoginException(AlfaExceptions.USER_LOGIN_DETAILS_NOT_AVAILABLE);
				}
			}

			// A blank stored hash counts as empty.
			if (string.IsNullOrWhiteSpace(loginPassword) && string.IsNullOrWhiteSpace(dbPassword))
			{//both are empty
				return true;
			}

			//controllo se le due password sono uguali...
			bool bCheckResult = false;

			//"new user" case, both password and salt are non empty
			if (!string.IsNullOrWhiteSpace(dbSalt))
			{
				//Ensamble and check against salted and hashed input from db/hashed plain password
				bCheckResult = AlfaPasswordCryptoUtils.Equals(loginPassword, dbSalt, dbPassword);
			}
			//"user created before release 11.9.1.0" case
			//caso di aggiornamento alla 11.7.5.3, avevamo apportato una modifica per la gestione della codifica
			//per alcuni caratteri speciali: se la password generata è uguale tentiamo anche il match con la stringa codificata
			else
			{
				string encryptedPwd = QuanoLix.AlfaCryptographyManager.EncryptPasswordToString(loginPassword);

				//matching encrypted plain against db value
				bCheckResult = QuanoLix.AlfaCryptographyManager.Equals(encryptedPwd, dbPassword);
				if (!bCheckResult)
				{
					//maybe db value got invalid XML chars, so remove them to get a potential match...
					encryptedPwd = encryptedPwd.CleanInvalidXmlChars();
					bCheckResult = QuanoLix.AlfaCryptographyManager.Equals(dbPassword, encryptedPwd);
				}
			}

			return bCheckResult;
		}

		public bool IsPasswordEmpty(string storedPWd, string storedSalt)
		{
			// Same comparison on values the caller supplies, instead of a database lookup.
			string loginPassword = "";

			//based on "new"/"old" user
			if (ms.FindClassByName(CLASS_USERLOGIN_DETAIL) == null)
			{
				//"old" user
				ms.Context.HasProperty(CLASS_USER, "PASSWORD_ID");
			}

			if (string.IsNullOrWhiteSpace(loginPassword) && string.IsNullOrWhiteSpace(storedPWd))
			{//both are empty
				return true;
			}

			//controllo se le due password sono uguali...
			bool bCheckResult = false;

			//"new user" case, both password and salt are non empty
			if (!string.IsNullOrWhiteSpace(storedSalt))
			{
				//Ensamble and check against salted and hashed input from db/hashed plain password
				bCheckResult = AlfaPasswordCryptoUtils.Equals(loginPassword, storedSalt, storedPWd);
			}
			//"user created before release 11.9.1.0" case
			//caso di aggiornamento alla 11.7.5.3, avevamo apportato una modifica per la gestione della codifica
			//per alcuni caratteri speciali: se la password generata è uguale tentiamo anche il match con la stringa codificata
			else
			{
				string encryptedPwd = QuanoLix.AlfaCryptographyManager.EncryptPasswordToString(loginPassword);

				//matching encrypted plain against db value
				bCheckResult = QuanoLix.AlfaCryptographyManager.Equals(encryptedPwd, storedPWd);
				if (!bCheckResult)
				{
					//maybe db value got invalid XML chars, so remove them to get a potential match...
					encryptedPwd = encryptedPwd.CleanInvalidXmlChars();
					bCheckResult = QuanoLix.AlfaCryptographyManager.Equals(storedPWd, encryptedPwd);
				}
			}

			return bCheckResult;
		}


		public AlfaReference CreateAnonymousLoginDetail(AlfaUser anUser)
		{
			bool bNeedCommit = (ms.GetActiveTransaction() == null);
			if (bNeedCommit)
			{
				ms.StartInMemoryTransaction(true);
			}
			QuanoLix.LogHelper.WriteInfo(QuanoLix.LogSubjects.Settings, "CreateAnonymousLoginDetail - started.", nameof(CreateAnonymousLoginDetail));
			AlfaReference aInstanceRef = AlfaReference.Empty;
			bool bOk = false;
			try
			{
				// Each call creates a new row recording the web session, sub-session, IP, login
				// session ID and login time.
				AlfaInstance aInstance = ms.Context.CreateInstance(CLASS_ANONYMOUSLOGIN_DETAIL);
				if (aInstance == null)
				{
					throw new AlfaModelSourceException(AlfaExceptions.CLASS_NOT_FOUND_EXCEPTION, CLASS_USERLOGIN_DETAIL);
				}
				aInstanceRef = aInstance.Reference;
				ms.PutValue(aInstanceRef, "WEBSESSIONID", this.ms.WebSessionID);
				ms.PutValue(aInstanceRef, "WEBSUBSESSIONID", this.ms.WebSubsessionID);
				ms.PutValue(aInstanceRef, "LAST_LOGIN_IP", anUser.LoginIp);
				ms.PutValue(aInstanceRef, "LOGIN_SESSIONID", anUser.LoginSessionID);
				ms.PutValue(aInstanceRef, "LASTLOGIN", anUser.CurrentLogin);
				bOk = true;
			}
			finally
			{
				if (bNeedCommit)
				{
					ms.EndInMemoryTransaction(bOk, false);
				}
			}
			// Returns the new reference; a creation failure throws instead.
			return aInstanceRef;
		}

		public void UpdateAnonymousLogicDetail(AlfaReference anAnonymousRef, AlfaUser anUser)
		{
			// Only users with a license policy and a non-error validation result are recorded.
			if (anUser == null
				|| anUser.LicenseValidationState == null
				|| AlfaReference.IsNullOrEmpty(anUser.LicenseValidationState.PolicyReference)
				|| anUser.LicenseValidationState.Result == AlfaLicenseValidationState.Results.Error)
			{
				return;
			}

			bool bNeedCommit = (ms.GetActiveTransaction() == null);
			if (bNeedCommit)
			{
				ms.StartInMemoryTransaction(true);
			}

			bool bOk = true;

			try
			{
				AlfaInstance aInstance = ms.GetInstanceForUpdate(anAnonymousRef);
				bOk = true;
				if (aInstance != null)
				{
					// A reference with no instance is skipped silently.
					aInstance.PutValue("ALFA_LICENSE_POLICY", anUser.LicenseValidationState.PolicyReference);
				}
			}
			finally
			{
				if (bNeedCommit)
				{
					ms.EndInMemoryTransaction(bOk, false);
				}
			}
		}

		public AlfaRefArray GetAllUserRefs()
		{
			string sql = "SELECT REFSTR FROM " + AlfaUser.AlfaClass;
			AlfaDataSet ds = ms.GetDataSetSql(sql);
			// Row references are taken from the REFSTR column, so the result lists every Person
			// reference.
			ds.SetRowReferenceFromColumn("REFSTR");

			return ds.GetRowsReferences();
		}
	}
}
