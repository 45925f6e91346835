/*
 * Hosts a diagram for editing and routes diagram events to script handlers. ExecuteHandlerEvent
 * picks a handler for each event type. It prefers a method of the same type declared on the
 * diagram definition, which it hands to the base class through GetCodeHandler and
 * APDE_CodeHandler. Otherwise it takes the method from the node or connection definition of the
 * affected object and runs it through ExecuteDiagramActionMethod, with the diagram and the object
 * as the first two arguments. Failures collect in errorState, turn the result false and are also
 * written to EventState. Static helpers turn diagram attributes into client settings and build the
 * application font list.
 */
using System;
using General = QuanoLix.Utilities.StringExtensions;
using System.Reflection;

using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using MibeNor;
using MibeNor.Model;
using MibeNor.Model.Response.AlfaControlModels.Diagram;

using static PrideRen.AlfaPresentationObject;
using PrideRen.PresentationEventHandlers;

namespace PrideRen
{
	public class AlfaPresentationDiagramEditor : AlfaPresentationObject, IPresentationDiagramDesigner
	{
		// #33513
		public const string FillColorClass = "CntxDDFillColor";
		public const string OutlineColorClass = "CntxDDOutlineColor";

		// #35051
		public const string GenerateDefObjectsOptionsClass = "CntxGenerateDefaultObjects";
		public const string GenerateNetOptionsClass = "CntxGenerateNetOptions";
		public const string UpdateSubordinatesOptionsClass = "CntxUpdateSubordinates";
		public const string DiagramSettingsClass = "CntxDiagramSettings";
		public const string FontPropertiesClass = "CntxFontProperties";

		public const string DiagramDesignerClipInfoHashKey = "DiagramDesignerClipInfo";
		public const string PoolSettingsClass = "CntxPoolSettings";

		/// <summary>
		/// Shared with the event flow: ExecuteEvent and the after-edit case write Confirmed into
		/// it, and each dispatch that reaches the end of ExecuteHandlerEvent writes ActionExecuted.
		/// </summary>
		internal PresentationEventHandlers.DiagramDesignerEventState EventState { get; set; }

		/// <summary>
		/// Resolved on first use and then kept for the editor's lifetime, so later changes to the
		/// diagram definition are not picked up by these three handlers.
		/// </summary>
		AlfaMethod mtdAfterCreate = null;
		AlfaMethod mtdAfterEdit = null;
		AlfaMethod mtdExecuteAction = null;

		public AlfaPresentationDiagramEditor(AlfaModelSource aMS, AlfaGlobalVars aGlobals, string anId) : base(aMS, aGlobals, anId)
		{
		}

		/// <summary>
		/// Copies grid, connection, rescan, autosave, format and size options from the diagram and
		/// its attributes into a new settings object; the diagram itself is not changed.
		/// </summary>
		public static DiagramSettings GetDiagramSettings(AlfaDiagram aDiagram, bool bConvertToClient = false, int pxMM = 4)
		{
			DiagramSettings settings = new DiagramSettings();
			settings.DrawGrid = aDiagram.Attributes.DrawGrid;
			settings.GridSize = aDiagram.Attributes.GridX;
			settings.GridMode = aDiagram.Attributes.GridMode;
			settings.ElbowedConnections = aDiagram.Attributes.StraitConnection;
			settings.CenterConnections = aDiagram.Attributes.CenterConnection;
			settings.SmoothingLength = (int)aDiagram.Attributes.SmoothingLength;
			settings.WarnLayoutChanges = aDiagram.Attributes.WarnOnSemanticLayoutChanges;
			settings.AutomaticallyRescan = aDiagram.Attributes.RescanOnLoad;
			settings.SaveWorkInProgress = aDiagram.Attributes.SaveWorkInProgress;
			settings.SavePeriod = aDiagram.Attributes.AutoSavePeriod;
			settings.Format = aDiagram.Format;
			settings.Landscape = aDiagram.Landscape;
			settings.DiagramSizeUnit = aDiagram.FormatSizeUnit.ToString();
			settings.Width = aDiagram.Width;
			settings.Height = aDiagram.Height;
			settings.BringToFrontSelected = aDiagram.Attributes.BringToFrontSelected;

			// Client conversion scales lengths by pxMM: GridX 5 with the default pxMM of 4 becomes
			// 20, while null grid or smoothing values stay null; the client width and height come
			// from AlfaDiagram.GetClientSize.
			if (bConvertToClient)
			{
				if (settings.GridSize.HasValue)
					settings.GridSize = settings.GridSize * pxMM;
				if (settings.SmoothingLength.HasValue)
					settings.SmoothingLength = settings.SmoothingLength * pxMM;
				(settings.ClientWidth, settings.ClientHeight) = AlfaDiagram.GetClientSize(aDiagram.Width, aDiagram.Height, aDiagram.FormatSizeUnit, pxMM);
			}

			return settings;
		}

		/// <summary>
		/// Returns at most two font families from the GUI scheme, primary first, joined by
		/// ToCommaString, or null when there is no scheme or no family is set.
		/// </summary>
		public static string GetAppFontFamily(AlfaModelSource ms)
		{
			var guiScheme = ms.GuiScheme;

			if (guiScheme == null)
				return null;

			AlfaStrArray fontFamilies = new();
			if (!guiScheme.AppFontFamily.IsEmptyOrNull())
				fontFamilies.Add(guiScheme.AppFontFamily);
			if (!guiScheme.AppFallbackFontFamily1.IsEmptyOrNull())
				fontFamilies.Add(guiScheme.AppFallbackFontFamily1);
			// The second fallback only fills a gap: with primary and first fallback both set it is
			// skipped, and with only the primary set the result is the primary plus the second
			// fallback.
			if (fontFamilies.Count < 2 && !guiScheme.AppFallbackFontFamily2.IsEmptyOrNull())
				fontFamilies.Add(guiScheme.AppFallbackFontFamily2);

			if (fontFamilies.Count == 0)
				return null;

			return fontFamilies.ToCommaString();
		}

		public AlfaDiagram Diagram
		{
			get { return diagram; }
			set { diagram = value; }
		}

		protected AlfaDiagram diagram;

		public object JSConverter
		{
			get { return jsConverter; }
			set { jsConverter = value; }
		}
		protected object jsConverter;

		public object EVChunk
		{
			get { return evChunk; }
			set { evChunk = value; }
		}
		protected object evChunk;

		protected AlfaPOCodeHandler codeHandlerWrapper = null;

		/// <summary>
		/// Null when there is no diagram or its engine is not a DiagramBaseEngine.
		/// </summary>
		public DiagramBaseEngine Engine
		{
			get { return diagram?.Engine as DiagramBaseEngine; }
		}

		/// <summary>
		/// Releases the lock held under the string form of the diagram reference; a failure there
		/// is only logged, so base.Dispose still runs.
		/// </summary>
		public override void Dispose()
		{
			if (diagram != null && !diagram.Reference.IsEmpty)
			{
				string objKey = diagram.Reference.ToString();
				try
				{
					ms.KillLock(objKey);
				}
				catch (System.Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
				}
			}
			base.Dispose();
		}

		/// <summary>
		/// Any error that RescanInternal left in errorState is raised as an exception here.
		/// </summary>
		public override void RescanObject()
		{
			RescanInternal();
			if (errorState.IsError)
				ThrowNewException();
		}

        /// <summary>
        /// Only the first selected diagram object is reported; with no diagram, no state or nothing
        /// selected the array is empty.
        /// </summary>
        public override AlfaRefArray GetSelection()
        {
			AlfaRefArray result = new();
			if (diagram != null && diagram.State != null && diagram.State.Selected.Count > 0)
				result.Add(diagram.State.Selected[0].ObjRef);
			return result;
        }

		/// <summary>
		/// Falls back to "Diagram" when there is no diagram or its name is the empty string.
		/// </summary>
		public string GetDiagramCaption()
		{
			if (diagram != null && diagram.Name != "")
				return diagram.Name;
			return "Diagram";
		}

		/// <summary>
		/// A SetStem action carrying a DiagramDesignerEventState is a confirmation reply: its
		/// argument, cast to bool, goes into Confirmed and the event is not passed on to the base
		/// handler.
		/// </summary>
		public override void ExecuteEvent(PresentationEvent e)
		{
			if (e.ActionInfo.Operation == ButtonOperation.SetStem && e.ActionInfo.Argument != null && e.ActionInfo.Argument is DiagramDesignerEventState)
			{
				((DiagramDesignerEventState) e.ActionInfo.Argument).Confirmed = (bool) e.Arg;
				return;
			}

			base.ExecuteEvent(e);
		}

		/// <summary>
		/// Специализация интерфейса IPresentationEvent. Вызывает методы описания диаграммы или метаданных объектов, размещенных на диаграмме.
		/// </summary>
		/// <param name="aMethodType">Тип метода.</param>
		/// <param name="anInfo">Параметры вызова метода.</param>
		/// <param name="extArgs">Дополнительные параметры.</param>
		/// <returns>Возвращает true, если при успешном выполнении, или false, если произошла ошибка.</returns>
		public override bool ExecuteHandlerEvent(string aMethodType, AlfaActionInfo anInfo, object[] extArgs)
		{
			// Without a diagram nothing can run, so the call fails; while event calls are blocked
			// it reports success without running anything.
			if (diagram == null)
				return false;
			if (BlockEventCalls)
				return true;

			// Clears earlier errors so that a failure found below belongs to this dispatch.
			errorState.Clear();
			AlfaMethod method = null;
			bool bResult = true;
			switch (aMethodType)
			{
				// Duplicate records the new reference on the object and its relation to the base
				// before a handler is chosen; a diagram-level handler of the same type takes
				// precedence over the node or link one.
				case QuanoLix.Constants.ONDUPLICATEINSTANCE_METHOD_TYPE:
					if (anInfo.Argument != null && extArgs != null)
					{
						AlfaDiagramObject obj = (AlfaDiagramObject)anInfo.Argument;
						obj.ObjRef = anInfo.Reference;
						Engine.AddRelationToBase(anInfo.Button, anInfo.Reference);
						if ((diagram.DiagramDef != null) && (diagram.DiagramDef.Methods.FindByType(aMethodType) != null))
						{
							bResult = base.ExecuteHandlerEvent(aMethodType, anInfo, extArgs);
							break;
						}
						if (obj is AlfaDiagramLink)
							method = GetDuplicateMethod(((AlfaDiagramLink)obj).ConDef);
						else
							method = GetDuplicateMethod(((AlfaDiagramNode)obj).NodeDef);
						// The handler receives diagram, object, the first extra argument and the
						// new reference, because ExecuteDiagramActionMethod puts diagram and
						// object in front of these two.
						object[] hArgs = new object[2];
						hArgs[0] = extArgs[0];
						hArgs[1] = anInfo.Reference;
						obj.ObjRef = anInfo.Reference;
						bResult = this.ExecuteDiagramActionMethod(method, obj, hArgs);
					}
					break;
				// Add chooses a handler the same way as duplicate, but records no reference and no
				// base relation beforehand.
				case QuanoLix.Constants.ONADDINSTANCE_METHOD_TYPE:
					if (anInfo.Argument != null)
					{
						AlfaDiagramObject obj = (AlfaDiagramObject)anInfo.Argument;
						if ((diagram.DiagramDef != null) && (diagram.DiagramDef.Methods.FindByType(aMethodType) != null))
						{
							anInfo.Argument = obj;
							bResult = base.ExecuteHandlerEvent(aMethodType, anInfo, extArgs);
							break;
						}
						if (obj is AlfaDiagramLink)
							method = GetAddMethod(((AlfaDiagramLink)obj).ConDef);
						else
							method = GetAddMethod(((AlfaDiagramNode)obj).NodeDef);
						bResult = this.ExecuteDiagramActionMethod(method, obj);
					}
					break;
				// Create records the reference and base relation like duplicate, but passes no
				// extra arguments to the node or link handler.
				case QuanoLix.Constants.ONCREATEINSTANCE_METHOD_TYPE:
					if (anInfo.Argument != null)
					{
						AlfaDiagramObject obj = (AlfaDiagramObject)anInfo.Argument;
						obj.ObjRef = anInfo.Reference;
						Engine.AddRelationToBase(anInfo.Button, anInfo.Reference);
						if ((diagram.DiagramDef != null) && (diagram.DiagramDef.Methods.FindByType(aMethodType) != null))
						{
							bResult = base.ExecuteHandlerEvent(aMethodType, anInfo, extArgs);
							break;
						}
						if (obj is AlfaDiagramLink)
							method = GetCreateMethod(((AlfaDiagramLink)obj).ConDef);
						else
							method = GetCreateMethod(((AlfaDiagramNode)obj).NodeDef);
						bResult = this.ExecuteDiagramActionMethod(method, obj);
					}
					break;
				// Detach runs the delete handler and, only if it succeeds, also removes a link's
				// relation; the delete case below runs the same handler without that removal.
				case QuanoLix.Constants.ONDETACHINSTANCE_METHOD_TYPE:
					if (anInfo.Argument != null)
					{
						AlfaDiagramObject obj = (AlfaDiagramObject)anInfo.Argument;
						if (obj is AlfaDiagramLink)
							method = GetDeleteMethod(((AlfaDiagramLink)obj).ConDef);
						else
							method = GetDeleteMethod(((AlfaDiagramNode)obj).NodeDef);
						bResult = ExecuteDiagramActionMethod(method, obj);
						if (bResult)
							DetachSemanticObject(obj);
					}
					break;
				case QuanoLix.Constants.ONDELETEINSTANCE_METHOD_TYPE:
					if (anInfo.Argument != null)
					{
						AlfaDiagramObject obj = (AlfaDiagramObject)anInfo.Argument;
						if (obj is AlfaDiagramLink)
							method = GetDeleteMethod(((AlfaDiagramLink)obj).ConDef);
						else
							method = GetDeleteMethod(((AlfaDiagramNode)obj).NodeDef);
						bResult = ExecuteDiagramActionMethod(method, obj);
					}
					break;
				// Before-edit and before-navigate look only at the diagram definition, and the
				// handler gets the action info itself in place of a diagram object.
				case QuanoLix.Constants.ONBEFOREEDIT_METHOD_TYPE:
					method = GetActionMethod(diagram.DiagramDef, QuanoLix.Constants.ONBEFOREEDIT_METHOD_TYPE);
					bResult = ExecuteDiagramActionMethod(method, anInfo);
					break;
				case QuanoLix.Constants.ONBEFORENAVIGATE_METHOD_TYPE:
					method = GetActionMethod(diagram.DiagramDef, QuanoLix.Constants.ONBEFORENAVIGATE_METHOD_TYPE);
					bResult = ExecuteDiagramActionMethod(method, anInfo);
					break;
				case QuanoLix.Constants.ONGETSELECTOR_METHOD_TYPE:
					if (anInfo.Argument != null)
					{
						AlfaDiagramObject obj = (AlfaDiagramObject)anInfo.Argument;
						// Bitmaps get no selector; returning here also skips the EventState update
						// at the end.
						if (obj is AlfaDiagramBitmap)
							return true;
						else if (anInfo.Name == "AttachNavigationDiagram")
						{
							// Navigation targets are the diagram's own definition and its
							// connected ones; each definition found in the manager offers its
							// same-named class when that class descends from USERPROJECT, and
							// ReportDiagram otherwise.
							anInfo.Button.ObjectSelector = "NavigationDiagramSelector:EMPTY_SelectorDef";
							this.Globals["DiagramObject"] = obj;
							if (diagram.DiagramDef != null)
							{
								AlfaDiagramManager dm = ms.DiagramManager;
								AlfaStrArray dgrDefSizes = new AlfaStrArray();
								AlfaDiagramDescription diagramDef = diagram.DiagramDef;
								foreach (ConnectedDiagramDescription cDiagram in diagramDef.ConnectedDiagrams)
									dgrDefSizes.Adjoin(cDiagram.DiagramDef);
								// The own definition name is added after the connected ones, so
								// two connected definitions give up to three names; names missing
								// from DiagramDefs offer no class.
								dgrDefSizes.Adjoin(diagramDef.Name);
								for (int j = 0; j < dgrDefSizes.Count; j++)
								{
									AlfaDiagramDescription dDef = dm.DiagramDefs.FindByName(dgrDefSizes[j]);
									if (dDef != null)
									{
										string className = "ReportDiagram";
										AlfaClass c = ms.Context.FindClassByName(dDef.Name);
										if (c != null && c.HasParent("USERPROJECT"))
											className = c.Name;
										anInfo.SelectorInfo.SelectableClasses.Adjoin(className);
									}
								}
							}
						}
						else if (anInfo.Name == "AddSubordinates")
						{
							// Subordinates offer the class of each group of the node definition;
							// links and nodes without a definition offer no classes.
							anInfo.Button.ObjectSelector = "DiagramSubordinatesSelector:EMPTY_SelectorDef";
							this.Globals["DiagramObject"] = obj;
							if (obj is AlfaDiagramNode)
							{
								AlfaDiagramNode node = (AlfaDiagramNode)obj;
								if (node.NodeDef != null)
								{
									for (int j = 0; j < node.NodeDef.Groups.Count; j++)
									{
										AlfaNodeGroup grp = node.NodeDef.Groups[j];
										anInfo.SelectorInfo.SelectableClasses.Adjoin(grp.ClassName);
									}
								}
							}
						}
						else
						{
							// Any other selector request uses a diagram-level handler if one
							// exists, otherwise the node or link selector method.
							if ((diagram.DiagramDef != null) && (diagram.DiagramDef.Methods.FindByType(aMethodType) != null))
							{
								bResult = base.ExecuteHandlerEvent(aMethodType, anInfo, extArgs);
								break;
							}
							if (obj is AlfaDiagramLink)
								method = GetSelectorMethod(((AlfaDiagramLink)obj).ConDef);
							else
								method = GetSelectorMethod(((AlfaDiagramNode)obj).NodeDef);
							// The action info is the single extra argument, so it arrives third in
							// the handler call.
							object[] hArgs = new object[1];
							hArgs[0] = anInfo;
							bResult = this.ExecuteDiagramActionMethod(method, obj, hArgs);
						}
					}
					break;
				case QuanoLix.Constants.ONAFTEREDIT_METHOD_TYPE:
					if (anInfo.Argument != null)
					{
						// A leading bool extra argument is stored as the confirmation in
						// EventState before the after-edit handler runs.
						if (extArgs != null && extArgs.Length > 0 && extArgs[0] is bool && EventState != null)
							EventState.Confirmed = (bool) extArgs[0];

						AlfaDiagramObject obj = (AlfaDiagramObject)anInfo.Argument;
						method = GetAfterEditMethod();
						bResult = ExecuteDiagramActionMethod(method, obj, extArgs);
					}
					break;
				case QuanoLix.Constants.ONAFTERCREATE_METHOD_TYPE:
					if (anInfo.Argument != null)
					{
						AlfaDiagramObject obj = (AlfaDiagramObject)anInfo.Argument;
						method = GetAfterCreateMethod();
						bResult = ExecuteDiagramActionMethod(method, obj, extArgs);
					}
					break;
				// Execute-action needs no diagram object: the action info takes the object's place
				// and extArgs follow it.
				case ONEXECUTEACTION_METHOD_TYPE:
					method = GetExecuteActionMethod();
					bResult = ExecuteDiagramActionMethod(method, anInfo, extArgs);
					break;
			}
			// When EventState is present it receives the outcome of this dispatch.
			if (EventState != null)
				EventState.ActionExecuted = bResult;
			return bResult;
		}


		/// <summary>
		/// Diagram-level methods are looked up by the view method type first, then by the
		/// presentation-object type; the wrapper is built once and reused. Without a diagram
		/// definition both refs stay as the caller passed them.
		/// </summary>
		protected override void GetCodeHandler(ref AlfaPOCodeHandler aCodeHandler, ref AlfaMethod aMethod, string aViewMethodType, string aPOMethodType)
		{
			if (diagram != null && diagram.DiagramDef != null)
			{
				aMethod = diagram.DiagramDef.Methods.FindByType(aViewMethodType);
				if (aMethod == null)
					aMethod = diagram.DiagramDef.Methods.FindByType(aPOMethodType);
				if (codeHandlerWrapper == null)
					codeHandlerWrapper = new APDE_CodeHandler(this);
				aCodeHandler = codeHandlerWrapper;
			}
		}

		/// <summary>
		/// Acts only on links whose connection has an empty LinkClass and a non-empty
		/// OutputProperty, with both ends present: it removes the relation named by OutputProperty
		/// from the From object to the To object. Nodes are left untouched.
		/// </summary>
		protected void DetachSemanticObject(AlfaDiagramObject anObj)
		{
			if (anObj.IsLink)
			{
				AlfaDiagramLink link = (AlfaDiagramLink)anObj;
				if (link.ConDef != null && link.ConDef.LinkClass == "")
				{
					if (link.From != null && link.To != null)
					{
						if (link.ConDef.OutputProperty != "")
							ms.RemoveRelation(((AlfaDiagramObject)link.From).ObjRef, link.ConDef.OutputProperty, ((AlfaDiagramObject)link.To).ObjRef);
					}
				}
			}
		}
		/// <summary>
		/// Each of these helpers picks the link variant of the method type when the container is a
		/// connection description, and the node variant otherwise.
		/// </summary>
		protected AlfaMethod GetDuplicateMethod(IAlfaMethodContainer mContainer)
		{
			string mType = QuanoLix.Constants.ONDUPLICATENODE_METHOD_TYPE;
			if (mContainer is AlfaConnectionDescription)
				mType = QuanoLix.Constants.ONDUPLICATELINK_METHOD_TYPE;
			return GetActionMethod(mContainer, mType);
		}
		protected AlfaMethod GetAddMethod(IAlfaMethodContainer mContainer)
		{
			string mType = QuanoLix.Constants.ONADDNODE_METHOD_TYPE;
			if (mContainer is AlfaConnectionDescription)
				mType = QuanoLix.Constants.ONADDLINK_METHOD_TYPE;
			return GetActionMethod(mContainer, mType);
		}
		protected AlfaMethod GetCreateMethod(IAlfaMethodContainer mContainer)
		{
			string mType = QuanoLix.Constants.ONCREATENODE_METHOD_TYPE;
			if (mContainer is AlfaConnectionDescription)
				mType = QuanoLix.Constants.ONCREATELINK_METHOD_TYPE;
			return GetActionMethod(mContainer, mType);
		}
		protected AlfaMethod GetDeleteMethod(IAlfaMethodContainer mContainer)
		{
			string mType = QuanoLix.Constants.ONDELETENODE_METHOD_TYPE;
			if (mContainer is AlfaConnectionDescription)
				mType = QuanoLix.Constants.ONDELETELINK_METHOD_TYPE;
			return GetActionMethod(mContainer, mType);
		}

		protected AlfaMethod GetSelectorMethod(IAlfaMethodContainer mContainer)
		{
			string mType = QuanoLix.Constants.ONGETNODESELECTOR_METHOD_TYPE;
			if (mContainer is AlfaConnectionDescription)
				mType = QuanoLix.Constants.ONGETLINKSELECTOR_METHOD_TYPE;
			return GetActionMethod(mContainer, mType);
		}
		/// <summary>
		/// Returns null for a null container or when it exposes no methods;
		/// ExecuteDiagramActionMethod treats a null method as success.
		/// </summary>
		protected AlfaMethod GetActionMethod(IAlfaMethodContainer mContainer, string methodName)
		{
			AlfaMethodArray methods = mContainer?.GetExecutableMethods();
			if (methods != null)
				return methods.FindByType(methodName);
			else
				return null;
		}

		protected bool ExecuteDiagramActionMethod(AlfaMethod method, object obj)
		{
			return ExecuteDiagramActionMethod(method, obj, null);
		}
		/// <summary>
		/// Arguments are laid out as diagram, object, then extArgs in order, so two extras give a
		/// four-element array. A missing method, or one without MethodInfo, counts as success
		/// without anything running.
		/// </summary>
		protected bool ExecuteDiagramActionMethod(AlfaMethod method, object obj, object[] extArgs)
		{
			// Cleared first so that only errors reported into the diagram during this run fail the
			// call.
			diagram.ErrorState.Clear();
			if (method != null && method.MethodInfo != null)
			{
				object[] hArgs = null;
				if (extArgs != null)
				{
					hArgs = new object[2 + extArgs.Length];
					for (int i = 0; i < extArgs.Length; i++)
					{
						hArgs[2 + i] = extArgs[i];
					}
				}
				else
					hArgs = new object[2];
				hArgs[0] = diagram;
				hArgs[1] = obj;

				try
				{
                    diagram.Engine.CodeExecutor.Execute(diagram.Context, method.MethodInfo, hArgs);
				}
				catch (System.Exception e)
				{
					// An ActionEnableException from GetException is rethrown to the caller; any
					// other failure is recorded in errorState and turns the result false.
					System.Exception realException = GetException(e);
					if (realException is ActionEnableException)
						throw realException;

					errorState.Set(realException, AppError.Error);
				}

				if (errorState.IsError)
					return false;
				// Handler code can also report failure through diagram.ErrorState without
				// throwing; that error is copied into errorState, keeping the exception when there
				// is one.
				if (diagram.ErrorState.IsError)
				{
					if (diagram.ErrorState.Exception != null)
						errorState.Set(diagram.ErrorState.Exception, AppError.Error);
					else
						errorState.SetError(diagram.ErrorState.Message);
					return false;
				}
			}
			return true;
		}

        /// <summary>
        /// True when the diagram is shown read-only (see CheckShowMode).
        /// </summary>
        public bool IsShowMode
        {
            get { return bShowMode; }
        }

        /// <summary>
        /// Switches to show mode when the instance accessor denies editing of the diagram's base
        /// reference. It never switches back, and without a model source, a diagram or a base
        /// reference nothing changes.
        /// </summary>
        public void CheckShowMode()
        {
            if(ms != null && diagram != null && !diagram.BaseReference.IsEmpty)
            {
                AlfaInstanceAccessor accessor = new AlfaInstanceAccessor(ms);
                if(!accessor.CanEditInstance(diagram.BaseReference))
                    bShowMode = true;
            }
        }

        /// <summary>
        /// Lookup order: the after-create method on the diagram definition, then a public
        /// OnAfterCreateSemanticObject on the assembly class, then a bare AlfaMethod of that name.
        /// The last is never null, so the lookup runs only once per editor.
        /// </summary>
        private AlfaMethod GetAfterCreateMethod()
		{
			if (mtdAfterCreate == null)
			{
				mtdAfterCreate = GetActionMethod(diagram.DiagramDef, QuanoLix.Constants.ONAFTERCREATE_METHOD_TYPE);
				if (mtdAfterCreate == null)
					mtdAfterCreate = GetMethod("OnAfterCreateSemanticObject", QuanoLix.Constants.ONAFTERCREATE_METHOD_TYPE);
				if (mtdAfterCreate == null)
					mtdAfterCreate = new AlfaMethod("OnAfterCreateSemanticObject", QuanoLix.Constants.ONAFTERCREATE_METHOD_TYPE);
			}
			return mtdAfterCreate;
		}

		/// <summary>
		/// Same three-step resolution and caching as GetAfterCreateMethod, for the after-edit
		/// handler.
		/// </summary>
		private AlfaMethod GetAfterEditMethod()
		{
			if (mtdAfterEdit == null)
			{
				mtdAfterEdit = GetActionMethod(diagram.DiagramDef, QuanoLix.Constants.ONAFTEREDIT_METHOD_TYPE);
				if (mtdAfterEdit == null)
					mtdAfterEdit = GetMethod("OnAfterEditSemanticObject", QuanoLix.Constants.ONAFTEREDIT_METHOD_TYPE);
				if (mtdAfterEdit == null)
					mtdAfterEdit = new AlfaMethod("OnAfterEditSemanticObject", QuanoLix.Constants.ONAFTEREDIT_METHOD_TYPE);
			}
			return mtdAfterEdit;
		}

		/// <summary>
		/// Same resolution for execute-action, where the method type also serves as the reflected
		/// method name.
		/// </summary>
		private AlfaMethod GetExecuteActionMethod()
		{
			if (mtdExecuteAction == null)
			{
				mtdExecuteAction = GetActionMethod(diagram.DiagramDef, ONEXECUTEACTION_METHOD_TYPE);
				if (mtdExecuteAction == null)
					mtdExecuteAction = GetMethod(ONEXECUTEACTION_METHOD_TYPE, ONEXECUTEACTION_METHOD_TYPE);
				if (mtdExecuteAction == null)
					mtdExecuteAction = new AlfaMethod(ONEXECUTEACTION_METHOD_TYPE, ONEXECUTEACTION_METHOD_TYPE);
			}
			return mtdExecuteAction;
		}

		/// <summary>
		/// Reflects a public method by name from the code executor's assembly class. Returns null
		/// when the diagram, engine, executor or class is missing or no method matches;
		/// Type.GetMethod throws AmbiguousMatchException if the name is overloaded.
		/// </summary>
		public AlfaMethod GetMethod(string aMethodName, string aMethodType)
		{
			if (diagram == null || diagram.Engine == null || diagram.Engine.CodeExecutor == null)
				return null;

			Type aClass = diagram.Engine.CodeExecutor.AssemblyClass;

			if (aClass == null)
				return null;

			MethodInfo mi = aClass.GetMethod(aMethodName);
			if (mi != null)
				return new AlfaMethod(aMethodName, aMethodType) { MethodInfo = mi };

			return null;
		}
	}

	/// <summary>
	/// Code handler that borrows the executor, assembly class and assembly name from the diagram's
	/// engine and lists the engine's executable methods.
	/// </summary>
	class APDE_CodeHandler : AlfaPOCodeHandler
	{
		AlfaEmptySemanticEngine engine = null;
		public APDE_CodeHandler(AlfaPresentationDiagramEditor anObj) : base(anObj)
		{
			// Requires a diagram with an engine; GetCodeHandler creates this handler only after
			// checking that the diagram is set.
			engine = anObj.Diagram.Engine;
			codeExecutor = engine.CodeExecutor;
			assemblyClass = engine.AssemblyClass;
			assemblyName  = engine.AssemblyName;
		}

		/// <summary>
		/// Does nothing, so the executor taken from the engine is not disposed through this
		/// handler.
		/// </summary>
		public override void DisposeCodeExecutor()
		{
			return;
		}

		public override AlfaMethodArray GetExecutableMethods()
		{
			return engine.GetExecutableMethods();
		}
	}

    public class AlfaEditorNotDefinedException : AlfaSolutionException
    {
        /// <summary>
        /// Translated once, when the type is first used, and shared by every instance built with
        /// the parameterless constructor.
        /// </summary>
        static readonly string _defaultMessage = Tr.Translate("The editor/wizard name is not defined.");
        public AlfaEditorNotDefinedException(System.Exception ex) : base(ex)
        {
        }
        public AlfaEditorNotDefinedException() : base(_defaultMessage)
        {
        }
        public AlfaEditorNotDefinedException(string aMessage) : base(aMessage)
        {
        }
        public AlfaEditorNotDefinedException(string aMessage, string aLocalStackTrace) : base(aMessage, aLocalStackTrace)
        {
        }
    }
}
