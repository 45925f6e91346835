/*
 * Builds a business function parameter that is in the Found state and holds a selected function.
 * It copies the parameter through the copy constructor and checks that the copy has both the state
 * and the same function name.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Parameters;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 021: a copied chat parameter that has found its business function still holds that function.
    /// </summary>
    public class BusinessFunctionParameterTests
    {
        [Fact]
        public void ACopyOfAFoundParameterKeepsTheSelectedBusinessFunction()
        {
            // The null is cast to AlfaModelSource, so this picks the model-source constructor
            // rather than the copy constructor used below.
            var param = new BusinessFunctionParameter((AlfaCore.AlfaModelSource)null)
            {
                State = BusinessFunctionParamState.Found,
                SelectedBusinessFunction = new BusinessFunction { Name = "BF1", Caption = "Billing" },
            };

            var copy = new BusinessFunctionParameter(param);

            Assert.Equal(BusinessFunctionParamState.Found, copy.State);
            Assert.NotNull(copy.SelectedBusinessFunction);
            Assert.Equal("BF1", copy.SelectedBusinessFunction.Name);
        }
    }
}
