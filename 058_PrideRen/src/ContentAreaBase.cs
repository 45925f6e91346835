/*
 * Wraps a single AlfaView as a content area: the view is handed in at construction and most
 * members forward to it, including disposal, globals, the external value table, id writing and
 * rescans. Id, captions, pages and the selected page index are set from outside, by
 * ContentAreaFactory for object-view based areas. TraverseChildObjects flattens the view and the
 * controls and views under it into one sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class ContentAreaBase : ContentAreaEntityBase, IDisposable
    {
        /// <summary>
        /// Set only by the constructor; disposing the area disposes this view.
        /// </summary>
        private AlfaView _currentView;

        public string Id { get; set; }
        public int? SelectedPageIndex { get; set; }
        public List<ContentAreaPage> Pages { get; } = new();

        public ContentAreaBase(AlfaPresentationManager aPm, AlfaView aView) : 
            base(aPm)
        {
            _currentView = aView;
        }

        public string Caption { get; set; } = string.Empty;
        public string Subcaption { get; set; } = string.Empty;

        public AlfaView CurrentView => _currentView;


        public void Dispose()
        {
            CurrentView?.Dispose();
        }

        public void GetChildObjects(PresentationObjectArray anArray)
        {
            if (this.CurrentView != null)
            {
                this.CurrentView.GetChildObjects(anArray);
            }
        }

        /// <summary>
        /// Needs a non-null view: unlike Dispose, WriteId and RescanObject, there is no null guard
        /// here, so a null view throws NullReferenceException.
        /// </summary>
        public AlfaGlobalVars Globals 
        { 
            get
            {
                return CurrentView.Globals;
            }
            set
            {
                CurrentView.Globals = value;
            }
        }

        public AlfaHashTable ExternalValueHash
        { 
            get
            {
                return CurrentView.ExternalValueHash;
            }
            // Stores the result of value.GetCopy() rather than the caller's instance; null is
            // passed straight through, since GetCopy cannot be called on it.
            set
            {
                if (value == null)
                {
                    CurrentView.ExternalValueHash = null;
                }
                else
                {
                    CurrentView.ExternalValueHash = value.GetCopy();
                }
            }
        }

        /// <summary>
        /// Lazy: nothing runs until the sequence is enumerated. Yields the view itself, then each
        /// control's subtree, the collaboration object if present, the subtrees of secondary views
        /// that have a View, and, when ObjectViewForContenArea is set, the subtrees of the views
        /// returned by ObjectView.GetCreatedViews.
        /// </summary>
        public IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            yield return CurrentView;

            if (CurrentView.Controls != null)
            {
                foreach (AlfaControl c in CurrentView.Controls)
                {
                    foreach (IPresentationObject o in c.TraverseChildObjects())
                    {
                        yield return o;
                    }
                }
            }

            if(CurrentView.CollaborationPO != null)
            {
                yield return CurrentView.CollaborationPO;
            }

            foreach (SecondaryView sv in CurrentView.SecondaryViews.Where(sv => sv.View != null))
            {
                foreach (IPresentationObject o in sv.View.TraverseChildObjects())
                {
                    yield return o;
                }
            }

            if (CurrentView.ObjectViewForContenArea != null)
            {               
                foreach (AlfaView av in CurrentView.ObjectView.GetCreatedViews())
                {
                    foreach (IPresentationObject o in av.TraverseChildObjects())
                    {
                        yield return o;
                    }
                }
            }
        }

        public string WriteId(string aStr, int level)
        {
            // Returns null when there is no view.
            return CurrentView?.WriteId(aStr, level);
        }

        public virtual void RescanObject()
        {
            CurrentView?.RescanObject();
        }
    }
}
