/*
 * Base handler for a Gantt diagram presentation. It holds a base reference and a date range and
 * exposes virtual data and instance handlers, all with empty bodies, so a derived class supplies
 * the behavior by overriding them. GetBaseReference returns the presentation object's base
 * reference and is also virtual.
 */
using System.Security.Cryptography;

using System;
using System.Collections.Concurrent;

using PrideRen;
using MibeNor;

using AlfaCore;
using QuanoLix.Cryptography;
using QuanoLix;

using System.Data.Common;


using System.Web;
using System.Net.Mail;
using Lucene.Net.Documents;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Microsoft.Extensions.Logging;
using Syncfusion.XlsIO;



namespace ITPlanSolution
{
    /// <summary>
    /// PresentationObjectHandler - ObjectMapGanttHandler
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectMapGanttHandler : AlfaExecutable
    {
        /// <summary>
        /// Protected state for derived handlers. The reference starts empty, and both dates are set
        /// to today's date when the handler is constructed, so the range is zero days long until a
        /// subclass changes it.
        /// </summary>
        protected AlfaReference baseRef = AlfaReference.Empty;
        protected DateTime aStartDate = DateTime.Today;
        protected DateTime anEndDate = DateTime.Today;

        public ObjectMapGanttHandler()
        {
        }

        /// <summary>
        /// Virtual, so a subclass can chart something other than the presentation object's own base
        /// reference.
        /// </summary>
        public virtual AlfaReference GetBaseReference(AlfaPresentationObject anObject)
        {
            return anObject.BaseReference;
        }

        /// <summary>
        ///  OnGetData Handler
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
        }

        /// <summary>
        /// Private with an empty body, so derived classes can neither call nor override it.
        /// </summary>
        private void CreateGanttRow(AlfaGanttDiagramRow aGanttRow, AlfaDataSetRow aParentRow)
        {
        }

        /// <summary>
        ///  OnAddInstance Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public virtual void OnAddInstance(AlfaPresentationGanttDiagram anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        ///  OnCreateInstance Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public virtual void OnCreateInstance(AlfaPresentationGanttDiagram anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        ///  OnDetachInstance Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public virtual void OnDetachInstance(AlfaPresentationGanttDiagram anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        ///  OnDelete Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public virtual void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        ///  OnExecuteAction Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationGanttDiagram anObject, AlfaActionInfo anInfo)
        {
        }
    }
}
