/*
 * Carries one toolbox item: names of its topic, section and item, plus a display name, an image
 * and an attached object. It is passed into AddItem and SetSelectedItem and returned by
 * GetSelectedItem and selection events. Lookups match on the three names.
 */
using System;
using System.Drawing;

namespace BellaTra;
public class AlfaToolboxItemDescr {
	private string topicName = null,
					sectionName = null,
					itemName = null,
					itemShowName = null;
	private System.Drawing.Image itemImage = null;
	private object attObject = null;
	
	/// <summary>
	/// Leaves every field null, for callers that fill the descriptor by properties or through
	/// GetSelectedItem.
	/// </summary>
	public AlfaToolboxItemDescr() {
	}

	public AlfaToolboxItemDescr(string aTopicName, string aSectionName, string anItemName,
								string anItemShowName, Image anImage, object anObject) {
		topicName = aTopicName;
		sectionName = aSectionName;
		itemName = anItemName;
		itemShowName = anItemShowName;
		itemImage = anImage;
		attObject = anObject;
	}

	public string TopicName {
		set {topicName = value;}
		get {return topicName;}
	}

	public string SectionName {
		set {sectionName = value;}
		get {return sectionName;}
	}
	
	public string ItemName {
		set {itemName = value;}
		get {return itemName;}
	}

	public string ItemShowName {
		set {itemShowName = value;}
		get {return itemShowName;}
	}
	
	public Image ItemImage {
		set {itemImage = value;}
		get {return itemImage;}
	}

	public object Object {
		set {attObject = value;}
		get {return attObject;}
	}
}
