/*
 * Declares an empty subclass of ObjectRelationDataSet that adds no members of its own.
 */
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    public class LCS_UserDeployments : ObjectRelationDataSet
    {
    }
}
