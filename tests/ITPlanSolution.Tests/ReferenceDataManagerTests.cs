using System.Collections.Generic;
using System.Runtime.Serialization;
using AlfaCore;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The list-based change check of the reference data import: an attribute of the same name
    /// counts as changed only when its group, value, type or translations differ.
    /// </summary>
    public class ReferenceDataManagerTests
    {
        private static GenericAttributeTmp Attribute(string aName, string aValue)
        {
            GenericAttributeTmp att = new GenericAttributeTmp();
            att.gA = new GenericAttribute(aName);
            att.gA.Value = aValue;
            return att;
        }

        [Fact]
        public void AnEqualAttributeIsNotChangedAndADifferentValueIs()
        {
            // The check reads no repository, so the manager is used without its model source.
            ReferenceDataManager mngr = (ReferenceDataManager)FormatterServices.GetUninitializedObject(typeof(ReferenceDataManager));
            List<GenericAttributeTmp> list = new List<GenericAttributeTmp> { Attribute("Colour", "Red") };

            Assert.False(mngr.GenericAttributesChanged(list, Attribute("Colour", "Red")));
            Assert.True(mngr.GenericAttributesChanged(list, Attribute("Colour", "Blue")));
        }
    }
}
