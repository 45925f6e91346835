/*
 * Wraps the WinForms WebBrowser so callers can load a URL or a raw HTML string, call page script
 * functions and receive modified key presses. Raw HTML is shown in two steps: the Html setter
 * navigates to an empty page written from an embedded resource, and OnDocumentCompleted writes the
 * stored string into that page once it loads. The initialized flag is cleared by the UrlString and
 * Html setters and set on each Navigated. It decides whether later navigations go to
 * BeforeNavigateEvent instead of the base handler. Modified key presses wait up to 100 ms on a UI
 * timer before OnActionKeyDown is raised.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using MibeNor;

namespace BellaTra
{
    public class AlfaHtmlControl : WebBrowser
    {
        /// <summary>
        /// When this is set and the control is initialized, it receives navigations in place of the
        /// base Navigating processing.
        /// </summary>
        public WebBrowserNavigatingEventHandler BeforeNavigateEvent;
        /// <summary>
        /// Raised at the end of each document completion, after any pending HTML has been written
        /// and the title and cookie have been read.
        /// </summary>
        public AlfaHtmlControlCompleteHandler AfterNavigateEvent;
        private bool initialized = false;
        private string urlString = "";
        private string html = "";
        private string error = "";
        private string docTitle = "";
        private string cookie;
        private Timer timer;
        /// <summary>
        /// The key press waiting for the timer tick, or null when none is pending.
        /// </summary>
        private KeyEventArgs keyDownEvent;
        private readonly object _lockObject = new object();

        public event ActionKeyDownEventHandler OnActionKeyDown;

        public AlfaHtmlControl()
        {
            DoubleBuffered = true;
            ScriptErrorsSuppressed = true;
            PreviewKeyDown += OnPreviewKeyDown;

            try
            {
                // Passing -1 for both sizes asks Windows to trim the process working set; a
                // failure is only logged.
                AlfaWin.AlfaWin32.SetProcessWorkingSetSize(AlfaWin.AlfaWin32.GetCurrentProcess(), -1, -1);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
        }


        private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Only presses that carry at least one modifier are handled here.
            if (e.Shift || e.Control || e.Alt)
            {
                //special case - consider it a ctrl key only
                if (e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.Menu)
                    return;

                // Marks the key as regular input, so it is not processed as a dialog or navigation
                // key before reaching the control.
                e.IsInputKey = true;
                if (OnActionKeyDown != null)
                {
                    lock (_lockObject)
                    {
                        // For Ctrl+S, KeyData is already Keys.S | Keys.Control, so the OR steps
                        // leave it unchanged and only add modifier flags that are missing.
                        var kd = e.KeyData;
                        if (e.Control)
                            kd |= Keys.Control;
                        if (e.Shift)
                            kd |= Keys.Shift;
                        if (e.Alt)
                            kd |= Keys.Alt;

                        // A press that is still pending is delivered at once, so quick successive
                        // presses are not lost, and the new press then takes its place.
                        if (timer != null)
                            ExecuteKeyDownEvent(timer, EventArgs.Empty);
                        keyDownEvent = new KeyEventArgs(kd);
                        timer = new Timer();
                        timer.Interval = 100;
                        timer.Tick += ExecuteKeyDownEvent;
                        timer.Start();
                    }
                }
            }
        }

        private void ExecuteKeyDownEvent(object sender, EventArgs args)
        {
            // Stopping the timer before disposing it makes each pending press raise
            // OnActionKeyDown once. This method is also called directly for an earlier press.
            timer.Stop();
            lock (_lockObject)
            {
                timer.Dispose();
                timer = null;
                OnActionKeyDown(keyDownEvent);
                keyDownEvent = null;
            }
        }
        public void SetHtmlFocus()
        {
            ExecuteScript("SetFocus");
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public bool IsInitialized
        {
            get
            {
                return initialized;
            }
            set 
            {
                initialized = value;
            }

        }


        public void RefreshHtml()
        {
            try
            {
                Refresh();
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
        }

        public string DocumentTitle
        {
            get
            {
                return docTitle;
            }
        }

        public string UrlString
        {
            get
            {
                return urlString;
            }

            set
            {
                // Clearing initialized lets the next navigation bypass BeforeNavigateEvent.
                // Clearing html stops an earlier Html value from being written into this page. An
                // empty string only resets state and does not navigate.
                initialized = false;
                html = "";
                urlString = value;
                if (urlString != "")
                {
                    ScriptErrorsSuppressed = true;
                    Navigate(urlString);
                }

            }

        }


        public string Html
        {
            set
            {
                try
                {
                    initialized = false;
                    urlString = "";
                    html = value;
                    lock (_lockObject)
                    {
                        // EmptyFile is static, so all instances share the written file. It stays
                        // empty after a failure, so creation is tried again on the next set.
                        if (EmptyFile == "")
                        {
                            CreateEmptyFile();
                        }
                    }
                    string url = EmptyFile;
                    // The HTML is not written here; OnDocumentCompleted writes it after the empty
                    // page has loaded.
                    Navigate(url);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
                }

            }

        }

        public string Cookie
        {
            get
            {
                return cookie;
            }
        }

        public string ExecuteScript(string aFunName)
        {
            try
            {
                // A null script result and a failed call both come back as an empty string.
                object result = Document.InvokeScript(aFunName);
                if (result == null)
                    return "";
                return result.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
                return "";
            }

        }

        static string EmptyFile = "";

        public string ExecuteScript(string aFunName, object[] args)
        {
            try
            {
                object result = Document.InvokeScript(aFunName, args);
                if (result == null)
                    return "";
                return result.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
                return "";
            }
        }


        protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
        {

            if (initialized && BeforeNavigateEvent != null)
            {
                // Returning here skips base.OnNavigating, so Navigating subscribers are not
                // raised. The handler may set e.Cancel itself.
                BeforeNavigateEvent(this, e);
                return;
            }
            base.OnNavigating(e);

        }

        protected override void OnNavigated(WebBrowserNavigatedEventArgs e)
        {
            // Set after every navigation, including the first one to the empty page, so later
            // navigations go to BeforeNavigateEvent.
            initialized = true;

            base.OnNavigated(e);

        }


        public void SimulateMouseClick()
        {
            // Raises the MouseClick event as one left click at point 0,0, with no real input
            // behind it.
            OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        }


        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            docTitle = "";
            // The pending HTML is written once and then cleared, so later completions of the same
            // page do not write it again.
            if (html != "" && Document != null)
            {
                Document.Write(html);
                html = "";
            }

            if (Document != null)
            {
                docTitle = Document.Title;
            }

            base.OnDocumentCompleted(e);
            if (Document != null)
                cookie = Document.Cookie;
            if (AfterNavigateEvent != null)
            {
                AfterNavigateEvent(this);
            }

            Invalidate(true);
        }

        /// <summary>
        /// Method which writes the empty html file to the temporary folder
        /// </summary>
        private void CreateEmptyFile()
        {
            try
            {
                Assembly asm = this.GetType().Module.Assembly;
                string path = AlfaRunTimeEnv.TmpPhysicalPath;
                AlfaEmbeddedResources.WriteEmbeddedResource(asm, "BellaTra.Resources.Html.Empty.html", path, "Empty.html");
                // The path is joined by plain concatenation, so TmpPhysicalPath has to end with a
                // separator.
                EmptyFile = path + "Empty.html";
            }
            catch (System.Exception exc)
            {
                // Only the message is kept, and EmptyFile stays empty.
                error = exc.Message;
            }
        }
    }



}
