/*
 * Option holders for generating diagram objects: a base class with layout direction, spacing,
 * start point and a natural-flow flag. Two subclasses add query report lists and network expansion
 * settings.
 */
using System;
using System.Collections.Generic;
using QuanoLix;

namespace PrideRen
{
	public class AlfaDiagramGenObjOptions
	{
		protected bool bHorizontal = false;
		/// <summary>
		/// Both distances start at -1 until a caller sets them.
		/// </summary>
		protected int hDist = -1, vDist = -1;
		protected AlfaDPoint startPoint = AlfaDPoint.Empty;
		protected bool bNaturalFlow;

		public AlfaDiagramGenObjOptions()
		{
		}

		public AlfaDPoint StartPoint
		{
			set
			{
				startPoint = value;
			}
			get
			{
				return startPoint;
			}
		}
		public bool Horizontal
		{
			set
			{
				bHorizontal = value;
			}
			get
			{
				return bHorizontal;
			}
		}
		public int HorDistance
		{
			set
			{
				hDist = value;
			}
			get
			{
				return hDist;
			}
		}
		public int VerDistance
		{
			set
			{
				vDist = value;
			}
			get
			{
				return vDist;
			}
		}
		public bool NaturalFlow
		{
			set
			{
				bNaturalFlow = value;
			}
			get
			{
				return bNaturalFlow;
			}
		}
	}

	public class AlfaDiagramGenDefObjectsOptions : AlfaDiagramGenObjOptions
	{
		private List<string> queryReports = new List<string>();
		private List<Tuple<string, string>> availableQueryReports = new List<Tuple<string, string>>();
		/// <summary>
		/// The base constructor runs first, so this replaces its horizontal default of false with
		/// true.
		/// </summary>
		public AlfaDiagramGenDefObjectsOptions()
		{
			bHorizontal = true;
		}
		/// <summary>
		/// The setter replaces the whole list. AvailableQueryReports has no setter, so callers fill
		/// that list in place.
		/// </summary>
		public List<string> QueryReports
		{
			set
			{
				queryReports = value;
			}
			get
			{
				return queryReports;
			}
		}
		public List<Tuple<string, string>> AvailableQueryReports
		{
			get
			{
				return availableQueryReports;
			}
		}
	}

	public class AlfaDiagramNetOptions : AlfaDiagramGenObjOptions
	{
		/// <summary>
		/// Expansion starts at one level in the forward direction; both connection arrays stay null
		/// until assigned.
		/// </summary>
		private int levels = 1;
		private bool bReverse = false;
		private AlfaConnectionDescriptionArray availableConnections;
		private AlfaConnectionDescriptionArray connections;

		public AlfaDiagramNetOptions()
		{
		}

		public int Levels
		{
			set
			{
				levels = value;
			}
			get
			{
				return levels;
			}
		}
		public bool Reverse
		{
			set
			{
				bReverse = value;
			}
			get
			{
				return bReverse;
			}
		}
		public AlfaConnectionDescriptionArray AvailableConnections
		{
			set
			{
				availableConnections = value;
			}
			get
			{
				return availableConnections;
			}
		}
		public AlfaConnectionDescriptionArray Connections
		{
			set
			{
				connections = value;
			}
			get
			{
				return connections;
			}
		}
	}
}
