using System;
using System.Text.RegularExpressions;
using QuanoLix;

namespace BellaTra
{
	/// <summary>
	/// This is a base class for finding something.  To use it...
	/// 1. Derive a class that gets the next node your looking for.
	/// 2. Derive a class that has functions to get array, count sub nodes, etc.
	/// 3. Mixin your derived classes to make a search finder.
	/// </summary>
	public abstract class AlfaFinder
	{ 
		/// <summary>
		/// Constructor of Object AlfaFinder
		/// </summary>
		public AlfaFinder()
		{
		}

		/// <summary>
		/// Derivation function to get next string that works
		/// </summary>
		protected virtual bool GetNextNode(ref string aString)
		{
			return false;
		}
		/// <summary>
		/// Derivation function when something is found
		/// </summary>
		protected virtual void Found()
		{			
		}
		/// <summary>
		/// Derivation function to begin a search
		/// </summary>
		protected virtual void BeginSearch()
		{			
		}
		/// <summary>
		/// Main search function
		/// </summary>
		/// <param name="aSearchPattern">Pattern of interest</param>
		/// <param name="bMatchCase">Should exact match case</param>
		/// <param name="bMatchWord">Should match whole pattern</param>
		public virtual bool FindNext(string aSearchPattern, bool bMatchCase, bool bMatchWord)
		{
			// Each call restarts through BeginSearch and stops at the first node that matches;
			// Found runs only on a hit.
			string aString="";
			BeginSearch();
			// The derived GetNextNode fills aString and returns false once nodes run out; the base
			// returns false at once, so the base class alone never finds anything.
			while (GetNextNode(ref aString))
			{	
				if (IsMatch(aString, aSearchPattern, bMatchCase, bMatchWord))
				{
					Found();
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Is this string a match?
		/// </summary>
		protected virtual bool IsMatch(string aString, string aSearchPattern, bool bMatchCase, bool bMatchWord)
		{
			// Load a regular expression finder.
			Regex regaFinder=null;
			// Should we match case?
			if (!bMatchCase)
			{
				// No - the finder must ignore case.
				regaFinder = new Regex(aSearchPattern, RegexOptions.IgnoreCase);
			}
			else
			{ 
				// Yes - the find must be on exact case.
				regaFinder = new Regex(aSearchPattern);
			}
		
			if (bMatchWord)
			{
				// Is this an exact match?
				if (!bMatchCase)
				{
					// With the whole-word option the pattern text is compared as a plain string
					// against the upper-cased node, so the whole node must equal the pattern
					// exactly and regex syntax is not applied here.
					if (regaFinder.ToString().ToUpperInvariant().Equals(aString.ToUpperInvariant()))
					{
						return true;
					}
				}
				else
				{
					// Exact-case whole-word test: the pattern text must equal the node character
					// for character.
					if (regaFinder.ToString().Equals(aString))
					{
						return true;
					}
				}

			}else
			{
				// Does it look like it?
				if (regaFinder.Match(aString).Success) 
				{
					// Without whole-word, any regex hit anywhere in the node counts, so "ab"
					// matches "xaby".
					return true;
				}
			}
			return false;
		}
	}
}
