/*
 * Checks how GCC_Build splits one line of GCC output into file, line number, message and error
 * type, first for compile lines and then for link lines. Each parse returns true for a line it
 * recognises and fills the ref values, and returns false for a line that matches neither form.
 */
using Cpp4RobotsVisualStudioExtension;
using Xunit;

namespace Cpp4Robots.Tests
{
    public class GCC_BuildTests
    {
        [Fact]
        public void Compile_ErrorAndWarningLines_KeepDriveLetterPath()
        {
            // The ref values are reused across the asserts, so each true parse must overwrite all
            // of them.
            string tFile = null, tText = null;
            uint tLine = 0;
            GCC_Build.E_ErrorType tType = GCC_Build.E_ErrorType.Err_Type_None;

            // The colon after the drive letter is not a separator: the file keeps "C:", column 5
            // is dropped, and the message keeps the space that follows the colon.
            Assert.True(GCC_Build.Output_ParseString_Compile(@"C:\prj\main.c:12:5: error: 'x' undeclared", ref tFile, ref tLine, ref tText, ref tType));
            Assert.Equal(@"C:\prj\main.c", tFile);
            Assert.Equal(12u, tLine);
            Assert.Equal(" error: 'x' undeclared", tText);
            Assert.Equal(GCC_Build.E_ErrorType.Err_Type_Error, tType);

            Assert.True(GCC_Build.Output_ParseString_Compile(@"D:\prj\motor.cpp:7:1: warning: unused variable 'y'", ref tFile, ref tLine, ref tText, ref tType));
            Assert.Equal(@"D:\prj\motor.cpp", tFile);
            Assert.Equal(7u, tLine);
            Assert.Equal(" warning: unused variable 'y'", tText);
            Assert.Equal(GCC_Build.E_ErrorType.Err_Type_Warning, tType);

            // A relative path with forward slashes parses the same way.
            Assert.True(GCC_Build.Output_ParseString_Compile("src/main.c:12:5: error: 'x' undeclared", ref tFile, ref tLine, ref tText, ref tType));
            Assert.Equal("src/main.c", tFile);
            Assert.Equal(12u, tLine);
            Assert.Equal(" error: 'x' undeclared", tText);

            // An include trace that ends at a location and a driver error with no line number are
            // both rejected.
            Assert.False(GCC_Build.Output_ParseString_Compile(@"In file included from C:\prj\main.c:3:", ref tFile, ref tLine, ref tText, ref tType));
            Assert.False(GCC_Build.Output_ParseString_Compile("arm-none-linux-gnueabi-gcc: error: motor.c: No such file or directory", ref tFile, ref tLine, ref tText, ref tType));
        }

        [Fact]
        public void Link_UndefinedMultipleAndNotRecognized_AreErrors()
        {
            string tFile = null, tText = null;
            uint tLine = 0;
            GCC_Build.E_ErrorType tType = GCC_Build.E_ErrorType.Err_Type_None;

            // Link messages lose the leading space, and "Undefined reference" with a capital U
            // still counts as an error.
            Assert.True(GCC_Build.Output_ParseString_Link("C:/prj/main.c:42: Undefined reference to `Motor_Run'", ref tFile, ref tLine, ref tText, ref tType));
            Assert.Equal("C:/prj/main.c", tFile);
            Assert.Equal(42u, tLine);
            Assert.Equal("Undefined reference to `Motor_Run'", tText);
            Assert.Equal(GCC_Build.E_ErrorType.Err_Type_Error, tType);

            // Without a line number the object file becomes the file and the line is 0.
            Assert.True(GCC_Build.Output_ParseString_Link("motor.o: multiple definition of `Speed'", ref tFile, ref tLine, ref tText, ref tType));
            Assert.Equal("motor.o", tFile);
            Assert.Equal(0u, tLine);
            Assert.Equal("multiple definition of `Speed'", tText);
            Assert.Equal(GCC_Build.E_ErrorType.Err_Type_Error, tType);

            Assert.True(GCC_Build.Output_ParseString_Link("data.o: file not recognized: File format not recognized", ref tFile, ref tLine, ref tText, ref tType));
            Assert.Equal("data.o", tFile);
            Assert.Equal("file not recognized: File format not recognized", tText);
            Assert.Equal(GCC_Build.E_ErrorType.Err_Type_Error, tType);

            // The final collect2 status line is rejected, and the type goes back to None even
            // though the previous parse set it to Error.
            Assert.False(GCC_Build.Output_ParseString_Link("collect2: ld returned 1 exit status", ref tFile, ref tLine, ref tText, ref tType));
            Assert.Equal(GCC_Build.E_ErrorType.Err_Type_None, tType);
        }
    }
}
