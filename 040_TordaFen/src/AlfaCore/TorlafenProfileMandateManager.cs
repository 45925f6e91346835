/*
 * Keeps editable in-memory lists of user profiles and mandates for a model source and writes
 * changes back. The read methods append database rows to the lists. The create and remove methods
 * edit the lists, and removing a persisted item records its reference. The save methods delete the
 * recorded items, write new or changed ones, and clear the Changed flags only when the write
 * succeeds. Creating a mandate is gated by CheckMandateCount and assigns the lowest free id from 1
 * to 31.
 */
using System;
using System.Collections;
using System.Globalization;

namespace AlfaCore{
	public class AlfaProfileMandateManager
	{

		AlfaModelSource ms = null;           
		AlfaUserProfileArray profiles= new AlfaUserProfileArray();
		/// <summary>
		/// These hold references of persisted items that were taken out of the lists; the next save
		/// deletes them and then empties the list.
		/// </summary>
		AlfaRefArray removedProfiles = new AlfaRefArray();
		AlfaMandateArray mandates = new AlfaMandateArray();
		AlfaRefArray removedMandates = new AlfaRefArray();
        
		public AlfaProfileMandateManager(AlfaModelSource aModelSource)
		{
			ms = aModelSource;
		}
		
        public AlfaUserProfileArray Profiles
		{
			get
			{
				return profiles;
			}
		}
		
        public AlfaMandateArray Mandates
		{
			get
			{
				return mandates;
			}
		}

        /// <summary>
        /// Pending removals are dropped too, so deletions that have not been saved are lost.
        /// </summary>
        public void Clear()
		{
			profiles.Clear();
			mandates.Clear();
			removedProfiles.Clear();
			removedMandates.Clear();
        }

        /// <summary>
        /// Appends without clearing, so call Clear before reloading to avoid duplicates. If the
        /// model has no ALFA_USERPROFILE class, nothing is read.
        /// </summary>
        public void ReadProfilesFromDatabase()
		{
			AlfaClass profileClass = ms.FindClassByName("ALFA_USERPROFILE");
			if(profileClass == null)
			{
				return;
			}
			AlfaSql sql = new AlfaSql("ALFA_USERPROFILE","","");
			AlfaDataSet ds = ms.GetDataSet(sql);
			AlfaInstRefArray irefs = new AlfaInstRefArray(ds.GetRowsReferences());
			ms.GetInstances(irefs);
			for(int i = 0; i < irefs.Count; i++)
			{
				AlfaInstance inst = irefs[i].Instance;
				if(inst != null)
				{
					AlfaUserProfile prof = new AlfaUserProfile();
					prof.ReadFromInstance(inst,ms);
					profiles.Add(prof);
				}
			}
			profiles.Sort();

			ms.FlushClassInstances(profileClass);
		}

		/// <summary>
		/// success becomes true only after every write and deletion. If anything throws, the
		/// transaction is ended with false, the exception propagates and every Changed flag stays
		/// set.
		/// </summary>
		public void SaveProfilesIntoDatabase()
		{
			AlfaClass profileClass = ms.FindClassByName("ALFA_USERPROFILE");
			if(profileClass == null)
			{
				return;
			}
			ms.StartInMemoryTransaction(true);
			bool success = false;
			try
			{
				ms.FlushClassInstances(profileClass);
				for(int i=0; i < profiles.Count; i++)
				{
					AlfaUserProfile prof = (AlfaUserProfile)profiles[i];
					// Only new profiles (empty Reference) and those marked Changed are written.
					if(prof.Reference.IsEmpty || prof.Changed)
					{
						AlfaInstance inst = null;
						if(prof.Reference.IsEmpty)
						{
							inst = ms.CreateInstance(profileClass);
						}
						else
						{
							AlfaInstRef iref = new AlfaInstRef(prof.Reference);
							ms.GetInstanceForUpdate(iref);
							inst = iref.Instance;
						}
						// The name is read before and after SaveIntoInstance to detect a rename.
						string OldName = ms.Context.GetStrValue(inst, "NAME");
						prof.SaveIntoInstance(inst);
						string NewName = ms.Context.GetStrValue(inst, "NAME");
						// On a rename, user settings whose DEFAULT_PROFILE holds the old name are
						// pointed at the new one. Quotes are doubled for the SQL literal, so
						// O'Neil becomes 'O''Neil'. The current user's in-memory profile entry and
						// default profile are renamed as well.
						if(!OldName.Equals(NewName))
						{
							AlfaUpdateSql sqlUpdateSettings = new AlfaUpdateSql("ALFA_USER_SETTINGS");
							sqlUpdateSettings.Update = String.Format("DEFAULT_PROFILE = '{0}'",(NewName ?? string.Empty).Replace("'", "''"));
							sqlUpdateSettings.Where = String.Format("DEFAULT_PROFILE = '{0}'",OldName.Replace("'", "''"));
							ms.ExecuteCommandSql(sqlUpdateSettings);

							if(ms.User != null)
							{
								AlfaUserProfileInfo NewInfo = ms.User.ExecutableProfiles.Find(OldName);
								if(NewInfo != null)
								{
									NewInfo.Name = NewName;
								}
								if(ms.User.UserSettings.DefaultProfile.Equals(OldName))
								{
									ms.User.UserSettings.DefaultProfile = NewName;
								}
							}
						}
					}
				}
				// do note that the removed profiles are deleted after modifications
				for(int i = 0; i < removedProfiles.Count; i++)
				{
					ms.DeleteInstanceCascade(new AlfaInstRef(removedProfiles[i]));
				}
				removedProfiles.Clear();
				success = true;
            }
			finally
			{
				ms.EndInMemoryTransaction(success,false);
			}
			if(success)
			{
				for(int i=0; i < profiles.Count; i++)
				{
					AlfaUserProfile prof = (AlfaUserProfile)profiles[i];
					prof.Changed = false;
				}

			}
		}
		
        /// <summary>
        /// Appends one AlfaMandate per row without clearing the list first.
        /// </summary>
        public void ReadMandatesFromDatabase()
		{
			AlfaClass mandateClass = ms.FindClassByName("ALFA_MANDATE");
			if(mandateClass == null)
			{
				return;
			}
			AlfaSql sql = new AlfaSql("ALFA_MANDATE","NAME,ID,SECURITY,DESCRIPTION","ID");
			AlfaDataSet ds = ms.GetDataSet(sql);
			for(int i = 0; i < ds.Count; i++)
			{
				AlfaMandate mand = new AlfaMandate(ds[i].Reference,ds.GetString(i,"NAME"),ds.GetInt(i,"ID"),ds.GetString(i,"SECURITY"));
				mand.Description = ds.GetString(i,"DESCRIPTION");
				mandates.Add(mand);
			}
		}

		/// <summary>
		/// The deletions below run before the transaction starts, so its success flag does not
		/// cover them. Inside the transaction, only existing mandates marked Changed get NAME,
		/// SECURITY and DESCRIPTION written; ID is never written here.
		/// </summary>
		public void SaveMandatesIntoDatabase()
		{
			AlfaClass mandateClass = ms.FindClassByName("ALFA_MANDATE");
			if(mandateClass == null)
			{
				return;
			}
			// removed mandates are deleted first
			for(int i = 0; i < removedMandates.Count; i++)
			{
				ms.DeleteMandate(removedMandates[i]);
			}
			removedMandates.Clear();

			ms.StartInMemoryTransaction(true);
			bool success = false;
			try
			{
				ms.FlushClassInstances(mandateClass);
				for(int i=0; i < mandates.Count; i++)
				{
					AlfaMandate mand = mandates[i];
					if(mand.Reference.IsEmpty || mand.Changed)
					{
						AlfaInstance inst = null;
						// New mandates pass the outer test but are skipped here; they are created
						// after the transaction.
						if(!mand.Reference.IsEmpty)
						{
							AlfaInstRef iref = new AlfaInstRef(mand.Reference);
							ms.GetInstanceForUpdate(iref);
							inst = iref.Instance;
							inst.PutValue("NAME",mand.Name);
							inst.PutValue("SECURITY",mand.Security);
							inst.PutValue("DESCRIPTION",mand.Description);
						}
					}
				}
				success = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(success,false);
			}
			if(success)
			{
				for(int i=0; i < mandates.Count; i++)
				{
					AlfaMandate mand = mandates[i];
					// A new mandate is created from its name alone. Its reference, and its ID when
					// defined, are copied back; otherwise the id from CreateMandate stays.
					if(mand.Reference.IsEmpty)
					{
						AlfaInstance inst = ms.CreateNewMandate(mand.Name);
						mand.Reference = inst.Reference;
						AlfaIntValue inv = inst.GetIntValue("ID");
						if(inv.Defined())
						{
							mand.Id = inv.Datum;
						}
					}
				}
				for(int i=0; i < mandates.Count; i++)
				{
					AlfaMandate mand = mandates[i];
					mand.Changed = false;
				}
			}
		}

		/// <summary>
		/// A mandate that was never saved has an empty Reference and is simply dropped. A persisted
		/// one is deleted at the next SaveMandatesIntoDatabase.
		/// </summary>
		public void RemoveMandate(AlfaMandate aMandate)
		{
			if(! aMandate.Reference.IsEmpty)
			{
				removedMandates.Add(aMandate.Reference);
			}
			mandates.RemoveObject(aMandate);
		}

		public void RemoveProfile(AlfaUserProfile aProfile)
		{
			if(! aProfile.Reference.IsEmpty)
			{
				removedProfiles.Add(aProfile.Reference);
			}
			profiles.RemoveObject(aProfile);
		}
		/// <summary>
		/// Returns the prefix if no profile uses it, otherwise the first free prefix_n with n
		/// counting from 1. With "Admin" and "Admin_1" taken, it returns "Admin_2". Matching is
		/// case-sensitive.
		/// </summary>
		public string GetProfileUniqueName(string aPrefix)
		{
			Hashtable profileHash = new Hashtable();
			for(int i=0; i < profiles.Count; i++)
			{
				profileHash[profiles[i].Name] = profiles[i];
			}
			if(profileHash[aPrefix] == null)
			{
				return aPrefix;
			}
			int n=1;
			while(true)
			{
				string newName = aPrefix + "_" + n.ToString(CultureInfo.InvariantCulture);
				if(profileHash[newName] == null)
				{
					return newName;
				}
				n = n + 1;
			}
		}

		public string GetMandateUniqueName(string aPrefix)
		{
			Hashtable mandateHash = new Hashtable();
			for(int i=0; i < mandates.Count; i++)
			{
				mandateHash[mandates[i].Name] = mandates[i];
			}
			if(mandateHash[aPrefix] == null)
			{
				return aPrefix;
			}
			int n=1;
			while(true)
			{
				string newName = aPrefix + "_" + n.ToString(CultureInfo.InvariantCulture);
				if(mandateHash[newName] == null)
				{
					return newName;
				}
				n = n + 1;
			}
		}

		/// <summary>
		/// Throws before adding anything when the limit is reached. The new mandate joins the list
		/// first, then takes the lowest id from 1 to 31 unused there, so ids 1, 2 and 4 give 3. At
		/// most 30 other mandates can exist at this point, so one of the 31 ids is always free of
		/// them.
		/// </summary>
		public AlfaMandate CreateMandate(string aNewName)
		{
			CheckMandateCount();
			AlfaMandate m = new AlfaMandate();
			m.Name = GetMandateUniqueName(aNewName);

			mandates.Add(m);
			for(int i=1; i < 32; i++) 
			{
				bool found = false;
				for(int j=0;j < mandates.Count; j++)
				{
					if(mandates[j].Id == i)
					{
						found = true;
						break;
					}
				}
				if(!found)
				{
					m.Id = i;
					break;
				}
			}

			return m;
		}

		/// <summary>
		/// The profile is only added to the list. SaveProfilesIntoDatabase writes it as new while
		/// its Reference is empty.
		/// </summary>
		public AlfaUserProfile CreateProfile(string aNewName)
		{
			AlfaUserProfile p = new AlfaUserProfile();
			p.Name = GetProfileUniqueName(aNewName);
			profiles.Add(p);
			return p;
		}

		/// <summary>
		/// Counts both the in-memory list and the ALFA_MANDATE rows, so unsaved new mandates and
		/// rows never loaded each count toward the limit of 31.
		/// </summary>
		public void CheckMandateCount()
		{
			if(mandates.Count >= 31)
			{
				throw (new AlfaCoreException(Tr.Translate("The maximum number of mandates has been exhausted.")));
			}

			AlfaSql sql = new AlfaSql("ALFA_MANDATE","NAME,ID");
			AlfaDataSet ds = ms.GetDataSet(sql);
			if(ds.Count >= 31)
			{
				throw (new AlfaCoreException(Tr.Translate("The maximum number of mandates has been exhausted.")));
			}
		}

	}
}
