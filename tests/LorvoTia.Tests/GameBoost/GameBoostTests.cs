using System.Collections.Generic;
using GameBoost;
using LorvoTia.Tests.InstantBoost;
using Xunit;

namespace LorvoTia.Tests.GameBoost
{
    [Collection("BoostHost")]
    public class GameBoostTests
    {
        [Fact]
        public void HostArguments_AreTheEnabledCategoriesTheHostReads()
        {
            // the categories GameBoostBase offers
            List<GameBoostCategory> categories = GameBoostCategory.Offered();
            categories[3].IsActive = false;
            try
            {
                Assert.Equal("services startup power prioritize ", GameBoostCategory.HostArguments(categories));

                InstantBoostTests.ParseHostArguments(GameBoostCategory.HostArguments(categories));
                Assert.True(InstantBoostHost.Program.services);
                Assert.True(InstantBoostHost.Program.startup);
                Assert.True(InstantBoostHost.Program.power);
                Assert.False(InstantBoostHost.Program.gamemode);
                Assert.True(InstantBoostHost.Program.prioritize);
            }
            finally
            {
                categories[3].IsActive = true;
            }
        }
    }
}
