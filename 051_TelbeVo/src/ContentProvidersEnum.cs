/*
 * Lists the providers that AjaxReflectionMap.GetProviderCode can translate; None has no code.
 */
namespace TelbeVo {
    enum ContentProvidersEnum {
			None,
			ApplicationContentProvider,
			DDContentProvider,
			DiagramLayoutEditorContentProvider,
			DShapeDesignerContentProvider,
      WFDiagramDesignerContentProvider,
      PreviewProvider
	}
}
