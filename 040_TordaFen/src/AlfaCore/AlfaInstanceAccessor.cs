/*
 * Wraps a model source to fetch instances for viewing or editing and to answer create, delete,
 * edit and rights-setting questions. Failures never propagate. The fetch methods return null and
 * the check methods return false, leaving a message in Error. When the model source has no rights
 * manager, the view, edit, delete and edit-permission checks skip rights entirely. Create and
 * set-rights depend only on whether the current user is read-only.
 */
using System;
using QuanoLix;

namespace AlfaCore
{

//this class is stateful for some objects so it can not be saved between calls
public class AlfaInstanceAccessor
{
	AlfaModelSource ms;
	string error="";
	
	public AlfaInstanceAccessor(AlfaModelSource aMS) 
	{
		ms = aMS;
	}
	
	public string Error
	{
		get
		{
			return error;
		}
	}
	
	/// <summary>
	/// Rights are checked before the fetch, so a denied reference is never loaded. Any exception,
	/// including the denial, ends with a null result and its message in Error.
	/// </summary>
	public AlfaInstance GetInstanceForShow(AlfaReference aRef)
	{
		AlfaInstRef iRef = new AlfaInstRef(aRef);
		try
		{
			if(ms.RightsManager != null)
			{
				if(ms.RightsManager.HasAccessRights(aRef) == false)
				{
					throw new AlfaSolutionException(Tr.Translate("You do not have the access permissions required to view the selected object."));
				}
			}
			ms.GetActualInstance(iRef);
		}
		catch(Exception e)
		{
			iRef.Instance = null;
			error = e.Message;
		}
		return iRef.Instance;
	}
	
	public AlfaInstance GetInstanceForEdit(AlfaReference aRef)
	{
		return GetInstanceForEdit(aRef, false);
	}

	/// <summary>
	/// The instance is fetched for update before rights are checked. On denial, the thrown error is
	/// caught below, so the caller still gets null, with the composed message in Error.
	/// </summary>
	public AlfaInstance GetInstanceForEdit(AlfaReference aRef, bool bCheckRights)
	{
		error = "";
		AlfaInstRef iRef = new AlfaInstRef(aRef);
		try
		{
			ms.GetInstanceForUpdate(iRef);
			
			if(bCheckRights == true && ms.RightsManager != null)
			{
				// Drops short-term rights for this reference before asking for edit rights.
				ms.RightsManager.ForgetShortTermRights(aRef);
				if(ms.RightsManager.HasEditRights(aRef) == false)
				{
					error = 
						Tr.Translate("You do not have permission to edit this object.") + "\r\n" +
						Tr.Translate("Editability of an object is controlled through rights rules, " + 
						"the authorized user, authorized user group, and deputies, and the object's release status.");
					throw new AlfaSolutionException(error);
				}
			}
		}
		catch(Exception e)
		{
			iRef.Instance = null;
			error = e.Message;
		}
		return iRef.Instance;
	}
	
	public bool CanCreateInstance(AlfaClass aClass)
	{
		error = "";
		if(ms.User != null && ms.User.IsReadOnlyUser == true)
		{
			error = Tr.Translate("You do not have the access permissions required to create the object.");
			return false;
		}
		return true;
	}
	
	public bool CanDeleteInstance(AlfaReference aRef)
	{
		
		error = "";
		if(ms.RightsManager != null)
		{
			// The message HasDeleteRights writes through ref error is replaced by the generic text
			// when it returns false.
			if(ms.RightsManager.HasDeleteRights(aRef,ref error) == false)
			{
				error = 
					Tr.Translate("You do not have permissions to delete this object.") + "\r\n" + 
					Tr.Translate("This may be due to the current release status of the object " +
					"or the user group definition of the object.");
				return false;
			}
		}
		return true;
	}
	
	public bool CanEditInstance(AlfaReference aRef)
	{
		error = "";
		if(ms.RightsManager != null)
		{
			if(ms.RightsManager.HasEditRights(aRef) == false)
			{
				error = 
					Tr.Translate("You do not have permissions to edit this object.") + "\r\n" + 
					Tr.Translate("This may be due to the current release status of the object " +
					"or the user group definition of the object.");
				return false;
			}
		}
		return true;
	}
	
	public bool CanSetRights(AlfaReference aRef)
	{
		error = "";
		if(ms.User != null && ms.User.IsReadOnlyUser == true)
		{
			error = "You have no rights to set rights.";
			return false;
		}
		return true;
	}
	
}// end of class
}// end of namespace
