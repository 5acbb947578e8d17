/*
 * Tests the state of the single Protector instance. Without a store licence it is Locked, and the
 * ForceSale flag changes only the sale it shows, even with ForceFree set.
 */
using System.Reflection;
using LorvoTia.Core.Helpers;
using SmartProtect;
using Xunit;

namespace LorvoTia.Tests.SmartProtect
{
    public class ProtectorTests
    {
        /// <summary>
        /// Protector is one instance per process and works its state out on the first read: forget it so this read counts.
        /// </summary>
        private static Protector.eProtectState FreshState()
        {
            // Clears the private _State field by reflection so the next State read computes it
            // again, instead of returning a value cached by an earlier read.
            typeof(Protector).GetField("_State", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Protector.Instance, null);
            return Protector.Instance.State;
        }

        [Fact]
        public void State_IsLockedWithoutStoreLicence_AndForceSaleOnlyLocksAndShowsTheSale()
        {
            Assert.Equal(Protector.eProtectState.Locked, FreshState());

            Globals.CommandLineArgs.ForceSale = true;
            // ForceFree is set as well, yet the state below stays Locked.
            Globals.CommandLineArgs.ForceFree = true;
            try
            {
                Assert.Equal(Protector.eProtectState.Locked, FreshState());
                Assert.True(Protector.Instance.IsOnSale);
                // ForceSale turns the sale on with a 20 percent discount.
                Assert.Equal(20, Protector.Instance.DiscountPercentage);
            }
            finally
            {
                // These flags are global, so they are reset even when an assertion fails.
                Globals.CommandLineArgs.ForceSale = false;
                Globals.CommandLineArgs.ForceFree = false;
            }
        }
    }
}
