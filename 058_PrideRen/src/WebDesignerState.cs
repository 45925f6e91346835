/*
 * Carries the outcome of one web designer action between the code that runs it and the code that
 * renders it: change flags for the tree and grid, the selected node, a menu, error details, an
 * info message, a report data set and a result object. Callers set these through plain properties,
 * or record a failure with SetError. IsEmpty tells whether anything worth rendering was set, and
 * Clear resets the state for reuse.
 */
using AlfaCore;
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using Newtonsoft.Json;
using System.Web;
using System.Runtime.CompilerServices;
using Aspose.Slides.Export;
using System.Drawing.Imaging;
using FlexCel.Core;
using System.Web.SessionState;
using System.Runtime.Remoting;
using System.Security.Principal;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO;
using Syncfusion.DocToPDFConverter;
using System.Runtime.Remoting.Services;
using System.Diagnostics.Eventing.Reader;
using Syncfusion.Pdf;
using DevExpress.Utils;
using PrideRen;
using System.Data.SqlClient;
using System.Data.Common;
using System.Reflection.Emit;

namespace PrideRen
{
    public class WebDesignerState
    {
        AlfaExplNode node = null;
        /// <summary>
        /// Starts true, and Clear puts it back to true rather than false.
        /// </summary>
        bool bFocusSelection = true;

        bool bTree = false;
        bool bGrid = false;
        WebDesignerMenu menu = null;
        Exception exception = null;
        string error = null;
        string errorStack = null;
        string infoMessage = null;

        /// <summary>
        /// Log text and export path start as empty strings, and Clear leaves both untouched, so
        /// they carry over from one cleared state to the next.
        /// </summary>
        string logText = "";

        string exportFilePath = "";

        AlfaCore.AlfaDataSet reportDataSet = null;
        object resultObj = null;

        public WebDesignerState() { }


        public AlfaExplNode Node
        {
            get { return node; }
            set { node = value; }
        }



        public string ExportFilePath
        {
            get { return exportFilePath; }
            set { exportFilePath = value; }
        }

        public string LogText
        {
            get { return logText; }
            set { logText = value; }
        }

        public bool FocusSelection
        {
            get { return bFocusSelection; }
            set { bFocusSelection = value; }
        }



        public bool TreeChanged
        {
            get { return bTree; }
            set { bTree = value; }
        }
        public bool GridChanged
        {
            get { return bGrid; }
            set { bGrid = value; }
        }

        public WebDesignerMenu Menu
        {
            get { return menu; }
            set { menu = value; }
        }

        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }

        }

        public string Error
        {
            get { return error; }
            set { error = value; }
        }



        public string ErrorStack
        {
            get { return errorStack; }
            set { errorStack = value; }
        }

        /// <summary>
        /// Records only the innermost exception. For example, a wrapper whose InnerException is an
        /// ArgumentException stores that ArgumentException, its message and its stack. A null
        /// argument throws at the first InnerException access.
        /// </summary>
        public void SetError(Exception ex)
        {
            while (ex.InnerException != null)
                ex = ex.InnerException;

            exception = ex;
            error = ex.Message;
            errorStack = ex.StackTrace;
        }


        public string InfoMessage
        {
            get { return infoMessage; }
            set { infoMessage = value; }
        }


        public AlfaDataSet ReportDataSet
        {
            get { return reportDataSet; }
            set { reportDataSet = value; }
        }


        public object ResultObject
        {
            get { return resultObj; }
            set { resultObj = value; }
        }

        /// <summary>
        /// Ignores node, focus, errorStack, log text and export path, so a state holding only those
        /// still counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // The cast to object makes this a reference comparison, skipping any == operator
                // that AlfaDataSet may overload.
                return !bGrid && !bTree && menu == null && exception == null &&
                    String.IsNullOrEmpty(error) && String.IsNullOrEmpty(infoMessage) && (object)reportDataSet == null && resultObj == null;
            }
        }


        public virtual void Clear()
        {

            exception = null;
            // Empty strings rather than null; IsEmpty still treats these as empty because it uses
            // IsNullOrEmpty.
            error = "";
            errorStack = "";
            node = null;
            bFocusSelection = true;
            bTree = false;
            bGrid = false;
            menu = null;
            infoMessage = null;
            reportDataSet = null;
            resultObj = null;

        }
    }
}
