using System;
using System.Collections.Generic;
using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// The content of a presentation object's caption bar: an ordered list of infos, each a text
	/// (string), a link button (AlfaButton) or an exception, and the severity of the bar.
	/// </summary>
	public class AlfaCaptionBarInfo
	{
		private readonly List<object> infos = new List<object>();
		private CaptionBarType barType = CaptionBarType.Info;

		/// <summary>
		/// Texts, buttons and exceptions in the order they were added.
		/// </summary>
		public List<object> Infos
		{
			get { return infos; }
		}

		public CaptionBarType BarType
		{
			get { return barType; }
			set { barType = value; }
		}

		public bool IsEmpty
		{
			get { return infos.Count == 0; }
		}

		/// <summary>
		/// Null infos are ignored.
		/// </summary>
		public void AddInfo(object anInfo)
		{
			if (anInfo != null)
				infos.Add(anInfo);
		}

		/// <summary>
		/// Removes all infos and resets the severity to Info.
		/// </summary>
		public void Clear()
		{
			infos.Clear();
			barType = CaptionBarType.Info;
		}

		/// <summary>
		/// Gives every caption bar button without an id one derived from the owner's id, so that
		/// events from the bar find the button again.
		/// </summary>
		public void RescanButtons(string anOwnerId)
		{
			for (int i = 0; i < infos.Count; i++)
			{
				AlfaButton btn = infos[i] as AlfaButton;
				if (btn != null && string.IsNullOrEmpty(btn.Id))
					btn.SetId(anOwnerId + "_cpb_" + i);
			}
		}

		public AlfaButton FindButtonById(string aBtnID)
		{
			foreach (AlfaButton btn in Buttons())
			{
				AlfaButton b = btn.FindButtonById(aBtnID);
				if (b != null)
					return b;
			}
			return null;
		}

		public AlfaButton FindButtonByName(string aBtnName)
		{
			foreach (AlfaButton btn in Buttons())
			{
				AlfaButton b = btn.FindButtonByName(aBtnName);
				if (b != null)
					return b;
			}
			return null;
		}

		public AlfaButton FindButtonByNameAndTagType(string aBtnName, Type aTagType)
		{
			foreach (AlfaButton btn in Buttons())
			{
				AlfaButton b = btn.FindButtonByNameAndTagType(aBtnName, aTagType);
				if (b != null)
					return b;
			}
			return null;
		}

		private IEnumerable<AlfaButton> Buttons()
		{
			for (int i = 0; i < infos.Count; i++)
			{
				AlfaButton btn = infos[i] as AlfaButton;
				if (btn != null)
					yield return btn;
			}
		}
	}
}
