// PrideRen and PrideRen.Expand both declare WebDesignerMenu; the report designers here get theirs
// from the explorer menu of AlfaPresentationDesignTree (OnGetExplorerMenu), which hands on a
// PrideRen.Expand.WebDesignerMenu.
global using WebDesignerMenu = PrideRen.Expand.WebDesignerMenu;
