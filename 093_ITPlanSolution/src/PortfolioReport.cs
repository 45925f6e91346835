/*
 * Portfolio report choices: sources for item icons and shapes, and a byte-sized report type,
 * standard or designed background.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using System;

namespace ITPlanSolution
{
   public enum PortfolioItemIconSource
   {
      Object = 0,
      Query = 1
   }

   public enum PortfolioItemShapeSource
   {
      ReportDefinition = 0,
      Query = 1
   }

   public enum PortfolioReportType : byte
   {
      Standard = 1,
      DesignedBackground = 2
   }
}
