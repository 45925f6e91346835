/*
 * Registers a data-set handler whose OnGetData has an empty body. It neither sets nor clears the
 * presentation object's DataSet and reports no error.
 */
using System.Security.Cryptography;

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
  /// PresentationObjectHandler - ObjectMapGapsDataSet
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class ObjectMapGapsDataSet : AlfaExecutable
  {

    /// <summary>
    /// The class keeps no state.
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
