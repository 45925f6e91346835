using System;
using System.ComponentModel;
using System.Web;

namespace LandeVan
{
	public class Global : System.Web.HttpApplication
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		public Global()
		{
			InitializeComponent();
		}	
		protected void Application_Start(Object sender, EventArgs e)
		{	
		}	
		protected void Session_Start(Object sender, EventArgs e)
		{
		}	
		protected void Application_BeginRequest(Object sender, EventArgs e)
		{	
		}	
		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{	
		}	
		protected void Application_Error(Object sender, EventArgs e)
		{	
		}	
		protected void Session_End(Object sender, EventArgs e)
		{
		}	
		protected void Application_End(Object sender, EventArgs e)
		{
		}	
		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
