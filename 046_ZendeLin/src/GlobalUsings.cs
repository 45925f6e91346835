// Usings that the files of this part take for granted (written for implicit usings):
// the System namespaces and TypeConverter's nested StandardValuesCollection by its short name.
global using System;
global using System.Collections;
global using System.Collections.Generic;
// So do the vocabulary export and the file upload handler: System.IO of the implicit set.
global using System.IO;
// The ADIF templates and descriptors, written with file-scoped namespaces, take the core's
// namespaces and System.Collections for granted too (QuanoLix, AlfaCore, PrideRen).
global using QuanoLix;
global using AlfaCore;
global using PrideRen;
global using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;
// PrideRen and PrideRen.Expand both declare WebDesignerMenu; the designers here hand theirs on to
// PrideRen.Expand (DesignerBase.GetTreeNodeMenu, the explorer menu of AlfaPresentationDesignTree).
global using WebDesignerMenu = PrideRen.Expand.WebDesignerMenu;
// The designers' base class, WebDesignerBase, stands in PrideRen.Expand, which their files do not
// import.
global using WebDesignerBase = PrideRen.Expand.WebDesignerBase;
// So does the designers' state, WebDesignerState (PrideRen declares another of that name).
global using WebDesignerState = PrideRen.Expand.WebDesignerState;
// The menu's items, WebDesignerMenuItem, stand in PrideRen.Expand only.
global using WebDesignerMenuItem = PrideRen.Expand.WebDesignerMenuItem;
// So do ExpandDesigner and its view definition, which the designer factory hands on.
global using ExpandDesigner = PrideRen.Expand.ExpandDesigner;
global using ExpandDesignerViewDef = PrideRen.Expand.ExpandDesignerViewDef;
// The publication designer and template editor name the core's binary export namespace by its last
// part (AlfaBinaryExport.WordExporter, AlfaBinaryExport.WordFormatType), as the core's own files in
// namespace AlfaCore do.
global using AlfaBinaryExport = AlfaCore.AlfaBinaryExport;
// The ADIF designer names the core's table-usage model the same way
// (DatabaseTableUsageModel.DatabaseTablesUsage, DatabaseTableUsageModel.DatabaseTableUsageEntry).
global using DatabaseTableUsageModel = AlfaCore.DatabaseTableUsageModel;
// The class descriptors name the core's class-model design namespace by its last part
// (ClassModelDefs.AlfaClassModelDesignManager), as the core's own files in namespace AlfaCore do.
global using ClassModelDefs = AlfaCore.ClassModelDefs;
// The view-entry descriptor names the content-area customization manager by the namespace's last part too.
global using ContentAreaRepository = AlfaCore.ContentAreaRepository;
// The Expand desktop lists the modules the core hands it (AlfaCore.Design.ExpandManager.GetExpandModules).
global using AlfaExpandModule = AlfaCore.Design.AlfaExpandModule;
