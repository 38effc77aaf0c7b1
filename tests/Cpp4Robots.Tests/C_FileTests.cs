/*
 * Gives each test a throwaway folder of source files and C_File objects loaded from them the way
 * the build loads project files, then checks how C_File finds includes and compares files.
 * SourceFolder creates a uniquely named folder under the temp path for each instance and deletes
 * it with all its contents in Dispose, which xUnit calls after each test. Write overwrites a file
 * and returns a newly loaded C_File, so the size and hash match the new text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cpp4RobotsVisualStudioExtension;
using Xunit;

namespace Cpp4Robots.Tests
{
    /// <summary>
    /// A temporary folder of source files, and C_File objects made from them as the build makes them.
    /// </summary>
    public abstract class SourceFolder : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps tests from sharing files, even when they run in
        /// parallel.
        /// </summary>
        protected readonly string m_Dir = Path.Combine(Path.GetTempPath(), "Cpp4Robots.Tests." + Guid.NewGuid().ToString("N"));

        protected SourceFolder()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        internal C_File Write(string inName, string inText)
        {
            File.WriteAllText(Path.Combine(m_Dir, inName), inText);
            return Load(inName);
        }

        internal C_File Load(string inName)
        {
            C_File tFile = new C_File();
            tFile.m_Name = inName;
            tFile.m_PathName = Path.Combine(m_Dir, inName);
            tFile.m_Type = C_File.Get_FileType(inName);
            // Size and hash are read at load time, so an object keeps the state the file had when
            // it was loaded.
            tFile.m_Size = new FileInfo(tFile.m_PathName).Length;
            tFile.Set_Hash();
            return tFile;
        }
    }

    public class C_FileTests : SourceFolder
    {
        [Fact]
        public void IncludeScan_FindsExistingNames_NestedOnce()
        {
            Write("a.h", "#include \"e.h\"\n#include <b.h>\n");
            Write("b.h", "int b;\n");
            Write("c.h", "int c;\n");
            Write("d.h", "int d;\n");
            Write("e.h", "int e;\n");
            C_File tMain = Write("main.c",
                  "#include \"a.h\"\n"
                + "#include <b.h>\n"
                + "#include \"./c.h\"\n"
                + "#include \"missing.h\"\n"
                + "   #  include \"d.h\"\n"
                + "int main() { return 0; }\n");

            List<C_File> tIncludes = new List<C_File>();
            // false lists direct includes only, in file order: quoted and angled forms both count,
            // a name with no file on disk is left out, and spaces before and after '#' are
            // accepted.
            Assert.True(tMain.Get_IncludeFiles(ref tIncludes, false));
            Assert.Equal(new[] { "a.h", "b.h", "c.h", "d.h" }, tIncludes.Select(tFile => tFile.m_Name));
            // The path joins the folder and the bare name with a backslash, so the "./" prefix
            // does not reach it.
            Assert.Equal(m_Dir + "\\c.h", tIncludes[2].m_PathName);
            Assert.Equal(C_File.E_FileType.FileType_h, tIncludes[0].m_Type);

            // The list is passed again without clearing, so the assert expects each call to leave
            // only its own result; nested order is not fixed, hence the sort.
            Assert.True(tMain.Get_IncludeFiles(ref tIncludes, true));
            Assert.Equal(new[] { "a.h", "b.h", "c.h", "d.h", "e.h" }, tIncludes.Select(tFile => tFile.m_Name).OrderBy(tName => tName));

            // Guarded headers that include each other.
            Write("e.h", "#include \"a.h\"\n");
            // a.h and e.h now include each other; the scan must end and still list each header
            // once.
            Assert.True(tMain.Get_IncludeFiles(ref tIncludes, true));
            Assert.Equal(new[] { "a.h", "b.h", "c.h", "d.h", "e.h" }, tIncludes.Select(tFile => tFile.m_Name).OrderBy(tName => tName));
        }

        [Fact]
        public void Equality_SameContentAndPath_ChangedContentDiffers()
        {
            C_File tFirst = Write("main.c", "int a;\n");
            // Two objects loaded separately compare equal, so == compares values rather than
            // references; after the text changes, the earlier object no longer equals a new load.
            Assert.True(tFirst == Load("main.c"));

            Write("main.c", "int b;\n");
            Assert.True(tFirst != Load("main.c"));
        }
    }
}
