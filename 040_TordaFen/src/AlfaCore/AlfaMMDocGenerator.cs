/*
 * Writes help-compiler sources for the classes of a model source into a target folder. The output
 * is a project file, a contents file, an index file, a namespace start page, a hierarchy page, and
 * for each class a class page, a properties page and one page per property. Start does all of this
 * in one pass. The three project writers are fields so the helpers can append to them while Start
 * runs, and Start closes them at its end. Pages link to each other through page names built from
 * the same namespace, class and property formulas. Compile then runs the external hhc tool on the
 * project file.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace AlfaCore
{
	public class AlfaMMDocGenerator
	{
		private AlfaModelSource modelSource;
		
		/// <summary>
		/// Open only while Start runs: contents tree, project file and keyword index.
		/// </summary>
		private StreamWriter _hhc;
		private StreamWriter _hhp;
		private StreamWriter _hhk;
		
		private string _namespace = "";
		private string _targetPath = "";

		private string _startSite = "";
		private string _hierarchySite = "";

		public AlfaMMDocGenerator( AlfaModelSource aModelSource )
		{
			modelSource = aModelSource;
		}

		public void Start(string aNamespace, string aTargetPath)
		{
			_namespace = aNamespace;
			_targetPath = aTargetPath;
			// File.CreateText overwrites existing files of the same name, so running Start again
			// replaces earlier output.
			_hhp = File.CreateText(_targetPath + "/" + _namespace + ".hhp");
			_hhc = File.CreateText(_targetPath + "/" + _namespace + ".hhc");
			_hhk = File.CreateText(_targetPath + "/" + _namespace + ".hhk");

			_hhp.Write("[OPTIONS]\r\n" );
			_hhp.Write("Compatibility=1.1 or later\r\n");
			// The compiled file name is fixed and does not follow the namespace, while the
			// contents, index and default topic names use the namespace like the files written here.
			_hhp.Write("Compiled file=SITM.chm\r\n");
			_hhp.Write("Contents file=" + _namespace + ".hhc\r\n");
			_hhp.Write("Default Window=MsdnHelp\r\n");
			_hhp.Write("Default topic=" + _namespace + ".html\r\n");
			_hhp.Write("Display compile progress=No\r\n");
			_hhp.Write("Index file=" + _namespace + ".hhk\r\n");
			_hhp.Write("Language=0x407 German (Germany)\r\n");
			_hhp.Write("\r\n");
			_hhp.Write("[WINDOWS]\r\n");
			// Window named MsdnHelp, which the Default Window option above points to; it refers to
			// the same contents, index and start page names as the options.
			_hhp.Write("MsdnHelp=\"briritor Documentation Help\",\"" + _namespace + ".hhc\", \"" + _namespace + ".hhk\",\"" + _namespace + ".html\",,,,,,0x62520,,0x387e,,,,,,,,0\r\n");
			// Everything after this header is the page list. AddFileToProject appends one name per
			// line, so pages can only be added while _hhp is still open.
			_hhp.Write("[FILES]\r\n");

			_startSite = _namespace + ".html";
			_hierarchySite = _namespace + "_hierarchy.html";

			// Both pages are listed before any class page, although the hierarchy page is only
			// written after the class loop.
			AddFileToProject(_startSite);
			AddFileToProject(_hierarchySite);

			_hhc.Write("<HTML>\r\n");
			_hhc.Write("<HEAD>\r\n");
			_hhc.Write("<meta name=\"GENERATOR\" content=\"Microsoft&reg; HTML Help Workshop 4.1\">\r\n");
			_hhc.Write("<!-- Sitemap 1.0 -->\r\n");
			_hhc.Write("</HEAD><BODY>\r\n");
			_hhc.Write("<OBJECT type=\"text/site properties\">\r\n");
			_hhc.Write("<param name=\"ImageType\" value=\"Folder\">\r\n");
			_hhc.Write("</OBJECT>\r\n");
			// This list stays open. Each class adds a nested list inside it, and Start closes it
			// after the loop, so the namespace is the single root of the contents tree.
			_hhc.Write("<UL>\r\n");
			_hhc.Write("<LI> <OBJECT type=\"text/sitemap\">\r\n");
			_hhc.Write("<param name=\"Name\" value=\"" + _namespace + "\">\r\n");
			_hhc.Write("<param name=\"Local\" value=\"" + _namespace + ".html\">\r\n");
			_hhc.Write("<param name=\"ImageNumber\" value=\"1\">\r\n");
			_hhc.Write("</OBJECT>\r\n");

			// The index gets one fixed entry that is the same for every model, and it is complete
			// at this point.
			_hhk.WriteLine("<HTML>\r\n");
			_hhk.WriteLine("<HEAD>\r\n");
			_hhk.WriteLine("<meta name=\"GENERATOR\" content=\"Microsoft&reg; HTML Help Workshop 4.1\">\r\n");
			_hhk.WriteLine("<!-- Sitemap 1.0 -->\r\n");
			_hhk.WriteLine("</HEAD><BODY>\r\n");
			_hhk.WriteLine("<UL>\r\n");
			_hhk.WriteLine("<LI> <OBJECT type=\"text/sitemap\">\r\n");
			_hhk.WriteLine("             <!--keyword-------->\r\n");
			_hhk.WriteLine("<param name=\"Name\" value=\"domain\">\t\t\r\n");
			_hhk.WriteLine("<!--html titel----->\t\t\t\t\t\r\n");
			_hhk.WriteLine("<param name=\"Name\" value=\"Domain Class\">\t\r\n");
			_hhk.WriteLine("<!--file or URL----> \r\n");
			_hhk.WriteLine("<param name=\"Local\" value= \"SITM.Domain.htm\">\r\n");
			_hhk.WriteLine("</OBJECT>\r\n");
			_hhk.WriteLine("</UL>\r\n");
			_hhk.WriteLine("</BODY>\r\n");
			_hhk.WriteLine("</HTML>\r\n");			

			StreamWriter sw = File.CreateText(_targetPath + "/" + _startSite);
			sw.Write("<html>\r\n");
			sw.Write("<head>\r\n");
			sw.Write("<title>Documentation of " + _namespace + "</title>\r\n");
			sw.Write("<xml></xml>\r\n" );
			sw.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"MSDN.css\">\r\n");
			sw.Write("</head>\r\n");
			sw.Write("<body>\r\n");
			sw.Write("<div id=\"nsbanner\">\r\n");
			sw.Write("<div id=\"bannerrow1\">\r\n");
			sw.Write("<table class=\"bannerparthead\" cellspacing=\"0\">\r\n");
			sw.Write("<tr>\r\n");
			sw.Write("<td class=\"runninghead\">An briritor Documented Class Library</td>\r\n");
			sw.Write("<td class=\"product\"></td>\r\n");
			sw.Write("</tr></table></div>\r\n");
			sw.Write("<div id=\"TitleRow\">\r\n");
			sw.Write("<h1 class=\"dtH1\">" + _namespace + " Namespace</h1>\r\n");
			sw.Write("</div></div>\r\n");
			sw.Write("<div id=\"nstext\"><p><a href=\"" + _hierarchySite + "\">Namespace hierarchy</a></p>\r\n");
			sw.Write("<br><p></p>\r\n");
			sw.Write("<h3 class=\"dtH3\">Classes</h3>\r\n");
			sw.Write("<div class=\"tablediv\">\r\n");
			sw.Write("<table class=\"dtTABLE\" cellspacing=\"0\"><tr valign=\"top\">\r\n");
			sw.Write("<th width=\"50%\">Class</th>\r\n");
			sw.Write("<th width=\"50%\">Description</th></tr>\r\n");

			// Each class page is written before the row that links to it; namespace Model and
			// class Order give the link Model.Order.html.
			for( int i = 0; i < modelSource.Classes.Count; i++ )
			{
				AlfaClass aClass = modelSource.Classes[i];
				string classSite = GenerateClassDoc(aClass);
				sw.Write("<tr valign=\"top\">\r\n");
				sw.Write("<td width=\"50%\">\r\n");	
				sw.Write("<a href=" + classSite + ">" + aClass.Name + "</a></td>\r\n");
				sw.Write("<td width=\"50%\">briritor Description of " + aClass.Name + "</td></tr>\r\n");
			}
			sw.Write("</table>\r\n");
			sw.Write("<br><br>\r\n");
			sw.Write("</div></div>\r\n");
			sw.Write("</body>\r\n");
			sw.Write("</html>\r\n");
			sw.Close();
			
			// Runs after the class loop, when every class page name exists. It adds no project
			// entry itself, because its page was listed above.
			GenerateHierarchy();

			// Closes the root list opened in the contents header.
			_hhc.WriteLine("</UL>\r\n");
			_hhc.WriteLine("</BODY>\r\n");
			_hhc.WriteLine("</HTML>\r\n");

			_hhc.Close();
			_hhk.Close();
			_hhp.Close();
		}

		/// <summary>
		/// Writes the class page, its properties page and, through GeneratePropDoc, one page per
		/// property. It also adds the matching project entries and a contents branch, and returns
		/// the class page name for the start page link.
		/// </summary>
		private string GenerateClassDoc(AlfaClass aClass)
		{
			string classSite = _namespace + "." + aClass.Name + ".html";
			// For example, class Order in namespace Model gives Model.Order._Properties.html.
			string propertiesSite = _namespace + "." + aClass.Name + "._Properties.html";

			StreamWriter sw = File.CreateText(_targetPath + "/" + classSite);
			sw.Write("<html>\r\n");
			sw.Write("<head>\r\n");
			sw.Write("<title>" + aClass.Name + "</title>\r\n");
			sw.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"MSDN.css\"></head>\r\n");
			sw.Write("<body id=\"bodyID\" class=\"dtBODY\">\r\n");
			sw.Write("<div id=\"nsbanner\"><div id=\"bannerrow1\">\r\n");
			sw.Write("<table class=\"bannerparthead\" cellspacing=\"0\"><tr id=\"hdr\">\r\n");
			sw.Write("<td class=\"runninghead\">An briritor Documented Class Library</td>\r\n");
			sw.Write("<td class=\"product\"></td></tr></table></div>\r\n");
			sw.Write("<div id=\"TitleRow\"><h1 class=\"dtH1\">" + aClass.Name + " Class</h1></div></div>\r\n");
			sw.Write("<div id=\"nstext\">\r\n");
			sw.Write("briritor Summary to " + aClass.Name + "\r\n");
			sw.Write("<p>For a list of all properties of this type, see\r\n");
			sw.Write("<a href=\"" + propertiesSite + "\">" + aClass.Name + " properties</a>.</p>\r\n");
			sw.Write("<p>\r\n");
			sw.Write("<br>\r\n");
			sw.Write("<b>" + aClass.Name + "</b>\r\n");

			string parents = aClass.Name;

			// The class itself is removed from the list so it does not appear as its own parent.
			// The remaining names are joined after a colon in list order: C with parents A and B
			// becomes C : A, B, and a class without parents stays just C.
			AlfaClassArray aList = new AlfaClassArray();
			aClass.GetAllParents(aList);
			aList.Remove(aClass);

			for( int i = 0; i < aList.Count; i++)
			{
				if (i == 0)
					parents += " : ";
				if (i > 0)
					parents += ", ";

				parents += aList[i].Name;
			}


			sw.Write("</p><div class=\"syntax\"><div>Briritor class " + parents + "</div></div>\r\n");
			sw.Write("<h4 class=\"dtH4\">Remarks</h4>\r\n");
			sw.Write("<p>briritor Remarks to" + aClass.Name + "</p>\r\n");
			sw.Write("<h4 class=\"dtH4\">Example</h4><p>\r\n");
			sw.Write("<pre class=\"code\">\r\n");
			sw.Write(aClass.Name + " obj = new " + aClass.Name + "();\r\n");
			sw.Write("</pre></p>\r\n");			
			sw.Write("<h4 class=\"dtH4\">Requirements</h4><p><b>Namespace:</b>\r\n");
			sw.Write("<a href=\"" + _namespace + ".html\">" + _namespace + "</a></p>\r\n");
			sw.Write("<p>\r\n");
			sw.Write("<b>Assembly: </b>" + _namespace + "</p><h4 class=\"dtH4\">See Also</h4>\r\n");
			sw.Write("<p>\r\n");
			sw.Write("<a href=\"" + propertiesSite + "\">" + aClass.Name + " Properties</a> |\r\n");
			sw.Write("<a href=\"" + _namespace + ".html\">" + _namespace + " Namespace</a> |\r\n");
			sw.Write("<a href=\"" + _hierarchySite + "\">Namespace hierarchy</a>\r\n");
			sw.Write("</p></div>\r\n");
			sw.Write("</body>\r\n");
			sw.Write("</html>\t\r\n");
			sw.Close();

			AddFileToProject(classSite);

			// This nested list is closed at the end of the method. It holds only the class entry,
			// because property pages go into the project file but not into the contents.
			_hhc.Write("<UL>\r\n");
			_hhc.Write("<LI> <OBJECT type=\"text/sitemap\">\r\n");
			_hhc.Write("<param name=\"Name\" value=\"" + aClass.Name + "\">\r\n");
			_hhc.Write("<param name=\"Local\" value=\"" + classSite + "\">\r\n");
			_hhc.Write("<param name=\"ImageNumber\" value=\"2\">\r\n");
			_hhc.Write("</OBJECT>\r\n");

			sw = File.CreateText(_targetPath + "/" + propertiesSite);
			sw.Write("<html><head>\r\n");
			sw.Write("<title>" + aClass.Name + " Properties</title>\r\n");
			sw.Write("<xml></xml>\r\n");
			sw.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"MSDN.css\"></head>\r\n");
			sw.Write("<body>\r\n");
			sw.Write("<div id=\"nsbanner\"><div id=\"bannerrow1\">\r\n");
			sw.Write("<table class=\"bannerparthead\" cellspacing=\"0\">\r\n");
			sw.Write("<tr id=\"hdr\">\r\n");
			sw.Write("<td class=\"runninghead\">An briritor Documented Class Library</td>\r\n");
			sw.Write("<td class=\"product\"></td></tr></table></div>\r\n");
			sw.Write("<div id=\"TitleRow\">\r\n");
			sw.Write("<h1 class=\"dtH1\">" + aClass.Name + " Properties</h1></div></div>\r\n");
			sw.Write("<div id=\"nstext\">\r\n");

			// Listed before the property pages, so the project file order is class page,
			// properties page, then each property page.
			AddFileToProject(propertiesSite);        

			for( int i = 0; i < aClass.Properties.Count; i++ )
			{
				AlfaProperty aProp = aClass.Properties[i];
				// Each property gets its own page first, then a table row that links to it.
				string propSite = GeneratePropDoc(aClass, aProp, propertiesSite, classSite);
				sw.Write("<div class=\"tablediv\">\r\n");
				sw.Write("<table class=\"dtTABLE\" cellspacing=\"0\">\r\n");
				sw.Write("<tr VALIGN=\"top\">\r\n");
				sw.Write("<td width=\"50%\">\r\n");
				sw.Write("<img src=\"images/property.bmp\">\r\n");
				sw.Write("<a href=\"" + propSite + "\">" + aProp.Name + "</a></td>\r\n");
				sw.Write("<td width=\"50%\">briritor Description of " + aProp.Name + "</td></tr>\r\n");
				sw.Write("</table></div>\r\n");
   
				AddFileToProject(propSite);
			}

			sw.Write("<h4 class=\"dtH4\">See Also</h4><p>\r\n");
			sw.Write("<a href=\"" + classSite + "\">" + aClass.Name + "</a> | ");
			sw.Write("<a href=\"" + _namespace + ".html\">" + _namespace + " Namespace</a></p></div>\r\n");
			sw.Write("</body>\r\n");
			sw.Write("</html>\r\n");
			sw.Close();

			_hhc.WriteLine("</UL>\r\n");
			return classSite;
		}

		private void AddFileToProject(string aFile)
		{
			_hhp.Write(aFile + "\r\n");
		}

		/// <summary>
		/// Property Id of class Order in namespace Model is written to Model.Order.Id.html. The
		/// syntax line always shows the string type, whatever the property is, and the See Also
		/// links lead back to the class page, the properties page and the start page.
		/// </summary>
		private string GeneratePropDoc(AlfaClass aClass, AlfaProperty aProp, string propertiesSite, string classSite)
		{
			string propSite = _namespace + "." + aClass.Name + "." + aProp.Name + ".html";

			StreamWriter sw = File.CreateText(_targetPath + "/" + propSite);
			sw.Write("<html><head>\r\n");
			sw.Write("<title>" + aProp.Name + " Property</title>\r\n");
			sw.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"MSDN.css\"></head>\r\n");
			sw.Write("<body>\r\n");
			sw.Write("<div id=\"nsbanner\"><div id=\"bannerrow1\">\r\n");
			sw.Write("<table class=\"bannerparthead\" cellspacing=\"0\">\r\n");
			sw.Write("<tr id=\"hdr\"><td class=\"runninghead\">An briritor Documented Class Library</td>\r\n");
			sw.Write("<td class=\"product\"></td></tr></table></div>\r\n");
			sw.Write("<div id=\"TitleRow\">\r\n");
			sw.Write("<h1 class=\"dtH1\">" + aProp.Name + " Property</h1></div></div>\r\n");
			sw.Write("<div id=\"nstext\"><p></p>\r\n");
			sw.Write("<div class=\"syntax\">public<a href=\"System.String\">string</a>" + aProp.Name + "</div>\r\n");
			sw.Write("<p></p>\r\n");
			sw.Write("<h4 class=\"dtH4\">Property Value</h4><p>" + aProp.Name + " Value</p>\r\n");
			sw.Write("<h4 class=\"dtH4\">See Also</h4>\r\n");
			sw.Write("<p><a href=\"" + classSite + "\">" + aClass.Name + "</a> | <a href=\"" + propertiesSite + "\">" + aClass.Name + " Properties</a> | <a href=\"" + _startSite + "\">" + _namespace + "</a></p></div>\r\n");
			sw.Write("</body></html>\r\n");
			sw.Close();

			return propSite;
		}

		/// <summary>
		/// Each entry of modelSource.Classes starts its own tree at the base indent, followed by
		/// its children through AddChildren.
		/// </summary>
		private void GenerateHierarchy()
		{
			StreamWriter sw = File.CreateText(_targetPath + "/" + _hierarchySite);
			sw.Write("<html dir=\"LTR\">\r\n");
			sw.Write("<head>\r\n");
			sw.Write("<title>" + _namespace + " Hierarchy</title>\r\n");
			sw.Write("<xml></xml>\r\n");
			sw.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"MSDN.css\"></head>\r\n");
			sw.Write("<body>\r\n");
			sw.Write("<div id=\"nsbanner\"><div id=\"bannerrow1\">\r\n");
			sw.Write("<table class=\"bannerparthead\" cellspacing=\"0\">\r\n");
			sw.Write("<tr id=\"hdr\"><td class=\"runninghead\">An briritor Documented Class Library</td>\r\n");
			sw.Write("<td class=\"product\"></td></tr></table></div>\r\n");
			sw.Write("<div id=\"TitleRow\"><h1 class=\"dtH1\">" + _namespace + " Hierarchy</h1></div></div>\r\n");
			sw.Write("<div id=\"nstext\">\r\n");

			for( int i = 0; i < modelSource.Classes.Count; i++ )
			{
				AddChildren( modelSource.Classes[i], sw, "<br>" );
			}
			
			sw.Write("</div>\r\n");
			sw.Write("</body>\r\n");
			sw.Write("</html>\r\n");
			sw.Close();
		}

		/// <summary>
		/// Depth-first: each level adds two dashes to the prefix, so a root A with child B and
		/// grandchild C gives -A, ---B and -----C, each after a &lt;br&gt;. Links use the same name
		/// formula as GenerateClassDoc.
		/// </summary>
		private void AddChildren(AlfaClass aParent, StreamWriter sw, string indent)
		{
			string classSite = _namespace + "." + aParent.Name + ".html";

			sw.Write(indent + "-<a href=\"" + classSite + "\">" + aParent.Name + "</a>\r\n" );

			for (int i = 0; i < aParent.Children.Count; i++)
			{
				AlfaClass aChild = aParent.Children[i];
				AddChildren(aChild, sw, indent+"--");
			}
		}

		/// <summary>
		/// Starts hhc in the target folder on the project file written by Start and returns without
		/// waiting, so the compiled file may not exist yet when this returns. With
		/// EnableRaisingEvents false, no Exited event is raised.
		/// </summary>
		public void Compile()
		{
			Process p = new Process();
			p.EnableRaisingEvents = false;
			p.StartInfo.WorkingDirectory = _targetPath;
			p.StartInfo.FileName = "hhc";
			p.StartInfo.Arguments = "\"" + _targetPath + "/" + _namespace + ".hhp\"";
			p.Start();
		}

	}
}
