using System.Collections.Generic;
using QuanoLix;
using TelbeVo;
using Xunit;

namespace TelbeVo.Tests
{
	public class DiagramJSONConverterTests
	{
		/// <summary>
		/// A node goes to the browser as 033's diagram providers send it (converter, then
		/// WebUtils with the diagram's known types); the browser moves it and sends the object list
		/// back: the node's box returns in diagram units, floored from the pixels (4 per mm).
		/// </summary>
		[Fact]
		public void NodeMovedInTheBrowserComesBackInDiagramUnits()
		{
			RuntimePaths.Init();
			AlfaDiagram diagram = new AlfaDiagram();
			AlfaDiagramNodeBase node = (AlfaDiagramNodeBase)diagram.CreateObjectByName("Rectangle", -1);
			node.Box = new AlfaDRect(10, 20, 40, 20);
			node.Text = "A";
			diagram.Objects.Add(node);
			diagram.RecreateIdHash();

			DiagramJSONConverter converter = new DiagramJSONConverter(diagram);
			DiagramObjectJS sent = converter.CreateDiagramObjectJS(node);
			string json = WebUtils.SerializeJSObject(new List<DiagramObjectJS> { sent }, DiagramJSONConverter.GetDiagramKnownTypes());

			List<DiagramObjectJS> back = (List<DiagramObjectJS>)WebUtils.DeserializeJSObject(typeof(List<DiagramObjectJS>), json, DiagramJSONConverter.GetDiagramKnownTypes());
			DiagramNodeJS moved = Assert.IsType<DiagramNodeJS>(back[0]);
			Assert.Equal(40, moved.box.x);
			Assert.Equal(160, moved.box.width);
			moved.box.x = 83;
			moved.text = "B";

			DiagramJS save = new DiagramJS();
			save.objects = back;
			converter.UpdateDiagramObjects(save);

			Assert.Equal(20, node.Box.Left);
			Assert.Equal(20, node.Box.Top);
			Assert.Equal(40, node.Box.Width);
			Assert.Equal("B", node.Text);
			Assert.True(node.Modified);
		}

		/// <summary>
		/// The page split the browser draws is the page less its margins, in pixels (4 per mm); a
		/// page whose margins leave no area keeps the last printable size.
		/// </summary>
		[Fact]
		public void PageSplitAreaIsThePageLessItsMargins()
		{
			RuntimePaths.Init();
			DiagramJSONConverter converter = new DiagramJSONConverter(new AlfaDiagram());
			PageSplitAttributesJS page = new PageSplitAttributesJS();
			page.sizeUnit = (int)AlfaDiagramFormatSizeUnit.Millimeter;
			page.width = 210;
			page.height = 297;
			page.mLeft = 10;
			page.mRight = 10;
			page.mTop = 20;
			page.mBottom = 20;

			converter.SetPageSplitDevValues(page);
			Assert.Equal(760, page.px_width);
			Assert.Equal(1028, page.px_height);

			page.mLeft = 150;
			page.mRight = 60;
			converter.SetPageSplitDevValues(page);
			Assert.Equal(760, page.px_width);
			Assert.Equal(1028, page.px_height);
		}
	}
}
