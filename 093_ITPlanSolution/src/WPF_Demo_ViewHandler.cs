using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin; 
using System.Xml;

namespace ITPlanSolution
{
  /// <summary>
  /// View Handler for the WPF demo view
  /// </summary>
  [AlfaClass("ViewHandler")]
  public class WPF_Demo_ViewHandler : AlfaExecutable
  {
    #region Constructors

    public WPF_Demo_ViewHandler()
    {
      
    }

    #endregion

    #region Methods

    /// <summary>
    /// Event thrown to generate the required presentation data of the view
    /// </summary>
    /// /// /// <param name="anObject">The presentation object</param>
    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public virtual void OnGetData(AlfaPresentationWPF anObject)
    {
      // Every node box has the same fixed size in pixels.
      const int h=40; // Height of box
      const int w=200; // Width of box
      System.IO.MemoryStream ms = new System.IO.MemoryStream();

      try
      {
        // Get this unit
        AlfaSql sql = new AlfaSql("OrgaUnit", "Name");
        sql.Where = "BelongsTo IS NULL";
        AlfaDataSet ds = this.Cntx.GetDataSet(sql);

        // Without a top-level unit, or with no sub units, no XML is produced and the view is left
        // unchanged.
        if (AlfaDataSet.IsNullOrEmpty(ds))
          return;

        String name = ds.GetString(0, "Name");

        // Get Sub units
        sql = new AlfaSql("OrgaUnit", "Name");
        // Only direct children of the first top-level unit become nodes; deeper levels are not
        // shown.
        sql.Where = "BelongsTo CONTAINS '" + ds[0].Reference + "'";
        AlfaDataSet ds2 = this.Cntx.GetDataSet(sql);

        if (AlfaDataSet.IsNullOrEmpty(ds2))
          return;

        AlfaXmlWriter wr = new AlfaXmlWriter(ms, System.Text.Encoding.UTF8);
        wr.WriteStartDocument();
        // Set Custom CLR parameters
        wr.WriteStartElement("BG_Definition");
        // Set ALFA module
        wr.WriteAttributeString("Assembly", "ITPlan.dll");            
        // Set ALFA Assembly Class that would be instantiated at client-side and this class must be inherited PrideRen::AlfaBusinessGraphicCallback 
        wr.WriteAttributeString("AssemblyClass", "ITPlanSolution.BG_Handler");

        // Set fill graphic if any. Sample given as an image but it could be a xaml
        String bgImage = AlfaRunTimeEnv.GetTmpPhysFileName("Demo.JPG");
        wr.WriteAttributeString("BackgroundImage", bgImage);

        // The top node stays open so every sub unit node is nested inside it; the two end calls
        // later close it and the root.
        wr.WriteStartElement("Node");
        wr.WriteAttributeString("Text", ds.GetString(0, "Name"));
        wr.WriteAttributeString("Reference", ds[0].Reference.ToString());
        wr.WriteAttributeString("Shape", "Rectangle");
        wr.WriteAttributeString("Height", h.ToString());
        wr.WriteAttributeString("Width", w.ToString());

        // Create the charts on given reference
        CreateCharts(anObject, ds[0].Reference, name, wr);

        System.IO.StreamReader inputStream;
        for (int i = 0; i < ds2.Count; i++)
        {
          wr.WriteStartElement("Node");
          name = ds2.GetString(i, "Name");
          wr.WriteAttributeString("Text", name);
          wr.WriteAttributeString("Reference", ds2[i].Reference.ToString());
          wr.WriteAttributeString("Shape", "Rectangle");
          wr.WriteAttributeString("Height", h.ToString());
          wr.WriteAttributeString("Width", w.ToString());

          // Create the charts on given reference
          CreateCharts(anObject, ds2[i].Reference, name, wr);

          wr.WriteEndElement();
        }
        wr.WriteEndElement();
        wr.WriteEndElement();
        wr.WriteEndDocument();
        wr.Flush();
        // Now read whole file
        ms.Position = 0; // Go to the begin of the file
        inputStream = new System.IO.StreamReader(ms);

        anObject.Xml = inputStream.ReadToEnd();
       

      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
      finally
      {
        // Runs also on early return, so the stream is always closed.
        ms.Close();
      }
    }

    /// <summary>
    /// Adds a DataSource element per chart the generator returns; null charts are skipped.
    /// </summary>
    private void CreateCharts(AlfaPresentationWPF anObject, AlfaReference aRef, String aName, AlfaXmlWriter wr)
    {
      BusinessChartGenerator busGenerator = new BusinessChartGenerator(this.Cntx);

      AlfaSvgChartBusinessGraphics g = busGenerator.ORG_ProvidedApplicationsDynamic(aRef, aName);
      if (g != null)
      {
        // You could change g attributes

        g.BColor = "Transparent"; // For demo purpose
        g.CornerRadius = "15,15,15,15"; // For demo purpose
        g.WPFAssembly = "WPFVisifire.Charts"; // Did sample demo using the limited version of Visifire

        // Serialize chart to xaml without added control
        String s = g.CreateXaml(0, 0);

        // Create temp file
        String serString = anObject.CreateTmpFile(s, ".xaml");

        // Add to the file
        wr.WriteStartElement("DataSource");
        wr.WriteAttributeString("Path", serString); //Full Path to temp file
        wr.WriteEndElement();
      }

      g = busGenerator.ORG_CostChartDemo(aRef, aName);
      if (g != null)
      {
        // You could change g attributes

        g.BColor = "Transparent"; // For demo purpose
        g.CornerRadius = "15,15,15,15"; // For demo purpose
        g.WPFAssembly = "WPFVisifire.Charts"; // Did sample demo using the limited version of Visifire

        // Serialize chart to xaml without added control
        String s = g.CreateXaml(0, 0);

        // Create temp file
        String serString = anObject.CreateTmpFile(s, ".xaml");

        // Add to the file
        wr.WriteStartElement("DataSource");
        wr.WriteAttributeString("Path", serString); //Full Path to temp file
        wr.WriteEndElement();
      }
      g = busGenerator.ORG_CostDynamicDemo(aRef, aName);
      if (g != null)
      {
        // You could change g attributes

        g.BColor = "Transparent"; // For demo purpose
        g.CornerRadius = "15,15,15,15"; // For demo purpose
        g.WPFAssembly = "WPFVisifire.Charts"; // Did sample demo using the limited version of Visifire

        // Serialize chart to xaml without added control
        String s = g.CreateXaml(0, 0);

        // Create temp file
        String serString = anObject.CreateTmpFile(s, ".xaml");

        // Add to the file
        wr.WriteStartElement("DataSource");
        wr.WriteAttributeString("Path", serString); //Full Path to temp file
        wr.WriteEndElement();
      }
      g = busGenerator.ORG_ProcessSupportChart(aRef, aName);
      if (g != null)
      {
        // You could change g attributes

        g.BColor = "Transparent"; // For demo purpose
        g.CornerRadius = "15,15,15,15"; // For demo purpose
        g.WPFAssembly = "WPFVisifire.Charts"; // Did sample demo using the limited version of Visifire

        // Serialize chart to xaml without added control
        String s = g.CreateXaml(0, 0);

        // Create temp file
        String serString = anObject.CreateTmpFile(s, ".xaml");

        // Add to the file
        wr.WriteStartElement("DataSource");
        wr.WriteAttributeString("Path", serString); //Full Path to temp file
        wr.WriteEndElement();
      }


    }

    // This is a function to generate some random costs on OrgaUnits
    private void GenerateCosts()
    {
      // Clears all existing temporary costs before new values are assigned.
      AlfaUpdateSql sqlUp = new AlfaUpdateSql("OrgaUnit");
      sqlUp.Update = "Tmp_OperatingCost = NULL, Tmp_ProjectCost = NULL";
      this.Cntx.ModelSource.ExecuteCommandSqlDirect(sqlUp, true); // Clear

      // Get OrgaUnits
      AlfaSql sql = new AlfaSql("OrgaUnit", "BelongsTo");
      AlfaDataSet ds = this.Cntx.GetDataSet(sql);

      Random rnd = new Random();
      for (int i = 0; i < ds.Count; i++)
      {

        sql = new AlfaSql("Application", "");
        sql.Join = "INNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR\r\n" +
                   "INNERJOIN OrgaUnit ON ICTObject.Owner = OrgaUnit.REFSTR";
        sql.Where = "OrgaUnit.REFSTR = '" + ds[i].Reference + "'";
        // Only units owning an IT object that has at least one application get costs.
        if (!AlfaDataSet.IsNullOrEmpty(this.Cntx.GetDataSet(sql)))
        {
          Double op = rnd.NextDouble() * 10;
          // Project cost is always 60 percent of the operating cost, which lies between 0 and 10.
          Double proj = op * 0.6;
          AlfaObjectUpdateSql objUp = new AlfaObjectUpdateSql("OrgaUnit", ds[i].Reference);
          objUp.Update = "Tmp_OperatingCost = " + op.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", Tmp_ProjectCost = " + proj.ToString(System.Globalization.CultureInfo.InvariantCulture);
          this.Cntx.ModelSource.ExecuteCommandSqlDirect(objUp, true);
        }
        
      }
    }
    #endregion
  }
}
