using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuanoLix;


namespace AlfaCore
{
/// <summary>
/// Holds the start-page projects: one runtime project for navigation, one design-time main project,
/// and the named design projects being edited. Deletions stay queued in removedObjects until
/// SaveIntoDatabase runs.
/// </summary>
public class GuidePagesManager
{
	public const string DesignClassName = "ALFA_GPD_PROJECT";
	private AlfaModelSource	ms;
	private GPProject		mainDesignTimeProject 	= null;
    
	/// <summary>
	/// Starts as an empty project, so GetNavigationTargets can walk StartPages even when nothing
	/// was read from the database.
	/// </summary>
	private GPProject		mainRuntimeProject 		= new GPProject();
    
    //Editing design time project
	private GPProject 		curPrj 					= null;

    /// <summary>
    /// Entries read by ReadDesigProjects hold only Reference and Name. GetProjectForEdit loads the
    /// XML when it is first needed.
    /// </summary>
    private GPProjectArray  designProjects          = new GPProjectArray();
    private AlfaRefArray    removedObjects          = new AlfaRefArray();

	public GuidePagesManager( AlfaModelSource anMS )
	{
        ms = anMS;
	}//End of constructor
    
    public GPProject MainRuntimeProject
    {
        get{return mainRuntimeProject;}
        set{mainRuntimeProject=value;}
    }

    public GPProject MainDesignTimeProject { get { return mainDesignTimeProject; } }

	public GPProjectArray DesignProjects { get { return designProjects; } }

    /// <summary>
    /// True when a current project is set, a deletion is queued, the main design project changed,
    /// or a design project is changed or has never been saved (empty Reference). These are the
    /// cases SaveIntoDatabase writes.
    /// </summary>
    public bool Changed
    {
        get
        {
            bool bRetVal = false;

            if (curPrj != null)
                bRetVal = true;
            else if (removedObjects.Count > 0)
                bRetVal = true;
            else if (mainDesignTimeProject != null &&
                            mainDesignTimeProject.Changed == true)
                bRetVal = true;
            else
            {
                for (int i = 0; i < designProjects.Count; i++)
                {
                    GPProject prj = designProjects[i];
                    // An empty Reference means the project has no row yet, so it counts as unsaved
                    // even when Changed is false.
                    if (prj.Changed == true || prj.Reference.IsEmpty == true)
                    {
                        bRetVal = true;
                        break;
                    }//End of if()
                }//End of for( int i = 0; i < designProjects.Count; i++ )
            }//End of else

            return bRetVal;
        }//End of get()
    }//End of public bool Changed

    /// <summary>
    /// When no project is stored, mainRuntimeProject keeps its current value, and the runtime
    /// picture folder is refilled from resources.
    /// </summary>
    public void ReadMainRuntimeProjectFromDatabase()
    {
        if (GPProject.IsProjectDefinedInDB(ms) == true)
        {
            mainRuntimeProject = GPProject.GetProjectFromDbForRuntime(ms);
            mainRuntimeProject.IsLoaded = true;
        }//End of if( GPProject.IsProjectDefinedInDB( ms ) == true )
        else
        {
            // The new object is not assigned. mainRuntimeProject is left as it was.
            new GPProject();    //Creating empty GP project 

            //init images folder then
            string path = AlfaRunTimeEnv.GPPicturesPhysPath;
            // Folder failures are only logged, so a missing project never stops startup.
            try
            {
                if (Directory.Exists(path) == false)
                    Directory.CreateDirectory(path);

                //Cleaning folder
                foreach (string file in Directory.GetFiles(path))
                {
                    // A file that cannot be deleted is skipped, so one locked file does not stop
                    // the folder from being refilled.
                    try{File.Delete(file);}catch{}
                }

                GPProject.GetImagesFromResource( path );
            }
            catch(Exception ex)
            {
                LogHelper.WriteDebug( LogSubjects.Exception, ex.Message, ex );
            }
        }//End of else
    }//End of public void ReadMainRuntimeProjectFromDatabase()

    /// <summary>
    /// mainDesignTimeProject stays null when no project row exists or its PROJECT text is blank.
    /// Callers must check for null.
    /// </summary>
    public void ReadMainDesignTimeProjectFromDatabase()
    {
        if (GPProject.IsProjectDefinedInDB(ms) == true)
        {
            AlfaInstance inst = GPProject.GetProjectInstance( ms );
            AlfaTextValue xml = (AlfaTextValue)inst.GetValue( "PROJECT" );

            if (xml != null && xml.Defined() == true && xml.Datum.Trim() != "")
            {
                string sXml = xml.Datum;
                mainDesignTimeProject = new GPProject();
                // Passing true writes the images into the design folders, so the editor can show
                // them.
                ReadProjectFromString( mainDesignTimeProject, sXml, true );

                mainDesignTimeProject.IsLoaded = true;
            }//End of if( xml != null && xml.Defined() == true && xml.Datum.Trim() != "" )
        }//End of if( GPProject.IsProjectDefinedInDB( ms ) == true )
    }//End of public void ReadMainDesignTimeProjectFromDatabase()


    public void Clear()
    {
    }//End of public void Clear()
    
    /// <summary>
    /// Rebuilds the list from name and reference only. Each project body is loaded later by
    /// GetProjectForEdit.
    /// </summary>
    public void ReadDesigProjects()
    {
        ReadMainDesignTimeProjectFromDatabase();
        // Outside the web products, the model source cleans up the design folder of the main
        // project as a temporary file.
        if( DisposeFilesViaModelsorce(ms) && mainDesignTimeProject != null )
            ms.TmpFiles.Add(mainDesignTimeProject.DesignDirectoryPath);
            
        designProjects.Clear();

        AlfaSql sql = new AlfaSql( DesignClassName, "NAME", "NAME" );
        AlfaDataSet ds = ms.GetDataSet( sql );

        for (int i = 0; i < ds.Count; i++)
        {
            string  name = ds.GetString( i, "NAME" );
            AlfaReference r = ds[i].Reference;
            GPProject prj = new GPProject();
            prj.Reference = r;
            prj.Name = name;
            prj.IsLoaded = false;
            designProjects.Add( prj );
        }//End of for( int i = 0; i < ds.Count; i++ )

        // Sorted so the list order does not depend on the order the rows came back in.
        designProjects.Sort();
    }//End of public void ReadDesigProjects()

    private static bool DisposeFilesViaModelsorce(AlfaModelSource ms)
    {
        bool bRetVal = true;
        AlfaProducts prod = ms.AlfaProduct;
        if ( prod == AlfaProducts.WebApplication || prod == AlfaProducts.ExpandWeb )
            bRetVal = false;
        else bRetVal = true;
        return bRetVal;
    }

    /// <summary>
    /// Loads every design project that is still unloaded, so a scan sees full content. The main
    /// design project comes first.
    /// </summary>
    public List<GPProject> GetProjectsForUsageScan()
    {
        List<GPProject> lst = new List<GPProject>();
        if (mainDesignTimeProject != null)
            lst.Add(mainDesignTimeProject);

        for (int i = 0; i < designProjects.Count; i++)
        {
            GPProject prj = designProjects[i];
            // GetProjectForEdit loads this same object in place, because FindProjectByName returns
            // the list entry.
            if (prj.IsLoaded == false)
                GetProjectForEdit( prj.Name );

            if (prj != mainRuntimeProject)
                lst.Add(prj);
        }

        return lst;
    }//End of public List<GPProject> GetProjectsForUsageScan()

    /// <summary>
    /// The string is encoded as UTF-8 to match the UTF-8 encoding SaveIntoInstance uses when it
    /// writes the XML.
    /// </summary>
    public void ReadProjectFromString( GPProject aPrj, string aString, bool bWriteFiles )
    {
        MemoryStream stream = new MemoryStream();
        byte[] data = Encoding.UTF8.GetBytes( aString );
        stream.Write( data, 0, data.Length );
        stream.Seek( 0, SeekOrigin.Begin );
        ReadProjectFromStream( aPrj, stream, bWriteFiles );
    }//End of public void ReadProjectFromString( GPProject aPrj, string aString, bool bWriteFiles )

    public void ReadProjectFromStream( GPProject aPrj, Stream aStream, bool bWriteFiles )
    {
        // The folders and default images must exist before ReadXml runs, because with
        // WriteImagesToDisk set the project writes its images into ProjectImgDir.
        if (bWriteFiles == true)
        {
            Directory.CreateDirectory( aPrj.DesignDirectoryPath );
            Directory.CreateDirectory( aPrj.DesignImgDirectoryPath );
            GPProject.GetImagesFromResource( aPrj.DesignImgDirectoryPath );
        }//End of if( bWriteFiles == true )

        aPrj.WriteImagesToDisk = bWriteFiles;
        if (bWriteFiles == true)
            aPrj.ProjectImgDir = aPrj.DesignImgDirectoryPath;

        aPrj.ReadXml( aStream );
    }//End of public void ReadProjectFromStream( GPProject aPrj, Stream aStream, bool bWriteFiles )

    /// <summary>
    /// Returns null for an unknown name. A project that has never been saved (empty Reference) has
    /// no stored XML, so it is returned as it is.
    /// </summary>
    public GPProject GetProjectForEdit( string aName )
    {
        GPProject prj = FindProjectByName( aName );
        if (prj != null)
        {
            if (prj.IsLoaded == true)
                return prj;

            if (prj.Reference.IsEmpty == true)
                return prj;
                        
            AlfaInstance inst = ms.GetActualInstance( prj.Reference );
            if (inst == null)
                throw new AlfaCoreException( Tr.Translate("Guide page project is not found") );

			AlfaTextValue xml = (AlfaTextValue)inst.GetTextValue( "XML" );
            // Passing true unpacks the images to disk for editing.
            ReadProjectFromString( prj, xml.Datum, true );
            prj.IsLoaded = true;
        }//End of if( prj != null )
        return prj;
    }//End of public GPProject GetProjectForEdit( string aName )
    
    /// <summary>
    /// Picks the first free name "GP Project N", counting N from 1. The name check ignores case, so
    /// an existing "gp project 1" makes the method use 2.
    /// </summary>
    public GPProject CreateNewProject()
    {
        string sCaption = "GP Project";
        GPProject prj = new GPProject();
        prj.Name = sCaption;
        int i = 1;
        while(true)
        {
            string sName = sCaption + " " + i.ToString();
            if (FindProjectByName( sName ) == null)
            {
                prj.Name = sName;
                prj.IsLoaded = true;
                // Marked changed so Changed reports it and SaveIntoDatabase creates its row.
                prj.Changed = true;
                break;
            }//End of if( FindProjectByName( sName ) == null )
            i++;
        }//End of while(true)

        designProjects.Add( prj );

        prj.CreateInitialStartPage();
        Directory.CreateDirectory( prj.DesignImgDirectoryPath );
        GPProject.GetImagesFromResource( prj.DesignImgDirectoryPath );

        return prj;
    }//End of public GPProject CreateNewProject()

    /// <summary>
    /// A project without a Reference never reached the database, so it is dropped without queuing a
    /// delete.
    /// </summary>
    public void RemoveObject( GPProject aPrj )
    {
        if ( curPrj == aPrj )
            curPrj = null;

        designProjects.Remove( aPrj );

        aPrj.Dispose();

        if (aPrj.Reference.IsEmpty == false)
            removedObjects.Add(aPrj.Reference);
    }//End of public void RemoveObject( GPProject aPrj )

    public void SetCurrentProject( GPProject aPrj )
    {
        curPrj = aPrj;
    }//End of public void SetCurrentProject( GPProject aPrj )

    public void RemoveCurrentProject()
    {
        curPrj = null;
    }//End of public void RemoveCurrentProject()

    public GPProject FindProjectByName( string aName )
    {
        for (int i = 0; i < designProjects.Count; i++)
        {
            if (designProjects[i].Name.Equals( aName, StringComparison.InvariantCultureIgnoreCase ) == true)
                return designProjects[i];
        }//End of for( int i = 0; i < designProjects.Count; i++ )

        return null;
    }//End of public GPProject FindProjectByName( string aName )

    public GPProject FindProjectByReference( AlfaReference aRef )
    {
        for (int i = 0; i < designProjects.Count; i++)
        {
            if (designProjects[i].Reference.Equals( aRef ) == true)
                return designProjects[i];
        }//End of for( int i = 0; i < designProjects.Count; i++ )

        return null;
    }//End of public GPProject FindProjectByReference( AlfaReference aRef )

	/// <summary>
	/// Writes all pending changes in one in-memory transaction. If any step throws, bSucceeded
	/// stays false and the transaction ends without a commit.
	/// </summary>
	public void SaveIntoDatabase()
	{
        ms.StartInMemoryTransaction(true);
        bool bSucceeded = false;
        try
        {
            for (int i = 0; i < designProjects.Count; i++)
            {
                GPProject prj = designProjects[i];
                // A project that has never been saved is written even when it is not flagged as
                // changed.
                if (prj.Changed == true || prj.Reference.IsEmpty == true)
                {
                    SaveIntoInstance( prj );
                    prj.Changed = false;
                }//End of if( prj.Changed == true )
            }//End of for( int i = 0; i < designProjects.Count; i++ )
   
            for (int i = 0; i < removedObjects.Count; i++)
            {
                AlfaReference r = removedObjects[i];
                ms.DeleteInstance( r );
            }//End of for( int i = 0; i < removedObjects.Count; i++ )

            // Uploading the current project replaces the main design project, so the main project
            // is read again from the database.
            if (curPrj != null)
            {
                curPrj.UploadToDatabase( ms );
                ReadMainDesignTimeProjectFromDatabase();
                curPrj = null;
            }//End of if( curPrj != null )
            else if (mainDesignTimeProject != null && mainDesignTimeProject.Changed == true)
            {
                mainDesignTimeProject.UploadToDatabase( ms );
                mainDesignTimeProject.Changed = false;
            }//End of else if( mainDesignTimeProject != null && mainDesignTimeProject.Changed == true )
            
            bSucceeded = true;
        }//End of try
        finally
        {
            ms.EndInMemoryTransaction(bSucceeded,false);
        }//End of finally
	}//End of public void SaveIntoDatabase()

    /// <summary>
    /// Creates the row on the first save and stores the new reference back into the project. Later
    /// saves update the same row.
    /// </summary>
    private void SaveIntoInstance( GPProject aPrj )
    {
        AlfaClass cls = ms.FindClassByName(DesignClassName);
        if (cls == null)
            throw new AlfaCoreException(String.Format(Tr.Translate("Class {0} has not been found"), DesignClassName));

        AlfaReference r = aPrj.Reference;
        AlfaInstance inst = null;
        DateTime now = DateTime.Now;
        //create
        if (r.IsEmpty == true)
        {
            inst = ms.CreateInstance( cls );
            ms.PutValue(inst, "CREATION_TIME", now );
            aPrj.Reference = inst.Reference;
        }//End of if( r.IsEmpty == true )
        else
            inst = ms.GetInstanceForUpdate( r );

        // The update lookup can come back null. The save then fails with an error.
        if (inst == null)
            throw new AlfaCoreException( Tr.Translate("Guide page project is not found") );

        inst.PutValue( "NAME", aPrj.Name );
        ms.PutValue(inst, "LAST_CHANGE_TIME", now );

        MemoryStream stream = null;
        try
        {
            stream = new MemoryStream( 1024 );
            AlfaXmlWriter writer = new AlfaXmlWriter( stream, Encoding.UTF8 );
            aPrj.WriteXml( writer );
            writer.Flush();
            // The stream is rewound after Flush, so the reader reads the whole XML from the start.
            stream.Position = 0;

            StreamReader reader = new StreamReader( stream, Encoding.UTF8 );
            String xmlDef = reader.ReadToEnd();

            inst.PutValue( "XML", xmlDef );
        }//End of try
        finally
        {
            if (stream != null)
                stream.Close();
        }//End of try..finally
    }//End of private void SaveIntoInstance( GPProject aPrj )

    /// <summary>
    /// Collects the names of functions, reports and views that the profile's guide page links to. A
    /// classic start page with this name wins over a start view with the same name. Pass null for
    /// any list that is not wanted.
    /// </summary>
    public void GetNavigationTargets(
        AlfaUserProfile aProfile,
        AlfaStrArray funcs,
        AlfaStrArray reports,
        AlfaStrArray graphViews,
        AlfaStrArray objViews)
    {
        GPStartPage curPage = null;
        for (int i = 0; i < mainRuntimeProject.StartPages.Count; i++)
        {
            GPStartPage page = mainRuntimeProject.StartPages[i];
            if (page.Name == aProfile.GuidePage)
            {
                curPage = page;
                break;
            }
        }

        if (curPage != null)//Classic guide page target classification
        {
            List<GPDesignerNode> lst = new List<GPDesignerNode>();

            for (int i = 0; i < curPage.TopMenu.Items.Count; i++)
                lst.Add(curPage.TopMenu.Items[i]);

            // Breadth-first walk over the top menu. Every node is cast to GPTopMenuItem without a
            // check.
            while (lst.Count > 0)
            {
                GPDesignerNode node = lst[0];
                lst.RemoveAt(0);

                AddTargetsNames(node, funcs, reports, graphViews, objViews);

                GPTopMenuItem mi = node as GPTopMenuItem;
                for (int i = 0; i < mi.Items.Count; i++)
                {
                    lst.Add(mi.Items[i]);
                }//End of for( int i = 0; i < mi.Items.Count; i++  
            }//End of while( lst.Count > 0 )

            //Retrieving navigator targets
            lst = new List<GPDesignerNode>();
            for (int i = 0; i < curPage.Navigator.Items.Count; i++)
                lst.Add(curPage.Navigator.Items[i]);

            while (lst.Count > 0)
            {
                GPDesignerNode obj = lst[0];
                lst.RemoveAt( 0 );
                if (obj is GPNavigatorItem)
                {
                    GPNavigatorItem ni = obj as GPNavigatorItem;
                    for (int i = 0; i < ni.Items.Count; i++)
                        lst.Add( ni.Items[i] );

                    for (int i = 0; i < ni.Topics.Count; i++)
                    {
                        GPTopicBase tb = ni.Topics[i];
                        AddTargetsNames( tb, funcs, reports, graphViews, objViews );
                    }//End of for( int i = 0; i < ni.Topics.Count; i++ )
                }//End of if( obj is GPNavigatorItem )
                else if (obj is GPAppLink)
                    AddTargetsNames( obj, funcs, reports, graphViews, objViews );
            }//End of while( lst.Count > 0 )
        }//End of if( curPage != null )
        else
        {
            GPStartView startView = null;
            for (int i = 0; i < mainRuntimeProject.StartViews.Count; i++)
            {
                GPStartView view = mainRuntimeProject.StartViews[i];
                if (view.Name == aProfile.GuidePage)
                {
                    startView = view;
                    break;
                }//End of if( view.Name == aProfile.GuidePage )
            }//End of for( int i = 0; i < mainRuntimeProject.StartViews.Count; i++ )
            
            if (startView != null)//Start view target classification
            {
                AlfaControlDefArray controlDefs = startView.ViewDef.GetAllControls();
                for (int i = 0; i < controlDefs.Count; i++)
                {
                    AlfaControlDef controlDef = controlDefs[i];
                    // Picture and text controls are passed on only when they have a link.
                    if ((controlDef.Type == "GVPicture" || controlDef.Type == "GVText") &&
                        controlDef.LinkDef != null)
                        AddTargetsNames( controlDef.LinkDef, funcs, reports, graphViews, objViews );
                }//End of for( int i = 0; i < controlDefs.count; i++ )
            }
        }//End of else
    }//End of public void GetNavigationTargets( )

    /// <summary>
    /// Adjoin adds each name to the list. Empty names are never added.
    /// </summary>
    private void AddTargetsNames( GPDesignerNode aNode, AlfaStrArray funcs, AlfaStrArray reports, AlfaStrArray graphViews, AlfaStrArray objViews )
    {
        if (aNode is GPAppLink)
        {
            GPAppLink item = aNode as GPAppLink;
            if (funcs != null && item.AppLinkType == GPAppLinkType.BusinessFunction && item.BusinessFunction != "")
                funcs.Adjoin( item.BusinessFunction );
            if (reports != null && item.AppLinkType == GPAppLinkType.Report && item.Report != "")
                reports.Adjoin( item.Report );
            if (graphViews != null && item.AppLinkType == GPAppLinkType.GraphicView && item.GraphicView != "")
                graphViews.Adjoin( item.GraphicView );
            if (objViews != null && item.AppLinkType == GPAppLinkType.ObjectView && item.ObjectView != "")
                objViews.Adjoin( item.ObjectView );
        }//End of if( aNode is GPAppLink )
        else if (aNode is GPTopic)
        {
            GPTopic topic = aNode as GPTopic;
            if (graphViews != null && topic.GraphicView != "")
                graphViews.Adjoin( topic.GraphicView );
            if (reports != null && topic.Report != "")
                reports.Adjoin( topic.Report );

            for (int i = 0; i < topic.Links.Count; i++)
                AddTargetsNames( topic.Links[i], funcs, reports, graphViews, objViews );
            
        }//End of else if( aNode is GPTopic )
        else if (aNode is GPPersonalInfoTopic)
        {
            GPPersonalInfoTopic topic = aNode as GPPersonalInfoTopic;
            for (int i = 0; i < topic.Links.Count; i++)
                AddTargetsNames( topic.Links[i], funcs, reports, graphViews, objViews );
        }//End of else if( aNode is GPPersonalInfoTopic )
    }//End of private void AddTargetsNames( GPDesignerNode aNode, AlfaStrArray funcs, AlfaStrArray reports, AlfaStrArray graphViews, AlfaStrArray objViews )

    private void AddTargetsNames( GuideViewLinkDef aDef, AlfaStrArray funcs, AlfaStrArray reports, AlfaStrArray graphViews, AlfaStrArray objViews )
    {
        if (funcs != null && aDef.AppLinkDestination == GPAppLinkType.BusinessFunction && aDef.ObjectName != "")
            funcs.Adjoin( aDef.ObjectName );
        if (reports != null && aDef.AppLinkDestination == GPAppLinkType.Report && aDef.ObjectName != "")
            reports.Adjoin( aDef.ObjectName );
        if (graphViews != null && aDef.AppLinkDestination == GPAppLinkType.GraphicView && aDef.ObjectName != "")
            graphViews.Adjoin( aDef.ObjectName );
        if (objViews != null && aDef.AppLinkDestination == GPAppLinkType.ObjectView && aDef.ObjectName != "")
            objViews.Adjoin( aDef.ObjectName );
    }//End of private void AddTargetsNames( GuideViewLinkDef aDef, AlfaStrArray funcs, AlfaStrArray reports, AlfaStrArray graphViews, AlfaStrArray objViews )
}// End of GuidePagesManager class.
}
