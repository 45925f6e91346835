/*
 * Outcome of a decision tree step: go on, finish or fail, with values starting at 1.
 */
namespace PrideRen
{
	public enum DecisionTreeNextState
	{
		Next = 1,
		Finish = 2,
		Failed = 3
	}
}
