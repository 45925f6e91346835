/*
 * Renders an evaluation type as a grouped widget, built as an interactive adaptive card.
 * OnEnterView reads the evaluation type name from the view entry. When the view has no base
 * reference, it looks the type up among the global evaluation types; otherwise it looks it up
 * among the types of the base object's class and stereotype. It then checks that the type's group
 * widget exists and is Grouped, and stores the results in fields. OnGetControlData relies on those
 * fields: it maps every widget item to a value and passes the resulting dictionary to
 * AdaptiveCardModelBuildHelper. The finished card is placed in the control's UserData. Failures
 * are thrown as AlfaSolutionException with translated messages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using AlfaCore.Adaptivecards;
using AlfaCore.Infrastructure;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen;
using ITPlanSolution.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlan.ObjectViews.IndicatorWidgetViews
{
	[AlfaClassAttribute("ViewHandler")]
	public class EvaluationWidgetView : AlfaExecutable
	{
		private EvaluationManager _evaluationManager;
		private EvaluationType _evaluationType;
		/// <summary>
		/// Holds the object whose evaluation is shown: either the view's own base reference or, for
		/// a global evaluation, the instance that hosts the global indicators.
		/// </summary>
		private AlfaReference _baseRef;
		private AlfaWidget _widget;
		/// <summary>
		/// Set to true when the view was opened without a base reference. In that case the base
		/// object is left out of the class lookup table built in OnGetControlData.
		/// </summary>
		private bool _isGlobalEvaluation;

		[AlfaMethodAttribute("ViewHandler", "OnEnterView")]
		public void OnEnterView(AlfaView view)
		{
			ArgumentNullException.ThrowIfNull(view, nameof(view));
			// A view with no definition or no view entry is rejected before anything else is read.
			var viewEntry = view.ViewDef?.ViewEntry ?? throw new AlfaSolutionException(Tr.Translate(AlfaError.INDICATORWIDGETVIEW_INDICATORENTYDEF_NAME_NOT_PROVIDED.GetDescription()));

			// El AlfaView debe ser configurado como Entrada ViewWidget
			if (viewEntry.Type != (AlfaViewEntry.Types)AlfaViewEntry.Types.ViewWidget)
				throw new AlfaSolutionException(Tr.Translate(AlfaError.INDICATORWIDGETVIEW_INCORRECT_VIEWENTRY.GetDescription()));

			// Creamos el EvaluationManager
			_evaluationManager = new EvaluationManager(Cntx);

			// El AlfaView debe estar configurado con la información del indicador que se representará
			string evaluationTypeName = viewEntry.Name;
			if (string.IsNullOrEmpty(evaluationTypeName))
				throw new AlfaSolutionException(Tr.Translate(AlfaError.INDICATORWIDGETVIEW_INCORRECT_VIEWENTRY.GetDescription()));

			// Verificaremos que la vista haya recibido una referencia del objeto que va a mostrar los indicadores
			AlfaReference baseRef = view.BaseReference;
			EvaluationType evaluationType;
			string widgetName;
			AlfaWidget widget;

			// The base reference alone decides between the global and local lookups; there is no
			// separate flag on the view entry.
			if (AlfaReference.IsNullOrEmpty(baseRef))
			{
				// la vista fue llamada como una evaluación global y se debe buscar el indicador en los indicadores globales
				evaluationType = _evaluationManager.FindGlobalEvaluationTypeByNameInvariant(evaluationTypeName);

				// la vista de indicadores trabajará con los indicadores globales, obtenemos la referencia al objeto que posee los indicadores globales
				baseRef = _evaluationManager.GetGlobalIndicatorsHostInstanceReference();
				_isGlobalEvaluation = true;
			}
			else
			{
				// la vista fue llamada como una evaluación local y se debe buscar el indicador en los indicadores particulares del objeto
				string baseStereotypeName = Cntx.GetClassAndStereotypeName(baseRef);
				_isGlobalEvaluation = false;
				if (string.IsNullOrEmpty(baseStereotypeName))
					throw new AlfaSolutionException(Tr.Translate(AlfaError.BaseReferenceshoudBeOfTypeClassOrStereotype.GetDescription()));

				// Local lookup is keyed by the base object's combined class-and-stereotype name
				// together with the evaluation type name.
				evaluationType = _evaluationManager.FindEvaluationTypeByNameInvariant(baseStereotypeName, evaluationTypeName);
			}

			// Verificar que exite el evaluationType
			if (evaluationType == null)
				throw new AlfaSolutionException(string.Format(Tr.Translate(AlfaError.EVALUATIONWIDGETVIEW_CANNOT_ACCESS_EVALUATION_TYPE.GetDescription()), evaluationTypeName));

			// verifiamos que exista el widget padre
			widgetName = evaluationType.GroupWidgetName;
			// The widget name comes from the evaluation type's GroupWidgetName, not from the view
			// entry.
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
			// These fields are assigned only after every check passes. If OnEnterView fails on
			// first entry, _widget and _evaluationType stay null, and OnGetControlData rejects the
			// call with a configuration error.
			_evaluationType = evaluationType;
			_widget = widget;
		}

		[AlfaMethodAttribute("ViewHandler", "OnGetControlData")]
		public void OnGetControlData(AlfaView view, AlfaControl ctrl)
		{
			ArgumentNullException.ThrowIfNull(view, nameof(view));
			ArgumentNullException.ThrowIfNull(ctrl, nameof(ctrl));

			// Guards against OnGetControlData running without a successful OnEnterView.
			if (_widget == null || _evaluationManager == null || _baseRef == null || _evaluationType == null)
				throw new AlfaSolutionException(Tr.Translate(AlfaError.INDICATORWIDGETVIEW_CONFIGURATION_ERROR.GetDescription()));

			AlfaModelSource am = Cntx.ModelSource;
			var mappedValues = new Dictionary<string, object>();
			var classReferences = new Dictionary<string, AlfaReference>();

			var pathManager = am.ServiceProvider.GetRequiredService<IRuntimePathManager>();

			var adaptiveCardModelBuildHelper = new AdaptiveCardModelBuildHelper(am.ServiceProvider.GetRequiredService<IUserSessionModelSourceAccessor>(), pathManager);

			AlfaReference evalRef = _evaluationType.Reference;
			// The lookup sources are the evaluation type and, for a local evaluation only, the
			// base object.
			IEnumerable<AlfaReference> references = [evalRef];
			if (!_isGlobalEvaluation)
				references = references.Append(_baseRef);

			// Only the first reference of each class id is kept, so the evaluation type wins over
			// a base object of the same class. Entries are keyed by class name, which widget items
			// use to find their object.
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
						// The Indicators child of EvaluationType is handled separately, so that
						// only a filtered and reordered subset of indicators reaches the card.
						if (widgetItem.ClassName == "EvaluationType" && widgetItem.PropertyName == "Indicators")
						{
							AlfaRefArray indicatorValuesSorted = ((AlfaRefCValue)Cntx.GetValue(evalRef, "Indicators")).Datum;
							List<AlfaReference> indicatorsToShow = [];

							// Indicator types that cannot be resolved are dropped, as are those
							// whose ViewType is not Widget. The rest are ordered by OrdinalNumber
							// and then Name. For example, ordinals and names (2,B), (1,C), (1,A)
							// come out as A, C, B.
							var indicatorTypes = indicatorValuesSorted.Select(indTypeRef => _evaluationManager.GetIndicatorType(indTypeRef)).Where(it => it is not null && (it.ViewType == IndicatorType.Visualizaitons.Widget || it.ViewType == IndicatorType.Visualizaitons.Widget)).OrderBy(it => it.OrdinalNumber).ThenBy(it => it.Name).Select(it => it.Reference);
							indicatorsToShow.AddRange(indicatorTypes);

							// The filtered references are wrapped in a new ReferenceArray value,
							// so AddObjectItem receives the same kind of value a reference
							// property would return.
							AlfaRefCValue value = (AlfaRefCValue)AlfaValue.MakeValue(AlfaValueType.ReferenceArray);
							AlfaRefArray refArray = new(indicatorsToShow);
							value.Set(refArray);

							adaptiveCardModelBuildHelper.AddObjectItem(widgetItem, mappedValues, value, evalRef, _baseRef, ctrl.PresentationObject, view.ContextReference);
						}
						else
						{
							// Other object items must name a class present in classReferences:
							// EvaluationType, or the base object's class for a local evaluation.
							// Any other class aborts the whole card.
							if (classReferences.TryGetValue(widgetItem.ClassName, out AlfaReference itemObjRef) == false)
								throw new AlfaSolutionException(string.Format(Tr.Translate(AlfaError.WidgetItemReferenceClassNameError.GetDescription()), widgetItem.ClassName));

							AlfaProperty itemObjProp = Cntx.FindProperty(widgetItem.ClassName, widgetItem.PropertyName);
							// An item whose class has no such property is skipped and adds no key
							// to mappedValues.
							if (itemObjProp != null)
							{
								AlfaValue val = Cntx.GetValue(itemObjRef, widgetItem.PropertyName);
								// A missing or undefined value maps to an empty string, and
								// continue moves straight on to the next widget item.
								if ((val == null) || (val.Defined() == false)) { mappedValues.Add(itemName, string.Empty); continue; }
								// Reference properties are expanded through AddObjectItem; scalar
								// values are converted according to the item's MappingType.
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
						// Query items receive view.BaseReference rather than _baseRef, so for a
						// global evaluation they see the view's empty base reference, not the host
						// instance.
						adaptiveCardModelBuildHelper.AddQueryResultItem(widgetItem, mappedValues, ctrl.PresentationObject, view.BaseReference, view.ContextReference);
						break;
				}
			}
			#endregion

			#region Construimos la AdaptiveCard
			// The card is built from the widget content, the mapped values and the widget
			// background colour, and it replaces the control's UserData.
			var adaptiveCardModel = adaptiveCardModelBuildHelper.BuildInteractiveAdaptiveCardModel(_widget.Content, mappedValues, view, _baseRef, widgetBackgroundColor: _widget.BackgroundColor);
			ctrl.UserData = adaptiveCardModel;
			#endregion
		}
	}
}
