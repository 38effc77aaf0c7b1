using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

//
// -------------------------- Cpp4Robots_Engine.dll export functions ----------------
//
//
// Cpp4Robots_Engine.dll export functions
//

public static class DLL_Cpp4Robots
{
    //---------------------------------------------------------
    // Test function - function used to test the dll
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern bool Exp_Test();


    //---------------------------------------------------------
    // Setup the basic settings - function call at start time
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_BasicSetting(
        Int32 inTargetDeviceType,           /* Target device type */
        Int32 inHWNDVSMain,                 /* HWND of Visual Studio main window */
        [MarshalAs(UnmanagedType.FunctionPtr)] Callback_Engine inCallbackFn /* Callback function */
        );

    //---------------------------------------------------------
    // This function open the device
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_OpenDevice(
        Int32 inTargetDeviceType /* Target device type */
        );

    //---------------------------------------------------------
    // This function close the device
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_CloseDevice(
        Int32 inTargetDeviceType /* Target device type */
        );


    //---------------------------------------------------------
    // This function compile the input file
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_Build_CompileFile(
         Int32 inTargetDeviceType,              /* Target device type */
         string inFileName,                     /* Input file name */
         bool isDebug                           /* true if debug build */
        );


    //---------------------------------------------------------
    // This function return the Compile Gcc build message
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_Build_GetText_Compile(
        int inTargetDeviceType,           /* Target device type */
        StringBuilder outText,            /* Get string ( outText != null for length know ) */
        ref UInt32 outTextLen,            /* Input: characters to read // Output: string length */
        ref UInt32 outErr,                /* Output: Error count */
        ref UInt32 outWarn                /* Output: Warning count */
        );

    //---------------------------------------------------------
    // This function link the input file
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_Build_Link(
         Int32 inTargetDeviceType,         /* Target device type */
         bool isDebug                      /* true if debug build */
        );


    //---------------------------------------------------------
    // This function returned the Link Gcc build message
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_Build_GetText_Link(
        int inTargetDeviceType,           /* Target device type */
        StringBuilder outText,            /* Get string ( outText != null for length know ) */
        ref UInt32 outTextLen,            /* Input: characters to read // Output: string length */
        ref UInt32 outErr,                /* Output: Error count */
        ref UInt32 outWarn                /* Output: Warning count */
        );

    //---------------------------------------------------------
    // This function set the project directory
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_SetProjectDir(
        Int32 inTargetDeviceType,
        string inDir
        );

    //---------------------------------------------------------
    // This function set the project name
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_SetProjectName(
        Int32 inTargetDeviceType,
        string inName
        );

    //---------------------------------------------------------
    // This function set the build Output directory
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_Build_SetOutputDir(
        Int32 inTargetDeviceType,
        string inDir
        );

    //---------------------------------------------------------
    // This function set the build Output FileName
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_Build_SetOutputFile(
        Int32 inTargetDeviceType,
        string inFileName
        );

    //---------------------------------------------------------
    // This function set the build Intermediate directory
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_Build_SetIntermediateDir(
        Int32 inTargetDeviceType,
        string inDir
        );

    //---------------------------------------------------------
    // This function download all project output files
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_DownloadFiles_ProjectOutput(
        Int32 inTargetDeviceType,
        string[] inFiles,
        UInt32 inCount
        );

    //---------------------------------------------------------
    // This function Run Application in the device
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_RunApplication(Int32 inTargetDeviceType);

    //---------------------------------------------------------
    // This function Stop Application in the device
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_StopApplication(Int32 inTargetDeviceType);

    //---------------------------------------------------------
    // This function remove the file from Intermediate and output directory
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_Build_CleanSourceFile(
        Int32 inTargetDeviceType,
        string inSrcFile
        );

    //---------------------------------------------------------
    // This function remove output file
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_Build_CleanOutputFile(
        Int32 inTargetDeviceType
        );

    //---------------------------------------------------------
    // This function get Progress value in percent
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_GetProgress(
        Int32 inTargetDeviceType,
        Int32 inProgressType
        );

    //---------------------------------------------------------
    // Delete downloaded application files in target device
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_DeleteApplicationFiles(
        Int32 inTargetDeviceType
        );

    //---------------------------------------------------------
    // Documentation Run
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_DocumentationRun(
        Int32 inTargetDeviceType
        );

    //---------------------------------------------------------
    // File Explorer
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_DlgFileExplorer(
        Int32 inTargetDeviceType
        );

    //---------------------------------------------------------
    // Setup dialog
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_DlgSettings(
        Int32 inTargetDeviceType
        );

    //---------------------------------------------------------
    // Event AfterOpenSolution
    //---------------------------------------------------------
    [DllImport("Cpp4Robots_Engine.dll")]
    public static extern Int32 Exp_Event_AfterOpenSolution();

};
