using System.IO;
using drabetia.share.utils;
using Xunit;

namespace LORSADEX.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Placeholder() { Assert.True(true); }
    }
}
