/*
 * Turns an application definition into a presentation object and exposes the application's
 * explorers. Each constructor finds the definition and calls CreateApplication, which first checks
 * the chain of parent objects for the same application, then fills the explorer list with visible,
 * non-excluded explorer definitions sorted by translated caption. AppExplorerItem wraps one
 * explorer definition with its name and translated caption, and AppExplorerItemArray is a typed
 * list of them. IsEqual compares applications by definition name.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;

namespace PrideRen
{
    public class AppExplorerItem
    {
        #region Members

        private AlfaExplorerDef explorerDef = null;
        private string name = "";
        private string caption = "";

        #endregion

        #region Construction
        
        public AppExplorerItem(AlfaExplorerDef aDef)
        {
            explorerDef = aDef;
            name = aDef.Name;
            // The caption is translated once here and kept; it is translated again only when
            // ExplorerDef is set.
            caption = Tr.TranslateMM(aDef.Caption);
        }
        #endregion
        
        #region Public

        public AlfaExplorerDef ExplorerDef
        {
            get { return explorerDef; }
            set 
            { 
                explorerDef = value;
                
                // Assigning null keeps the old name and caption.
                if (value != null)
                {
                    name = value.Name;
                    caption = Tr.TranslateMM(value.Caption);
                }
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }
        
        #endregion
    }
    
    public class AppExplorerItemArray : AlfaObjectArray
    {
        #region Construction

        public AppExplorerItemArray() :base(4)
        { }
        
        public AppExplorerItemArray(int aSize)
            : base(aSize)
        {}

        #endregion
        
        public AppExplorerItem this[int index]
        {
            // Casts each element back to AppExplorerItem; an element of another type makes the
            // getter throw.
            get { return (AppExplorerItem)((ArrayList)this)[index]; }
            set { ((ArrayList)this)[index] = value; }
        }
    }

    public class AlfaPresentationApplication : AlfaPresentationObject
    {
        #region Members

        private AlfaAppDef appDef = null;
        
        private AppExplorerItemArray explorers = new AppExplorerItemArray();
        
        /// <summary>
        /// Copied from the view when one is given; otherwise it stays empty.
        /// </summary>
        string contextArgs = "";
        bool bVisible = true;
        #endregion
        
        #region Construction
        public AlfaPresentationApplication(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            codeHandler = new AlfaPOCodeHandler(this);
            
            if (aView != null)
                contextArgs = aView.ContextArgs;
            
            string s = "";

			// An Application control names the application directly in its source; any other
			// control names a presentation definition whose content object names the application.
			if (aControl.ControlDef.SubType == "Application")
				s = aControl.Source;
			else
			{
				objDef = ms.ViewManager.GetPresentationDef(aControl.Source);
                if (objDef != null) s = objDef.ContentObject;
			}

            // This local hides the field, which is set only inside CreateApplication. When no
            // definition is found, the object keeps no id and an empty explorer list.
            AlfaAppDef appDef = ms.ViewManager.GetApplicationDef(s);
            if (appDef == null) return;
            
			id = appDef.RunTimeIdStr;
			
            CreateApplication(appDef);
        }

        public AlfaPresentationApplication(AlfaModelSource aMS, AlfaAppDef anAppDef)
        {
            ms = aMS;

            // Without a definition, a default one named Application and without a toolbar is made.
            if (objDef == null)
            {
                objDef = new AlfaPresentationDef();
                objDef.Name = "Application";
                objDef.HasToolBar = false;
            }

            id = anAppDef.RunTimeIdStr;
            CreateApplication(anAppDef);
        }
        #endregion
        
        #region Public

		public AppExplorerItemArray Explorers
		{
			get { return explorers; }
		}
		
        /// <summary>
        /// The loop check runs with appDef set and before the explorer list is filled. When a loop
        /// is found, the exception leaves both unset.
        /// </summary>
        private void CreateApplication(AlfaAppDef anAppDef)
        {
            appDef = anAppDef;
            PresentationObjectArray parents = new PresentationObjectArray();
            GetParentObjects(parents);
            parents.Remove(this); // the list starts with this object, which always equals itself
            
            // A parent equal to this object means the same application sits above itself in the
            // view chain, so creation stops with an exception that names the application and, when
            // there is one, the view.
            if (parents.FindEqualObject(this) != null)
            {
                string s = Tr.Translate("Loop has been detected in views. The creation process has been stopped.") +
                    "\r\n" + Tr.Translate("Application: ") + anAppDef.Name;

                if (View != null)
                    s += "\r\nView: " + view.ViewDef.Name;

                appDef = null;
                throw new PrideRenException(s);
            }

            // Each sorted definition becomes one item, so Explorers follows caption order.
            AlfaObjectArray exps = GetExplorersSortedByCaption();
            
            for (int i = 0; i < exps.Count; i++)
            {
                AppExplorerItem item = new AppExplorerItem((AlfaExplorerDef)exps[i]);
                explorers.Add(item);
            }
        }
        
        public override void Init()
        {
            Init("");
        }

        public void Init(string aStartExplorer)
        {
            base.Init();
        }

		public override void Dispose()
		{
			base.Dispose();
		}

		protected override void RescanInternal()
		{
			// Marks the object as rescanned and does no other work.
			bRescaned = true;
		}

		public bool Visible
		{
			get { return bVisible; }
			set { bVisible = value; }
		}
		
		public string ContextArgs
		{
			get { return contextArgs; }
			set { contextArgs = value; }
		}
        public override void GetChildObjects(PresentationObjectArray anArray)
        {
            // The application adds only itself; it reports no children of its own.
            anArray.Add(this);
        }
        
        public override IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            yield return this;
        }
		
        public override bool IsEqual(object anObj)
        {
            // With no definition, the object counts as equal to anything, including objects of
            // other types.
            if (appDef == null) return true;
            
            // Otherwise another object matches only when it is of exactly this type, has a
            // definition, and that definition has the same name.
            if (anObj.GetType() == this.GetType() &&
                ((AlfaPresentationApplication)anObj).appDef != null &&
                ((AlfaPresentationApplication)anObj).appDef.Name == appDef.Name)
                return true;

            return false;
        }
        
        public override void SetId(string anId)
        {
            id = anId;
        }

		public override string WriteId(string aStr, int level)
		{
            // Indents four spaces per level; at level 2 the line starts with eight spaces and ends
            // with CRLF.
            aStr += new string(' ', level * 4) + "Application: " + this.id + "\r\n";

			return aStr;
		}

        public AlfaAppDef AppDef
        {
            get { return appDef; }
        }
		
		public string GetCaption()
		{
			return appDef.Caption + " - briritor Application";	
		}

        public Size GetSize()
        {
            // Uses the definition's minimum width and height, so the object needs a definition
            // before this is called.
            return new Size(appDef.MinWidth, appDef.MinHeight);
        }

        public bool HideExplorers
        {
            get { return appDef.HideExplorers; }
        }

        /// <summary>
        /// Возвращает видимые определения эксплореров приложения, отсортированные по заголовку.
        /// </summary>
        public AlfaObjectArray GetExplorersSortedByCaption()
        {
            // Collects translated captions and matching definitions for visible explorers that the
            // solution does not exclude, then sorts the captions.
            AlfaStrArray captions = new AlfaStrArray();
            AlfaObjectArray defs = new AlfaObjectArray();
            AlfaExplorerDef def = null;

            // все заголовки и все объекты определений
            for (int i = 0; i < appDef.Explorers.Count; i++)
            {
                def = ms.ViewManager.GetExplorerDef(appDef.Explorers[i]);
                
                if (def != null && def.Visible && 
                    !ms.Solution.IsViewExcluded(def))
                {
                    captions.Add(Tr.TranslateMM(def.Caption));
                    defs.Add(def);
                }
            }
            
            captions.Sort();
            
            AlfaObjectArray arr = new AlfaObjectArray();
            
            // For each sorted caption, the first definition with that caption that is not already
            // taken is appended. With two explorers both captioned "Data", the second pass for
            // "Data" picks the other one, so neither is lost or doubled.
            for (int i = 0; i < captions.Count; i++)
            {
                for (int j = 0; j < defs.Count; j++)
                {
                    def = (AlfaExplorerDef)defs[j];
                    
                    if (Tr.TranslateMM(def.Caption) == captions[i] && !arr.Contains(def))
                    {
						arr.Add(def);
						break;
                    }
                }
            }
            
            return arr;
        }

        /// <summary>
        /// Return array of explorers def names. 
        /// </summary>
        private AlfaStrArray GetExplorerNames()
        {
            // Uses the same filter as the sorted list, but the names come out in definition order.
            AlfaStrArray arr = new AlfaStrArray();
            
            for(int i = 0; i < appDef.Explorers.Count; i++)
            {
                AlfaExplorerDef def = ms.ViewManager.GetExplorerDef(appDef.Explorers[i]);
                
                if (def != null && def.Visible && 
                    !ms.Solution.IsViewExcluded(def))
                    arr.Add(def.Name);
            }
            
            return arr;
        }
        
        private AlfaStrArray GetExplorerCaptions()
        {
            // Gives translated captions in definition order, using the same filter.
            AlfaStrArray arr = new AlfaStrArray();
            
            for(int i = 0; i < appDef.Explorers.Count; i++)
            {
                AlfaExplorerDef def = ms.ViewManager.GetExplorerDef(appDef.Explorers[i]);
                
                if (def != null && def.Visible && 
                    !ms.Solution.IsViewExcluded(def))
                    arr.Add(Tr.TranslateMM(def.Caption));
            }
            
            return arr;
        }

        #endregion
    }
}
