/*
 * Keeps an ordered list of file names and adds each name only once.
 */
using System;
using System.Collections.Generic;

namespace TelbeVo
    {
	public class CssFiles: List<String>
	{
		public void Adjoin(String aFileName)
		{
			if( !this.Contains(aFileName) ) this.Add( aFileName) ;
		}
	}
    }
