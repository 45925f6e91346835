using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Handler for the dataset listing a user's profiles. Adding and removing rows attaches or
    /// detaches a profile on the user who is the base object.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")] // !!
    public class USER_Profiles_DataSet : ObjectRelationDataSet
	{
		#region c'tor

		public USER_Profiles_DataSet()
		{
		}

		#endregion

		#region event handlers

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]   // !!
        public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			base.OnGetData( anObject );
		}

        /// <summary>
        /// This event is triggered when an instance is added
        /// to an object data set.
        /// </summary>
        /// <param name="anObject">The AlfaPresentationObject
        /// object for which this event is raised.</param>
        /// <param name="anInfo">The AlfaActionInfo
        /// object with information about the user action causing 
        /// this event.</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]   // !!
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference userProfileRef = anInfo.Reference;
                // The base reference is the user and the acted-on row is the profile.
                AlfaReference userRef = anObject.BaseReference;

                // Anonymous users are refused before any change, and the exception's message
                // reaches the user through the catch below.
                if (Cntx.GetIntValue(userRef, "TYPE") == (int)UserType.Anonymous)
                    throw new AlfaSolutionException(SolTr.Translate("User profiles cannot be assigned to an anonymous user. You must change the user to a named user in order to assign user profiles."));

                AlfaUserManager usrMgr = new AlfaUserManager(Cntx.ModelSource);
                usrMgr.AttachProfile(userRef, userProfileRef);
            }
            catch (Exception ex)
            {
                // Errors are shown in the object's error state instead of being rethrown to the
                // framework.
                anObject.ErrorState.SetError(ex.Message);
            }
        }

        /// <summary>
        /// This event is triggered when an instance is removed
        /// from an object data set.
        /// </summary>
        /// <param name="anObject">The AlfaPresentationObject
        /// object for which this event is raised.</param>
        /// <param name="anInfo">The AlfaActionInfo
        /// object with information about the user action causing 
        /// this event.</param>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]    // !!
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference userProfileRef = anInfo.Reference;
                AlfaReference userRef = anObject.BaseReference;

                // Detaching has no anonymous check; any base user is passed straight to the
                // manager.
                AlfaUserManager usrMgr = new AlfaUserManager(Cntx.ModelSource);
                usrMgr.DetachProfile(userRef, userProfileRef);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.SetError(ex.Message);
            }
        }

		#endregion
	}
}
