/*
 * Describes an aspect shown on a map by class name, short name and name. Sorting and emptiness
 * depend only on the class name and short name.
 */
using System;
using QuanoLix;
namespace ITPlanSolution
{	public class ITMapAspectName : IComparable
	{	string className = "", shortName = "", name = "";
		public ITMapAspectName(string aClassName, string aShortName, string aName)
		{	className = aClassName; shortName = aShortName; name = aName;}
		public string ClassName
		{	get { return className;}
			set { className = value;}}
		public string ShortName
		{	get { return shortName;}
			set { shortName = value;}}
		public string Name
		{	get { return name;}
			set { name = value;}}
		/// <summary>
		/// Compares "className shortName" strings, so items sort by class name and then by short
		/// name; Name is ignored. Any other object yields -1.
		/// </summary>
		public int	 CompareTo(Object anObj)
		{	if (anObj is ITMapAspectName)
			{	ITMapAspectName aName = (ITMapAspectName) anObj;
				return (className + " " + shortName).CompareTo(aName.className + " " + aName.shortName);
			}
			else return -1;}
		public static bool IsNullOrEmpty(ITMapAspectName anAspect)
		{	if (anAspect == null) return true;
			return anAspect.IsEmpty;}
		/// <summary>
		/// Empty whenever the short name is null or "", whatever the other fields hold.
		/// </summary>
		public bool IsEmpty
		{	get { return String.IsNullOrEmpty(shortName);}}

}	}
