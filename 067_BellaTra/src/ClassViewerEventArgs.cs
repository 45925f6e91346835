/*
 * Holds a navigation class string, which is set at construction and can be changed later, and a
 * TableView flag that starts false, for event handlers to read or update.
 */
using System;

namespace BellaTra
{
    // Event arguments for the ClassViewer navigation events.
    public class ClassViewerEventArgs : EventArgs
    {
		private string navigationClass = "";
		private bool bTableView;
		
		public ClassViewerEventArgs(string aNavigationClass)
		{
			navigationClass = aNavigationClass;		
		}
		
		public string NavigationClass
		{
			get 
			{
				return navigationClass;
			}
			
			set 
			{
				navigationClass = value;
			}
		}
		
        public bool TableView
  		{
            get { return bTableView; }
            set { bTableView = value; }
		}
    }
}
