using System;
using System.Text;
using System.Runtime.InteropServices;

//
// -------------------------- Kernel32.dll export functions ----------------
//

public static class DLL_Kernel32
{
    //-----------------------------------------
    // SetDllDirectory
    //-----------------------------------------
    [DllImport("Kernel32.dll")]
    public static extern Int32 SetDllDirectory(
        string sPathName                          /* Directory path */
        );


    //-----------------------------------------
    // GetPrivateProfileString
    //-----------------------------------------

    [DllImport("Kernel32.dll")]
    public static extern Int32 GetPrivateProfileString(
        string Section,     //Section name
        string Key,         //Key name
        string Default,     //Default Value: null
        System.Text.StringBuilder RetVal,   //Destination
        Int32 Size,         //Value size
        string FilePath     //INI file path
        );



};
