/*
 * Adds view designer settings on top of WebDesignerState: an action type string, a grid mode
 * switch, a flag for drawing the grid, and the grid size. Each is exposed through a plain getter
 * and setter.
 */
using System.Web;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin
{
	public class WebViewDesignerState : WebDesignerState
	{
		protected bool bDrawGrid;
		protected string actionType = "";
		protected bool bGridMode = true;
		/// <summary>
		/// The defaults are grid mode on, grid drawing off, and a grid size of 2.
		/// </summary>
		protected int gridSize = 2;

		public string ActionType
		{
			get
			{
				return actionType;
			}
			set
			{
				actionType = value;
			}
		}

		public bool GridMode
		{
			get
			{
				return bGridMode;
			}
			set
			{
				bGridMode = value;
			}
		}

		public bool DrawGrid
		{
			get
			{
				return bDrawGrid;
			}
			set
			{
				bDrawGrid = value;
			}
		}

		public int GridSize
		{
			get
			{
				return gridSize;
			}
			set
			{
				gridSize = value;
			}
		}
	}
}
