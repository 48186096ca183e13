using System;
using System.IO;
using drabetia.share.utils;
using Xunit;

namespace LORSADEX.Tests
{
    public class SettingsTests : IDisposable
    {
        // Used the way the program's config classes use CSerialize.
        [Serializable]
        public class TestSettings_Serializable : CSerialize
        {
            public string Name = null;
            public int Count = 7;
            public override int versionCurrent() { return 3; }
        }

        private readonly string dir = Path.Combine(Path.GetTempPath(), "lorsadex-settings-" + Guid.NewGuid().ToString("N"));
        private readonly string path;
        private int verifiedVersion = -1;

        public SettingsTests()
        {
            Directory.CreateDirectory(dir);
            path = Path.Combine(dir, "settings.cfg");
        }

        public void Dispose() { Directory.Delete(dir, true); }

        private void OnVerify(CSerialize serialize, int version)
        {
            verifiedVersion = version;
            if (version <= 0)
                ((TestSettings_Serializable)serialize).Name = "default";
        }

        [Fact]
        public void MissingFileGivesDefaults()
        {
            var s = CSerialize.Load<TestSettings_Serializable>(path, OnVerify);
            Assert.Equal(0, verifiedVersion);
            Assert.Equal(0, s.version);
            Assert.Equal("default", s.Name);
        }

        [Fact]
        public void SaveThenLoadGivesValuesAndVersion()
        {
            var s = new TestSettings_Serializable { Name = "saved", Count = 42 };
            s.Save(path, s);
            Assert.True(File.Exists(Path.ChangeExtension(path, CSerialize.FileExtensionJson)));

            var loaded = CSerialize.Load<TestSettings_Serializable>(path, OnVerify);
            Assert.Equal(3, verifiedVersion);
            Assert.Equal(3, loaded.version);
            Assert.Equal("saved", loaded.Name);
            Assert.Equal(42, loaded.Count);
        }

        [Fact]
        public void BrokenFileIsDeletedAndDefaultsLoad()
        {
            string json = Path.ChangeExtension(path, CSerialize.FileExtensionJson);
            File.WriteAllText(json, "{ broken");

            var s = CSerialize.Load<TestSettings_Serializable>(path, OnVerify);
            Assert.False(File.Exists(json));
            Assert.Equal(0, verifiedVersion);
            Assert.Equal("default", s.Name);
        }
    }
}
