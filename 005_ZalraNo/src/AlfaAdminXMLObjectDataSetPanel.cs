using AlfaCore;
using AlfaDesign;
using BellaTra;
using QuanoLix;

namespace ZalraNo
{
	/// <summary>
	/// Lists the XML objects of the model source's presentation model that are visible in the
	/// administrator (name, caption, group); View shows the selected object's XML definition.
	/// </summary>
	public class AlfaAdminXMLObjectDataSetPanel : AlfaDataSetPanel
	{
		public AdminHook AdminHook;

		public AlfaAdminXMLObjectDataSetPanel(AlfaModelSource aMS)
			: base(true)
		{
			// ms must be set before GetDataSet, which reads through it.
			ms = aMS;
			DataSet = GetDataSet();
		}

		protected override void AddActionBarButtons()
		{
			AddButton(ButtonOperation.DoubleClick, Tr.Translate("View"), false, false).Click += OnViewClicked;
		}

		private void OnViewClicked(object sender, EventArgs e)
		{
			if (ds.Selection.Count == 0)
				return;
			AlfaXmlObject xmlObject = (AlfaXmlObject)ds[grid.DataSet.SelectedIndexes[0]].Tag;
			string text = xmlObject.XmlDefText ?? "";
			AlfaGui.ShowText(this, xmlObject.Name, ref text, false);
		}

		private AlfaDataSet GetDataSet()
		{
			AlfaDataSet aDS = new AlfaDataSet("Name,Caption,Group");
			aDS.Info = new AlfaDataSetInfo();
			aDS.Info.CreateColInfo(Tr.Translate("Name"), aDS.GetColIndex("Name"));
			aDS.Info.CreateColInfo(Tr.Translate("Caption"), aDS.GetColIndex("Caption"));
			aDS.Info.CreateColInfo(Tr.Translate("Group"), aDS.GetColIndex("Group"));

			AlfaXmlObjectArray xmlObjects = ms.ViewManager.XmlObjects;
			for (int i = 0; i < xmlObjects.Count; i++)
			{
				if (!xmlObjects[i].VisibleInAdministrator)
					continue;
				AlfaDataSetRow row = aDS.AddRow(xmlObjects[i].Name);
				row.Values[aDS.GetColIndex("Caption")].Set(xmlObjects[i].Caption);
				row.Values[aDS.GetColIndex("Group")].Set(xmlObjects[i].Group);
				row.Tag = xmlObjects[i];
			}
			return aDS;
		}
	}
}
