//////////////////////////////////////////////////
//                   Uses                       //
//////////////////////////////////////////////////
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Tr = ITPlanSolution.SolTr;

namespace ITPlanSolution
{
  /// <summary>
  /// Fills a two-row matrix for an object. Row 0 holds the object and one column header per
  /// provider of its routed services. Row 1 lists the object's own services under column 0 and each
  /// routed service under its provider's column.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class APP_ProvidedServicesMatrix : AlfaExecutable
  {
    //////////////////////////////////////////////////
    //             Class implementation             //
    //////////////////////////////////////////////////

    public APP_ProvidedServicesMatrix()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaMatrix anObject)
    {
      try
      {
        AlfaDataSet dsObject = Cntx.GetDataSet(anObject.BaseReference, "Name,Version", "");
        // If the base object cannot be read, the matrix is left empty.
        if (dsObject.Count == 0)
          return;

        AlfaDataSet dsServices = BusinessServiceManager.GetObjectProvidedServices(Cntx,
          anObject.BaseReference);
        AlfaRefArray rarProcesses = Cntx.GetRefArrayValue(anObject.BaseReference,
          "RoutedServices");

        AlfaDataSet dsComponentServices = null;
        AlfaDataSet dsComponentProviders = null;

        // The routed-service and provider datasets are only built when routes exist; both stay
        // null otherwise and are checked before use.
        if (rarProcesses.Count > 0)
        {
          // Find the businnes services created by this object
          dsComponentServices = Cntx.GetDataSet(rarProcesses, "Name,Provider", "Name");

          // Find the Providers
          rarProcesses = dsComponentServices.GetColumnRefArray("Provider");
          // Duplicates are removed so each provider gets exactly one column.
          rarProcesses.RemoveDuplications();
          dsComponentProviders = Cntx.GetDataSet(rarProcesses, "Name,Version", "Name,Version");
        }

        string imgName = "";
        // Find the application columns
        int iCols = 1;
        if (dsComponentProviders != null)
          iCols += dsComponentProviders.Count;
        // The width is one column for the object plus one per distinct provider, so routed
        // services from two providers give a matrix three columns wide and two rows high.
        anObject.MatrixSize = new System.Drawing.Size(iCols, 2);
        anObject.FixedColCount = 0;

        // The object's own header cell at row 0, column 0 shows its name and version.
        AlfaMatrixItem mItem = anObject.CreateItem(0, 0, dsObject.GetRefImage(0, " "));
        imgName = Cntx.GetClassAndStereotypeName(dsObject[0].Reference, dsObject[0].Stereotype);
        mItem.Picture = Cntx.GetClassIcon(imgName);

        if (dsComponentProviders != null)
        {
          for (int i = 0; i < dsComponentProviders.Count; i++)
          {
            AlfaRefImage img = dsComponentProviders.GetRefImage(i, " ");
            // Provider headers are prefixed with the translated "Exposed from" label.
            img.Image = Tr.Translate("Exposed from") + " " + img.Image;

            AlfaMatrixItem mItemServ = anObject.CreateItem(0, i + 1, img);
            imgName = Cntx.GetClassAndStereotypeName(dsComponentProviders[i].Reference,
              dsComponentProviders[i].Stereotype);
            mItemServ.Picture = Cntx.GetClassIcon(imgName);
          }
        }

        // Create business services
        for (int i = 0; i < dsServices.Count; i++)
        {
          AlfaRefImage img = dsServices.GetRefImage(i, "Name", " ");
          // Every service the object provides is placed in column 0 of row 1, under the object's
          // header.
          AlfaMatrixItem mItemServ = anObject.CreateItem(1, 0, img);
          imgName = Cntx.GetClassAndStereotypeName(dsServices[i].Reference, dsServices[i].Stereotype);
          mItemServ.Picture = Cntx.GetClassIcon(imgName);
        }

        // Add the exposed services
        if (dsComponentServices != null)
        {
          for (int i = 0; i < dsComponentServices.Count; i++)
          {
            AlfaReference rProv = dsComponentServices.GetReference(i, "Provider");
            // A service's column is its provider's row index plus one, because column 0 belongs to
            // the object. dsComponentProviders is not null here, since it is built together with
            // dsComponentServices.
            int indObj = dsComponentProviders.Rows.IndexOf(rProv);

            if (indObj != -1)
            {
              AlfaRefImage img = dsComponentServices.GetRefImage(i, "Name", " ");
              AlfaMatrixItem mItemServ = anObject.CreateItem(1, indObj + 1, img);
              imgName = Cntx.GetClassAndStereotypeName(dsComponentServices[i].Reference,
                dsComponentServices[i].Stereotype);
              mItemServ.Picture = Cntx.GetClassIcon(imgName);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are recorded on the matrix's error state instead of being rethrown.
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
