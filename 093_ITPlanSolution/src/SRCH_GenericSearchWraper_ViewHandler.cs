/*
 * Builds the selector definition for a generic search view when the view is entered. The class
 * list comes either from a comma-separated list in the context arguments, unless they start with
 * an id URL parameter prefix, or from every model class and "Class:Stereotype" pair the solution
 * marks searchable and not excluded. For each class in sorted order that has a selector setting,
 * the first class entry of either a named selector definition or one built by
 * CreateDefaultSelector is added. A start class is then chosen if none is set.
 */
using PrideRen;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using System;

namespace ITPlanSolution
{
	//=============================================================================

	[AlfaClassAttribute("ViewHandler")]
	public class SRCH_GenericSearchWraper_ViewHandler : AlfaExecutable
	{
		//-------------------------------------------------------------------------

		public SRCH_GenericSearchWraper_ViewHandler()
		{
		}

		//-------------------------------------------------------------------------

		[AlfaMethod ("ViewHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
				AlfaInstance instance = Cntx.GetInstance(aView.ContextReference);
				AlfaSelectorInfo info = aView.SelectorInfo;

				// A fresh definition replaces any earlier one on each entry and is marked as not
				// being a selector.
				info.SelectorDef = new AlfaSelectorDef();
				info.SelectorDef.IsSelector = false;
				AlfaStrArray classNames = new AlfaStrArray();
				if(aView.ContextArgs != "" && !ExplorerPathHelper.StartsWithIdUrlParamPrefix(aView.ContextArgs))
				{ //a list of classes was specified
					classNames.Clear();
					classNames.Set(aView.ContextArgs, ',');
				}
				else
				{
					for ( int i = 0; i < Cntx.ModelSource.Classes.Count; i++ )
					{
						AlfaClass cls = Cntx.ModelSource.Classes[i];
						if(!Cntx.ModelSource.Solution.IsClassExcluded(cls.Name) && Cntx.ModelSource.Solution.IsClassSearchable(cls.Name))
						{
							classNames.Add(cls.Name);
						}

						if(cls.Stereotypes.Count > 0)
						{
							for(int j = 0; j < cls.Stereotypes.Count; j++)
							{
								// Each stereotype yields its own candidate, e.g. class Server with
								// stereotype Virtual gives "Server:Virtual".
								string clsStereotype = cls.Name + ":" + cls.Stereotypes[j].Name;
								
								if(!Cntx.ModelSource.Solution.IsClassExcluded(clsStereotype) 
									&& Cntx.ModelSource.Solution.IsClassSearchable(clsStereotype))
								{
									classNames.Add(clsStereotype);
								}
							}
						}
					}
				}
				
				// Sorting fixes the order of the entries, and with it which class becomes the
				// fallback start class.
				classNames.Sort();
				
				for(int i = 0; i < classNames.Count; i++)
				{
					AlfaClassSettings settings = Cntx.ModelSource.Solution.GetClassSettings(classNames[i], false);
					if(settings == null || string.IsNullOrEmpty(settings.Selector))
					{
						continue;
					}
					
					//found a class-specific search selector definition
					if(!settings.Selector.Contains(":"))
					{
						// A selector name without a colon is first tried as a ready selector
						// definition; only its first class entry is used, and if none is found the
						// default build below is tried.
						AlfaSelectorDef aSelectorDef = Cntx.ModelSource.ViewManager.GetSelectorDef(settings.Selector);
						if(aSelectorDef != null && aSelectorDef.ClassEntries.Count > 0)
						{
							info.SelectorDef.ClassEntries.Add(aSelectorDef.ClassEntries[0]);
							continue;
						}
					}

					AlfaSelectorDef sd = CreateDefaultSelector(settings.Selector);						
					if(sd != null && sd.ClassEntries.Count > 0)
					{
						// The entry takes the listed name, so stereotype-qualified names such as
						// "Server:Virtual" are kept.
						sd.ClassEntries[0].ClassName = classNames[i];
						info.SelectorDef.ClassEntries.Add(sd.ClassEntries[0]);
					}				
				}
				
				if(string.IsNullOrEmpty(info.StartClass))
				{
					string myStartClass = aView.GetCntxStrValue(":START_CLASS");
					if(info.SelectorDef.ClassNames.Contains(myStartClass))
					{
						info.StartClass = myStartClass;
					}
					else
					{
						// Without a usable :START_CLASS the first entry in sorted order becomes
						// the start class.
						info.StartClass = info.SelectorDef.ClassNames[0];
					}
				}
			}	
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Builds a selector definition from the XML view definition named by the setting, dropping
		/// explorers on excluded classes; returns null when no definition exists, no class entry
		/// remains or reading fails.
		/// </summary>
		AlfaSelectorDef CreateDefaultSelector(string aSelectorName)
		{	
			// For "Class:Selector" only the part after the colon is used, e.g. "Server:SRV_Sel"
			// gives "SRV_Sel"; a name without a colon is used as is.
			AlfaStrArray parts = new AlfaStrArray(aSelectorName, ':');
			if(parts.Count > 1)
			{
				aSelectorName = parts[1];
			}

			AlfaXmlObject xoSelector = Cntx.ModelSource.ViewManager.GetXmlObjectDef(aSelectorName);
			if(xoSelector == null)
			{
				return null;
			}

			//name of view definition if the selector is only a redirection
			if(!string.IsNullOrEmpty(xoSelector.RedirectTo))
			{
				// Only one level of redirection is followed; the target may again be missing.
				xoSelector = Cntx.ModelSource.ViewManager.GetXmlObjectDef(xoSelector.RedirectTo);
			}

			if(xoSelector == null)
			{
				return null;
			}

			try
			{
				ObjectSelectorDef objSelector = new ObjectSelectorDef();
				objSelector.ReadXml(xoSelector.XmlDef, Cntx.ModelSource);
				objSelector.ViewName = "SRCH_GenericSearch";

				AlfaStrArray invisibleClasses = new AlfaStrArray();
				AlfaSelectorDef selDef = objSelector.CreateNewSelectorDef(Cntx.ModelSource, invisibleClasses);
				
				for(int i = 0; i < selDef.ClassEntries.Count; i++)
				{
					AlfaSelectorClassEntry entry = selDef.ClassEntries[i];
					
					if(entry.Explorers != null)
					{
						// Iterating backwards keeps RemoveAt from shifting the next explorer past
						// the loop index.
						for(int j = entry.Explorers.Count - 1; j >= 0; j--)
						{
							ExplorerBaseDef ebdef = (ExplorerBaseDef)entry.Explorers[j];
							if(Cntx.ModelSource.Solution.IsAnyClassExcluded(ebdef.BaseClasses))
							{
								entry.Explorers.RemoveAt(j);
							}
						}
					}
				}

				if(selDef.ClassEntries.Count == 0)
				{
					return null;
				}
					
				// The view definition is copied onto the first entry because callers keep only
				// that entry.
				selDef.ClassEntries[0].ViewDef = selDef.ViewDef;
				return selDef;
			}
			catch
			{
				// Any failure while reading or building yields null, so the caller skips that
				// class.
				return null;
			}
		}
	}
}
