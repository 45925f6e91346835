// The compiled views of this assembly, listed as the Razor compiler lists them, so that MVC finds
// them by their paths; the views are loaded through the consolidated application part factory.
[assembly: global::Microsoft.AspNetCore.Mvc.ApplicationParts.ProvideApplicationPartFactory("Microsoft.AspNetCore.Mvc.ApplicationParts.ConsolidatedAssemblyApplicationPartFactory, Microsoft.AspNetCore.Mvc.Razor")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Briritor_AlfaTelnetecView), @"mvc.1.0.view", @"/Views/Briritor/AlfaTelnetecView.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.ControlViews_HtmlInputControlView), @"mvc.1.0.view", @"/ControlViews/HtmlInputControlView.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.ControlViews_WidgetPresentationControlView), @"mvc.1.0.view", @"/ControlViews/WidgetPresentationControlView.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.ControlViews_WidgetTextControlView), @"mvc.1.0.view", @"/ControlViews/WidgetTextControlView.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.ControlViews_WordsCloudGraphicsView), @"mvc.1.0.view", @"/ControlViews/WordsCloudGraphicsView.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Shared__Layout), @"mvc.1.0.view", @"/Views/Shared/_Layout.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.ControlViews_DiagramDesignerDialogView), @"mvc.1.0.view", @"/ControlViews/DiagramDesignerDialogView.cshtml")]
