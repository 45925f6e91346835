/*
 * Renders a single indicator as a grouped widget card, in two phases that report errors on screen
 * rather than throwing. OnEnterView resolves the indicator type from the view entry, using
 * Parameter as the evaluation type name and Name as the indicator type name. The lookup is global
 * when the view has no base reference and local to the base object otherwise. OnEnterView then
 * validates the widget and stores the results. Any exception from that phase is kept and shown on
 * the view's caption bar. OnGetControlData then reports the same exception on the control and
 * skips building. Otherwise it reads the stored indicator value, maps the widget items, adds an
 * optional drill-down link and builds the adaptive card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using AlfaCore.Adaptivecards;
using AlfaCore.DataWorkbench;
using AlfaCore.Infrastructure;
using AlfaCore.ModelSource.ModelSourceServices;
using AlfaCore.UIThemes.Models;
using PrideRen;
using PrideRen.DataWorkbench;
using ITPlanSolution.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlan.ObjectViews.IndicatorWidgetViews
{
	[AlfaClassAttribute("ViewHandler")]
	public class IndicatorWidgetView : AlfaExecutable
	{
		private EvaluationManager _evaluationManager;
		private IndicatorType _indicatorType;
		private AlfaReference _baseRef;
		private AlfaWidget _widget;
		private bool _isGlobalIndicator;
		/// <summary>
		/// Set only when OnEnterView fails, and nothing in this class resets it. From then on,
		/// every OnGetControlData call with a presentation object reports this exception instead of
		/// building.
		/// </summary>
		private Exception enterPhaseException;

		[AlfaMethodAttribute("ViewHandler", "OnEnterView")]
		public void OnEnterView(AlfaView view)
		{
			try
			{
				OnEnterViewImpl(view);
			}
			catch (Exception ex)
			{
				// The exception is swallowed so the view still opens; the error is surfaced on the
				// caption bar instead.
				enterPhaseException = ex;
				if (view != null)
				{
					view.CaptionBarException = ex;
				}
			}
		}

		private void OnEnterViewImpl(AlfaView view)
		{
			ArgumentNullException.ThrowIfNull(view, nameof(view));
			var viewEntry = view.ViewDef?.ViewEntry ?? throw new AlfaSolutionException(Tr.Translate(AlfaError.INDICATORWIDGETVIEW_INDICATORENTYDEF_NAME_NOT_PROVIDED.GetDescription()));

			// El AlfaView debe ser configurado como Entrada ViewWidget
			if (viewEntry.Type != (AlfaViewEntry.Types)AlfaViewEntry.Types.ViewIndicatorWidget)
				throw new AlfaSolutionException(Tr.Translate(AlfaError.INDICATORWIDGETVIEW_INCORRECT_VIEWENTRY.GetDescription()));

			// Creamos el EvaluationManager
			_evaluationManager = new EvaluationManager(Cntx);

			// El AlfaView debe estar configurado con la información del indicador que se representará
			string indTypeName = viewEntry.Name;
			// Both names are required: Parameter names the evaluation type and Name names the
			// indicator type within it.
			string evalTypeName = viewEntry.Parameter;
			if (string.IsNullOrEmpty(indTypeName) || string.IsNullOrEmpty(evalTypeName))
				throw new AlfaSolutionException(Tr.Translate(AlfaError.INDICATORWIDGETVIEW_INCORRECT_VIEWENTRY.GetDescription()));

			// Verificaremos que la vista haya recibido una referencia del objeto que va a mostrar los indicadores
			AlfaReference baseRef = view.BaseReference;
			IndicatorType indType;
			string widgetName;
			AlfaWidget widget;
			if (AlfaReference.IsNullOrEmpty(baseRef))
			{
				// la vista fue llamada como una evaluación global y se debe buscar el indicador en los indicadores globales
				indType = _evaluationManager.GetGlobalIndicatorTypeByNameInvariant(evalTypeName, indTypeName);

				// la vista de indicadores trabajará con los indicadores globales, obtenemos la referencia al objeto que posee los indicadores globales
				baseRef = _evaluationManager.GetGlobalIndicatorsHostInstanceReference();
				// Marks the indicator as global so the host instance is not added to the class
				// lookup in OnGetControlDataImpl.
				_isGlobalIndicator = true;
			}
			else
			{
				// la vista fue llamada como una evaluación local y se debe buscar el indicador en los indicadores particulares del objeto
				string baseStereotypeName = Cntx.GetClassAndStereotypeName(baseRef);
				if (string.IsNullOrEmpty(baseStereotypeName))
					throw new AlfaSolutionException(Tr.Translate(AlfaError.BaseReferenceshoudBeOfTypeClassOrStereotype.GetDescription()));

				// Local lookup uses the base object's class-and-stereotype name, then the
				// evaluation type name, then the indicator type name.
				indType = _evaluationManager.GetIndicatorTypeByNameInvariant(baseStereotypeName, evalTypeName, indTypeName);
			}

			// Verificar que exite el indType
			if (indType == null || (indType.ViewType != default(IndicatorType.Visualizaitons) && indType.ViewType != IndicatorType.Visualizaitons.Widget))
			{
				// The message names the indicator as "evaluation / indicator"; for example, "Risk"
				// and "Cost" become "Risk / Cost".
				string indTypeFullName = string.Join(" / ", [evalTypeName, indTypeName]);
				throw new AlfaSolutionException(string.Format(Tr.Translate(AlfaError.INDICATORWIDGETVIEW_CANNOT_VISUALIZE_INDICATOR.GetDescription()), indTypeFullName));
			}

			// debe existir una widget Padre configurado
			_ = indType.EvaluationType.Reference;
			// The widget to render comes from the indicator type's ViewName.
			widgetName = indType.ViewName;
			if (string.IsNullOrEmpty(widgetName))
				throw new AlfaSolutionException(Tr.Translate(AlfaError.INDICATORWIDGETVIEW_WIDGET_NAME_NOT_PROVIDED.GetDescription()));

			widget = Cntx.ModelSource.ViewManager.GetWidgetDef(widgetName);
			if (widget == null)
				throw new AlfaSolutionException(string.Format(Tr.Translate(AlfaError.INDICATORWIDGETVIEW_CANNOT_FIND_WIDGET_DEFINITION.GetDescription()), widgetName));

			// verificamos que el padre sea un grupo
			if (widget.Type != AlfaWidget.Types.Grouped)
				throw new AlfaSolutionException(string.Format(Tr.Translate(AlfaError.WidgetTypeIsNotGroup.GetDescription()), widgetName));

			// Guardamos informaciòn
			_baseRef = baseRef;
			_indicatorType = indType;
			_widget = widget;
		}

		[AlfaMethodAttribute("ViewHandler", "OnGetControlData")]
		public void OnGetControlData(AlfaView view, AlfaControl ctrl)
		{
			AlfaPresentationObject presentationObject = ctrl.PresentationObject;
			// When there is no presentation object to report on, the normal path runs instead, and
			// any exception it throws is swallowed by the catch below.
			if (enterPhaseException != null && presentationObject != null)
			{
				// If the caption bar exception was set during OnEnterView, just exit ASAP and return already set caption bar exception
				presentationObject.CaptionBarException = enterPhaseException;
				return;
			}

			try
			{
				// If caption bar exception was not set during previous phase, run the normal code to compute widgets
				OnGetControlDataImpl(view, ctrl);
			}
			catch (Exception ex)
			{
				if (presentationObject != null)
				{
					presentationObject.CaptionBarException = ex;
				}
			}
		}

		/// <summary>
		/// Does the actual work and throws on failure; OnGetControlData wraps it so that errors
		/// land on the presentation object.
		/// </summary>
		public void OnGetControlDataImpl(AlfaView view, AlfaControl ctrl)
		{
			ArgumentNullException.ThrowIfNull(view, nameof(view));
			ArgumentNullException.ThrowIfNull(ctrl, nameof(ctrl));

			// Guards against running without a successful entry phase.
			if (_indicatorType == null || _widget == null || _evaluationManager == null || _baseRef == null)
				throw new AlfaSolutionException(Tr.Translate(AlfaError.MS_NOT_OPENED.GetDescription()));

			AlfaModelSource am = Cntx.ModelSource;

			var sql = new AlfaSql("Indicator", "Value");

			AlfaReference indicatorTypeRef = _indicatorType.Reference;
			AlfaReference evalRef = _indicatorType.EvaluationType.Reference;
			// Selects the Value column of the Indicator rows matching this indicator type,
			// evaluation type and object, all three combined with AND.
			sql.Where = "(AND IndicatorType = " + indicatorTypeRef.ToSqlString() + " EvaluationType = " + evalRef.ToSqlString() + " Object = " + _baseRef.ToSqlString() + ")";

			// Cleared first, so the control holds no stale data or card from an earlier call if
			// anything below throws.
			ctrl.Data = string.Empty;
			ctrl.UserData = null;

			var dataSet = Cntx.GetDataSet(sql);
			double? mainValue = null;
			AlfaReference mainValRef = AlfaReference.Empty;
			// The style list defaults to empty and is computed lazily.
			// GetUIStyleFromIndicatorTypeByValue therefore runs at most once, and only when a row
			// exists and an item asks for the style.
			Lazy<IList<EffectiveUIStyleAttribute>> effectiveUIStyle = new(() => Array.Empty<EffectiveUIStyleAttribute>());
			if (!AlfaDataSet.IsNullOrEmpty(dataSet))
			{
				// Only the first row is used. Its reference and its column 0 (Value) become the
				// main value; with no rows, mainValue stays null and mainValRef stays Empty.
				var row = dataSet[0];
				mainValRef = row.Reference;
				mainValue = row.GetReal(0);
				effectiveUIStyle = new(() => {
					var uiStyles = _evaluationManager.GetUIStyleFromIndicatorTypeByValue(indicatorTypeRef, value: mainValue.Value);
					return uiStyles;
				});
			}

			var mappedValues = new Dictionary<string, object>();
			var classReferences = new Dictionary<string, AlfaReference>();

			var pathManager = am.ServiceProvider.GetRequiredService<IRuntimePathManager>();

			var adaptiveCardModelBuildHelper = new AdaptiveCardModelBuildHelper(am.ServiceProvider.GetRequiredService<IUserSessionModelSourceAccessor>(), pathManager);



			// Lookup order is the value row, the evaluation type, the indicator type and then, for
			// a local indicator, the base object. Because DistinctBy keeps the first reference of
			// each class id, earlier entries win on a shared class.
			IEnumerable<AlfaReference> references = [mainValRef, evalRef, indicatorTypeRef];
			if (!_isGlobalIndicator)
				references = references.Append(_baseRef);

			foreach (var el in references.DistinctBy(el => el.ClassId))
			{
				string className = Cntx.GetClassName(el);
				classReferences.Add(
					className,
					el																			);
			}

			#region Armamos el modelo de datos que será utilizado al renderizar la tarjeta
			foreach (var widgetItem in _widget.Items)
			{
				string itemName = widgetItem.Name;
				switch(widgetItem.Type)
				{
					case AlfaWidgetItemType.Common:		
						adaptiveCardModelBuildHelper.AddCommonItem(widgetItem, mappedValues);
						break;
					case AlfaWidgetItemType.StandardObjectChild:
						// Items of class Indicator are served from the main value and the lazy
						// style, not through classReferences.
						if (widgetItem.ClassName == "Indicator")
						{
							adaptiveCardModelBuildHelper.AddIndicatorItem(itemName, widgetItem.PropertyName, widgetItem.MappingType, mappedValues, _indicatorType, mainValue, effectiveUIStyle, widgetItem.ContainerObjectMarkupRange);
						}
						else
						{
							if (classReferences.TryGetValue(widgetItem.ClassName, out AlfaReference itemObjRef) == false)
								throw new AlfaSolutionException(string.Format(Tr.Translate(AlfaError.WidgetItemReferenceClassNameError.GetDescription()), widgetItem.ClassName));

							AlfaProperty itemObjProp = Cntx.FindProperty(widgetItem.ClassName, widgetItem.PropertyName);
							if (itemObjProp != null)
							{
								AlfaValue val = null;
								// MeasurementUnit is resolved by the evaluation manager instead of
								// being read as a plain property of the indicator type.
								if (widgetItem.ClassName.Equals("IndicatorType") && widgetItem.PropertyName.Equals("MeasurementUnit"))
								{
									val = _evaluationManager.GetMeasurementUnit(itemObjRef);
								}
								else
								{
									val = Cntx.GetValue(itemObjRef, widgetItem.PropertyName);
								}
								
								// A missing or undefined value maps to an empty string, and
								// processing moves on to the next item.
								if ((val == null) || (val.Defined() == false)) { mappedValues.Add(itemName, string.Empty); continue; }
								if (itemObjProp.IsReference())
								{
									adaptiveCardModelBuildHelper.AddObjectItem(widgetItem, mappedValues, val, evalRef, _baseRef, ctrl.PresentationObject, view.ContextReference);
								}
								else
								{
									object valueToAdaptiveCard = adaptiveCardModelBuildHelper.ConvertAlfaValueToAdaptiveCardCompatible(val, widgetItem.MappingType);
									mappedValues.Add(itemName, valueToAdaptiveCard);
								}
							}
						}
							break;
					case AlfaWidgetItemType.AQL:
					case AlfaWidgetItemType.UserQuery:
						adaptiveCardModelBuildHelper.AddQueryResultItem(widgetItem, mappedValues, ctrl.PresentationObject, view.BaseReference, view.ContextReference);
						break;
				}
			}
			#endregion

			#region Obtenemos información necesaria para crear el link al DataWorkbench
			// A drill-down is offered only when the indicator type names both a view type other
			// than None and a non-empty view name.
			bool isValidDrillDown = _indicatorType.DrillDownViewType != AlfaViewType.None && !string.IsNullOrEmpty(_indicatorType.DrillDownViewName);
			string urlDrillDown = null;
			if (isValidDrillDown)
			{
				bool isDesignMode = view.ViewMode == AppViewMode.Design;
				string tempViewGlobals = "";
				if (_indicatorType.DrillDownViewType == AlfaViewType.DataWorkbench)
				{
					// For a DataWorkbench drill-down, a temporary workbench is stored in the view
					// globals under "DataWorkbench_Object". The globals are then saved, and the
					// saved result travels with the link. If the definition is not found, the link
					// is built without saved globals.
					DataWorkbenchDef dwDef = Cntx.ModelSource.DataWorkbenchManager.GetDataWorkbench(_indicatorType.DrillDownViewName);
					if (dwDef != null)
					{
						AlfaDataWorkbench newObj = new(Cntx.ModelSource, dwDef, true, temp: true);
						view.Globals["DataWorkbench_Object"] = newObj;
						tempViewGlobals = view.Application.SaveGlobals(view);
					}
				}
				// The link targets the drill-down view with the same base object, parameters and
				// local variables, and it records whether the view is in design mode.
				urlDrillDown = AlfaHtmlOperation.CreateViewNavigationLink(Cntx.ModelSource, _indicatorType.DrillDownViewType, _indicatorType.DrillDownViewName, _baseRef, view.Parameters, view.LocalVars, isDesignMode, tempViewGlobals);
			}
			#endregion

			#region Construimos la AdaptiveCard
			// The card is told whether a drill-down exists. The URL is attached afterwards and
			// stays null when there is no drill-down.
			var adaptiveCardModel = adaptiveCardModelBuildHelper.BuildAdaptiveCardModel(_widget.Content, mappedValues, isValidDrillDown, widgetBackgroundColor: _widget.BackgroundColor);
			adaptiveCardModel.DrillDownUrl = urlDrillDown;
			ctrl.UserData = adaptiveCardModel;
			#endregion
		}
	}
}
