/*
 * Declares callback signatures for parent activation, bookmark selection and bookmark navigation
 * by name, and user operations and updates; only the first two are internal.
 */
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace AlfaDesign
{
	#region Delegates

	//void handlers
	internal delegate void ParentActivationEvent();
	internal delegate void BookmarkSelectionEvent(string aBookmarkName);
	public delegate void BookmarkNavigationEventHandler(string aBookmarkName);
	public delegate void UserOperationHook(AlfaUserDataSetPanel.Operations oper, AlfaUser aUser);
	public delegate void UserUpdateHook();

	#endregion
}
