using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AlfaCore;
using QuanoLix;

namespace BellaTra
{
	// Definición de la clase FormsTr
	public static class FormsTr
	{
		// Diccionario de Menu
		private static Dictionary<string, string> MenuText = new Dictionary<string, string>();
		// Diccionario de Labels
		private static Dictionary<string, string> LabelsText = new Dictionary<string, string>();
		// Diccionario de Menu tool tip
		private static Dictionary<string, string> MenuToolTip = new Dictionary<string, string>();

		// Obtener la cultura en uso
		private static int CurrentCulture
		{
			get
			{
				return System.Threading.Thread.CurrentThread.CurrentCulture.LCID;
			}
		}

		// Obtener la traduccion de un texto
		public static string Translate(string anOriginal) 
		{
			return AlfaCore.Tr.Translate(anOriginal);
		}

		// Traducir controles
		public static void TranslateControl(Control aCnt)
		{
			try {
				if (!(aCnt is Label) || string.IsNullOrWhiteSpace(aCnt.Name))
				{
					aCnt.Text = FormsTr.Translate(aCnt.Text);
				}
			} catch (Exception e) { LogHelper.WriteDebug(LogSubjects.General,e.Message,e, false, "TranslateControl", "C:\\a\\1\\s\\WindowsApps\\BellaTra\\FormsTr.cs", 41); }

			// Children are visited before the type-specific handling, so a whole form is covered
			// by one call on the form.
			for (int i = 0; i < aCnt.Controls.Count; i++)
			{
				TranslateControl(aCnt.Controls[i]);
			}
			if (aCnt is Label) 
			{
				TranslateLabel(aCnt as Label);
			}

			if (aCnt is ToolStrip)
			{
				TranslateMenu(aCnt as ToolStrip);
			}
			else if (aCnt is ListView)
			{ 
				// Translated List View
				ListView aListView = aCnt as ListView;
				// Column headers are not controls, so they are translated here; they have no
				// stored original.
				for (int i = 0; i < aListView.Columns.Count; i++)
                {
					aListView.Columns[i].Text = Translate(aListView.Columns[i].Text);
				}
			}
		}

		// Traducir Menus
		private static void TranslateMenu(ToolStrip aMenu) 
		{
			for (int i = 0; i < aMenu.Items.Count; i++) 
			{
				TranslateToolStripItem(aMenu.Items[i]);
			}
		}

		// Traducir los labels
		private static void TranslateLabel(Label anItem) 
		{
			try 
			{
				// Si el nombre del control no existe, entonces no contiene nada... Salir
				if (string.IsNullOrWhiteSpace(anItem.Name)) 
				{ 
				    return;
				}
				
				// Obtener el nombre de la familia de objetos
				string aKey = GetFamilyName(anItem) + "_" + 1033.ToString(); // Inglés

				// Buscar en el diccionario si contiene la llave, o crearla
				string txt;
				if (!LabelsText.ContainsKey(aKey)) 
				{	
					// The first caption seen for a key is kept as the original, and later calls
					// translate from it rather than from text already replaced, so retranslation
					// after a language change starts from the stored source.
					LabelsText.Add(aKey, anItem.Text);
					txt=anItem.Text;
				}
				else 
				{
					txt = LabelsText[aKey].ToString();
				}

				// Actualizar Texto
				anItem.Text = Translate(txt);

			} catch (Exception e) { LogHelper.WriteDebug(LogSubjects.General,e.Message,e, false, "TranslateLabel", "C:\\a\\1\\s\\WindowsApps\\BellaTra\\FormsTr.cs", 119); }
		}

		// Obtener el nombre de la familia
		private static string GetFamilyName(ToolStripItem anItem) 
		{
			string ret = anItem.Name;
			try 
			{
			   // GetCurrentParent is the ToolStrip that holds the item; for dropdown items this is
			   // the dropdown, so the path follows the hosting controls.
			   for (Control Parent = anItem.GetCurrentParent(); Parent != null; Parent = Parent.Parent)				
               {
				    // Parent names are prepended while walking up, giving for example
				    // "Form1_strip1_mnuFile".
				    ret = Parent.Name + "_" + ret;    
               }
			}
			catch (Exception) 
			{
				return ret;
			}
			return ret;
		}

		// Obtener el nombre de la familia
		private static string GetFamilyName(Label anItem) 
		{
			string ret = anItem.Name;
			try 
			{
			   for (Control Parent = anItem.Parent; Parent != null; Parent = Parent.Parent)				
               {
				    ret = Parent.Name + "_" + ret;    
               }
			}
			catch (Exception) 
			{
				return ret;
			}
			return ret;
		}

		// Traducir un Item del menu
		private static void TranslateToolStripItem(ToolStripItem anItem) 
		{
			// Traduccion del menu
			try
			{
				// Si el nombre del control no existe, entonces no contiene nada... Salir
				if (string.IsNullOrWhiteSpace(anItem.Name)) 
				{ 
				    return;
				}

				// Obtener el nombre de la familia de objetos
				string aKey = GetFamilyName(anItem) + "_" + 1033.ToString(); // Inglés

				// Buscar en el diccionario si contiene la llave, o crearla
				string txt;
				if (!MenuText.ContainsKey(aKey)) 
				{
					MenuText.Add(aKey, anItem.Text);
					txt = anItem.Text;
				}
				else 
				{
					txt = MenuText[aKey].ToString();
				}

				// Actualizar Texto
				anItem.Text = Translate(txt);

				// Manejar el ToolTipText
				if (!string.IsNullOrWhiteSpace(anItem.ToolTipText)) 
				{
                    // Tooltips share the caption key but live in their own dictionary, so the two
                    // texts never overwrite each other.
                    if (!MenuToolTip.ContainsKey(aKey)) 
					{
						MenuToolTip.Add(aKey, anItem.ToolTipText);
						txt = anItem.ToolTipText;
					}
					else
					{
						txt = MenuToolTip[aKey].ToString();
					}
					anItem.ToolTipText = Translate(txt);
				}
			} catch (Exception e) { LogHelper.WriteDebug(LogSubjects.General,e.Message,e, false, "TranslateToolStripItem", "C:\\a\\1\\s\\WindowsApps\\BellaTra\\FormsTr.cs", 278); }

			// Sub Menus
			if (anItem is ToolStripMenuItem)
			{
				ToolStripMenuItem aTsmi = anItem as ToolStripMenuItem;
				for (int j = 0; j < aTsmi.DropDownItems.Count; j++)
				{
				    TranslateToolStripItem(aTsmi.DropDownItems[j]);
				}
				return;
			}
			else if (anItem is ToolStripDropDownButton)
			{
				ToolStripDropDownButton aTddb = anItem as ToolStripDropDownButton;
				for (int j = 0; j < aTddb.DropDownItems.Count; j++)
				{
					TranslateToolStripItem(aTddb.DropDownItems[j]);
				}
				return;
			}
			else if (anItem is ToolStripSplitButton)
			{
				ToolStripSplitButton aTssb = anItem as ToolStripSplitButton;
				for (int j = 0; j < aTssb.DropDownItems.Count; j++)
				{
					TranslateToolStripItem(aTssb.DropDownItems[j]);
				}
			}
		}

		// Traducir, Usar tr para la traduccion de las soluciones
		public static void TranslateSolutionControl(string solutionName, Control aCnt)
		{
			// Solution captions go through the named solution's translation and keep no original.
			aCnt.Text = Tr.TranslateSolution(solutionName, aCnt.Text);
			for (int i = 0; i < aCnt.Controls.Count; i++)
			{
				Control aCntSub = aCnt.Controls[i];
				TranslateSolutionControl(solutionName, aCntSub);
			}
		}
	}
}
