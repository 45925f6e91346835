using AlfaCore;
using PrideRen;
using Xunit;

namespace Consoles.Tests
{
	/// <summary>
	/// The core's part of the console jobs that holds without a repository; the rest is
	/// in Repository.Tests (ConsoleJobRepositoryTests).
	/// </summary>
	public class CoreJobFaultsTests
	{
		private sealed class MappingGenerator : PubDefGeneratorBase
		{
			public MappingGenerator() : base(new AlfaPublicationGenerator(new AlfaModelSource(true)), new AlfaPublicationDef())
			{
			}

			public bool RendersThroughWeb => CanGetPresObjInstanceImageViaWeb;
		}

		/// <summary>
		/// 097 with mappings: the generator asks the publication manager whether a mapped
		/// presentation object may be rendered through the web (PubDefGeneratorBase).
		/// </summary>
		[Fact]
		public void MappedPresentationObjectIsRenderedThroughTheWebOutsideTheClient()
		{
			AlfaRunTimeEnv.AlfaMode = AlfaMode.Service;
			Assert.True(new MappingGenerator().RendersThroughWeb);
		}
	}
}
