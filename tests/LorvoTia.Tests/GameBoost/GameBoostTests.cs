using System;
using System.Linq;
using GameBoost;
using GameBoost.Interfaces;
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
            // the categories GameBoostBase offers: every type
            GameBoostCategory[] categories = Enum.GetValues<IDetailCtrlItem.eDetailType>().Select(t => new GameBoostCategory(t)).ToArray();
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
