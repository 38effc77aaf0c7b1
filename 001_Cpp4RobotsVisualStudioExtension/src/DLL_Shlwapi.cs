using System;
using System.Text;
using System.Runtime.InteropServices;

//
// -------------------------- Shlwapi.dll export functions ----------------
//

public static class DLL_Shlwapi
{
    //-----------------------------------------
    // PathRemoveFileSpec
    //-----------------------------------------
    [DllImport("Shlwapi.dll")]
    public static extern Int32 PathRemoveFileSpec(
            System.Text.StringBuilder sPath                     /* Full path of file */
            );



    //-----------------------------------------
    // PathStripPath
    //-----------------------------------------
    [DllImport("Shlwapi.dll")]
    public static extern Int32 PathStripPath(
            System.Text.StringBuilder sPath                     /* Full path of file */
            );



};
