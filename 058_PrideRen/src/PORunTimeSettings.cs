/*
 * Holds per-view runtime state: a name, a base reference, two opaque settings objects, an IPS
 * settings object, a navigate-back argument, scroll offsets, an expanded flag and a zoom factor.
 * Every member is a plain get/set property with no validation, and emptiness is judged only by the
 * name.
 */
using QuanoLix;

namespace PrideRen
{
	public class PORunTimeSettings
	{
		private object coreSettings;
		private object solutionSettings;
		private bool bShowActionButton;
		private string name = "";
		private AlfaReference baseRef=AlfaReference.Empty;
		private IPSRunTimeSettings ipsSettings;
		private string navigateBackArg="";
		private int xScroll = 0;
		private int yScroll = 0;
		private bool bExpanded = true;
		private float zoomFactor = 1.0F;

		public PORunTimeSettings()
		{
		}

		public PORunTimeSettings(string aName)
		{
			name = aName;
		}

		/// <summary>
		/// Resets the name, both opaque settings, the action-button flag and the IPS settings, and
		/// sets expanded back to true. It leaves the base reference, navigate-back argument, scroll
		/// offsets and zoom factor unchanged, so a cleared instance can still carry them.
		/// </summary>
		public void Clear(){
			name = "";
			coreSettings = null;
			solutionSettings = null;
			bShowActionButton = false;
			ipsSettings = null;
			bExpanded = true;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string NavigateBackArg
		{
			get { return navigateBackArg; }
			set { navigateBackArg = value; }
		}

		public AlfaReference BaseReference
		{
			get { return baseRef; }
			set { baseRef = value; }
		}
		public IPSRunTimeSettings IPSSettings
		{
			get { return ipsSettings; }
			set { ipsSettings = value; }
		}

		public bool ShowActionButton
		{
			get { return bShowActionButton;}
			set { bShowActionButton = value; }
		}

		public object CoreSettings
		{
			get { return coreSettings; }
			set { coreSettings = value; }
		}

		public object SolutionSettings
		{
			get { return solutionSettings; }
			set { solutionSettings = value; }
		}

		public int XScroll
		{
			get { return xScroll; }
			set { xScroll = value; }
		}

		public int YScroll{
			get{ return yScroll; }
			set{ yScroll = value; }
		}

		public bool IsExpanded
		{
			get { return bExpanded; }
			set { bExpanded = value; }
		}

		public float ZoomFactor
		{
			get { return  zoomFactor;}
			set { zoomFactor = value; }
		}

		public bool IsEmpty
		{
			// True only when the name equals the empty string, as after the parameterless
			// constructor or Clear. A null name, which the setter or constructor can store, counts
			// as not empty.
			get{ if (name == "")return true;return false;}
		}
	}
}
