using System;

//
// -------------------------- Constant values --------------------------
//

// TargetDevice Callback Constant
internal static class Constant_CallbackType
{
    /// <summary>
    /// Values passed to Callback_Engine by the native engine. They must match the engine's
    /// numbering.
    /// </summary>
    public const Int32 E_CallbackType_None = 0;
    public const Int32 E_CallbackType_Device_LegoEV3_Connect = 1;
    public const Int32 E_CallbackType_Device_LegoEV3_Disconnect = 2;

};

// Command ID
internal static class Constant_CommandID
{
    /// <summary>
    /// Must match the IDs in the command table of the menu resource. Changing one here without
    /// changing the table leaves the menu item without a handler.
    /// </summary>
    public const Int32 CMD_ID_EV3Connect = 0x100;
    public const Int32 CMD_ID_EV3Disconnect = 0x101;

    public const Int32 CMD_ID_EV3CompileOne = 0x102;
    public const Int32 CMD_ID_EV3Build = 0x103;

    public const Int32 CMD_ID_EV3DownloadApp = 0x104;
    public const Int32 CMD_ID_EV3RunApp = 0x105;
    public const Int32 CMD_ID_EV3StopApp = 0x106;
    public const Int32 CMD_ID_EV3DeleteApp = 0x107;

    public const Int32 CMD_ID_EV3DlgFileExplorer = 0x108;
    public const Int32 CMD_ID_EV3Settings = 0x109;
    public const Int32 CMD_ID_EV3Doc = 0x10A;

    public const Int32 CMD_ID_EV3CompileOne_SolutionMenu = 0x10B;

    /// <summary>
    /// Placed after 0x10B rather than next to Build, so that the existing IDs keep their values.
    /// </summary>
    public const Int32 CMD_ID_EV3Rebuild = 0x10C;
};


// Target extension
internal static class Constant_TargetExt
{
    /// <summary>
    /// $(TargetExt) of an EV3 program. It tells an EV3 project from any other C++ project.
    /// </summary>
    public const string TargetExt_LegoEV3 = ".elf";

    public static bool isProject_Cpp4Robots(string inTargetExt)
    {
        return string.Equals(inTargetExt, TargetExt_LegoEV3, StringComparison.OrdinalIgnoreCase);
    }
};


// Target Device Type
internal static class Constant_TargetDeviceType
{
    public const Int32 E_TargetDeviceType_None = 0;
    /// <summary>
    /// Passed as inTargetDeviceType to every Exp_ engine call.
    /// </summary>
    public const Int32 E_TargetDeviceType_LegoEV3 = 1;
};

//
// Callback function type definition
//
public delegate void Callback_Engine(
            Int32 inCallbackType /* Callback Type */
            );


// Progress Type
internal static class Constant_ProgressType
{
    public const Int32 E_ProgressType_None = 0;
    public const Int32 E_ProgressType_Download = 1;
    public const Int32 E_ProgressType_Upload = 2;
};

//
// Directory for include header
//
internal static class Constant_Directory_IncludeHeader
{
    /// <summary>
    /// The same path with both separators, lower case: a project's include directory that
    /// contains either one already holds the robot API include folder.
    /// </summary>
    public const string IncludeHeader_LegoEV3_Backslash = "targetdevice\\lego\\ev3\\api\\include";
    public const string IncludeHeader_LegoEV3_Slash = "targetdevice/lego/ev3/api/include";
};
