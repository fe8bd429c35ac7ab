/*
 * Tests that IniFile loads, edits and saves files while keeping lines it did not touch. Each test
 * instance gets its own GUID-named temp path, and Dispose deletes that file afterwards.
 */
using System;
using System.IO;
using System.Text;
using LORVIVIO.Base.IO;
using Xunit;

namespace LORVIVIO.Tests
{
    public class IniFileTests : IDisposable
    {
        private readonly String m_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

        public void Dispose()
        {
            File.Delete(this.m_Path);
        }

        [Fact]
        public void SetValueReplacesOrAddsAndSaveKeepsTheRest()
        {
            // The file is written as UTF-16 and includes a comment, spaces around "=" and a blank
            // line between sections, so the test can show that all of these survive a save.
            File.WriteAllLines(this.m_Path, new[] { "; settings", "[Main]", "Name = one", "", "[rssettings]", "RebuildMenus=false", "Other=1" },
                Encoding.Unicode);

            IniFile file = IniFile.Load(this.m_Path);
            // Lookup ignores case in both key and section: "name" in "main" finds Name under
            // [Main].
            Assert.Equal("one", file.GetValue("name", "main"));
            file.SetValue("RebuildMenus", "RsSettings", "true");
            file.SetValue("Added", "Main", "2");
            file.SetValue("Key", "New", "3");
            file.Save(this.m_Path, IniFileSaveOption.None);

            // The existing key is changed in place, a new key goes at the end of its section
            // before the blank line, and a new section is added after a blank line.
            Assert.Equal(new[] { "; settings", "[Main]", "Name = one", "Added=2", "", "[rssettings]", "RebuildMenus=true", "Other=1", "", "[New]", "Key=3" },
                File.ReadAllLines(this.m_Path, Encoding.Unicode));
            // 0xFF is the first byte of the UTF-16 little-endian byte order mark, so a save with
            // IniFileSaveOption.None keeps the file's encoding.
            Assert.Equal(0xFF, File.ReadAllBytes(this.m_Path)[0]);
            IniFile reloaded = IniFile.Load(this.m_Path);
            Assert.Equal(new[] { "RebuildMenus", "Other" }, reloaded.GetValues("RsSettings").Keys);
            Assert.Null(reloaded.GetValue("Missing", "Main"));
        }

        [Fact]
        public void MissingFileLoadsEmpty()
        {
            // Loading a path with no file gives an empty IniFile. Saving it writes only the new
            // section, with no leading blank line.
            IniFile file = IniFile.Load(this.m_Path);
            Assert.Empty(file.GetValues("Main"));
            file.SetValue("Key", "Main", "value");
            file.Save(this.m_Path, IniFileSaveOption.None);
            Assert.Equal(new[] { "[Main]", "Key=value" }, File.ReadAllLines(this.m_Path));
        }
    }
}
