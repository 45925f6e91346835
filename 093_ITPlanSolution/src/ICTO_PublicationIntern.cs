/*
 * Exports a chosen set of ICT objects to an XML file and then converts that file into a Word
 * document. ExportToFile opens the output file and calls WriteXML. WriteXML writes one element per
 * ICT object, with its attributes, roles, a lifecycle Gantt chart and a nested element for each
 * linked application. Each application section adds its roles, several report tables or charts and
 * a merged business-support table. Report sections all follow one pattern: build a throwaway view
 * and control for a named report source, fetch its data, export it with the shared render
 * settings, and write it only if the export produced text.
 */
using System;
using System.IO;
using System.Xml;

using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Diagnostics;

using QuanoLix;
using AlfaCore;

using PrideRen;
using PrideRen.PresentationExport;
using ZendeLin;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlanSolution
{
	/// <summary>
	/// Overrides the file export of AlfaExportImport; the writing helpers it calls
	/// (PublishInstance, PublishDataSet, RenderPresentationObject, Encode, CreateContextInstance)
	/// come from that base class.
	/// </summary>
	public class ICTO_PublicationIntern : AlfaExportImport
	{
		/// <summary>
		/// Context used for every instance lookup, data query and class-id lookup in this class.
		/// </summary>
		private IAlfaContext cntx;


		/// <summary>
		/// Configures the inherited renderSettings once; every presentation object rendered later
		/// is given this same settings object.
		/// </summary>
		public ICTO_PublicationIntern(IAlfaContext aCntx) : base(aCntx.ModelSource)
		{
			cntx = aCntx;
			
			renderSettings.ExportType = AlfaExportType.Export;
			renderSettings.RenderFormat = AlfaRenderFormat.Png;
			// Small PNG images of 280 by 160 pixels with the legend drawn below the chart and
			// inside the image.
			renderSettings.Size = new Size(280, 160);
			renderSettings.LegendPosition = LegendPosition.Below;
			renderSettings.ImageFormat = ImageFormat.Png;
			renderSettings.ExternalLegend = false;
		}

		//----------------------------------------------------------------------
		//							ExportToFile
		//----------------------------------------------------------------------
		public override void ExportToFile(AlfaExportDef anExportDef)
		{
			// Kept outside the try so the finally block can close the file even when writing fails
			// partway.
			FileStream fs = null;
			try 
			{
				// The definition is rescanned against the model before its header is read, so the
				// output file and instance list reflect the current model.
				anExportDef.Rescan(ms);
				publicationFile = anExportDef.Header.OutputFile;
				FileInfo fi = new FileInfo(publicationFile);
				// FileInfo.Create creates the file or overwrites an existing one at the header's
				// path.
				fs = fi.Create();
				// UTF-8 writer with indented output; it is flushed but not closed, and the stream
				// is closed in the finally block.
				AlfaXmlWriter wr = new AlfaXmlWriter(fs, Encoding.UTF8);
				wr.Formatting = Formatting.Indented;
				WriteXML(wr, anExportDef);
				wr.Flush();
			}
			finally 
			{
				// If any step above throws, the exception propagates after the file is closed and
				// the Word conversion below is skipped.
				if (fs != null) fs.Close();
			}

			// Runs only after the XML file has been fully written and closed.
			ConvertXml2WordXml(anExportDef);
		}

		//--------------------------------------------------------------------------
		//							WriteXML
		//--------------------------------------------------------------------------
		protected void WriteXML(AlfaXmlWriter wr, AlfaExportDef anExportDef)
		{
			// Root element; the loop below adds one child per ICT object and the last
			// WriteEndElement closes it.
			wr.WriteStartElement("AlfaXMLExport");
			ExportFileType(wr);
			// References come from the export header; their order sets the order of the ICT
			// objects in the file.
			AlfaRefArray instsToExport = anExportDef.Header.InstancesToExport;

			//----------------------------------------
			//		instances
			//----------------------------------------
			for (int i = 0; i < instsToExport.Count; i++)
			{
				AlfaInstance inst = cntx.GetInstance(instsToExport[i]);
				// References that no longer resolve to an instance are skipped without writing
				// anything.
				if (inst == null) continue;

				wr.WriteStartElement("AlfaInstance");
				wr.WriteAttributeString("ClassName", inst.Class.Name);
				// The class name and reference attributes let the converter identify each exported
				// object.
				wr.WriteAttributeString("Reference", ((AlfaReference)inst.Reference).ToString());

				//----------------------------------------
				//		ICTObject
				//----------------------------------------
				AlfaStrArray attributes = new AlfaStrArray("ID,Name,ShortName,Description,Category.Name,Owner.Name", ',');
				// The attribute list may hold dotted paths such as Category.Name, which name a
				// value on a related object.
				PublishInstance(wr, inst, attributes);

				// Each section writes directly into the open AlfaInstance element, so the call
				// order here is the order of sections in the output.
				PublishRoles(wr, inst.Reference, "ICT Responsibilities");

				//----------------------------------------
				//		Timestatus
				//----------------------------------------
				PublishICTOLifeCycle(wr, inst);

				
				//----------------------------------------
				//		Applications
				//----------------------------------------
				PublishApplications(wr, inst);


				// Closes the ICT object's element only after the applications, so application
				// elements end up nested inside their ICT object.
				wr.WriteEndElement();
			}

			wr.WriteEndElement(); // root
		}


		//----------------------------------------------------------------------
		//				GetPresentationExportObject
		//----------------------------------------------------------------------
		private AlfaPresentationExport GetPresentationExportObject(AlfaPresentationObject po)
		{
			// GetRequiredService throws if no factory is registered with the model source's
			// service provider.
			var factory = ms.ServiceProvider.GetRequiredService<PresentationExportObjectFactory>();
			
			// May return null; every caller checks for null and then writes nothing for that
			// report.
			return factory.GetPresentationExportObject(po);
		}


		//----------------------------------------------------------------------
		//							PublishICTOLifeCycle
		//----------------------------------------------------------------------
		public void PublishICTOLifeCycle(AlfaXmlWriter wr, AlfaInstance ictObj)
		{
			// Builds a standalone view with id "1" and control "1.1" just for this chart; nothing
			// of it is reused after the method.
			AlfaViewDef viewDef = new AlfaViewDef();
			AlfaView view = new AlfaView(cntx.ModelSource, viewDef, "1");

			AlfaControlDef contDef = new AlfaControlDef();
			contDef.Source = "ObjectTimeStatusPlan";
			AlfaControl control = new AlfaControl(view, contDef, "1.1");

			// Context tells the report which object to plan for (BASE) and to use quarterly time
			// steps.
			AlfaInstance context = CreateContextInstance("CntxITUnitManager");
			context.PutValue("BASE", ictObj.Reference);
			context.PutValue("TimeStep", "Quarterly");
			view.ContextInstance = context;
			view.SetBaseReference(ictObj.Reference);
			// Init and GetObjectData run before the render settings and the date window are
			// assigned.
			AlfaPresentationGanttDiagram po = new AlfaPresentationGanttDiagram(view, control);
			po.Init();
			po.GetObjectData();
			po.RenderSettings = this.renderSettings;
			// The visible window starts one year before today and spans six years, so in year Y it
			// runs from Y-1 to the same day in Y+5.
			po.GanttDiagram.Begin = DateTime.Today.AddYears(-1);
			po.GanttDiagram.End = po.GanttDiagram.Begin.AddYears(6);

			// Export Presentation Object
			AlfaPresentationExport export = GetPresentationExportObject(po);
			// When the export is null or yields empty text, no chart and no caption are written.
			if (export != null)
			{
				POXmlExportInfo info = export.GetXmlExportInfo();
				if (info.Text != "")
				{
					info.Text = Encode(info.Text);
					DateTime start = cntx.GetDateTimeValue(ictObj, "StartDate");
					DateTime end = cntx.GetDateTimeValue(ictObj, "EndDate");
					
					// A DateTime.MinValue start or end date is shown as "no data" instead of a
					// date.
					string sStart = "no data";
                    if (start != DateTime.MinValue) sStart =  start.ToShortDateString();

					string sEnd = "no data";
                    if (end != DateTime.MinValue) sEnd = end.ToShortDateString();

					String caption = string.Format("ICT Lifecycle: {0} - {1}", sStart, sEnd);

					RenderPresentationObject(wr, po, info, caption);
				}
			}
			// Disposed on every normal path, whether or not anything was written.
			po.Dispose();
		}


		//-----------------------------------------------
		//					PublishApplication
		//-----------------------------------------------
		private void PublishApplications(AlfaXmlWriter wr, AlfaInstance ictObj)
		{
			// Selects the applications that belong to this ICT object, with Name and Version as
			// columns.
			AlfaSql sql = new AlfaSql("Application", "Name,Version", "Name,Version");
			// The condition embeds the string form of the ICT object instance itself.
			sql.Where = "ICTObject Contains '" + ictObj + "'";
			AlfaDataSet dsAppRefs = cntx.GetDataSet(sql);
			// With no applications, nothing is written for this ICT object's application part.
			if (dsAppRefs.Count == 0) return;
			
			for (int i = 0; i < dsAppRefs.Count; i++) //Applications
			{
				// Applications whose reference does not resolve to an instance are skipped.
				AlfaInstance inst = cntx.GetInstance(dsAppRefs[i].Reference);
				if (inst == null) continue;

				// Opened inside the still-open ICT object element, so each application becomes its
				// child.
				wr.WriteStartElement("AlfaInstance");
				wr.WriteAttributeString("ClassName", inst.Class.Name);
				wr.WriteAttributeString("Reference", ((AlfaReference)inst.Reference).ToString());

				//----------------------------------------
				//		Application
				//----------------------------------------
				AlfaStrArray attributes = new AlfaStrArray("ID,Name,Version,ShortName,ObjectState,Description,StartDate,EndDate", ',');
				// Application attributes include its state and start and end dates.
				PublishInstance(wr, inst, attributes);

				// The sections below each write into this application's element in the order they
				// are called.
				PublishRoles(wr, inst.Reference, "Application Responsibilities");
				
				//----------------------------------------
				//		Cost
				//----------------------------------------
				PublishAppOperatingCosts(wr, inst);
				
				//----------------------------------------
				//		Costchargeback
				//----------------------------------------
				PublishAppServiceCharge(wr, inst);
				

				//----------------------------------------
				//		BusinessSupport
				//----------------------------------------
				PublishBusinessSupport(wr, inst.Reference);
				

				//----------------------------------------
				//		BusinessProcessSupportInOrganization
				//----------------------------------------
				
				PublishAppBusinessProcessSupportInOrganizations(wr, inst);
				

				//----------------------------------------
				//		ProvidedServices
				//----------------------------------------
				PublishAppServices(wr, inst);
				

				//----------------------------------------
				//		Projectroadmap
				//----------------------------------------
				PublishAppProjects(wr, inst);
				

				//----------------------------------------
				//		Interface (Information Flow)
				//----------------------------------------
				PublishAppInformationFlows(wr, inst);
				//----------------------------------------
				//		Platform (Platform)
				//----------------------------------------
				PublishAppPlatform(wr, inst);
				
				// Closes the application element after all its sections have been written.
				wr.WriteEndElement();
			}
		}


		/// <summary>
		/// Writes a two-column table of role types and responsible people for one object, under the
		/// given caption.
		/// </summary>
		private void PublishRoles(AlfaXmlWriter wr, AlfaReference anObjRef, string aCaption)
		{
			// The sort argument is left empty because the result set is sorted by role type after
			// loading.
			AlfaSql sql = new AlfaSql("Role", "RoleType.Name,Responsible.Name", "");
			sql.Where = "Object Contains '" + anObjRef + "'";
			AlfaDataSet ds = cntx.GetDataSet(sql); 
			ds.SortColumns.Add("RoleType.Name");
			ds.Sort();
			// Objects without roles produce no table and no caption.
			if (ds.Count > 0)
			{
				// set column names of resultset
				ds.Info = new AlfaDataSetInfo();
				// Captions are attached to the column positions found by name, so they hold
				// whatever order the query returned.
				ds.Info.CreateColInfo("Role Type", ds.Columns.IndexOf("RoleType.Name"));
				ds.Info.CreateColInfo("Responsible", ds.Columns.IndexOf("Responsible.Name"));
			
				PublishDataSet(wr, ds, aCaption);
			}
		}


		//-----------------------------------------------
		//					PublishBusinessSupport
		//-----------------------------------------------
		private void PublishBusinessSupport(AlfaXmlWriter wr, AlfaReference appRef)
		{
			// Loads the business-support rows of one application, then widens them with process,
			// organization and product names for a single combined table.
			string attrs = "ObjectState,StartDate,EndDate";
			attrs += ",Object,XObject,YObject";
			AlfaSql xmlSql = new AlfaSql("BusinessSupport", attrs);
			// Rows missing either an X or a Y object are excluded, so every kept row can be
			// matched on both sides.
			xmlSql.Where = "(AND Object Contains '" + appRef + "' XObject IS NOT NULL YObject IS NOT NULL)";
			AlfaDataSet xmlGet = cntx.GetDataSet(xmlSql);
			
			//XObjects
			AlfaRefArray xObjects = xmlGet.GetColumnRefArray("XObject");
			// Each process is looked up once even when many rows refer to it.
			xObjects.RemoveDuplications();
			string attrs2 = "LevelIDNum,LevelID,Name";
			// Processes are loaded ordered by their numeric level id.
			AlfaDataSet xObjectsDs = cntx.GetDataSet(xObjects, attrs2, "LevelIDNum");

			//ID-Name
			for(int i = 0; i < xObjectsDs.Count; i++) 
			{
				// Name is overwritten with LevelID and Name joined by a space, for example "2.1"
				// and "Sales" giving "2.1 Sales".
				xObjectsDs.PutValue(i, "Name",
					xObjectsDs.GetCombinedString(i, "LevelID,Name", " ", true));
			}
			// After the level columns are dropped only Name remains, so the merge below adds a
			// single "Proc.Name" column.
			xObjectsDs.RemoveColumns("LevelIDNum,LevelID");

			//YObjects
			AlfaRefArray yObjects = xmlGet.GetColumnRefArray("YObject");
			yObjects.RemoveDuplications();
			int orgaClassId = cntx.GetClassId("OrgaUnit");
			// RemoveIfClass works on the array itself, which is why the Y objects are read again
			// before the product filter.
			yObjects.RemoveIfClass(orgaClassId, false);
			string attrs4 = (attrs4 = "Name");
			AlfaDataSet yObjectsOrgDs = null;
			yObjectsOrgDs = cntx.GetDataSet(yObjects, attrs4, "Name");
			// A fresh copy of the Y column is needed because the organization filter already
			// changed the previous array.
			yObjects = xmlGet.GetColumnRefArray("YObject");	// war wirklich nochmal nötig :-(
			yObjects.RemoveDuplications();
			int productClassId = cntx.GetClassId("MarketProduct");
			// The second copy is filtered for the MarketProduct class and its names are loaded
			// into the product set.
			yObjects.RemoveIfClass(productClassId, false);
			string attrs5 = attrs5 = "Name";
			AlfaDataSet yObjectsProductDs = null;
				yObjectsProductDs = cntx.GetDataSet(yObjects, attrs5, "Name");



			//----------------------------------------
			//		joined froms
			//----------------------------------------
			xmlGet.SortColumns.Clear();
			// A fresh info object replaces any earlier captions; the sort order is rebuilt from
			// the added columns.
			xmlGet.Info = new AlfaDataSetInfo();
			// Resizable layout lets the table take the extra joined columns.
			xmlGet.Info.Layout = AlfaDataSetLayout.Resizable;

			//merge xObjectsDs with xmlGet
			if (xObjectsDs.Count != 0)
			{
				// Runs only when the set has rows, because each new column takes its type from the
				// first row.
				for (int i = 0; i < xObjectsDs.Columns.Count; i++) 
				{
					string newColName = "Proc." + xObjectsDs.Columns[i];
					// Columns get a prefix such as "Proc." so names from the three sources cannot
					// clash in the merged set.
					xmlGet.AddColumn(newColName, xObjectsDs[0][i].Type, false);
					string s = "Business Process";
					xmlGet.Info.CreateColInfo(s, xmlGet.Columns.Count - 1);
					// Sort keys are added in merge order, so rows sort by process, then
					// organization, then product.
					xmlGet.SortColumns.Add(newColName);
				}
			}

			//merge yObjectsOrgDs with xmlGet
			if (yObjectsOrgDs.Count != 0)
			{
				for (int i = 0; i < yObjectsOrgDs.Columns.Count; i++)
				{
					string newColName = "Org." + yObjectsOrgDs.Columns[i];
					xmlGet.AddColumn(newColName, yObjectsOrgDs[0][i].Type, false);
					string s = "Organization";
					xmlGet.Info.CreateColInfo(s, xmlGet.Columns.Count - 1);
					xmlGet.SortColumns.Add(newColName);
				}
			}

			//merge yObjectsProductDs with xmlGet
			if (yObjectsProductDs.Count != 0)
			{
				for (int i = 0; i < yObjectsProductDs.Columns.Count; i++)
				{
					string newColName = "Prod." + yObjectsProductDs.Columns[i];
					xmlGet.AddColumn(newColName, yObjectsProductDs[0][i].Type, false);
					string s = "Product";
					xmlGet.Info.CreateColInfo(s, xmlGet.Columns.Count - 1);
					xmlGet.SortColumns.Add(newColName);
				}
			}

			//Fill in information
			for (int i = 0; i < xmlGet.Count; i++)
			{
				// For each business-support row, its X and Y references are looked up in the
				// loaded sets and the matching values are copied into the prefixed columns.
				AlfaReference rf = AlfaReference.Empty;
				int row = -1;
				
				//Process
				rf = xmlGet.GetReference(i, "XObject"); //XObject
				// Rows are located by reference; when no row matches (-1) the process columns stay
				// empty.
				row = xObjectsDs.Rows.IndexOf(rf);
				if (row != -1)
				{
					for (int j = 0; j < xObjectsDs.Columns.Count; j++)
					{
						xmlGet.PutValue(i, "Proc." + xObjectsDs.Columns[j], xObjectsDs[row][j]);
					}
				}

				//YObject Org/Product
				rf = xmlGet.GetReference(i, "YObject"); //YObject
				// Y objects of the OrgaUnit class fill the organization columns; every other class
				// is looked up in the product set.
				if (rf.ClassId == orgaClassId)
				{
					row = yObjectsOrgDs.Rows.IndexOf(rf);
					if (row != -1)
					{
						for (int j = 0; j < yObjectsOrgDs.Columns.Count; j++)
						{
							xmlGet.PutValue(i, "Org." + yObjectsOrgDs.Columns[j], yObjectsOrgDs[row][j]);
						}
					}
				}
				else
				{
					// A Y object found in neither set leaves both the organization and the product
					// columns empty.
					row = yObjectsProductDs.Rows.IndexOf(rf);
					if (row != -1)
					{
						for (int j = 0; j < yObjectsProductDs.Columns.Count; j++)
						{
							xmlGet.PutValue(i, "Prod." + yObjectsProductDs.Columns[j], yObjectsProductDs[row][j]);
						}
					}
				}
			}

			// set column names of resultset
			xmlGet.Info.CreateColInfo("State", xmlGet.Columns.IndexOf("ObjectState"));
			// The three original columns get display captions next to the merged ones.
			xmlGet.Info.CreateColInfo("Start Date", xmlGet.Columns.IndexOf("StartDate"));
			xmlGet.Info.CreateColInfo("End Date", xmlGet.Columns.IndexOf("EndDate"));
			// Sorting uses the keys collected during the merge.
			xmlGet.Sort();
			// Called even when there were no business-support rows.
			PublishDataSet(wr, xmlGet, "Application Business Support");
		}


		//----------------------------------------------------------------------
		//							PublishAppOperatingCosts
		//----------------------------------------------------------------------
		private void PublishAppOperatingCosts(AlfaXmlWriter wr, AlfaInstance app)
		{
			// Builds a yearly cost report for the application, covering all cost kinds.
			AlfaViewDef viewDef = new AlfaViewDef(); 
			AlfaView view = new AlfaView(cntx.ModelSource, viewDef, "1");

			AlfaControlDef contDef = new AlfaControlDef(); 
			contDef.Source = "ObjectOperatingCosts";
			AlfaControl control = new AlfaControl(view, contDef, "1.1");

			// The cost context takes the base object, a start and end year as strings, a period
			// and a cost flag.
			AlfaInstance context = CreateContextInstance("CntxCost");
			context.PutValue("BASE", app.Reference);
			//--------
			context.PutValue("StartPoint", DateTime.Today.Year.ToString());
			context.PutValue("EndPoint", DateTime.Today.AddYears(3).Year.ToString());
			context.PutValue("Period", "Yearly");
			context.PutValue("CostFlag", "All");
			view.ContextInstance = context;
			view.SetBaseReference(app.Reference);
			// Rendered as a data-set presentation rather than a chart.
			AlfaPresentationDataSet po = new AlfaPresentationDataSet(view, control);
			po.Init();
			po.GetObjectData();
			po.RenderSettings = this.renderSettings;

			// Export Presentation Object
			AlfaPresentationExport export = GetPresentationExportObject(po);
			if (export != null)
			{
				POXmlExportInfo info = export.GetXmlExportInfo();
				if (info.Text != "")
				{
					info.Text = Encode(info.Text);
					// The caption names the application by Name and Version joined with a space.
					string appText = cntx.GetStrValue(app, "Name") + " " + cntx.GetStrValue(app, "Version");

					String caption = string.Format("Operation Costs for {0}", appText);
					
					RenderPresentationObject(wr, po, info, caption);
				}
			}
			po.Dispose();
		}


		//----------------------------------------------------------------------
		//							PublishAppServiceCharge
		//----------------------------------------------------------------------
		private void PublishAppServiceCharge(AlfaXmlWriter wr, AlfaInstance app)
		{
			// Charge-back report built only from the base reference, without a context instance.
			AlfaViewDef viewDef = new AlfaViewDef(); 
			AlfaView view = new AlfaView(cntx.ModelSource, viewDef, "1");

			AlfaControlDef contDef = new AlfaControlDef();
			contDef.Source = "ObjectChargeBackReport";
			AlfaControl control = new AlfaControl(view, contDef, "1.1");

			// The base reference alone selects the application the report is about.
			view.SetBaseReference(app.Reference);
			AlfaPresentationDataSet po = new AlfaPresentationDataSet(view, control);
			po.Init();
			po.GetObjectData();
			po.RenderSettings = this.renderSettings;

			// Export Presentation Object
			AlfaPresentationExport export = GetPresentationExportObject(po);
			if (export != null)
			{
				POXmlExportInfo info = export.GetXmlExportInfo();
				if (info.Text != "")
				{
					info.Text = Encode(info.Text);
					string appText = cntx.GetStrValue(app, "Name") + " " + cntx.GetStrValue(app, "Version");

					String caption = string.Format("Service Charge Back for {0}", appText);
					
					RenderPresentationObject(wr, po, info, caption);
				}
			}
			po.Dispose();
		}




		//-----------------------------------------------
		//		PublishAppBusinessProcessSupportInOrganizations
		//-----------------------------------------------
		private void PublishAppBusinessProcessSupportInOrganizations(AlfaXmlWriter wr, AlfaInstance app)
		{
			//get all business process support
			AlfaSql sql = new AlfaSql("BusinessSupport", "XObject,YObject");
			// Unlike the business-support table, rows with empty X or Y objects are not filtered
			// out here.
			sql.Where = "Object Contains '" + app.Reference + "'";
			AlfaDataSet ds = cntx.GetDataSet(sql);

			//remove all but OrgaUnits
			int orgaClassId = cntx.GetClassId("OrgaUnit");
			// Walks backward so RemoveAt does not shift the rows that are still to be checked.
			for (int i = ds.Count - 1; i >= 0; i--) 
			{
				if (ds.GetReference(i, "YObject").ClassId != orgaClassId)
				{
					ds.Rows.RemoveAt(i);
				}
			}

			//exit
			if (ds.Count == 0) return;

			//gantt chart
			AlfaViewDef viewDef = new AlfaViewDef(); //		AlfaViewDef defines the content of an Alfa View
			AlfaView view = new AlfaView(cntx.ModelSource, viewDef, "1"); //		AlfaView is the context that Alfa Reports get rendered

			AlfaControlDef contDef = new AlfaControlDef(); //	AlfaControlDef defines the content of an Alfa Control
			// One Gantt chart per supported process, showing the organizations in which the
			// application supports it.
			contDef.Source = "ITMPM_ProcAppOrgReport";
			AlfaControl control = new AlfaControl(view, contDef, "1.1");

			AlfaClass ictMapClass = cntx.ModelSource.FindClassByName("ITMasterPlanMap"); //context
			// Temporary map instance that carries the organizations shown on the Y axis.
			AlfaInstance ictMapIntance = cntx.ModelSource.CreateTmpInstance(ictMapClass);
			// The master plan slot is explicitly set to the empty reference.
			ictMapIntance.PutValue("ITMasterPlan", AlfaReference.Empty);

			AlfaInstance context = CreateContextInstance("CntxITMap");
			context.PutValue("BASE", app.Reference);
			context.PutValue("TimeStep", "Quarterly");
			context.PutValue("YClass", "Organization");
			context.PutValue("Orientation", "Process");
			context.PutValue("XLevel", "0");
			context.PutValue("YLevel", "0");
			context.PutValue("Aggregate", false);
			context.PutValue("ShowMasterPlan", false);
			context.PutValue("ShowInventory", true);
			context.ClearValue("Relevance", false);
			context.ClearValue("ObjectState", false);
			DateTime now = DateTime.Today;
			// Context dates cover whole calendar years: 1 January of this year through 31 December
			// five years later, six years in total.
			context.PutValue("StartDate", new DateTime(now.Year, 1, 1));
			context.PutValue("EndDate", new DateTime(now.Year + 5, 12, 31));


			//put xObject in context
			view.ContextInstance = context;
			view.SetBaseReference(app.Reference);

			//put YObjects in map
			AlfaRefArray rfArray = ds.GetColumnRefArray("YObject");
			// Each organization is listed once on the Y axis.
			rfArray.RemoveDuplications();
			// The same map instance, view, control and context are shared by all charts drawn in
			// the loop below.
			ictMapIntance.PutValue("YObjects1", rfArray);


			//iterate XObjects
			AlfaRefArray xObjects = ds.GetColumnRefArray("XObject");
			xObjects.RemoveDuplications();
			// Processes are charted in the order of their numeric level id.
			AlfaDataSet xObjectsDs = cntx.GetDataSet(xObjects, "LevelIDNum,LevelID,Name", "LevelIDNum");
			for (int i = 0; i < xObjectsDs.Count; i++) 
			{
				// A new presentation object is created and disposed for each process.
				AlfaPresentationGanttDiagram po = new AlfaPresentationGanttDiagram(view, control);
				po.Init();
				// The globals are set after Init and before GetObjectData, so they are in place
				// when the chart data is fetched.
				po.Globals["ITMap"] = ictMapIntance.Reference;
				po.Globals["XObject"] = xObjectsDs[i].Reference;

				po.GetObjectData();
				po.RenderSettings = this.renderSettings;
				// The displayed window starts a year before today and covers six years, a
				// different span from the context dates above.
				po.GanttDiagram.Begin = DateTime.Today.AddYears(-1);
				po.GanttDiagram.End = po.GanttDiagram.Begin.AddYears(6);

				// Export Presentation Object
				AlfaPresentationExport export = GetPresentationExportObject(po);
				if (export != null)
				{
					POXmlExportInfo info = export.GetXmlExportInfo();
					if (info.Text != "")
					{
						info.Text = Encode(info.Text);
						string appText = cntx.GetStrValue(app, "Name") + " " + cntx.GetStrValue(app, "Version");

						// The caption joins the application text with the process's level id and
						// name, such as "2.1 Sales".
						String caption = string.Format("{0} support of {1}", appText, 
							xObjectsDs.GetCombinedString(i, "LevelID,Name", " ", true));
						
						RenderPresentationObject(wr, po, info, caption);
					}
				}
				po.Dispose();
			}
		}


		//-----------------------------------------------
		//					PublishAppServices
		//-----------------------------------------------
		private void PublishAppServices(AlfaXmlWriter wr, AlfaInstance app)
		{
			// Lists the services the application provides, using only the base reference.
			AlfaViewDef viewDef = new AlfaViewDef(); 
			AlfaView view = new AlfaView(cntx.ModelSource, viewDef, "1");

			AlfaControlDef contDef = new AlfaControlDef(); 
			contDef.Source = "COM_ProvidedServices";
			AlfaControl control = new AlfaControl(view, contDef, "1.1");

			// No context instance is set for this report.
			view.SetBaseReference(app.Reference);
			AlfaPresentationDataSet po = new AlfaPresentationDataSet(view, control);
			po.Init();
			po.GetObjectData();
			po.RenderSettings = this.renderSettings;

			// Export Presentation Object
			AlfaPresentationExport export = GetPresentationExportObject(po);
			if (export != null)
			{
				POXmlExportInfo info = export.GetXmlExportInfo();
				if (info.Text != "")
				{
					info.Text = Encode(info.Text);
					string appText = cntx.GetStrValue(app, "Name") + " " + cntx.GetStrValue(app, "Version");

					String caption = string.Format("Provided Services for {0}", appText);
					RenderPresentationObject(wr, po, info, caption);
				}
			}
			po.Dispose();
		}

		//-----------------------------------------------
		//					PublishAppProjects
		//-----------------------------------------------
		private void PublishAppProjects(AlfaXmlWriter wr, AlfaInstance app)
		{
			AlfaViewDef viewDef = new AlfaViewDef(); 
			AlfaView view = new AlfaView(cntx.ModelSource, viewDef, "1");

			AlfaControlDef contDef = new AlfaControlDef();
			// Projects relevant to the application, with the application passed both as context
			// BASE and as base reference.
			contDef.Source = "PRJP_RelevantForObjectReport";
			AlfaControl control = new AlfaControl(view, contDef, "1.1");

			// This context sets only BASE.
			AlfaInstance context = CreateContextInstance("CntxPRJP_RelevantForObject");
			context.PutValue("BASE", app.Reference);
			view.ContextInstance = context;

			view.SetBaseReference(app.Reference);
			AlfaPresentationDataSet po = new AlfaPresentationDataSet(view, control);
			po.Init();
			po.GetObjectData();
			po.RenderSettings = this.renderSettings;

			// Export Presentation Object
			AlfaPresentationExport export = GetPresentationExportObject(po);
			if (export != null)
			{
				POXmlExportInfo info = export.GetXmlExportInfo();
				if (info.Text != "")
				{
					info.Text = Encode(info.Text);
					string appText = cntx.GetStrValue(app, "Name") + " " + cntx.GetStrValue(app, "Version");

					String caption = string.Format("Relevant Projects for {0}", appText);
					RenderPresentationObject(wr, po, info, caption);
				}
			}
			po.Dispose();
		}


		//-----------------------------------------------
		//					PublishInterFace
		//-----------------------------------------------
		private void PublishAppInformationFlows(AlfaXmlWriter wr, AlfaInstance app)
		{
			// Information flows of the application, selected by the base reference alone.
			AlfaViewDef viewDef = new AlfaViewDef(); 
			AlfaView view = new AlfaView(cntx.ModelSource, viewDef, "1");

			AlfaControlDef contDef = new AlfaControlDef(); 
			contDef.Source = "APP_InformationFlows";
			AlfaControl control = new AlfaControl(view, contDef, "1.1");

			// The base reference is the only input given to this report.
			view.SetBaseReference(app.Reference);
			AlfaPresentationDataSet po = new AlfaPresentationDataSet(view, control);
			po.Init();
			po.GetObjectData();
			po.RenderSettings = this.renderSettings;

			// Export Presentation Object
			AlfaPresentationExport export = GetPresentationExportObject(po);
			if (export != null)
			{
				POXmlExportInfo info = export.GetXmlExportInfo();
				if (info.Text != "")
				{
					info.Text = Encode(info.Text);
					string appText = cntx.GetStrValue(app, "Name") + " " + cntx.GetStrValue(app, "Version");

					String caption = string.Format("Information Flows for {0}", appText);
					RenderPresentationObject(wr, po, info, caption);
				}
			}
			po.Dispose();
		}


		//-----------------------------------------------
		//					PublishAppPlatform
		//-----------------------------------------------
		private void PublishAppPlatform(AlfaXmlWriter wr, AlfaInstance app)
		{
			AlfaViewDef viewDef = new AlfaViewDef(); 
			AlfaView view = new AlfaView(cntx.ModelSource, viewDef, "1");

			AlfaControlDef contDef = new AlfaControlDef(); 
			contDef.Source = "PLATCOM_Matrix";
			AlfaControl control = new AlfaControl(view, contDef, "1.1");

			// Component-catalog context for the platform matrix of the application.
			AlfaInstance context = CreateContextInstance("CntxComponentCatalog");
			context.PutValue("BASE", app.Reference);
			// Standardization, status and search date are cleared, so none of them narrows the
			// matrix.
			context.ClearValue("CheckStandardization", false);
			context.ClearValue("Status", false);
			context.ClearValue("SearchDate", false);
			view.ContextInstance = context;
			
			view.SetBaseReference(app.Reference);
			// Rendered through AlfaMatrix rather than a data-set or Gantt presentation, with the
			// same export and caption steps as the other reports.
			AlfaMatrix po = new AlfaMatrix(view, control);
			po.Init();
			po.GetObjectData();
			po.RenderSettings = this.renderSettings;

			// Export Presentation Object
			AlfaPresentationExport export = GetPresentationExportObject(po);
			if (export != null)
			{
				POXmlExportInfo info = export.GetXmlExportInfo();
				if (info.Text != "")
				{
					info.Text = Encode(info.Text);
					string appText = cntx.GetStrValue(app, "Name") + " " + cntx.GetStrValue(app, "Version");

					String caption = string.Format("Application Platform {0}", appText);
					RenderPresentationObject(wr, po, info, caption);
				}
			}
			po.Dispose();
		}
	}
}
