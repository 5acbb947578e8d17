using System;
using System.Collections.Generic;
using InstantBoost;
using LorvoTia.Core.Helpers;
using Xunit;

namespace LorvoTia.Tests.InstantBoost
{
    // the host's switches are static
    [Collection("BoostHost")]
    public class InstantBoostTests
    {
        internal static void ParseHostArguments(string arguments)
        {
            InstantBoostHost.Program.services = InstantBoostHost.Program.startup = InstantBoostHost.Program.power = false;
            InstantBoostHost.Program.gamemode = InstantBoostHost.Program.prioritize = false;
            InstantBoostHost.Program.ParseArguments(arguments.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void HostArguments_AreTheEnabledCategoriesTheHostReads()
        {
            // the categories InstantBoostBase offers
            List<InstantBoostCategory> categories = InstantBoostCategory.Offered();
            categories[1].IsActive = false;
            try
            {
                Assert.Equal("services power ", InstantBoostCategory.HostArguments(categories));
                Assert.False(bool.Parse(AppSettings.GetSetting("InstantBoost.startup")));

                ParseHostArguments(InstantBoostCategory.HostArguments(categories));
                Assert.True(InstantBoostHost.Program.services);
                Assert.False(InstantBoostHost.Program.startup);
                Assert.True(InstantBoostHost.Program.power);
                Assert.False(InstantBoostHost.Program.gamemode);
            }
            finally
            {
                categories[1].IsActive = true;
            }
        }
    }
}
