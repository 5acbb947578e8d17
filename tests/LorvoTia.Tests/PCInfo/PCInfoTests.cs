using Xunit;

namespace LorvoTia.Tests.PCInfo
{
    public class PCInfoTests
    {
        /// <summary>
        /// PCInfoBase itself is a SmartToolBase (WPF-typed members) and reads WMI, so only its texts are reachable here.
        /// </summary>
        [Fact]
        public void Texts_ResolveFromTheEmbeddedResources()
        {
            Assert.Equal("System info", global::PCInfo.Properties.Resources.SmartToolName);
            Assert.Equal("SMART - System Report", global::PCInfo.Properties.Resources.Headline);
        }
    }
}
