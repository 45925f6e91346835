/*
 * Routes create, read, update and delete calls for presentation-model metadata to one of many
 * typed collections held by an AlfaRedisMMStorage object. Writes choose the collection from the
 * value's runtime type, and view definitions are further split by key. Reads choose it from the
 * defType string, and deletes probe the collections one after another for the key. Each method
 * first rejects any Contents other than PresentationModel with InvalidOperationException, then
 * runs synchronously and returns an already-completed task. The storage passed to the constructor
 * is the only state, so all four methods work on the same collections.
 */
using System;
using System.Threading.Tasks;
using static AlfaCore.AlfaMetaModelInfo;
using QuanoLix;
using QuanoLix.Widgets;

namespace AlfaCore.Providers.Redis.MetaModels
{

	public class AlfaRedisPresentationModelProvider : ProviderMMBase
	{
		/// <summary>
		/// Holds the collections that every method here reads and writes; only the constructor
		/// assigns it.
		/// </summary>
		private readonly AlfaRedisMMStorage _storage;
		public AlfaRedisPresentationModelProvider(AlfaRedisMMStorage storage)
		{
			_storage = storage;
		}

		/// <summary>
		/// Inserts with each collection's Add rather than the indexer used by UpdateAsync. The
		/// first is-check that matches the value's runtime type picks the collection. A value that
		/// matches none of them, including null (every is-check is false for null), reaches the
		/// final else and throws InvalidOperationException.
		/// </summary>
		public override Task CreateAsync<T>(Contents content, T value, string key)
		{
			if(content!=Contents.PresentationModel) throw new InvalidOperationException();
			if (value is AlfaAppDefArray) _storage.ApplicationArray.Add(key, value as AlfaAppDefArray);
			else if (value is AlfaExplorerDefArray) _storage.ExplorerArray.Add(key, value as AlfaExplorerDefArray);
			else if (value is AlfaWorkSpaceDefArray) _storage.WorkSpaceArray.Add(key, value as AlfaWorkSpaceDefArray);
			else if (value is AlfaViewDefArray)
            {
				// All view definitions share one type, so the key picks the collection through an
				// exact, case-sensitive ordinal comparison. "EditView" goes to EditViewArray and
				// "CustomEditors" goes to CustomEditorArray. "Views" and any other key, for
				// example "Orders" or even "editview", go to ViewArray.
				if (string.Equals(key, "Views")) _storage.ViewArray.Add(key, value as AlfaViewDefArray);
				else if (string.Equals(key, "EditView")) _storage.EditViewArray.Add(key, value as AlfaViewDefArray);
				else if (string.Equals(key, "CustomEditors")) _storage.CustomEditorArray.Add(key, value as AlfaViewDefArray);
				else _storage.ViewArray.Add(key, value as AlfaViewDefArray);
			}
			else if (value is AlfaClassSettingsArray) _storage.ClassSettingsArray.Add(key, value as AlfaClassSettingsArray);
			else if (value is AlfaPresentationDefArray) _storage.PresentationArray.Add(key, value as AlfaPresentationDefArray);
			else if (value is AlfaStateMonitorDefArray) _storage.MonitorArray.Add(key, value as AlfaStateMonitorDefArray);
			else if (value is AlfaXmlObjectArray) _storage.XmlObjectArray.Add(key, value as AlfaXmlObjectArray);
			else if (value is AlfaBFunctionArray) _storage.BusinessFunctionArray.Add(key, value as AlfaBFunctionArray);
			else if (value is AlfaObjectViewDefArray) _storage.ObjectViewArray.Add(key, value as AlfaObjectViewDefArray);
			else if(value is AlfaTextTemplateArray) _storage.TextTemplateArray.Add(key, value as AlfaTextTemplateArray);
			else if(value is AlfaIconGroupDefArray) _storage.IconGroupArray.Add(key, value as AlfaIconGroupDefArray);
			else if (value is AlfaWizardDefArray) _storage.WizardArray.Add(key, value as AlfaWizardDefArray);
			else if (value is AlfaViewSchemeArray) _storage.ViewSchemeArray.Add(key, value as AlfaViewSchemeArray);
			else if (value is AlfaSolutionManagerDefArray) _storage.SolutionManagerArray.Add(key, value as AlfaSolutionManagerDefArray);
			else if (value is AlfaSelectorDefArray) _storage.SelectorArray.Add(key, value as AlfaSelectorDefArray);
			else if (value is DecisionTreeDefArray) _storage.DecisionTreeArray.Add(key, value as DecisionTreeDefArray);
			else if (value is VisualizationItemArray) _storage.VisualizationItemArray.Add(key, value as VisualizationItemArray);
			else if (value is AlfaGuiSchemeArray) _storage.GuiSchemeArray.Add(key, value as AlfaGuiSchemeArray);
			else if (value is AlfaConditionDefArray) _storage.ConditionArray.Add(key, value as AlfaConditionDefArray);
			else if (value is AlfaWidgetArray) _storage.WidgetArray.Add(key, value as AlfaWidgetArray);
			else throw new InvalidOperationException();
			// Nothing is awaited, so by the time this task is returned the entry has already been
			// added.
			return Task.CompletedTask;
		}

		/// <summary>
		/// Removes key from the first collection in this chain that contains it, and the search
		/// stops there. If one key sits in both ApplicationArray and ViewArray, only the
		/// ApplicationArray entry is removed. An unknown key changes nothing and raises no error.
		/// The probe order differs from the type order in CreateAsync (WidgetArray is checked
		/// seventh here), which matters only for keys present in several collections.
		/// </summary>
		public override Task DeleteAsync(Contents content, string key)
		{
			if (content != Contents.PresentationModel) throw new InvalidOperationException();
			if (_storage.ApplicationArray.ContainsKey(key)) _storage.ApplicationArray.Remove(key);
			else if (_storage.ExplorerArray.ContainsKey(key)) _storage.ExplorerArray.Remove(key);
			else if (_storage.WorkSpaceArray.ContainsKey(key)) _storage.WorkSpaceArray.Remove(key);
			else if (_storage.ViewArray.ContainsKey(key)) _storage.ViewArray.Remove(key);
			else if (_storage.EditViewArray.ContainsKey(key)) _storage.EditViewArray.Remove(key);
			else if (_storage.CustomEditorArray.ContainsKey(key)) _storage.CustomEditorArray.Remove(key);
			else if (_storage.WidgetArray.ContainsKey(key)) _storage.WidgetArray.Remove(key);
			else if (_storage.ClassSettingsArray.ContainsKey(key)) _storage.ClassSettingsArray.Remove(key);
			else if (_storage.PresentationArray.ContainsKey(key)) _storage.PresentationArray.Remove(key);
			else if (_storage.MonitorArray.ContainsKey(key)) _storage.MonitorArray.Remove(key);
			else if (_storage.XmlObjectArray.ContainsKey(key)) _storage.XmlObjectArray.Remove(key);
			else if (_storage.BusinessFunctionArray.ContainsKey(key)) _storage.BusinessFunctionArray.Remove(key);
			else if (_storage.ObjectViewArray.ContainsKey(key)) _storage.ObjectViewArray.Remove(key);
			else if (_storage.TextTemplateArray.ContainsKey(key)) _storage.TextTemplateArray.Remove(key);
			else if (_storage.IconGroupArray.ContainsKey(key)) _storage.IconGroupArray.Remove(key);
			else if (_storage.WizardArray.ContainsKey(key)) _storage.WizardArray.Remove(key);
			else if (_storage.ViewSchemeArray.ContainsKey(key)) _storage.ViewSchemeArray.Remove(key);
			else if (_storage.SolutionManagerArray.ContainsKey(key)) _storage.SolutionManagerArray.Remove(key);
			else if (_storage.SelectorArray.ContainsKey(key)) _storage.SelectorArray.Remove(key);
			else if (_storage.DecisionTreeArray.ContainsKey(key)) _storage.DecisionTreeArray.Remove(key);
			else if (_storage.VisualizationItemArray.ContainsKey(key)) _storage.VisualizationItemArray.Remove(key);
			else if (_storage.GuiSchemeArray.ContainsKey(key)) _storage.GuiSchemeArray.Remove(key);
			else if (_storage.ConditionArray.ContainsKey(key)) _storage.ConditionArray.Remove(key);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Looks key up in the collection named by defType and converts the entry to T with the
		/// base class's CastType. The defType names are not the view keys used on write: a view
		/// stored under key "EditView" is read back with defType "InstanceEditor", and one stored
		/// under "CustomEditors" is read back with "CustomEditor".
		/// </summary>
		public override Task<T> RetrieveAsync<T>(Contents content, string key, string defType)
		{
			if (content != Contents.PresentationModel) throw new InvalidOperationException();
			T result;
			// The case labels match exactly and case-sensitively. A null defType matches no case
			// and falls to the default branch.
			switch (defType)
			{
				case "Application":
					result = CastType<T>(_storage.ApplicationArray[key]);
					break;
				case "Explorer":
					result = CastType<T>(_storage.ExplorerArray[key]);
					break;
				case "Workspace":
					result = CastType<T>(_storage.WorkSpaceArray[key]);
					break;
				case "View":
					result = CastType<T>(_storage.ViewArray[key]);
					break;
				case "InstanceEditor":
					result = CastType<T>(_storage.EditViewArray[key]);
					break;
				case "CustomEditor":
					result = CastType<T>(_storage.CustomEditorArray[key]);
					break;
				case "ClassSettings":
					result = CastType<T>(_storage.ClassSettingsArray[key]);
					break;
				case "PresentationObject":
					result = CastType<T>(_storage.PresentationArray[key]);
					break;
				case "StateMonitor":
					result = CastType<T>(_storage.MonitorArray[key]);
					break;
				case "XmlObject":
					result = CastType<T>(_storage.XmlObjectArray[key]);
					break;
				case "BusinessFunction":
					result = CastType<T>(_storage.BusinessFunctionArray[key]);
					break;
				case "ObjectView":
					result = CastType<T>(_storage.ObjectViewArray[key]);
					break;
				case "TextTemplate":
					result = CastType<T>(_storage.TextTemplateArray[key]);
					break;
				case "IconGroupDef":
					result = CastType<T>(_storage.IconGroupArray[key]);
					break;
				case "Wizard":
					result = CastType<T>(_storage.WizardArray[key]);
					break;
				case "ViewScheme":
					result = CastType<T>(_storage.ViewSchemeArray[key]);
					break;
				case "SolutionManager":
					result = this.CastType<T>(_storage.SolutionManagerArray[key]);
					break;
				case "Selector":
					result = CastType<T>(_storage.SelectorArray[key]);
					break;
				case "DecisionTree":
					result = CastType<T>(_storage.DecisionTreeArray[key]);
					break;
				case "VisualizationItem":
					result = CastType<T>(_storage.VisualizationItemArray[key]);
					break;
				case "GuiScheme":
					result = CastType<T>(_storage.GuiSchemeArray[key]);
					break;
				case "Widget":
					result = CastType<T>(_storage.WidgetArray[key]);
					break;
				case "Condition":
					result = CastType<T>(_storage.ConditionArray[key]);
					break;
				case "Action":
					result = CastType<T>(_storage.ActionArray[key]);
					break;
				default:
					// An unrecognised defType throws NotImplementedException here. The other
					// providers throw InvalidOperationException for the same case, so callers
					// handling both need to catch both exception types.
					throw new NotImplementedException();
			}
			return Task.FromResult(result);
		}

		/// <summary>
		/// Stores value under key through the indexer instead of Add. The type dispatch order and
		/// the null handling are the same as in CreateAsync, and a value of no listed type throws
		/// InvalidOperationException.
		/// </summary>
		public override Task UpdateAsync<T>(Contents content, T value, string key)
		{
			if (content != Contents.PresentationModel) throw new InvalidOperationException();
			if (value is AlfaAppDefArray) _storage.ApplicationArray[key] = value as AlfaAppDefArray;
			else if (value is AlfaExplorerDefArray) _storage.ExplorerArray[key] = value as AlfaExplorerDefArray;
			else if (value is AlfaWorkSpaceDefArray) _storage.WorkSpaceArray[key] = value as AlfaWorkSpaceDefArray;
			else if (value is AlfaViewDefArray)
            {
				// The key routing matches CreateAsync and has to stay in step with it. Otherwise
				// an update could land in a different collection from the create it follows.
				if (string.Equals(key, "Views")) _storage.ViewArray[key] = value as AlfaViewDefArray;
				else if (string.Equals(key, "EditView")) _storage.EditViewArray[key] = value as AlfaViewDefArray;
				else if (string.Equals(key, "CustomEditors")) _storage.CustomEditorArray[key] = value as AlfaViewDefArray;
				else _storage.ViewArray[key] = value as AlfaViewDefArray;
			}
			else if (value is AlfaClassSettingsArray) _storage.ClassSettingsArray[key] = value as AlfaClassSettingsArray;
			else if (value is AlfaPresentationDefArray) _storage.PresentationArray[key] = value as AlfaPresentationDefArray;
			else if (value is AlfaStateMonitorDefArray) _storage.MonitorArray[key] = value as AlfaStateMonitorDefArray;
			else if (value is AlfaXmlObjectArray) _storage.XmlObjectArray[key] = value as AlfaXmlObjectArray;
			else if (value is AlfaBFunctionArray) _storage.BusinessFunctionArray[key] = value as AlfaBFunctionArray;
			else if (value is AlfaObjectViewDefArray) _storage.ObjectViewArray[key] = value as AlfaObjectViewDefArray;
			else if (value is AlfaTextTemplateArray) _storage.TextTemplateArray[key] = value as AlfaTextTemplateArray;
			else if(value is AlfaIconGroupDefArray) _storage.IconGroupArray[key] = value as AlfaIconGroupDefArray;
			else if(value is AlfaWizardDefArray) _storage.WizardArray[key] = value as AlfaWizardDefArray;
			else if(value is AlfaViewSchemeArray) _storage.ViewSchemeArray[key] = value as AlfaViewSchemeArray;
			else if (value is AlfaSolutionManagerDefArray) _storage.SolutionManagerArray[key] = value as AlfaSolutionManagerDefArray;
			else if (value is AlfaSelectorDefArray) _storage.SelectorArray[key] = value as AlfaSelectorDefArray;
			else if (value is DecisionTreeDefArray) _storage.DecisionTreeArray[key] = value as DecisionTreeDefArray;
			else if (value is VisualizationItemArray) _storage.VisualizationItemArray[key] = value as VisualizationItemArray;
			else if (value is AlfaGuiSchemeArray) _storage.GuiSchemeArray[key] = value as AlfaGuiSchemeArray;
			else if (value is AlfaConditionDefArray) _storage.ConditionArray[key] = value as AlfaConditionDefArray;
			else if (value is AlfaWidgetArray) _storage.WidgetArray[key] = value as AlfaWidgetArray;
			else throw new InvalidOperationException();
			return Task.CompletedTask;
		}
	}
}
