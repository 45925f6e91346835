using System.Security.Cryptography;

using System.Collections.Concurrent;

using PrideRen;
using MibeNor;
using AlfaAdvancedModeCore;

using AlfaClientInterface;
using AlfaSimModel;
using AlfaSpecificForms;
using AlfaUtility;
using AlfaIntegrationScheduler;
using AlfaArchiMate;
using AlfaWorkflow;
using AlfaSimSimulationSimul;
using AlfaSimSimulInterface;
using AlfaSimSimulOutput;
using AlfaSimSimulOutputParams;
using AlfaOperations;
using AlfaPriorities;
using AlfaCAMatrixCore;
using AlfaArchiMateCore;
using AlfaGeneral;
using AlfaReportGen;
using AlfaDataIntegration;
using AlfaBSC;
using AlfaDynamicNavigation;
using AlfaSimSimulAssistIntegrationWizardImp;
using AlfaSimSimulAssistModellingImp;
using AlfaSimulation;
using AlfaAdaptiveArchitecture;
using AlfaCore;
using AlfaGraphics;
using AlfaKPIMesPack;
using AlfaKPIResidual;
using AlfaKPIPredictability;
using AlfaImpactAnalysis;
using AlfaImpactAnalysisStandard;
using AlfaScheduling;
using AlfaScLight;
using AlfaObjectRoleCommon;
using AlfaPresentationCompanion;
using QuanoLix.Cryptography;
using AlfaRoleSpecialization;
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
  /// PresentationObjectHandler - ObjectMapGapsDataSet
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class ObjectMapGapsDataSet : AlfaExecutable
  {

    /// <summary>
    /// Handler for the gaps list; its OnGetData leaves the data set untouched, so the view shows
    /// whatever it already held.
    /// </summary>
    public ObjectMapGapsDataSet()
    {
    }

    /// <summary>
    ///  GetData Handler
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
    }

  }
}
