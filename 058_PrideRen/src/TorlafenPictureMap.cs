/*
 * Holds a picture, the path of its picture file and a list of positioned map items, each with its
 * own selection flag, and reports the selected items' references as the view's selection. A rescan
 * saves the current selection into the run-time settings if none are pending, clears the items,
 * calls GetObjectData, then restores the saved selection and empties the settings. Selection
 * behaves as single-choice: both SelectItem overloads clear every flag before setting the matching
 * one.
 */
using System;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using MibeNor;

namespace PrideRen
{
	public class AlfaPictureMap : AlfaPresentationObject
	{
		private Image image = null;
		private String pictureFile = "";
		private AlfaPictureMapItemArray items = new AlfaPictureMapItemArray();

		public AlfaPictureMap(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
		{

		}

		/// <summary>
		/// The base is disposed first, then the owned image, which is set to null so a second
		/// Dispose skips it.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (image is not null) {
				image.Dispose();
				image = null;
			}
		}

		public AlfaPictureMapItemArray Items {
			get { return items; }
		}

		public String PictureFile {
			get { return pictureFile; }
			set {  pictureFile = value; }
		}

		public Image Image {
			get { return image; }
			// The map owns its image: assigning a new one disposes the previously held image.
			set {
				if (image is not null) {
					image.Dispose();
					image = null;
				}
				image = value;
			}
		}

		public AlfaPictureMapItem AddItem(String aName, int x, int y)
		{
			AlfaPictureMapItem item = new AlfaPictureMapItem(aName, x, y);
			items.Add(item);
			return item;
		}

		public AlfaPictureMapItem AddItem(String aName, String aHint, int x, int y)
		{
			AlfaPictureMapItem item = new AlfaPictureMapItem(aName, aHint, x, y);
			items.Add(item);
			return item;
		}

		/// <summary>
		/// Returns references in item order, one per selected item, so the list is empty when
		/// nothing is selected.
		/// </summary>
		public override AlfaRefArray GetSelection()
		{
			AlfaRefArray selection = new AlfaRefArray();
			for (int i = 0; i < items.Count; i++) {
				if (items[i].IsSelected) {
					selection.Add(items[i].Reference);
				}
			}
			return selection;
		}

		/// <summary>
		/// Equals is used, so every item whose reference matches is selected; an empty reference
		/// leaves all items unselected.
		/// </summary>
		public void SelectItem(AlfaReference aSel)
		{
			for (int i = 0; i < items.Count; i++) {
				items[i].IsSelected = false;
				if (!aSel.IsEmpty) {
					if (items[i].Reference.Equals(aSel))
						items[i].IsSelected = true;
				}
 			}
		}

		/// <summary>
		/// Compares by object identity; passing null or an item not in this map just deselects
		/// everything.
		/// </summary>
		public void SelectItem(AlfaPictureMapItem aSel)
		{
			for (int i = 0; i < items.Count; i++) {
				items[i].IsSelected = false;
				if (items[i] == aSel)
					items[i].IsSelected = true;
			}
		}

		public override void Clear()
		{
			base.Clear();
			items.Clear();
		}

		protected override void RescanInternal()
		{
			bRescaned = true;
			// Saving only when nothing is pending keeps an earlier saved selection from being
			// overwritten by the cleared state.
			if (runTimeSettings.IsEmpty) 
				SaveRunTimeSettings();

			Clear();
			GetObjectData();

			// Restoring is skipped when nothing was saved, leaving the freshly loaded items
			// unselected.
			if (!runTimeSettings.IsEmpty) {
				RestoreSettings = true;
				RestoreRunTimeSettings();
			}

		}

		public override void SaveRunTimeSettings()
		{
			base.SaveRunTimeSettings();
			PictureMapSettings settings = new PictureMapSettings();

			AlfaRefArray selection = GetSelection();
			// Only the first selected reference survives: if items 2 and 5 are selected, only item
			// 2's reference is kept.
			if (selection.Count > 0)
				settings.SelectedItem = selection[0];

			runTimeSettings.CoreSettings = settings;
		}

		public override void RestoreRunTimeSettings()
		{
			base.RestoreRunTimeSettings();
			// Without core settings the method returns before clearing, so any other saved state
			// stays pending.
			if (runTimeSettings.CoreSettings == null)
				return;
			// The cast assumes the settings were stored by SaveRunTimeSettings above.
			PictureMapSettings settings = (PictureMapSettings)runTimeSettings.CoreSettings;
			SelectItem(settings.SelectedItem);
			// Clearing afterwards lets the next rescan save a fresh selection.
			runTimeSettings.Clear();

		}

		/// <summary>
		/// Emptiness depends only on the items; a loaded image or picture file does not count.
		/// </summary>
		public override bool IsEmpty()
		{
			if (items.Count == 0)
				return true;
			return false;
		}

	}

	public class PictureMapSettings
	{
		/// <summary>
		/// Starting empty means restoring a settings object with no saved selection deselects every
		/// item.
		/// </summary>
		private AlfaReference selectedItem = AlfaReference.Empty;

		public PictureMapSettings() { }

		public AlfaReference SelectedItem {
			get { return selectedItem; }
			set { selectedItem = value; }
		}
	}

}
