using Syncfusion.DocIO.DLS;
using System;
using System.Drawing;

namespace PrideRen
{
    public partial class DataSetPDFExporter
    {
        /// <summary>
        /// Adds the data set table to the section that holds the paragraph the factory creates.
        /// Inferred from Export, which builds the table section by section with CreateWordContent
        /// (so the factory's paragraph only locates the section); returns the client height it filled.
        /// </summary>
        protected override float AddContent(Func<IWParagraph> aPageFactory, SizeF aClientSizeInLowResolutionPoints)
        {
            IEntity e = aPageFactory();
            while (e != null && !(e is IWSection))
            {
                e = e.Owner;
            }
            IWSection section = e as IWSection;
            if (section == null || _pageSetup == null)
                return 0;
            CreateWordContent(section);
            return aClientSizeInLowResolutionPoints.Height;
        }
    }
}
