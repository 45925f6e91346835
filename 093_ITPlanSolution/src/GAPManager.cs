/*
 * Compares two model objects (platforms, applications or components, business processes, or sets
 * of indicators) through an IAlfaContext and reports the differences as GAP records. Each
 * comparison loads both sides as datasets and makes two passes: items found only on the target
 * side become Add gaps and items found only on the source side become Remove gaps. Matched
 * information flows and connections are checked once more by CompareConnections or
 * CompareBPConnections, and these may yield Modify gaps. An empty source or platform reference is
 * replaced by a one-row placeholder dataset, so code that reads row 0 still works. GetDataSet
 * turns a GAPArray into a display dataset, and GetDifference drops the gaps whose item and
 * operation are already stored as gap records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	/// <summary>
	/// Has only static methods and no fields, so each comparison depends only on the context and
	/// the references passed in.
	/// </summary>
	public class GAPManager
	{
		/// <summary>
		/// Creates a new GAPArray and lets the four-argument overload fill it. Either reference may
		/// be empty.
		/// </summary>
		public static GAPArray ComparePlatforms(IAlfaContext aCntx, AlfaReference aSourceRef, AlfaReference aTargetRef)
		{
			GAPArray gaps = new GAPArray();
			ComparePlatforms( aCntx, gaps,  aSourceRef,  aTargetRef );
			return gaps;
		}

		/// <summary>
		/// aPlatform1 is the source and aPlatform2 is the target. Local components are compared
		/// only when both references are non-empty. Used platforms (ConsistsOf) are always
		/// compared. Every gap, Remove gaps included, is anchored on aPlatform2 and takes its
		/// BaseName from platform2. Gaps are appended to the caller's array, so several comparisons
		/// can share one result.
		/// </summary>
		public static void ComparePlatforms(IAlfaContext aCntx, GAPArray gaps, AlfaReference aPlatform1, AlfaReference aPlatform2)
		{
			// The component datasets stay null for an empty side, and that null is what skips the
			// component comparison below.
			AlfaReference ros1 = AlfaReference.Empty;
			AlfaReference ros2 = AlfaReference.Empty;
			AlfaDataSet ros1Components = null;
			AlfaDataSet ros2Components = null;
			AlfaDataSet platform1 = null;
			AlfaDataSet platform2 = null;

			if( !aPlatform1.IsEmpty )
			{
				// The platform's "Object" reference is the owner used to select its LocalComponent
				// rows.
				ros1 = aCntx.GetRefValue(aPlatform1, "Object");
				AlfaSql sql = new AlfaSql("LocalComponent", "Name,Version,Component");
				// Keeps only rows owned by ros1 that have both Tier and Layer set. Components that
				// lack either value take no part in the comparison.
				sql.Where = string.Format("(AND Owner = '{0}' Tier IS NOT NULL Layer IS NOT NULL)", ros1 );
				ros1Components = aCntx.GetDataSet(sql);
				platform1 = aCntx.GetDataSet(aPlatform1, "Name,Version,ConsistsOf", "");				
			}
			else
			{
				// Placeholder with the same three columns and one empty row, so GetRefArray(0,
				// "ConsistsOf") and the row-0 name reads below have a row to read. An empty side
				// has no used platforms, so every used platform on the other side becomes a gap.
				platform1 = aCntx.CreateDataSet("","");
				platform1.AddColumn("Name", AlfaValueType.String, false);
				platform1.AddColumn("Version", AlfaValueType.String, false);
				platform1.AddColumn("ConsistsOf", AlfaValueType.ReferenceArray, false);				
				platform1.AddEmptyRow();
			}

			if( !aPlatform2.IsEmpty )
			{
				ros2 = aCntx.GetRefValue(aPlatform2, "Object");
				AlfaSql sql = new AlfaSql("LocalComponent", "Name,Version,Component");
				sql.Where = string.Format("(AND Owner = '{0}' Tier IS NOT NULL Layer IS NOT NULL)", ros2 );
				ros2Components = aCntx.GetDataSet(sql);
				platform2 = aCntx.GetDataSet(aPlatform2, "Name,Version,ConsistsOf", "");				
			}
			else
			{
				platform2 = aCntx.CreateDataSet("","");
				platform2.AddColumn("Name", AlfaValueType.String, false);
				platform2.AddColumn("Version", AlfaValueType.String, false);
				platform2.AddColumn("ConsistsOf", AlfaValueType.ReferenceArray, false);				
				platform2.AddEmptyRow();
			}

			// The component passes need both owners' component lists. If either platform reference
			// is empty, only used platforms are compared.
			if( ros1Components != null && ros2Components != null )
			{
				// Rows are matched by the Component column, not by the LocalComponent row. Two
				// local rows that point at the same component therefore count as equal.
				for( int i=0; i< ros2Components.Count; i++ )
				{
					AlfaReference componentRef = ros2Components.GetReference(i, "Component");
					AlfaDataSetRow row1 = ros1Components.FindRowByValue( "Component", new AlfaRefValue(componentRef));
					if( row1 == null )
					{
						// The gap's item is the LocalComponent row reference, not the Component
						// reference that was used for matching.
						GAP gap = new GAP(aPlatform2, ros2Components[i].Reference);
						gap.BaseName = platform2.GetCombinedString(0, "Name,Version", " v.");
						gap.ItemName = ros2Components.GetCombinedString(i, "Name,Version", " v.");
						gap.ItemType = GAPItemType.Component;
						gap.Operation = GAPOperation.Add;
						// Builds the display name as operation, item type and item name, for
						// example "Add Component " followed by ItemName.
						gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;
						gaps.Add(gap);
					}
				}

				// Reverse pass: a component present only in platform1 gives a Remove gap, still
				// anchored on aPlatform2.
				for( int i=0; i< ros1Components.Count; i++ )
				{
					AlfaReference componentRef = ros1Components.GetReference(i, "Component");
					AlfaDataSetRow row1 = ros2Components.FindRowByValue( "Component", new AlfaRefValue(componentRef));
					if( row1 == null )
					{
						GAP gap = new GAP(aPlatform2, ros1Components[i].Reference);
						gap.BaseName = platform2.GetCombinedString(0, "Name,Version", " v.");
						gap.ItemName = ros1Components.GetCombinedString(i, "Name,Version", " v.");
						gap.ItemType = GAPItemType.Component;
						gap.Operation = GAPOperation.Remove;
						gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;
						gaps.Add(gap);
					}
				}
			}

			// ---------------------------
			// Used Platforms

			AlfaRefArray usedPlfRefs1 = platform1.GetRefArray(0, "ConsistsOf");
			// Row 0 exists on both sides, whether it was loaded or comes from the placeholder.
			AlfaRefArray usedPlfRefs2 = platform2.GetRefArray(0, "ConsistsOf");

			AlfaDataSet usedPlfDS1 = aCntx.GetDataSet(usedPlfRefs1, "Name,Version", "");
			AlfaDataSet usedPlfDS2 = aCntx.GetDataSet(usedPlfRefs2, "Name,Version", "");

			
			// Rows.IndexOf matches on row reference, and -1 means the used platform appears only
			// in platform2. The name carries " Used ", for example "Add Used Platform " followed
			// by ItemName.
			for( int i = 0; i < usedPlfDS2.Count; i++ )
			{
				AlfaReference r = usedPlfDS2[i].Reference;
				int g = usedPlfDS1.Rows.IndexOf(r);
				if( g == -1 )
				{
					GAP gap = new GAP(aPlatform2, usedPlfDS2[i].Reference);
					// BaseName here joins Name and Version with a plain space, unlike the " v."
					// separator used for component gaps.
					gap.BaseName = platform2.GetString(0, "Name") + " " + platform2.GetString(0, "Version" );
					gap.ItemName = usedPlfDS2.GetRefImage(i, "Name,Version", " v.").Image;
					gap.ItemType = GAPItemType.Platform;
					gap.Operation = GAPOperation.Add;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " Used " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;
					gaps.Add(gap);
				
				}				
			}


			// Reverse pass: a used platform referenced only by platform1 gives a Remove gap.
			for( int i = 0; i < usedPlfDS1.Count; i++ )
			{
				AlfaReference r = usedPlfDS1[i].Reference;
				int g = usedPlfDS2.Rows.IndexOf(r);
				if( g == -1 )
				{
					GAP gap = new GAP(aPlatform2, usedPlfDS1[i].Reference);
					gap.BaseName = platform2.GetString(0, "Name") + " " + platform2.GetString(0, "Version" );
					gap.ItemName = usedPlfDS1.GetRefImage(i, "Name,Version", " v.").Image;
					gap.ItemType = GAPItemType.Platform;
					gap.Operation = GAPOperation.Remove;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " Used " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;
					gaps.Add(gap);				
				}				
			}
		}


		/// <summary>
		/// Delegates, so components are compared exactly like applications.
		/// </summary>
		public static GAPArray CompareComponents(IAlfaContext aCntx, AlfaReference aSourceRef, AlfaReference aTargetRef)
		{			
			return CompareApplications(aCntx, aSourceRef, aTargetRef);
		}

		/// <summary>
		/// Compares functions (provided services plus routed services), information flows, and
		/// business data. aSourceRef may be empty. targetData row 0 is read for most gaps, so the
		/// target must load.
		/// </summary>
		public static GAPArray CompareApplications(IAlfaContext aCntx, AlfaReference aSourceRef, AlfaReference aTargetRef)
		{
			GAPArray array = new GAPArray();

			AlfaDataSet sourceData = null;
			if( !aSourceRef.IsEmpty )
				sourceData = aCntx.GetDataSet(aSourceRef, "Name,Version,Platform","");
			else
			{
				// Placeholder row so that sourceData.GetString(0, ...) in the Remove pass for
				// information flows has a row to read.
				sourceData = aCntx.CreateDataSet("","");
				sourceData.AddColumn("Name", AlfaValueType.String, false);
				sourceData.AddColumn("Version", AlfaValueType.String, false);
				sourceData.AddColumn("Data", AlfaValueType.ReferenceArray, false);				
				sourceData.AddColumn("Platform", AlfaValueType.Reference, false);
				sourceData.AddEmptyRow();
			}

			AlfaDataSet targetData = aCntx.GetDataSet(aTargetRef, "Name,Version,Platform","");			
			
			// Routed services are appended to these provided-service sets further down, before the
			// function passes run.
			AlfaDataSet sourceProvServ = BusinessServiceManager.GetObjectProvidedServices(aCntx, aSourceRef );
			AlfaDataSet targetProvServ = BusinessServiceManager.GetObjectProvidedServices(aCntx, aTargetRef );


			// Joins BusinessData to its BusinessDataUsage rows for the source object. UniqueRows
			// collapses the repeats that appear when the same data is used more than once.
			AlfaSql sql1 = new AlfaSql("BusinessData","BusinessData.Name,BusinessData.Version","BusinessData.Name,BusinessData.Version");
			sql1.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Data = BusinessData.REFSTR";
			sql1.Where = "BDU.Object = '" + aSourceRef + "'";
			sql1.UniqueRows = true;	//do not show the BusinessData Columns

			AlfaDataSet sourceBusinessData = aCntx.GetDataSet(sql1);

			sql1 = new AlfaSql("BusinessData","BusinessData.Name,BusinessData.Version","BusinessData.Name,BusinessData.Version");
			sql1.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Data = BusinessData.REFSTR";
			sql1.Where = "BDU.Object = '" + aTargetRef + "'";
			sql1.UniqueRows = true;	//do not show the BusinessData Columns

			AlfaDataSet targetBusinessData = aCntx.GetDataSet(sql1);

			// Appended only when non-empty, so the function comparison covers both provided and
			// routed services.
			AlfaDataSet tmp = BusinessServiceManager.GetObjectRoutedServices(aCntx, aSourceRef);
			if( !AlfaDataSet.IsNullOrEmpty(tmp) )
			{
				sourceProvServ.AddDataSet(tmp);
			}

			tmp = BusinessServiceManager.GetObjectRoutedServices(aCntx, aTargetRef);
			if( !AlfaDataSet.IsNullOrEmpty(tmp) )
			{
				targetProvServ.AddDataSet(tmp);
			}

			// Functions are matched by the Function reference. The gap's item is that Function
			// reference, not the service row.
			for( int r = 0; r < targetProvServ.Count; r++ )
			{
				AlfaReference targetRef = targetProvServ.GetReference(r, "Function");
				AlfaDataSetRow row = sourceProvServ.FindRowByValue("Function", new AlfaRefValue(targetRef));
				if( row == null )
				{
					//closely related
					GAP gap = new GAP(aTargetRef, targetRef );
					gap.BaseName = targetData.GetString(0, "Name") + " " + targetData.GetString(0, "Version");
					gap.ItemName = targetProvServ.GetString(r, "Name" );
					gap.ItemType = GAPItemType.Function;
					gap.Operation = GAPOperation.Add;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
					array.Add(gap);
				}
			}
			
			// A function only on the source side gives a Remove gap, yet the gap is still anchored
			// on aTargetRef and named after the target.
			for( int r = 0; r < sourceProvServ.Count; r++ )
			{
				AlfaReference targetRef = sourceProvServ.GetReference(r, "Function");
				AlfaDataSetRow row = targetProvServ.FindRowByValue("Function", new AlfaRefValue(targetRef));
				if( row == null )
				{
					//closely related
					GAP gap = new GAP(aTargetRef, targetRef );
					gap.BaseName = targetData.GetString(0, "Name") + " " + targetData.GetString(0, "Version");
					gap.ItemName = sourceProvServ.GetString(r, "Name" );
					gap.ItemType = GAPItemType.Function;
					gap.Operation = GAPOperation.Remove;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
					array.Add(gap);
				}
			}
			

			// Selects flows where the object is at either end, FromOwner or ToOwner.
			sql1 = new AlfaSql("InformationFlow","Name,Version,BaseID");
			sql1.Where = string.Format("(OR FromOwner = '{0}' ToOwner = '{0}')", aSourceRef);
			AlfaDataSet sourceIFs = aCntx.GetDataSet(sql1);

			sql1 = new AlfaSql("InformationFlow","Name,Version,BaseID");
			sql1.Where = string.Format("(OR FromOwner = '{0}' ToOwner = '{0}')", aTargetRef);
			AlfaDataSet targetIFs = aCntx.GetDataSet(sql1);

			for( int i = 0; i < targetIFs.Count; i++ )
			{
				// A flow's identity is its BaseID, or its own reference string when BaseID is
				// empty.
				string baseID = targetIFs.GetString(i, "BaseID");

				if( "" == baseID )	//when the infomration flow has no baseid we use the ref
				{
					baseID = targetIFs[i].Reference.ToString();
				}

				AlfaDataSetRow row = sourceIFs.FindRowByValue("BaseID", new AlfaStrValue(baseID));

				if( row == null )
				{
					// Second lookup: baseID is read as a reference and matched against source row
					// references. Example: source flow S has an empty BaseID and target flow T has
					// BaseID equal to S's reference string. The BaseID lookup fails because S's
					// BaseID is empty, and this lookup finds S.
					int index = sourceIFs.Rows.IndexOf(new AlfaReference(baseID));
					if( index != -1 ) 
						row = sourceIFs.Rows[index];
				}
			

				if( row == null )
				{
					//closely related
					GAP gap = new GAP(aTargetRef, targetIFs[i].Reference);
					gap.BaseName = targetData.GetString(0, "Name") + " " + targetData.GetString(0, "Version");
					gap.ItemName = targetIFs.GetString(i, "Name") + " " + targetIFs.GetString(i, "Version" );
					gap.ItemType = GAPItemType.InformationFlow;
					gap.Operation = GAPOperation.Add;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
					array.Add(gap);
				}
				else
				{
					//check compare connections
					GAP gap = CompareConnections(aCntx, row.Reference, targetIFs[i].Reference);					
					if( gap != null )
					{
						gap.BaseName = targetData.GetString(0, "Name") + " " + targetData.GetString(0, "Version");
						gap.ItemName = targetIFs.GetString(i, "Name") + " " + targetIFs.GetString(i, "Version" );
						gap.ItemType = GAPItemType.InformationFlow;
						gap.Operation = GAPOperation.Modify;
						gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
						array.Add(gap);
					}
				}				
			}


			// Reverse pass: only unmatched flows are reported, because Modify gaps come once, from
			// the target pass.
			for( int i = 0; i < sourceIFs.Count; i++ )
			{
				string baseID = sourceIFs.GetString(i, "BaseID");

				if( "" == baseID )	//when the infomration flow has no baseid we use the ref
				{
					baseID = sourceIFs[i].Reference.ToString();
				}

				AlfaDataSetRow row = targetIFs.FindRowByValue("BaseID", new AlfaStrValue(baseID));

				if( row == null )
				{
					int index = targetIFs.Rows.IndexOf(new AlfaReference(baseID));
					if( index != -1 )
						row = targetIFs.Rows[index];
				}
			

				if( row == null )
				{
					//closely related
					GAP gap = new GAP(aSourceRef, sourceIFs[i].Reference);
					gap.BaseName = sourceData.GetString(0, "Name") + " " + sourceData.GetString(0, "Version");
					gap.ItemName = sourceIFs.GetString(i, "Name") + " " + sourceIFs.GetString(i, "Version" );
					gap.ItemType = GAPItemType.InformationFlow;
					gap.Operation = GAPOperation.Remove;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
					array.Add(gap);
				}
			}

			AlfaRefArray sourceBusinessDataRefs = sourceBusinessData.GetRowsReferences();
			AlfaRefArray targetBusinessDataRefs = targetBusinessData.GetRowsReferences();

			// Target.Difference(source) gives the data treated as new on the target, which becomes
			// Add gaps.
			AlfaRefArray diffRefs = targetBusinessDataRefs.Difference(sourceBusinessDataRefs);
			if(diffRefs.Count != 0)
			{
                AlfaDataSet tmpData = aCntx.GetDataSet(diffRefs, "Name,Version", "Name,Version");
				for( int r = 0; r < tmpData.Count; r++ )
				{
					// Example: Name "Orders" and Version "2" give "Orders v. 2".
					string nameVersion = tmpData.GetString(r, "Name") + " v. " +  tmpData.GetString(r, "Version");
					//closely related
					GAP gap = new GAP(aTargetRef, tmpData[r].Reference );
					gap.BaseName = targetData.GetString(0, "Name") + " " + targetData.GetString(0, "Version");
					gap.ItemName = nameVersion;
					gap.ItemType = GAPItemType.BusinessData;
					gap.Operation = GAPOperation.Add;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
					array.Add(gap);
				}
			}

			// The opposite difference gives Remove gaps, still anchored on aTargetRef and named
			// after the target.
			diffRefs = sourceBusinessDataRefs.Difference(targetBusinessDataRefs);
			if(diffRefs.Count != 0)
			{
                AlfaDataSet tmpData = aCntx.GetDataSet(diffRefs, "Name,Version", "Name,Version");
				for( int r = 0; r < tmpData.Count; r++ )
				{
					string nameVersion = tmpData.GetString(r, "Name") + " v. " +  tmpData.GetString(r, "Version");
					//closely related
					GAP gap = new GAP(aTargetRef, tmpData[r].Reference );
					gap.BaseName = targetData.GetString(0, "Name") + " " + targetData.GetString(0, "Version");
					gap.ItemName = nameVersion;
					gap.ItemType = GAPItemType.BusinessData;
					gap.Operation = GAPOperation.Remove;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
					array.Add(gap);
				}
			}
			
			return array;
		}

		/// <summary>
		/// Returns null when both lists are empty or when no indicator differs. Otherwise it
		/// returns one GAP with one comment line per differing indicator.
		/// </summary>
		public static GAP CompareIndicators(IAlfaContext aCntx, AlfaRefArray sourceRefs, AlfaRefArray targetRefs)
		{
			if( sourceRefs.Count == 0 && targetRefs.Count == 0 )
				return null;

			AlfaDataSet sourceData = aCntx.GetDataSet(sourceRefs, "Name,Value,SemanticValue,IndicatorType","");
			AlfaDataSet targetData = aCntx.GetDataSet(targetRefs, "Name,Value,SemanticValue,IndicatorType","");
			GAP gap = null;

			for( int i = 0; i < targetData.Count; i++ )
			{
				// Target indicators with an empty IndicatorType are skipped. Source indicators
				// whose type is absent from the target are never reported.
				AlfaReference indicatorType = targetData.GetReference(i, "IndicatorType");
				if( !indicatorType.IsEmpty )
				{
					// sVal holds the target row's SemanticValue, and tVal holds the matching
					// source row's value, or "" when no source row has that type.
					string sVal = targetData.GetString(i, "SemanticValue");
					string tVal = "";
					AlfaDataSetRow sRow = sourceData.FindRowByValue("IndicatorType", new AlfaRefValue(indicatorType));
					if( sRow != null )
						tVal = sourceData.GetString(sourceData.Rows.IndexOf(sRow), "SemanticValue");
					
					// Example: target "Latency" has "High" and the source row of the same type has
					// "Low", so Comments gains "Latency = High\r\n". A target value of "" with no
					// source row counts as equal.
					if( !sVal.Equals(tVal) )
					{
						if( gap == null)
							gap = new GAP();
						gap.Comments += targetData.GetString(i, "Name") + " = " + sVal + "\r\n";
					}
				}
			}

			return gap;
		}

		/// <summary>
		/// Compares the Data reference arrays of two flows. Returns null when neither side has data
		/// the other lacks. Otherwise it returns a GAP on aTargetRef with one comment line per
		/// added data item, followed by one per removed data item. The caller sets the name, type
		/// and operation.
		/// </summary>
		public static GAP CompareConnections(IAlfaContext aCntx, AlfaReference aSourceRef, AlfaReference aTargetRef)
		{
			AlfaRefArray sourceBusData = aCntx.GetRefArrayValue(aSourceRef, "Data");
			AlfaRefArray targetBusData = aCntx.GetRefArrayValue(aTargetRef, "Data");

			//Check the data
			GAP gap = null;
			// target.Difference(source) gives the data that is new on the target.
			AlfaRefArray diffRefs = targetBusData.Difference(sourceBusData);
			if(diffRefs.Count > 0)
			{
				AlfaDataSet tmpData = aCntx.GetDataSet(diffRefs, "Name,Version", "Name,Version");
				if(gap == null)
					gap = new GAP(aTargetRef);

				for (int r = 0; r < tmpData.Count; r++)
				{
					string nameVersion = tmpData.GetString(r, "Name") + " v. " + tmpData.GetString(r, "Version");

					gap.Comments += "Support new Business Data: " + nameVersion + "\r\n";
				}
			}			

			diffRefs = sourceBusData.Difference(targetBusData);
			if(diffRefs.Count > 0)
			{
				AlfaDataSet tmpData = aCntx.GetDataSet(diffRefs, "Name,Version", "Name,Version");
				// Reuses the gap from the addition pass, so added and removed data share one GAP.
				if(gap == null)
					gap = new GAP(aTargetRef);

				for (int r = 0; r < tmpData.Count; r++)
				{
					string nameVersion = tmpData.GetString(r, "Name") + " v. " + tmpData.GetString(r, "Version");

					gap.Comments += "Remove Support for Business Data: " + nameVersion + "\r\n";
				}
			}			
			
			return gap;
		}

		/// <summary>
		/// Works like CompareApplications, with these differences: routed services are not
		/// included, names omit Version, connections come from
		/// BusinessProcessManager.GetConnections, and CompareBPConnections reports only added data.
		/// </summary>
		public static GAPArray CompareBusinessProcesses(IAlfaContext aCntx, AlfaReference aSourceRef, AlfaReference aTargetRef)
		{
			GAPArray array = new GAPArray();

			AlfaDataSet sourceData = null;
			if( !aSourceRef.IsEmpty )
				sourceData = aCntx.GetDataSet(aSourceRef, "Name,Version","");
			else
			{
				// Placeholder row so that sourceData.GetString(0, "Name") in the Remove pass for
				// connections works with an empty source.
				sourceData = aCntx.CreateDataSet("","");
				sourceData.AddColumn("Name", AlfaValueType.String, false);
				sourceData.AddColumn("Version", AlfaValueType.String, false);
				sourceData.AddColumn("Data", AlfaValueType.ReferenceArray, false);				
				sourceData.AddEmptyRow();
			}

			AlfaDataSet targetData = aCntx.GetDataSet(aTargetRef, "Name,Version","");			
			
			AlfaDataSet sourceProvServ = BusinessServiceManager.GetObjectProvidedServices(aCntx, aSourceRef );
			AlfaDataSet targetProvServ = BusinessServiceManager.GetObjectProvidedServices(aCntx, aTargetRef );


			AlfaSql sql1 = new AlfaSql("BusinessData","BusinessData.Name,BusinessData.Version","BusinessData.Name,BusinessData.Version");
			sql1.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Data = BusinessData.REFSTR";
			sql1.Where = "BDU.Object = '" + aSourceRef + "'";
			sql1.UniqueRows = true;	//do not show the BusinessData Columns

			AlfaDataSet sourceBusinessData = aCntx.GetDataSet(sql1);

			sql1 = new AlfaSql("BusinessData","BusinessData.Name,BusinessData.Version","BusinessData.Name,BusinessData.Version");
			sql1.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Data = BusinessData.REFSTR";
			sql1.Where = "BDU.Object = '" + aTargetRef + "'";
			sql1.UniqueRows = true;	//do not show the BusinessData Columns

			AlfaDataSet targetBusinessData = aCntx.GetDataSet(sql1);

			for( int r = 0; r < targetProvServ.Count; r++ )
			{
				AlfaReference targetRef = targetProvServ.GetReference(r, "Function");
				AlfaDataSetRow row = sourceProvServ.FindRowByValue("Function", new AlfaRefValue(targetRef));
				if( row == null )
				{
					//closely related
					GAP gap = new GAP(aTargetRef, targetProvServ[r].Reference );
					gap.BaseName = targetData.GetString(0, "Name") + " " + targetData.GetString(0, "Version");
					gap.ItemName = targetProvServ.GetString(r, "Name" );
					gap.ItemType = GAPItemType.Function;
					gap.Operation = GAPOperation.Add;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
					array.Add(gap);
				}
			}
			
			for( int r = 0; r < sourceProvServ.Count; r++ )
			{
				AlfaReference targetRef = sourceProvServ.GetReference(r, "Function");
				AlfaDataSetRow row = targetProvServ.FindRowByValue("Function", new AlfaRefValue(targetRef));
				if( row == null )
				{
					//closely related
					GAP gap = new GAP(aTargetRef, sourceProvServ[r].Reference );
					gap.BaseName = targetData.GetString(0, "Name") + " " + targetData.GetString(0, "Version");
					gap.ItemName = sourceProvServ.GetString(r, "Name" );
					gap.ItemType = GAPItemType.Function;
					gap.Operation = GAPOperation.Remove;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
					array.Add(gap);
				}
			}


			//compare Connections
			AlfaRefArray sourceArray = BusinessProcessManager.GetConnections(aCntx, aSourceRef, "" );
			AlfaRefArray targetArray = BusinessProcessManager.GetConnections(aCntx, aTargetRef, "" );

			AlfaDataSet dsSource = aCntx.GetDataSet(sourceArray, "Name,BaseID", "");
			AlfaDataSet dsTarget = aCntx.GetDataSet(targetArray, "Name,BaseID", "");

			for( int i = 0; i < dsTarget.Count; i++ )
			{
				string baseID = dsTarget.GetString(i, "BaseID");

				if( "" == baseID )	//when the infomration flow has no baseid we use the ref
				{
					baseID = dsTarget[i].Reference.ToString();
				}

				// Match by BaseID first, then by reading baseID as a row reference, as in
				// CompareApplications.
				AlfaDataSetRow row = dsSource.FindRowByValue("BaseID", new AlfaStrValue(baseID));

				if( row == null )
				{
					int index = dsSource.Rows.IndexOf(new AlfaReference(baseID));
					if( index != -1 ) 
						row = dsSource.Rows[index];
				}
			

				if( row == null )
				{
					//new connection
					GAP gap = new GAP(aTargetRef, dsTarget[i].Reference);
					gap.BaseName = targetData.GetString(0, "Name") ;
					gap.ItemName = dsTarget.GetString(i, "Name");
					gap.ItemType = GAPItemType.InformationFlow;
					gap.Operation = GAPOperation.Add;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
					array.Add(gap);
				}
				else
				{
					//check compare connections
					GAP gap = CompareBPConnections(aCntx, row.Reference, dsTarget[i].Reference);
					if( gap != null )
					{
						gap.BaseName = targetData.GetString(0, "Name");
						gap.ItemName = dsTarget.GetString(i, "Name");
						gap.ItemType = GAPItemType.InformationFlow;
						gap.Operation = GAPOperation.Modify;
						gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
						array.Add(gap);
					}
				}				
			}


			// Reverse pass: unmatched source connections become Remove gaps anchored on aSourceRef
			// and named after the source.
			for( int i = 0; i < dsSource.Count; i++ )
			{
				string baseID = dsSource.GetString(i, "BaseID");

				if( "" == baseID )	//when the infomration flow has no baseid we use the ref
				{
					baseID = dsSource[i].Reference.ToString();
				}

				AlfaDataSetRow row = dsTarget.FindRowByValue("BaseID", new AlfaStrValue(baseID));

				if( row == null )
				{
					int index = dsTarget.Rows.IndexOf(new AlfaReference(baseID));
					if( index != -1 )
						row = dsTarget.Rows[index];
				}
			

				if( row == null )
				{
					//closely related
					GAP gap = new GAP(aSourceRef, dsSource[i].Reference);
					gap.BaseName = sourceData.GetString(0, "Name") ;
					gap.ItemName = dsSource.GetString(i, "Name" );
					gap.ItemType = GAPItemType.InformationFlow;
					gap.Operation = GAPOperation.Remove;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
					array.Add(gap);
				}
			}


			AlfaRefArray sourceBusinessDataRefs = sourceBusinessData.GetRowsReferences();
			AlfaRefArray targetBusinessDataRefs = targetBusinessData.GetRowsReferences();

			// Business data present only on the target gives Add gaps. Items are labelled by Name
			// alone.
			AlfaRefArray diffRefs = targetBusinessDataRefs.Difference(sourceBusinessDataRefs);
			if(diffRefs.Count != 0)
			{
				AlfaDataSet tmpData = aCntx.GetDataSet(diffRefs, "Name", "Name");
				
				for( int r = 0; r < tmpData.Count; r++ )
				{
					string nameVersion = tmpData.GetString(r, "Name");
					//closely related
					GAP gap = new GAP(aTargetRef, tmpData[r].Reference );
					gap.BaseName = targetData.GetString(0, "Name");
					gap.ItemName = nameVersion;
					gap.ItemType = GAPItemType.BusinessData;
					gap.Operation = GAPOperation.Add;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
					array.Add(gap);
				}
			}

			// Business data present only on the source gives Remove gaps, still anchored on
			// aTargetRef.
			diffRefs = sourceBusinessDataRefs.Difference(targetBusinessDataRefs);
			if(diffRefs.Count != 0)
			{
				AlfaDataSet tmpData = aCntx.GetDataSet(diffRefs, "Name", "Name");
				
				for( int r = 0; r < tmpData.Count; r++ )
				{
					string nameVersion = tmpData.GetString(r, "Name");
					//closely related
					GAP gap = new GAP(aTargetRef, tmpData[r].Reference );
					gap.BaseName = targetData.GetString(0, "Name");
					gap.ItemName = nameVersion;
					gap.ItemType = GAPItemType.BusinessData;
					gap.Operation = GAPOperation.Remove;
					gap.Name = System.Enum.GetName(typeof(GAPOperation), gap.Operation) + " " + System.Enum.GetName(typeof(GAPItemType), gap.ItemType) + " " + gap.ItemName;					
					array.Add(gap);
				}
			}
			
			return array;
		}

		/// <summary>
		/// Reports only data referenced by the target connection and not by the source one. Returns
		/// null when there is none, even if the source has data the target lacks.
		/// </summary>
		public static GAP CompareBPConnections(IAlfaContext aCntx, AlfaReference aSourceRef, AlfaReference aTargetRef)
		{
			AlfaRefArray sourceBusData = aCntx.GetRefArrayValue(aSourceRef, "Data");
			AlfaRefArray targetBusData = aCntx.GetRefArrayValue(aTargetRef, "Data");

			AlfaRefArray diffRefs = targetBusData.Difference(sourceBusData);
			
			if(diffRefs.Count == 0)
				return null;

			AlfaDataSet tmpData = aCntx.GetDataSet(diffRefs, "Name", "Name");
			GAP gap = new GAP(aTargetRef);
				
			for (int r = 0; r < tmpData.Count; r++)
			{
				string nameVersion = tmpData.GetString(r, "Name");

				gap.Comments += "Support new Business Data: " + nameVersion + "\r\n";
			}
						
			return gap;
		}

		#region GAP DataSet
		/// <summary>
		/// Builds a five-column display dataset with one row per gap. Only columns 0 (name), 1
		/// (operation text) and 4 (comments) are filled. Column info is created for columns 0 and 4
		/// with translated labels.
		/// </summary>
		public static AlfaDataSet GetDataSet( IAlfaContext aCntx, GAPArray gaps )
		{
			AlfaDataSet gapDS = aCntx.CreateDataSet("","");
			gapDS.AddColumn("FullName", AlfaValueType.String, false );
			gapDS.AddColumn("Operation", AlfaValueType.String, false );
			gapDS.AddColumn("Item Name", AlfaValueType.String, false);
			gapDS.AddColumn("Item Type", AlfaValueType.String, false );
			gapDS.AddColumn("Comments", AlfaValueType.String, false );

			gapDS.Info = new AlfaDataSetInfo();
			gapDS.Info.CreateColInfo( SolTr.Translate("Gap"), 0, 60);
			gapDS.Info.CreateColInfo( SolTr.Translate("Comments"), 4, 60);

			for( int i=0; i < gaps.Count; i++ )
			{
				GAP gap = gaps[i];
				// Each row is created with the gap's ItemRef, so rows refer back to the compared
				// items.
				AlfaDataSetRow row = gapDS.AddEmptyRow(gap.ItemRef);

				row[0].Set( gap.Name );				
				row[1].Set( gap.OperationString);
				row[4].Set( gap.Comments );
			}

			return gapDS;
		}
		#endregion

		/// <summary>
		/// Returns a copy of gaps without the entries already stored as gap records, and leaves the
		/// input array unchanged. Each stored record, read for its Item and Operation, removes the
		/// gap that FindByItemInfo finds, if any.
		/// </summary>
		public static GAPArray GetDifference(IAlfaContext aCntx, GAPArray gaps, AlfaRefArray gapRefs )
		{
			// The copy is sized to gaps.Count up front, since at most that many entries are added.
			GAPArray array = new GAPArray(gaps.Count);

			for( int i=0; i< gaps.Count; i++ )
			{
				array.Add( gaps[i] );
			}

			AlfaDataSet gapDS = aCntx.GetDataSet(gapRefs, "Item,Operation","");

			for( int i=0; i < gapDS.Count; i++ )
			{
				AlfaReference item = gapDS.GetReference(i, "Item");
				string operation  = gapDS.GetString(i, "Operation");

				// A stored record with no matching gap is ignored.
				GAP gap = array.FindByItemInfo(item, operation );
				if( gap != null )
				{
					array.Remove( gap );
				}
			}
			
			return array;			
		}
	}


}
