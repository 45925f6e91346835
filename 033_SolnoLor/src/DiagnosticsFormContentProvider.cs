/*
 * Builds a diagnostics page for a logged-in user: a described help box, an empty plot area, a
 * timed database benchmark table and tables of web server host data, followed by scripts that
 * report browser navigation timing. CreateContent assembles the page and takes one div each from
 * CreateDbAccessInfo and CreateWebServerInfo. The benchmark runs in a fixed order (drop a leftover
 * test table, create it, insert 10000 rows one statement at a time, insert 10000 more through a
 * bulk writer, drop it) and times each step with one Stopwatch. The insert and drop steps run only
 * when creation reports success, and all steps share one table name constant.
 */
using SolnoLor.Controllers;
using TelbeVo;
using System.Web;
using PrideRen.Html;
using QuanoLix;
using AlfaCore;
using System.Diagnostics;
using ZendeLin;
using SolnoLor.Common;
using PrideRen;
using AlfaCore.SystemDiagnostic;

namespace SolnoLor
{
    /// <summary>
    /// Content provider for the diagnostics page; every call to CreateContent reruns the database
    /// benchmark, so each page build writes to and drops the test table.
    /// </summary>
    public class DiagnosticsFormContentProvider : ApplicationContentProvider
    {
        /// <summary>
        /// Hands the request context and session state to the base provider; the class adds no
        /// state of its own beyond the table name constant.
        /// </summary>
        public DiagnosticsFormContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) : base(aContext, aSessionState) { }

        /// <summary>
        /// Name of the scratch table used by creation, the bulk writer and deletion; the INSERT
        /// statement in PutTempData spells the same name literally, so both places must change
        /// together.
        /// </summary>
        private const string TestTableName = "TEST_TABLE";

        /// <summary>
        /// Builds the whole page tree under one scrolling div, registers it as the body content,
        /// then adds the global scripts and the inline timing script.
        /// </summary>
        public override void CreateContent() {
            // When LoginRequired reports that a login is needed, nothing is added and no database
            // work is done.
            if (LoginRequired(null)) {
                return;
            }

            GenericControl rootControl = new GenericControl(this, "div");
            rootControl.Style["width"] = "100%";
            rootControl.Style["overflow-y"] = "auto";

            // Group box holding the description; it is centred by the auto left and right margins
            // and sized to 95 percent of the page width.
            WebGroupBox gBox = new WebGroupBox(this) { ID = "_groupbox" };
            rootControl.Controls.Add(gBox);
            gBox.Style["position"] = "relative";
            gBox.Style["margin-top"] = "25px";
            gBox.Style["margin-bottom"] = "25px";
            gBox.Style["margin-left"] = "auto";
            gBox.Style["margin-right"] = "auto";
            gBox.Style["width"] = "95%";
            gBox.Caption = "Briritor Platform Analyzer Description";
            // Called before the description container is added to the box, so the container ends
            // up after whatever content the box creates itself.
            gBox.CreateContent(true);

            //DescriptionControl:
            GenericControl pageRoot = new GenericControl(this, "div")
            {
                ID = "page_root"
            };
            // The same control is referenced under a second name; all styles below apply to the
            // page_root div.
            GenericControl container = pageRoot;
            container.Style["position"] = "relative";
            container.Style["margin-left"] = "auto";
            container.Style["margin-right"] = "auto";
            container.Style["width"] = "95%";
            container.Style["height"] = "100%";
            container.Style["overflow"] = "hidden";

            // A pre element keeps the line breaks written as \r\n in the help text below.
            GenericControl helpText = container.CreateControl("pre");
            helpText.Style["margin"] = "20px";
            helpText.InnerText = "The Briritor Platform Analyzer (ppa.aspx) is a Web application that helps you identify " +
                "the cause of performance problems if the Briritor Web Client is not working as expected for the user.\r\n\r\n" +
                "The performance of the Briritor Web Client has been tested in Example Vendor test environments with good results. " +
                "Please note that in a real-world scenario, a wide variety of platform parameters including, for example, virus scans and extensive " +
                "CPU or memory usage by other processes may lead to a decrease in performance.\r\n\r\n" +
                "The Briritor Platform Analyzer simulates an active Briritor Web Client without " +
                "affecting customer data in the Briritor database and generates a report about the platform parameters that might be relevant for " +
                "performance issues. The platform analysis report includes parameters that typically influence performance based on a scenario whereby access " +
                "permissions exist that allow the relevant processes to retrieve the customer data. The report serves as a starting point to find the source of performance problems and will " +
                "typically by required if a service request is submitted to Briritor BD GmbH service portal via https://support.vendor.example/support.\r\n\r\n" +
                "To analyze the platform and display test results, start the Briritor Platform Analyzer (ppa.aspx) on the client host in order to generate the platform analysis report. " +
                "The web address is <path to the Briritor Web Application >/ppa.aspx. Login is required.\r\n\r\n" +
                "Please note that if you start the Briritor Platform Analyzer (ppa.aspx) multiple times, the performance measured in the first run might be lower than the performance " +
                "in the repeated measurements because the browser used may cache the content used for testing.\r\n\r\n" +
                "Pease send this page as result to ";
            container.Controls.Add(helpText);

            // Heading shown in red right under the help text, whose last sentence runs on into it.
            GenericControl link = container.CreateControl("H2");
            link.ID = "Service";
            link.Style["margin"] = "20px";
            link.Style["color"] = "#ff0000 !important";
            link.InnerText = "https://support.vendor.example/support";
            container.Controls.Add(link);

            // The description container goes inside the group box, while the plot area and result
            // tables below go straight into the root div.
            gBox.Controls.Add(container);

            // Empty div with the ID plotArea; nothing on the server fills it.
            GenericControl plotArea = new GenericControl(this, "div")
            {
                ID = "plotArea"
            };
            GenericControl innerContainer = plotArea;
            innerContainer.Style["margin-left"] = "auto";
            innerContainer.Style["margin-right"] = "auto";
            innerContainer.Style["width"] = "95%";
            innerContainer.Style["overflow"] = "hidden";

            rootControl.Controls.Add(innerContainer);

            // Line break placed between the plot area and the database results.
            GenericControl boo1 = new GenericControl(this, "br");
            rootControl.Controls.Add(boo1);

            // Runs the database benchmark synchronously while the page is built, so page
            // generation takes at least as long as all timed steps.
            rootControl.Controls.Add(CreateDbAccessInfo());
            rootControl.Controls.Add(boo1);
            rootControl.Controls.Add(CreateWebServerInfo());

            // Registers the finished tree as the content of the page body element.
            AddContentObject(HtmlPage.BodyId, rootControl, "");
            // Global scripts are added and then moved to the top, so they come before the inline
            // timing script added last.
            var script = AddContentObject("", null, TelbeVo.ControlRenderingHelper.GetGlobalScripts());
            MoveContentObjectTop(script);

            // Calls showStats only when the browser exposes window.performance.timing; otherwise
            // it writes a notice into the document.
            var myScript = @"if (window.performance && window.performance.timing)
                showStats();
            else
                document.write('Your browser does not support the navigation timing API.');";
            AddContentObject("", null, myScript);
        }

        /// <summary>
        /// Returns a centred div with a two-column table of benchmark steps and elapsed times, or
        /// the empty div when no database is reachable through the presentation manager.
        /// </summary>
        private GenericControl CreateDbAccessInfo()
        {
            GenericControl rootControl = new GenericControl(this, "div");
            rootControl.ID = "DbAccessInfo";
            GenericControl controlsGridContainer = rootControl;
            controlsGridContainer.Style["margin-left"] = "auto";
            controlsGridContainer.Style["margin-right"] = "auto";
            controlsGridContainer.Style["width"] = "95%";
            controlsGridContainer.Style["overflow"] = "hidden";
            // Null-conditional access: a missing presentation manager, model source or database
            // yields the empty div and skips every database call.
            if (PresentationManager?.ModelSource?.DB != null)
            {
                GenericControl boo1 = new GenericControl(this, "br");
                controlsGridContainer.Controls.Add(boo1);

                var DbAccessInfo = new GenericControl(this, "div");
                controlsGridContainer.Controls.Add(DbAccessInfo);

                var infoTable = new GenericControl(this, "table");
                DbAccessInfo.Controls.Add(infoTable);

                infoTable.Style["border"] = "1px solid black";
                infoTable.Style["border-collapse"] = "collapse";
                infoTable.ID = "DbAccessInfo";

                var row = new GenericControl(this, "tr");
                infoTable.Controls.Add(row);

                // Header row: step name in the first column, elapsed time in the second.
                var itemText = new GenericControl(this, "th") { InnerText = "Test Database performance step" };
                itemText.Style["border"] = "1px solid black";
                itemText.Style["border-collapse"] = "collapse";
                itemText.Style["font-style"] = "italic";
                itemText.Style["font-weight"] = "bolder";

                row.Controls.Add(itemText);

                itemText = new GenericControl(this, "th") { InnerText = "Time Elapsed" };
                itemText.Style["border"] = "1px solid black";
                itemText.Style["border-collapse"] = "collapse";
                itemText.Style["font-style"] = "italic";
                itemText.Style["font-weight"] = "bolder";

                row.Controls.Add(itemText);

                // Untimed drop so the timed creation starts without a test table left from an
                // earlier run.
                DeleteTempTable();

                // Create Table Test
                Stopwatch watch = new Stopwatch();
                watch.Reset();
                watch.Start();
                // The success flag decides whether the insert and drop steps run at all.
                bool res = CreateTempTable();
                watch.Stop();

                row = new GenericControl(this, "tr");
                infoTable.Controls.Add(row);

                itemText = new GenericControl(this, "th");
                itemText.Style["border"] = "1px solid black";
                itemText.Style["border-collapse"] = "collapse";

                row.Controls.Add(itemText);

                itemText.InnerText = "Create Test Table";

                // TimeSpan prints in its default format, for example 00:00:00.1234567 for about
                // 123 milliseconds.
                itemText = new GenericControl(this, "td") { InnerText = string.Format("{0}", watch.Elapsed) };
                itemText.Style["border"] = "1px solid black";
                itemText.Style["border-collapse"] = "collapse";

                row.Controls.Add(itemText);

                // Insert Table Test
                watch.Reset();
                // On failed creation the table shows only the header and the creation row, and the
                // test table is not dropped here.
                if (res)
                {
                    watch.Start();
                    // Row-by-row insert: 10000 separate parameterised statement executions.
                    PutTempData(false);
                    watch.Stop();

                    row = new GenericControl(this, "tr");
                    infoTable.Controls.Add(row);

                    itemText = new GenericControl(this, "th");
                    itemText.Style["border"] = "1px solid black";
                    itemText.Style["border-collapse"] = "collapse";

                    row.Controls.Add(itemText);

                    itemText.InnerText = "Insert 10000 Records of Temp Data in 10000 transactions";

                    itemText = new GenericControl(this, "td") { InnerText = string.Format("{0}", watch.Elapsed) };
                    itemText.Style["border"] = "1px solid black";
                    itemText.Style["border-collapse"] = "collapse";

                    row.Controls.Add(itemText);

                    watch.Reset();
                    watch.Start();
                    // Bulk insert through the writer, see InsertBulk.
                    PutTempData(true);
                    watch.Stop();

                    row = new GenericControl(this, "tr");
                    infoTable.Controls.Add(row);

                    itemText = new GenericControl(this, "th");
                    itemText.Style["border"] = "1px solid black";
                    itemText.Style["border-collapse"] = "collapse";

                    row.Controls.Add(itemText);

                    itemText.InnerText = "Insert 10000 Records of Temp Data in one transaction";

                    itemText = new GenericControl(this, "td") { InnerText = string.Format("{0}", watch.Elapsed) };
                    itemText.Style["border"] = "1px solid black";
                    itemText.Style["border-collapse"] = "collapse";

                    row.Controls.Add(itemText);

                    watch.Reset();
                    watch.Start();
                    // Timed drop that also leaves the database without the test table after the
                    // run.
                    DeleteTempTable();
                    watch.Stop();

                    row = new GenericControl(this, "tr");
                    infoTable.Controls.Add(row);

                    itemText = new GenericControl(this, "th");
                    itemText.Style["border"] = "1px solid black";
                    itemText.Style["border-collapse"] = "collapse";

                    row.Controls.Add(itemText);

                    itemText.InnerText = "Delete Test Table";

                    itemText = new GenericControl(this, "td") { InnerText = string.Format("{0}", watch.Elapsed) };
                    itemText.Style["border"] = "1px solid black";
                    itemText.Style["border-collapse"] = "collapse";

                    row.Controls.Add(itemText);
                }
            }
            return rootControl;
        }

        /// <summary>
        /// Drops the test table through the model source database; used both before creation and as
        /// the last timed step.
        /// </summary>
        private void DeleteTempTable()
        {
            PresentationManager.ModelSource.DB.DeleteTable(TestTableName);
        }

        /// <summary>
        /// Inserts 10000 rows either one statement per row or, when singleTransaction is true,
        /// through InsertBulk.
        /// </summary>
        private void PutTempData(bool singleTransaction)
        {
            string sql = @"INSERT INTO TEST_TABLE
           (TESTUSERID
           ,TESTROLEID)
             VALUES
           (@TestUserId
           ,@TestRoleId)";

            // For i = 7 the parameters are "test7test" and "testdata7datatest", so every row gets
            // distinct values.
            if (!singleTransaction)
                for (int i = 0; i < 10000; i++)
                {
                    AlfaNameObjectCollection col = new AlfaNameObjectCollection();
                    col.Add("TestUserId", string.Format("test{0}test", i));
                    col.Add("TestRoleId", string.Format("testdata{0}datatest", i));

                    // Each row is its own statement execution, with no explicit transaction opened
                    // here.
                    PresentationManager.ModelSource.DB.ExecuteSqlWithParams(sql, col);
                }
            else
                InsertBulk();
        }

        /// <summary>
        /// Writes 10000 rows through an insert writer and applies them in batches, each batch
        /// inside its own internal transaction.
        /// </summary>
        private void InsertBulk()
        {
            int totalRowss = 10000;
            // Writer opened and initialised on the test table before any record is added; the
            // outer finally closes it even if a batch fails.
            AlfaDbWriter gwrite = PresentationManager.ModelSource.DB.CreateWriter(DbWriteOperation.Insert);
            gwrite.Open(TestTableName);
            gwrite.Init();

            try
            {
                int currRecord = 0;
                // With 10000 rows and 5000 per batch, ApplyBulk runs twice: after i = 4999 and
                // after i = 9999.
                int recordsPerTransaction = 5000;
                for (int i = 0; i < totalRowss; i++)
                {
                    gwrite.AddRecord();
                    // Field values are written only when the writer reports exactly two fields;
                    // any other count adds records with no values set.
                    var flds = gwrite.GetFieldsCount();
                    if (flds == 2)
                    {
                        // Values carry a "2" marker, for i = 7 "test27 2test" without the space,
                        // keeping them apart from the row-by-row values.
                        gwrite.PutStringField(0, string.Format("test2{0}2test", i));
                        gwrite.PutStringField(1, string.Format("testdata2{0}2datatest", i));
                    }

                    currRecord++;
                    // The last-index check flushes a final partial batch; with these numbers the
                    // last batch is also full, so both conditions hold at i = 9999.
                    if (currRecord == recordsPerTransaction || i == totalRowss - 1)
                    {
                        // The counter is reset before applying, so the next batch counts from zero
                        // whether or not this one succeeds.
                        currRecord = 0;
                        // Stays false if ApplyBulk throws, so EndTransactionInternal learns
                        // whether the batch completed.
                        bool completed = false;
                        PresentationManager.ModelSource.DB.StartTransactionInternal();
                        try
                        {
                            gwrite.ApplyBulk();
                            completed = true;
                        }
                        finally
                        {
                            PresentationManager.ModelSource.DB.EndTransactionInternal(completed);
                        }
                    }
                }
            }
            finally
            {
                // Closes the writer on every path, including an exception from a batch.
                gwrite.Close();
            }
        }

        /// <summary>
        /// Creates the test table and returns the database call's success flag, which gates the
        /// remaining benchmark steps.
        /// </summary>
        private bool CreateTempTable()
        {
            return PresentationManager.ModelSource.DB.CreatePpaTable(TestTableName);
        }

        /// <summary>
        /// Returns a centred div holding one table per system info table found locally; only tables
        /// with the captions "sit" and "spt" get rows.
        /// </summary>
        private GenericControl CreateWebServerInfo()
        {
            GenericControl rootControl = new GenericControl(this, "div");
            rootControl.ID = "WebServerInfo";
            GenericControl controlsGridContainer = rootControl;
            controlsGridContainer.Style["margin-left"] = "auto";
            controlsGridContainer.Style["margin-right"] = "auto";
            controlsGridContainer.Style["width"] = "95%";
            controlsGridContainer.Style["overflow"] = "hidden";

            // Each entry of the returned collection is a table of rows, and each row is read at
            // indexes 0 and 1, so every row needs at least two cells.
            SysInfoXml sysInfo = WmiUtils.GetLocalSystemInfoObject();
            if (sysInfo.Count > 0)
                for (int i = 0; i < sysInfo.Count; i++)
                {
                    // A line break, a wrapper div and an empty table are added for every system
                    // info table, including ones whose caption matches neither check.
                    GenericControl boo1 = new GenericControl(this, "br");
                    controlsGridContainer.Controls.Add(boo1);

                    var newTable = new GenericControl(this, "div");
                    controlsGridContainer.Controls.Add(newTable);

                    var infoTable = new GenericControl(this, "table");
                    newTable.Controls.Add(infoTable);
                    infoTable.Style["border"] = "1";

                    var sysTable = sysInfo[i];
                    // The caption is replaced after matching, so the later "spt" check cannot also
                    // match this table.
                    if (sysTable.Caption == "sit")
                    {
                        sysTable.Caption = "Web server host info";
                        infoTable.ID = "WebServerHostInfo";
                        for (int j = 0; j < sysTable.Count; j++)
                        {
                            var row = new GenericControl(this, "tr");
                            infoTable.Controls.Add(row);

                            var sysRow = sysTable[j];
                            var c1 = sysRow[0];
                            var c2 = sysRow[1];
                            var cell = new GenericControl(this, "td");
                            // The cell flagged as row header is always placed in the first column;
                            // otherwise the cell order is swapped so the second cell comes first.
                            if (c1.RowHeader)
                            {
                                row.Controls.Add(cell);
                                cell.InnerText = c1.Value;
                                cell = new GenericControl(this, "td") { InnerText = c2.Value };
                                row.Controls.Add(cell);
                            }
                            else
                            {
                                row.Controls.Add(cell);
                                cell.InnerText = c2.Value;
                                cell = new GenericControl(this, "td") { InnerText = c1.Value };
                                row.Controls.Add(cell);
                            }
                        }
                    }

                    // Builds rows the same way as the block above, under a different caption and
                    // table ID.
                    if (sysTable.Caption == "spt")
                    {
                        sysTable.Caption = "Web server running processes";
                        infoTable.ID = "WebServerRunningProcesses";
                        for (int j = 0; j < sysTable.Count; j++)
                        {
                            var row = new GenericControl(this, "tr");
                            infoTable.Controls.Add(row);

                            var sysRow = sysTable[j];
                            var c1 = sysRow[0];
                            var c2 = sysRow[1];
                            var cell = new GenericControl(this, "td");
                            if (c1.RowHeader)
                            {
                                row.Controls.Add(cell);
                                cell.InnerText = c1.Value;
                                cell = new GenericControl(this, "td");
                                cell.InnerText = c2.Value;
                                row.Controls.Add(cell);
                            }
                            else
                            {
                                row.Controls.Add(cell);
                                cell.InnerText = c2.Value;
                                cell = new GenericControl(this, "td");
                                cell.InnerText = c1.Value;
                                row.Controls.Add(cell);
                            }
                        }
                    }
                }
            return rootControl;
        }
    }
}
