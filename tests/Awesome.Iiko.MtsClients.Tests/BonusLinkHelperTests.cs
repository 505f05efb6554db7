/*
 * Checks that BonusLinkHelper.GetGuidFromLink takes the GUID from a premium link's path, with a
 * query string after it, and throws FormatException when the path holds none.
 */
using System;
using Awesome.Iiko.MtsClients.Helpers;
using Xunit;

namespace Awesome.Iiko.MtsClients.Tests
{
    public sealed class BonusLinkHelperTests
    {
        [Fact]
        public void GetGuidFromLink_GivesGuid_AndThrowsWithoutOne()
        {
            Assert.Equal(Guid.Parse("3f2b8c1e-5a4d-4e7f-9b21-0c6d8e9fa123"),
                BonusLinkHelper.GetGuidFromLink("https://premium.mts.ru/p/3f2b8c1e-5a4d-4e7f-9b21-0c6d8e9fa123?from=pos"));
            Assert.Throws<FormatException>(() => BonusLinkHelper.GetGuidFromLink("https://premium.mts.ru/p/"));
        }
    }
}
