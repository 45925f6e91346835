/*
 * Holds one selected-item string, empty by default, which the HTML search handler saves for each
 * search key.
 */
using System;
namespace ITPlanSolution
{
   public class FullTextSearchSettings
   {
		private String selectedItem = "";

		public FullTextSearchSettings()
		{
		}
		//*******************************************************
		public String SelectedItem 
		{
			get { return this.selectedItem; }
			set { this.selectedItem = value; }
		}
   }
}
