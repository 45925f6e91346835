/*
 * Holds one static integer ID, shared process-wide, starting at zero.
 */
using PrideRen;
using AlfaCore;
using QuanoLix;
using ITPlanSolution;
namespace ITPlan
{
    public class SystemRT
    {
    public static int ID = 0;
    

}
}
