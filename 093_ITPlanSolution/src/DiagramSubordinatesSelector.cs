/*
 * Lets the user pick objects related to a diagram node, with one tab page per node group defined
 * for the node and each page filtered by a search pattern. OnEnterView reads the node from the
 * activator, records its groups in groupDict under the data source names dsPage1, dsPage2 and so
 * on, and restores the saved search string. OnGetSimpleDataSet later finds the group by the
 * control's name, loads that group's objects for the node's object and drops the rows that miss
 * the pattern. OnSearch saves the pattern under the class name and updates the context instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class DiagramSubordinatesSelector : AlfaExecutable
	{
		/// <summary>
		/// Context instance of the view; holds the ClassName and SearchString values that the
		/// handlers read and write.
		/// </summary>
		protected AlfaInstance cntxInst;
		/// <summary>
		/// Created in OnEnterView only when the view has an activator; OnSearch depends on it.
		/// </summary>
		protected SolutionSearchManager settingMngr;
		/// <summary>
		/// Maps the data source name "dsPage" + n to the node group shown on tab page "Page" + n,
		/// with n counting from 1.
		/// </summary>
		private Dictionary<string, AlfaNodeGroup> groupDict = new Dictionary<string, AlfaNodeGroup>();
		/// <summary>
		/// Reference of the diagram node's object; every group data set is computed relative to
		/// this instance.
		/// </summary>
		private AlfaReference baseRef = AlfaReference.Empty;
		/// <summary>
		/// Owner class name, followed by a space and the node object's class name when that object
		/// is set; used as the key for the saved search settings.
		/// </summary>
		protected string  className = "";

		/// <summary>
		/// Match modes derived from a leading and/or trailing '*' or '%' wildcard in the search
		/// string.
		/// </summary>
		private enum Operation 
		{
			Exact,
			StartsWith,
			EndsWith,
			Contains
		};

		public DiagramSubordinatesSelector()
		{
		}

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
				if (aView.SelectorInfo.Activator != null)
				{
					settingMngr = new SolutionSearchManager(this.Cntx);
					cntxInst = this.Cntx.GetInstance(aView.ContextReference);
					AlfaDiagramNode diagNode = aView.SelectorInfo.Activator.Globals["DiagramObject"] as AlfaDiagramNode;
					if ( (diagNode != null) && (diagNode.NodeDef != null) )
					{
						this.baseRef = diagNode.ObjRef;
						if ( diagNode.Owner != null )
							this.className = diagNode.Owner.ClassName;
						if ( !diagNode.ObjRef.IsEmpty )
							this.className += " "+this.Cntx.GetClassName(diagNode.ObjRef);
						cntxInst.PutValue("ClassName", className);
     					IAlfaControl tabCtrl = aView.FindControl("Tab1");
						if ( tabCtrl != null )			
						{
							AlfaStrArray groupList = new AlfaStrArray();
							// Group i goes to page "Page" + (i+1) with data source "dsPage" +
							// (i+1), so the first group lands on Page1 and dsPage1; its class is
							// also made selectable.
							for (int i = 0; i < diagNode.NodeDef.Groups.Count; i++)
							{
								AlfaNodeGroup nodeGr = diagNode.NodeDef.Groups[i];
								string pageName = "Page" + (i + 1);
								string dsName = "ds"+pageName;
								this.groupDict.Add(dsName, nodeGr);
								groupList.Add(pageName);
								aView.SelectorInfo.SelectableClasses.Adjoin(nodeGr.ClassName);
							}
							// A control under Tab1 is shown only when a group was assigned to its
							// name, so pages beyond the group count stay hidden; GetPageCaption
							// leaves their names as captions.
							foreach (AlfaControlDef ctrlDef in tabCtrl.ControlDef.Controls)
							{
								IAlfaControl ctrl = aView.FindControl(ctrlDef.Name);
								if ( ctrl != null )
								{
									ctrl.Visible = groupList.Contains(ctrlDef.Name);
									ctrl.Caption = GetPageCaption(ctrlDef.Name);
								}
							}
						} 
						settingMngr.RestoreClassSearchSettings(this.cntxInst, "SearchString");
					}	
				}	
				// Class selection is turned off whether or not a diagram node was found.
				aView.SelectorInfo.HasClassSelection = false;  
				if (aView.SelectorInfo.SelectorDef != null)
					aView.SelectorInfo.SelectorDef.HasClassSelector = false;  
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set( exc, AppError.Error );
			}
		}

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public virtual void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
		{
			try
			{
				anObject.DataSet = null;
				string ctrlName = anObject.Control.ControlDef.Name;
				AlfaNodeGroup nodeGr;
				// A control whose name has no group entry gets a null data set.
				if ( this.groupDict.TryGetValue(ctrlName, out nodeGr) )
				{
					AlfaInstance inst = this.Cntx.GetInstance(this.baseRef);
					anObject.DataSet = GetGroupDataSet( nodeGr, inst );
					string searchPattern = this.Cntx.GetStrValue(cntxInst, "SearchString");
					// Filtering runs in memory on the rows already loaded by the group query.
					FilterDataSet(anObject.DataSet, searchPattern);
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set( exc, AppError.Error );
				anObject.CaptionBarString = exc.Message;
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetSearchPattern(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.Data = this.Cntx.GetStrValue(this.cntxInst, aCtrl.PropertyName);
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set( exc, AppError.Error );
			}
		}

		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public void OnSearch( AlfaView aView, IAlfaControl aCtrl )
		{
			try
			{
				settingMngr.SaveClassSearchSettings( this.cntxInst, this.className, "SearchString");
				aView.UpdateContextInstance();
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set( exc, AppError.Error );
			}
		}

        /// <summary>
        /// Removes in place each row in which no string or text column matches the pattern; all
        /// comparisons are case-sensitive.
        /// </summary>
        private void FilterDataSet(AlfaDataSet ds, string aSearchString)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds))
				return;
			if (string.IsNullOrEmpty(aSearchString))
				return;
            // For example, 'abc' matches exactly, 'abc*' by prefix, '*abc' by suffix and '*abc%'
            // anywhere; a pattern made only of wildcards, such as '*' or '**', strips to empty and
            // leaves the data set unfiltered.
            Operation compareType = Operation.Exact;
            if ((aSearchString[0] == '*') || (aSearchString[0] == '%'))
            {
                compareType = Operation.EndsWith;
                aSearchString = aSearchString.Substring(1);
            }
            if (string.IsNullOrEmpty(aSearchString))
				return;
            char lastChar = aSearchString[aSearchString.Length - 1];
            if ((lastChar == '*') || (lastChar == '%'))
            {
                if (compareType == Operation.EndsWith)
                    compareType = Operation.Contains;
                else
                    compareType = Operation.StartsWith;
                aSearchString = aSearchString.Substring(0, aSearchString.Length - 1);
            }

            if (string.IsNullOrEmpty(aSearchString))
				return;

			AlfaIntArray strIndexes = new AlfaIntArray();
            for (int i = 0; i < ds.ValueTypes.Length; i++)
            {
                AlfaValueType vType = ds.ValueTypes[i];
                if ((vType == AlfaValueType.String) || (vType == AlfaValueType.String) || (vType == AlfaValueType.Text))
                    strIndexes.Add(i);
            }
            // Without any string columns there is nothing to match, so every row is kept.
            if (strIndexes.Count == 0)
				return;
			// Rows are walked from the end so that RemoveAt does not shift rows not yet visited.
			for (int k = ds.Count - 1; k >= 0; k--)
			{
				AlfaDataSetRow row = ds[k];
				bool contains = false;
				for (int j = 0; j < strIndexes.Count; j++)
				{
					int propIndex = strIndexes[j];
					string strValue = row.GetString(propIndex, true);
					switch (compareType)
					{
						case Operation.Contains:
							contains = strValue.Contains(aSearchString);
                            break;
						case Operation.EndsWith:
							contains = strValue.EndsWith(aSearchString);
                            break;
						case Operation.Exact:
							contains = strValue.Equals(aSearchString);
                            break;
						case Operation.StartsWith:
							contains = strValue.StartsWith(aSearchString);
                            break;
					}
					// One matching column is enough to keep the row.
					if ( contains )
						break;
				}
				if ( !contains )
					ds.Rows.RemoveAt(k);
			}
		}

		/// <summary>
		/// A page with a group gets the group's caption, translated, or else the translated caption
		/// of the group's class; any other page keeps its own name.
		/// </summary>
		private string GetPageCaption(string aPageName)
		{
			string res = aPageName;
			string index = "ds" + aPageName;
			AlfaNodeGroup nodeGr;
			if ( this.groupDict.TryGetValue(index, out nodeGr) )
			{
				res = nodeGr.Caption;
				if (String.IsNullOrEmpty(res))
					res = CommonUtil.GetClassTrCaption(this.Cntx, nodeGr.ClassName);
				else
					res = Tr.TranslateMM(res);
			}
			return res;
		}

		/// <summary>
		/// Loads the objects of one node group relative to anInst, passing the class's image
		/// properties as both shown and sort properties; group types not handled here, and query or
		/// native SQL groups with an empty query, give null.
		/// </summary>
		protected AlfaDataSet GetGroupDataSet( AlfaNodeGroup aGroup, AlfaInstance anInst )
		{
			string imageProps = GetImageProperties( aGroup.ClassName );
			AlfaDataSet aDs = null;
			switch (aGroup.GroupType)
			{
				case NodeGroupType.PropertyBased:
					// Property based groups list the objects referenced by the property path; an
					// undefined value gives a null data set.
					AlfaValue vals = this.Cntx.ModelSource.GetPathValueEx(anInst, aGroup.Property, AlfaValueType.Reference);
					if ( (vals == null) || (!vals.Defined()) ) 
						return null;
					AlfaRefArray refs = vals.GetReferences();
					AlfaSelectSql sSql = new AlfaSelectSql( aGroup.ClassName, refs, imageProps, imageProps );
					aDs = this.Cntx.GetDataSet(sSql);
					break;
				case NodeGroupType.BackPropertyBased:
					AlfaSql aSql = new AlfaSql( aGroup.ClassName, imageProps, imageProps );
					// Back property based groups find objects whose back property points at the base
					// instance.
					string whereStr = aGroup.BackProperty + " Contains '" + anInst.Reference + "'";
					aSql.Where = whereStr;
					aDs = this.Cntx.GetDataSet(aSql);
					break;	
				case NodeGroupType.QueryBased:
					if (aGroup.Query != "")
					{
						// The query text is parametrized with the base instance's reference; text
						// recognised as AQL runs as a full query, and anything else becomes the
						// Where clause over the group's class.
						string str = AlfaSql.GetParametrizedSql( this.Cntx.ModelSource, aGroup.Query, anInst.Reference, AlfaReference.Empty, null );
						if (AlfaSqlParser.IsAQL(str))
						{
							AlfaSqlQuery aQuery = AlfaReportManager.CreateAlfaSqlQuery( this.Cntx, str );
							aDs = this.Cntx.ModelSource.GetDataSet(aQuery);
						}
						else
						{
							AlfaSql aSql1 = new AlfaSql( aGroup.ClassName, imageProps, imageProps );
							aSql1.Where = str;
							aDs = this.Cntx.GetDataSet(aSql1);
						}
					}
					break;		
				case NodeGroupType.NativeSqlBased:
					if (aGroup.Query != "")
					{
						// Native SQL groups bypass AlfaSql and run through the general query
						// executor, which is given the base instance's reference.
						GeneralQueryExecutor executor = new GeneralQueryExecutor(this.Cntx.ModelSource);
						aDs = executor.ExecuteQuery(aGroup.Query, "", anInst.Reference, AlfaReference.Empty, null);
					}
					break;		
			}
			return aDs;
		}

		/// <summary>
		/// Picks the image properties in order from the solution's class settings, then the view
		/// manager's default class settings, then the class's default image property; an unknown
		/// class gets "Name".
		/// </summary>
		private string GetImageProperties( string aClassName )
		{
			AlfaClass aClass = this.Cntx.FindClassByName(aClassName);
			if ( aClass == null )
				return "Name";
			string str = "";
			AlfaClassSettings settings = this.Cntx.ModelSource.Solution.GetClassSettings( aClassName, false );
			if ( (settings != null) && (settings.ImageProperties != "") )
			{
				str = settings.ImageProperties;
			}
			if ( str == "" )
			{
				settings = this.Cntx.ModelSource.ViewManager.GetDefaultClassSettings(aClass.Name);
				if ( (settings != null) && (settings.ImageProperties != "") )
				{
					str = settings.ImageProperties;
				}
			}
			if ( str == "" )
				str = aClass.GetDefaultImageProperty();
			return str;
		}
	}
}
