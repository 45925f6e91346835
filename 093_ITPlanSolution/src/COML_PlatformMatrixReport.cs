/*
 * Builds a layer-by-tier grid for a matrix presentation object, with position 0 on each axis
 * holding headers and inner cells holding the parts placed in a layer and tier. OnGetData walks
 * from the base object to its owner, then the owner's Platform, then that platform's template,
 * which supplies the layer and tier lists and their sort flags. Components assigned to the base
 * object fill cells first. Platform elements found in the platform's ConsistsOf tree that also
 * appear among the referenced platforms follow, with a light grey background. Any exception goes
 * to the matrix's error state.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;
using Syncfusion.XlsIO;
using System.Drawing;
using System.ComponentModel;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COML_PlatformMatrixReport : AlfaExecutable
    {
        string baseClassName = "";
        /// <summary>
        /// platRef, layerRefs and tierRefs are overwritten on each OnGetData call; the two arrays
        /// end up in sorted header order.
        /// </summary>
        AlfaReference platRef= AlfaReference.Empty;
        AlfaRefArray layerRefs = new AlfaRefArray();
        AlfaRefArray tierRefs = new AlfaRefArray();

        public COML_PlatformMatrixReport()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaMatrix anObject)
        {
			try
			{
				AlfaReference ar = anObject.BaseReference;
				baseClassName = Cntx.GetClassName(anObject.BaseReference);
				AlfaReference projectRef = Cntx.GetRefValue(ar, "Owner");

                platRef = Cntx.GetRefValue(projectRef, "Platform");
                AlfaReference templateRef = Cntx.GetRefValue(platRef, "PlatformTemplate");
                layerRefs = Cntx.GetRefArrayValue(templateRef, "Layers");
                tierRefs = Cntx.GetRefArrayValue(templateRef, "Tiers");
                bool tsort = Cntx.GetBoolValue(templateRef, "TierSortOrder");
                bool lsort = Cntx.GetBoolValue(templateRef, "LayerSortOrder");
                AlfaRefArray assignedCmps = Cntx.GetRefArrayValue(ar, "AssignedComponents");
                AlfaDataSet ds = Cntx.GetDataSet(assignedCmps, "Name,Version", "Name,Version");
                ds = Cntx.GetDataSet(assignedCmps, "Name,Version,Tier,Layer,Component,AssignedPlatforms,StandardPlatform", "");
                AlfaRefArray Plats = new AlfaRefArray();
                // Collects every platform the assigned components or the base object refer to, so
                // the ConsistsOf tree below can be cut down to those.
                Plats.Adjoin(ds.GetColumnRefArray("AssignedPlatforms"));
                Plats.Adjoin(ds.GetColumnRefArray("StandardPlatform"));
                Plats.Adjoin(Cntx.GetRefArrayValue(ar, "AssignedPlatforms"));
                AlfaRefArray consistsOf = Cntx.GetRefArrayValue(platRef, "ConsistsOf");
                // Expands the platform's direct ConsistsOf members to all levels, then keeps only
                // those also referenced above.
                consistsOf = Cntx.GetAllObjectsRecursive(consistsOf, "ConsistsOf");
                consistsOf = consistsOf.Intersection(Plats);
                Plats = StandardPlatformManager.GetPlatformElements(Cntx, consistsOf);
                Plats.RemoveDuplications();

                AlfaDataSet ds2 = Cntx.GetDataSet(Plats, "Name,Version,Layer,Tier,Component", "");

                // One extra slot on each axis for the header row and header column.
                anObject.MatrixSize = new Size(tierRefs.Count + 1, layerRefs.Count + 1);

                AlfaDataSet layers = Cntx.GetDataSet(layerRefs, "Position,Name", "Position");
                AlfaDataSet tiers = Cntx.GetDataSet(tierRefs, "Position,Name", "Position");
                tiers.Sort(tsort);
                layers.Sort(lsort);

                // Re-read in sorted order so that IndexOf below gives each layer or tier the same
                // position as its header; if sorted tiers are T2, T1, then T1 gets index 1 and
                // lands at axis position 2, where its header was written.
                layerRefs = layers.GetRowsReferences();
                tierRefs = tiers.GetRowsReferences();

                for (int i = 0; i < layers.Count; i++)
                {
                    anObject.CreateItem(i + 1, 0, layers.GetRefImage(i, "Name", " "));
                }

                for (int i = 0; i < tiers.Count; i++)
                {
                    anObject.CreateItem(0, i + 1, tiers.GetRefImage(i, "Name", " "));
                }

                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference layerRef = ds.GetReference(i, "Layer");
                    AlfaReference tierRef = ds.GetReference(i, "Tier");

                    int ix = layerRefs.IndexOf(layerRef);
                    int iy = tierRefs.IndexOf(tierRef);
                    // Rows whose Layer or Tier is empty or not part of the template get no cell.
                    if ((ix != -1) && (iy != -1))
                    {
                        anObject.CreateItem(ix + 1, iy + 1, new AlfaRefImage(ds[i].Reference, ds.GetCombinedString(i, "Name,Version", " ", true)));
                    }
                }

                for (int i = 0; i < ds2.Count; i++)
                {
                    AlfaReference layerRef = ds2.GetReference(i, "Layer");
                    AlfaReference tierRef = ds2.GetReference(i, "Tier");

                    int ix = layerRefs.IndexOf(layerRef);
                    int iy = tierRefs.IndexOf(tierRef);
                    if ((ix != -1) && (iy != -1))
                    {
                        // The grey background sets platform elements apart from the directly
                        // assigned components placed by the loop above.
                        anObject.CreateItem(ix + 1, iy + 1, new AlfaRefImage(ds2[i].Reference, ds2.GetCombinedString(i, "Name,Version", " ", true))).BColor=System.Drawing.Color.LightGray;
                    }
                }
                anObject.DecorationFont = new Font("Tahoma", 3);
            }
			catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
		}

    }
}
