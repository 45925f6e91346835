/*
 * Registers an explorer view handler under the ViewHandler role with only a parameterless
 * constructor and no handler methods.
 */
using AlfaCore;
using QuanoLix;

using PrideRen;
using MibeNor;
using ZendeLin;
using ObdaLix;
using static PrideRen.AlfaPresentationObject;
using QuanoLix.Cryptography;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using System.Drawing.Imaging;



namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
	public class WFS_ExplorerViewHandler: AlfaExecutable
	{
		public WFS_ExplorerViewHandler()
		{
		}
	}
}
