/*
 * Builds a chain of three steps, a to b to c, joined by flows, marks a as First and c as Last, and
 * then moves c before a. The asserts check that c is now First, that it has no incoming flow, and
 * that GetLast from c ends at b, the old middle step. AddStep registers each step in the stream's
 * Steps, keyed by its reference.
 */
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A step moved before the head step becomes the new head, so walking the chain from First
    /// reaches every step.
    /// </summary>
    public class ValueStreamTests
    {
        private static ValueStreamStep AddStep(ValueStream aStream, int anId)
        {
            ValueStreamStep step = new ValueStreamStep(new AlfaReference(30, anId, 0), null);
            aStream.Steps.Add(step.Reference, step);
            return step;
        }

        /// <summary>
        /// The flow is not added to any collection of the stream; the two steps are tied together
        /// only through SetFrom and SetTo.
        /// </summary>
        private static void Link(ValueStreamStep aFrom, ValueStreamStep aTo, int anId)
        {
            ValueStreamFlow flow = new ValueStreamFlow(new AlfaReference(31, anId, 0));
            flow.SetFrom(aFrom);
            flow.SetTo(aTo);
        }

        [Fact]
        public void ATailStepMovedBeforeTheHeadBecomesFirst()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true)
            {
                Alias = new AlfaMSAlias(),
                ServiceProvider = new ServiceCollection().AddOptions().BuildServiceProvider()
            };
            ValueStream stream = new ValueStream(ms.Context, new AlfaReference(32, 1, 0));
            ValueStreamStep a = AddStep(stream, 1);
            ValueStreamStep b = AddStep(stream, 2);
            ValueStreamStep c = AddStep(stream, 3);
            Link(a, b, 1);
            Link(b, c, 2);
            // The ends of the chain are set by hand here; neither helper sets them.
            stream.First = a;
            stream.Last = c;

            // MoveStep is given the reference of the step to move first and the reference of the
            // step to place it before second.
            stream.MoveStep(c.Reference, a.Reference);

            Assert.Same(c, stream.First);
            Assert.Null(c.Input);
            Assert.Same(b, c.GetLast());
        }
    }
}
