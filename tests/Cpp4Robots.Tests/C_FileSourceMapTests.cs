/*
 * Checks that C_FileSourceMap reports main.c as changed on its first pass, on any pass after
 * main.c or a header it reaches directly or through another header changes, and after its mark is
 * set to 0, but not on a pass where nothing changed.
 */
using Cpp4RobotsVisualStudioExtension;
using Xunit;

namespace Cpp4Robots.Tests
{
    public class C_FileSourceMapTests : SourceFolder
    {
        private readonly C_FileSourceMap m_Map = new C_FileSourceMap();

        /// <summary>
        /// One build pass over main.c, with a new mark, as the build does it.
        /// </summary>
        private bool isChanged_NextPass()
        {
            // The mark is raised before each check, in the same order Build uses.
            m_Map.SetCurrentMark(m_Map.GetCurrentMark() + 1);
            return m_Map.isFileChanged(Load("main.c"), true);
        }

        [Fact]
        public void Source_ChangedWhenNew_OrWhenItsHeadersChange()
        {
            Write("e.h", "int e;\n");
            Write("a.h", "#include \"e.h\"\n");
            Write("main.c", "#include \"a.h\"\nint main() { return 0; }\n");

            Assert.True(isChanged_NextPass());
            Assert.False(isChanged_NextPass());

            Write("a.h", "#include \"e.h\"\nint a;\n");
            Assert.True(isChanged_NextPass());
            Assert.False(isChanged_NextPass());

            Write("e.h", "int e2;\n");
            Assert.True(isChanged_NextPass());
            Assert.False(isChanged_NextPass());

            // Both headers of a guarded include cycle edited before one build.
            Write("a.h", "#include \"e.h\"\nint a2;\n");
            Write("e.h", "#include \"a.h\"\nint e3;\n");
            // The include cycle must neither loop forever nor hide the change: one pass reports it
            // and the next does not.
            Assert.True(isChanged_NextPass());
            Assert.False(isChanged_NextPass());
        }

        [Fact]
        public void Source_MarkedZero_IsChangedOnNextPass()
        {
            Write("main.c", "int main() { return 0; }\n");
            Assert.True(isChanged_NextPass());

            // Setting mark 0 is what Build does after a failed compile, and it yields exactly one
            // more changed pass.
            m_Map.SetCurrentMarkFile(Load("main.c").m_PathName, 0);
            Assert.True(isChanged_NextPass());
            Assert.False(isChanged_NextPass());
        }
    }
}
