/*
 * Relays designer requests to whatever is subscribed to EventHandler, each as an AlfaDesignEvent
 * that pairs an AlfaDesignEventType with one payload object. Every request method takes the same
 * path: check for a subscriber, build the event, and invoke it synchronously, so all the work
 * happens inside the subscriber before the method returns. With no subscriber, every request call
 * does nothing. The class also exposes state that other code reads through it: the model source
 * and property grid passed to the constructor, and a document list and an error list it creates
 * itself but never changes.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace BellaTra 
{
	/// <summary>
	/// Turns designer requests into TorlafenDesignEvent calls on a single EventHandler, so the
	/// designer code never touches the host window directly.
	/// </summary>
	public class AlfaDesignManager 
	{
		/// <summary>
		/// Set once by the constructor and exposed only through ModelSource; the argument is not
		/// checked, so a null is handed on as is.
		/// </summary>
		private AlfaModelSource ms;
        private AlfaPropertyGrid propertyGrid;

        /// <summary>
        /// Every request method invokes this delegate directly. With several handlers attached,
        /// they run in subscription order, and an exception from one stops the rest and reaches the
        /// caller of the request method.
        /// </summary>
        public event AlfaDesignEventHandler EventHandler;

		/// <summary>
		/// Stores both references as given, without validation; requests raised before any handler
		/// subscribes are simply dropped.
		/// </summary>
		public AlfaDesignManager(AlfaModelSource aMS, AlfaPropertyGrid aPropGrid)
		{
			this.ms = aMS;
			this.propertyGrid = aPropGrid;
		}

		public AlfaModelSource ModelSource
		{
			get { return ms; } 
		}

        /// <summary>
        /// The payload is null here, and for every other request built with null below, so handlers
        /// must not expect an object for these types.
        /// </summary>
        public void Rescan()
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.Rescan, null));
        }

        /// <summary>
        /// The menu strip itself is the payload and the manager keeps no record of it, so
        /// RemoveMenu later relies on the subscriber to match the owner object it is given.
        /// </summary>
        public void AddMenu(MenuStrip aMenu)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.AddMenu, aMenu));
        }

        public void RemoveMenu(object anOwner)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.RemoveMenu, anOwner));
        }

        /// <summary>
        /// Toolbar slots 1 and 2 use separate event types with the same shape: a ToolStrip to add,
        /// an owner object to remove.
        /// </summary>
        public void AddToolBar1(ToolStrip aToolBar)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.AddToolBar1, aToolBar));
        }

        public void RemoveToolBar1(object anOwner)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.RemoveToolBar1, anOwner));
        }

        public void AddToolBar2(ToolStrip aToolBar)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.AddToolBar2, aToolBar));
        }

        public void RemoveToolBar2(object anOwner)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.RemoveToolBar2, anOwner));
        }

		/// <summary>
		/// Each of the four numbered status slots has its own event type; the string, null
		/// included, is passed through untouched.
		/// </summary>
		public void SetStatusString1(string aStr)
		{
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.StatusString1, aStr));
		}

		public void SetStatusString2(string aStr)
		{
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.StatusString2, aStr));
		}

		public void SetStatusString3(string aStr)
		{
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.StatusString3, aStr));
		}

        public void SetStatusString4(string aStr)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.StatusString4, aStr));
        }

		/// <summary>
		/// The caption goes out as an event; the propertyGrid field is not used here.
		/// </summary>
		public void SetGridCaption(string aStr)
		{
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.GridCaption, aStr));
		}

		/// <summary>
		/// Only a notification carrying a string; nothing is removed from Documents.
		/// </summary>
		public void DocumentClosed(string aStr)
		{
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.DocumentClosed, aStr));
		}

		public void ClearDocumentContainer()
		{
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.ClearDocumentContainer, null));
		}

		/// <summary>
		/// The AlfaClass is the payload; whether any editor is produced depends wholly on the
		/// subscriber.
		/// </summary>
		public void GenerateCustomEditor(AlfaClass aClass)
		{
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.GenerateCustomEditor, aClass));
		}

		/// <summary>
		/// Info, warning and error messages differ only in event type; nothing is shown unless a
		/// subscriber shows it.
		/// </summary>
		public void ShowInfo(string aMessage)
		{
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.ShowInfo,aMessage));
		}

		public void ShowWarning(string aMessage)
		{
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.ShowWarning, aMessage));
		}

		public void ShowError(string aMessage)
		{
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.ShowError, aMessage));
		}

        public void SaveChanges()
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.SaveChanges, null));
        }

        public void SetMetaModelChanged()
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.MetaModelChanged, null));
        }

        /// <summary>
        /// The exception object itself is the payload, so the subscriber receives its full details
        /// rather than just a message.
        /// </summary>
        public void HandleSaveChangesError(Exception ex)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.HandleSaveChangesError, ex));
        }

        public AlfaPropertyGrid PropertyGrid
        {
            get { return propertyGrid; }
        }

        /// <summary>
        /// Created empty with the manager and never filled or cleared in this class. The getter
        /// hands out the live list, so every holder of the manager sees the same contents.
        /// </summary>
        private ArrayList documents = new ArrayList();

        public ArrayList Documents
        {
            get { return documents; }
        }

        /// <summary>
        /// Like Documents, this is one shared instance exposed by reference and not written here.
        /// </summary>
        AlfaStrArray errors = new AlfaStrArray();

        public AlfaStrArray Errors
        {
            get { return errors; }
        }

        /// <summary>
        /// None of the document requests updates the documents list, so keeping that list in step
        /// is left to other code.
        /// </summary>
        public void AddDocument(System.Windows.Forms.Control aDocControl)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.AddDocument, aDocControl));
        }

        public void DocumentChanged(System.Windows.Forms.Control aDocControl)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.DocumentChanged, aDocControl));
        }

        public void SelectDocument(System.Windows.Forms.Control aDocControl)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.SelectDocument, aDocControl));
        }

        public void RemoveDocument(System.Windows.Forms.Control aDocControl)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.RemoveDocument, aDocControl));
        }

        public void RemoveAllDocuments()
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.RemoveAllDocuments, null));
        }

        public void RescanDocuments()
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.RescanDocuments, null));
        }

        /// <summary>
        /// Takes an untyped object, as ReopenDatabase does, so the subscriber must check the
        /// payload type itself.
        /// </summary>
        public void RescanDocument(object anObj)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.RescanDocument, anObj));
        }

        public void ReopenDatabase(object anObj)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.ReopenDatabase, anObj));
        }

        public void RescanDesignExplorers()
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.RescanDesignExplorers, null));
        }

        public void MetamodelSynchronized()
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.MetaModelSynchronized, null));
        }

        public void OpenWebAppDesignPage(string aPage)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.OpenWebAppDesignPage, aPage));
        }

        public void OpenWebExpandPage(string aPage)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.OpenWebExpandPage, aPage));
        }

        /// <summary>
        /// Accepts only an IPresentationObject, while ObjectDeleted takes any object; both are
        /// forwarded unchanged.
        /// </summary>
        public void FindDesignObject(IPresentationObject anObject)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.FindDesignObject, anObject));
        }

        public void ObjectDeleted(object anObject)
        {
            if (EventHandler != null)
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.ObjectDeleted, anObject));
        }
        /// <summary>
        /// Show and hide carry no payload, and the propertyGrid field is not read, so which grid is
        /// affected is up to the subscriber.
        /// </summary>
        public void ShowPropertyGrid()
        {
            if (EventHandler != null)
            {
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.ShowPropertyGrid, null));
            }
        }

        public void HidePropertyGrid()
        {
            if (EventHandler != null)
            {
                EventHandler(new AlfaDesignEvent(AlfaDesignEventType.HidePropertyGrid, null));
            }

        }
    }
}
