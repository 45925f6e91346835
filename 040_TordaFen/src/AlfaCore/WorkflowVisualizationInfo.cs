/*
 * Holds the display settings of one workflow step: a step template string, a content-area string
 * and five button descriptors, one for each of the operations Перейти, Согласовать, Завершить,
 * Делегировать and Отказать. WriteXml emits a VisualizationInfo element that carries the non-blank
 * strings as attributes and the non-empty buttons as child elements. ReadXml resets the object
 * with Clear, reads the attributes, then places each WorkflowButtonInfo child into the field
 * matching its Operation. The copy constructor and Set pass the copying to
 * XmlSerializableUtils.Copy together with XMLTAG.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using QuanoLix;



namespace AlfaCore
{
	[Serializable]
	public class WorkflowVisualizationInfo : IAlfaXmlSerializable
	{
		public const string XMLTAG = "VisualizationInfo";
		public string XmlElementTag { get { return XMLTAG; } }


		// Настройки для этапа
		protected string stepTemplate = "";
		protected string visualizationContentArea = "";
		/// <summary>
		/// Each button starts out tagged with its own operation. ReadXml replaces these objects
		/// outright instead of filling them in.
		/// </summary>
		protected WorkflowButtonInfo performBtn = new WorkflowButtonInfo(ButtonOperation.Перейти);
		protected WorkflowButtonInfo confirmBtn = new WorkflowButtonInfo(ButtonOperation.Согласовать);
		protected WorkflowButtonInfo completeBtn = new WorkflowButtonInfo(ButtonOperation.Завершить);
		protected WorkflowButtonInfo delegateBtn = new WorkflowButtonInfo(ButtonOperation.Делегировать);
		protected WorkflowButtonInfo refuseBtn = new WorkflowButtonInfo(ButtonOperation.Отказать);



		/// <summary>
		/// Конструктор по умолчанию для сериализации
		/// </summary>
		public WorkflowVisualizationInfo()
		{
		}


		public WorkflowVisualizationInfo(WorkflowVisualizationInfo srcInfo)
		{
			Set(srcInfo);
		}


		public void Set(WorkflowVisualizationInfo srcInfo)
		{
			XmlSerializableUtils.Copy(srcInfo, XMLTAG, this);
		}



		public override string ToString()
		{
			return "";
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}



		public void Clear()
		{
			stepTemplate = "";
			visualizationContentArea = "";
			performBtn.Clear();
			confirmBtn.Clear();
			completeBtn.Clear();
			delegateBtn.Clear();
			refuseBtn.Clear();
		}




		#region Поля этапа



		/// <summary>
		/// Whitespace-only strings count as empty, just as WriteXml omits them. So an object for
		/// which this is true writes only a bare VisualizationInfo element.
		/// </summary>
		public bool IsEmpty => string.IsNullOrWhiteSpace(this.stepTemplate)
							&& string.IsNullOrWhiteSpace(this.visualizationContentArea)
							&& this.performBtn.IsEmpty
							&& this.confirmBtn.IsEmpty
							&& this.completeBtn.IsEmpty
							&& this.delegateBtn.IsEmpty
							&& this.refuseBtn.IsEmpty;

		public bool HasPerfromButton => this.performBtn.IsVisible;
		public bool HasConfirmButton => this.confirmBtn.IsVisible;
		public bool HasCompleteButton => this.completeBtn.IsVisible;
		public bool HasDelegateButton => this.delegateBtn.IsVisible;
		public bool HasRefuseButton => this.refuseBtn.IsVisible;


		public string StepTemplate
		{
			get { return this.stepTemplate; }
			set { this.stepTemplate = value; }
		}

		public string VisualizationContentArea
		{
			get { return this.visualizationContentArea; }
			set { this.visualizationContentArea = value; }
		}

		public WorkflowButtonInfo PerformButton
		{
			get { return this.performBtn; }
			set { this.performBtn = value; }
		}

		public WorkflowButtonInfo ConfirmButton
		{
			get { return this.confirmBtn; }
			set { this.confirmBtn = value; }
		}

		public WorkflowButtonInfo CompleteButton
		{
			get { return this.completeBtn; }
			set { this.completeBtn = value; }
		}

		public WorkflowButtonInfo DelegateButton
		{
			get { return this.delegateBtn; }
			set { this.delegateBtn = value; }
		}

		public WorkflowButtonInfo RefuseButton
		{
			get { return this.refuseBtn; }
			set { this.refuseBtn = value; }
		}


		#endregion Поля этапа







		#region TorlafenXmlSerializer Writer/Reader

		/// <summary>
		/// Чтение содержимого данных из Xml-читателя до закрывающего тега своего узла
		/// (предполагается, что осуществляется в рекурсивном методе)
		/// </summary>
		public void ReadXml(XmlReader xmlReader)
		{
			// Resetting first means any attribute or button absent from the XML falls back to its
			// default instead of keeping a value from earlier.
			Clear();

			string str;
			// The attributes are read while the reader is still on this element's start tag. The
			// caller must therefore position the reader there before calling.
			str = xmlReader.GetAttribute("StepTemplate");
			if(str != null)
				this.stepTemplate = str;
			str = xmlReader.GetAttribute("VisualizationContentArea");
			if(str != null)
				this.visualizationContentArea = str;

			// A self-closing element has no children and no end tag. Returning here keeps the loop
			// from reading on into the nodes that follow it.
			if(xmlReader.IsEmptyElement)  // Короткая запись
				return;


			// The first EndElement met is taken as this element's end. Each child's ReadXml must
			// therefore leave the reader past the child's own closing tag.
			while(xmlReader.Read())
			{
				if(xmlReader.NodeType == XmlNodeType.Element)
				{
					if(xmlReader.Name == "WorkflowButtonInfo")
					{
						var buttonInfo = new WorkflowButtonInfo();
						buttonInfo.ReadXml(xmlReader);
						// A button whose operation is none of the five is dropped. If two buttons
						// share an operation, the one read last wins.
						if(buttonInfo.Operation == ButtonOperation.Перейти)
							this.performBtn = buttonInfo;
						else if(buttonInfo.Operation == ButtonOperation.Согласовать)
							this.confirmBtn = buttonInfo;
						else if(buttonInfo.Operation == ButtonOperation.Завершить)
							this.completeBtn = buttonInfo;
						else if(buttonInfo.Operation == ButtonOperation.Делегировать)
							this.delegateBtn = buttonInfo;
						else if(buttonInfo.Operation == ButtonOperation.Отказать)
							this.refuseBtn = buttonInfo;
					}
				}
				else if(xmlReader.NodeType == XmlNodeType.EndElement)
					break;
			}


		}  // ReadXml


		/// <summary>
		/// Запись Xml содержимого объекта вместе с корневым тегом объекта
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			// Unlike ReadXml, which expects to start on an existing start tag, this writes its own
			// opening and closing tags.
			xmlWriter.WriteStartElement(XMLTAG);
			if(!string.IsNullOrWhiteSpace(this.stepTemplate))
				xmlWriter.WriteAttributeString("StepTemplate", this.stepTemplate);
			if(!string.IsNullOrWhiteSpace(this.visualizationContentArea))
				xmlWriter.WriteAttributeString("VisualizationContentArea", this.visualizationContentArea);

			// Buttons are written in a fixed order. Reading matches them by Operation, so their
			// order in the XML does not matter.
			if(!this.performBtn.IsEmpty)
				this.performBtn.WriteXml(xmlWriter);
			if(!this.confirmBtn.IsEmpty)
				this.confirmBtn.WriteXml(xmlWriter);
			if(!this.completeBtn.IsEmpty)
				this.completeBtn.WriteXml(xmlWriter);
			if(!this.delegateBtn.IsEmpty)
				this.delegateBtn.WriteXml(xmlWriter);
			if(!this.refuseBtn.IsEmpty)
				this.refuseBtn.WriteXml(xmlWriter);

			xmlWriter.WriteEndElement();
		}  // WriteXml

		#endregion




	}
}
