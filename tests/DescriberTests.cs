/*
 * Checks that both logos from the describer begin with the eight-byte PNG signature.
 */
using System.Linq;
using Xunit;

namespace ConnectorProjectWorks.Tests
{
	public class DescriberTests
	{
		static readonly byte[] PNG_SIGNATURE = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

		[Fact]
		public void Both_logos_load_as_png_bytes()
		{
			var describer = new ProjectWorksDescriber();
			var log = new Harness.Log();

			// Take(8) compares only the first eight bytes; a null logo makes the comparison fail
			// instead of throwing.
			Assert.Equal(PNG_SIGNATURE, describer.GetLogoSmall(log)?.Take(8));
			Assert.Equal(PNG_SIGNATURE, describer.GetLogoLarge(log)?.Take(8));
		}
	}
}
