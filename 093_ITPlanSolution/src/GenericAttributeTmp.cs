/*
 * A plain holder with a GenericAttribute reference that starts null and two string lists that
 * start empty.
 */
using System;
using AlfaCore;
using System.Collections.Generic;

namespace ITPlanSolution
{
    public class GenericAttributeTmp
    {
         
        public GenericAttribute gA = null;
        public List<String> autoTranslated = new List<String>();
        public List<String> excludedAutoTrans = new List<String>();
        public GenericAttributeTmp()
        {
        }
    }
}
