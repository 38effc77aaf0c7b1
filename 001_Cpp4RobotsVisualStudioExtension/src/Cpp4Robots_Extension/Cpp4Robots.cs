/*
 * Sets up the EV3 tooling inside Visual Studio as a singleton built by Initialize. The constructor
 * first finds the native engine directory and proves that the engine DLL loads from it, and only
 * then wires up solution events, the shell window wrappers and the EV3 menu commands. CTOR_Init
 * reads the directory from a registry fallback chain, points the DLL search path at it and calls
 * Exp_Test. If that fails, it asks the user for a path and saves it to the registry, repeating
 * until the probe works or the user cancels. Solution-open and project-open events push the engine
 * include directories into every project again.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using Process = System.Diagnostics.Process;

using EnvDTE;
using EnvDTE100;
using EnvDTE90;

using Cpp4RobotsVisualStudioExtension;
using Solution = Cpp4RobotsVisualStudioExtension.Solution;

namespace Cpp4Robots_Extension
{    
    //
    // -------------------------- Main Cpp4Robots Extension -----------------------------
    //

    internal sealed class Cpp4Robots : IVsSolutionEvents3, IVsSolutionEvents2
    {
        //
        // -------------------------- Class members --------------------------
        //

        private readonly Package m_Package = null;

        /// <summary>
        /// The three window wrappers are created in CTOR_Init and passed to the Cpp4LegoEV3
        /// constructor, so CTOR_Init must finish before Create_Extension_LegoEV3 runs.
        /// </summary>
        private Window_Output m_Wnd_Output = null;
        private Window_StatusBar m_Wnd_StatusBar = null;
        private Window_ErrorList m_Wnd_ErrorList = null;

        /// <summary>
        /// Comes from the registry, the built-in default or the user's prompt answer. It is used
        /// both as the DLL search directory and as the base for the include headers added to
        /// projects.
        /// </summary>
        private string m_Cpp4RobotsEngine_Dir = null;
        private EnvDTE.DTE m_DTE = null;
        private Solution m_Solution = null;
        /// <summary>
        /// Created at most once by Create_Extension_LegoEV3. It is the target of every menu command
        /// handler registered in Set_CmdHandler_LegoEV3.
        /// </summary>
        private Cpp4LegoEV3 m_Extension_LegoEV3 = null;
        /// <summary>
        /// Stays 0 when no suitable window is found by walking the ActiveWindow chain in CTOR_Init.
        /// </summary>
        private Int32 m_HWND_VisualStudio_Main = 0;

        /// <summary>
        /// Command menu group (command set GUID).
        /// </summary>
        private static readonly Guid CommandSet = new Guid("90a70b64-7c9f-46be-b74f-2a0bae52facf");

        //
        // -------------------------- Constructor --------------------------
        //

        /// <summary>
        /// Initializes a new instance of the <see cref="Cpp4Robots"/> class.
        /// Adds our command handlers for menu (commands must exist in the command table file)
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        private Cpp4Robots(Package package, EnvDTE.DTE dte)
        {
            //
            // Error handling
            //
            if (package == null)
            {
                throw new ArgumentNullException("Package Error");
            }
            // The package must be stored before CTOR_Init, because the ServiceProvider property
            // and the Solution and window wrappers all read m_Package.
            m_Package = package;

            if (dte == null)
            {
                throw new ArgumentNullException("DTE Error");
            }
            m_DTE = dte;

            //
            // Initialize Cpp4Robots_Engine.dll
            // - It is done on each construct
            //

            //
            // Get Engine directory
            //
            if(! CTOR_Init())
            {
                // CTOR_Init returns false when the user cancels the path prompt. Throwing here
                // means Initialize never assigns Instance.
                throw new ArgumentNullException("Cpp4Robots Init Error");
            }

            //
            // Set command handlers for EV3
            //
            OleMenuCommandService mcs = ServiceProvider.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;

            // Commands are registered only after CTOR_Init, because creating the EV3 extension
            // needs the window wrappers and m_Solution that CTOR_Init builds.
            Set_CmdHandler_LegoEV3(mcs);

            // Init runs after the handlers are set, so by then the extension already holds the
            // DTE, the solution helper, the parent and both connect commands.
            m_Extension_LegoEV3.Init();
        }

        /// <summary>
        /// Gets the instance of the command.
        /// </summary>
        public static Cpp4Robots Instance
        {
            get;
            // Assigned only by Initialize. Each call constructs a new object and reruns the full
            // engine probe and command registration.
            private set;
        }

        /// <summary>
        /// Gets the service provider from the owner package.
        /// </summary>
        private System.IServiceProvider ServiceProvider
        {
            get
            {
                // The owning package doubles as the service provider used to fetch the menu
                // command service.
                return m_Package;
            }
        }


        //
        // -------------------------- Public methods --------------------------
        //

        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        public static void Initialize(Package package, DTE dte)
        {
            Instance = new Cpp4Robots(package, dte);

        }

        /// <summary>
        /// These solution callbacks fire because CTOR_Init registers this object through
        /// AdviseSolutionEvents. Returning S_OK tells the shell the event was handled without
        /// error.
        /// </summary>
        public int OnAfterCloseSolution(object pUnkReserved)
        {
            //
            // Function call when solution is closed
            //
            return VSConstants.S_OK;
        }

        public int OnAfterClosingChildren(IVsHierarchy pHierarchy)
        {
            //
            // Function call on project closing
            //
            return VSConstants.S_OK;
        }

        public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterMergeSolution(object pUnkReserved)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterOpeningChildren(IVsHierarchy pHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Every project open re-applies the include directories to all projects, so a project
        /// added to an already open solution also gets them.
        /// </summary>
        public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            if (m_Solution != null)
            {
                m_Solution.Set_AddIncludeHeader_AllProjects(m_Cpp4RobotsEngine_Dir);
            }

            return VSConstants.S_OK;
        }

        public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            // The engine is told about the new solution before the include directories are added
            // to its projects.
            DLL_Cpp4Robots.Exp_Event_AfterOpenSolution();

            if (m_Solution != null)
            {
                m_Solution.Set_AddIncludeHeader_AllProjects(m_Cpp4RobotsEngine_Dir);
            }

            return VSConstants.S_OK;
        }

        public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            //
            // Function call before project is closing
            //
            return VSConstants.S_OK;
        }

        public int OnBeforeCloseSolution(object pUnkReserved)
        {
            //
            // Function call before that the solution is closing
            //
            return VSConstants.S_OK;
        }

        public int OnBeforeClosingChildren(IVsHierarchy pHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeOpeningChildren(IVsHierarchy pHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// pfCancel is left untouched here and in the other query handlers, so closing or unloading
        /// is never vetoed.
        /// </summary>
        public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns 0 if CTOR_Init found no document-type window with a handle.
        /// </summary>
        public Int32 get_HWND_VisualStudio_Main()
        {
            return m_HWND_VisualStudio_Main;
        }

        public String get_Cpp4RobotsEngine_Dir()
        {
            return m_Cpp4RobotsEngine_Dir;
        }

        //
        // -------------------------- Private methods --------------------------
        //
        private bool CTOR_Init()
        {
            // Set_EngineDir always leaves a non-empty path, because its last step assigns a fixed
            // default.
            Set_EngineDir();

            //
            // Set DLL search path to initialize Cpp4Robots_Engine.dll
            //
            while(true)
            {
                // The directory must be on the DLL search path before the first engine call, since
                // that first P/Invoke call is what loads Cpp4Robots_Engine.dll.
                DLL_Kernel32.SetDllDirectory(m_Cpp4RobotsEngine_Dir);

                try
                {
                    // The return value is ignored. Only an exception, such as the DLL or the entry
                    // point not being found, counts as a wrong directory.
                    DLL_Cpp4Robots.Exp_Test();
                }
                catch (Exception )
                {
                    // Interaction.InputBox returns an empty string when the user cancels, which
                    // ends the loop with failure below.
                    m_Cpp4RobotsEngine_Dir = Microsoft.VisualBasic.Interaction.InputBox(
                    "Path for Cpp4Robots Extension not exist!\n" +
                    "\n" +
                    "Enter the installation path of Cpp4Robots extension", "Cpp4Robots Extension", "", 0, 0);
                    if (string.IsNullOrEmpty(m_Cpp4RobotsEngine_Dir))
                    {
                        return false;
                    }
                    else
                    {
                        //
                        // Write Into registry in HKEY CURRENT USER
                        //
                        Microsoft.Win32.Registry.SetValue(
                        "HKEY_CURRENT_USER\\SOFTWARE\\MeltaRix\\Cpp4Robots\\Engine",
                        "InstallDir",
                        m_Cpp4RobotsEngine_Dir
                        );

                        //
                        // Write into registry in HKEY LOCAL MACHINE
                        // - Refused without administrator rights; the HKEY CURRENT USER value serves then
                        //
                        try
                        {
                            Microsoft.Win32.Registry.SetValue(
                            "HKEY_LOCAL_MACHINE\\SOFTWARE\\MeltaRix\\Cpp4Robots\\Engine",
                            "InstallDir",
                            m_Cpp4RobotsEngine_Dir
                            );
                        }
                        catch (Exception)
                        {
                        }

                        // Retries the probe with the path just entered. The loop ends only when
                        // Exp_Test succeeds or the prompt is cancelled.
                        continue;
                    }
                }

                // Reached only when Exp_Test ran without throwing.
                break;
            }

            //
            // Create Extension for solution management
            //
            m_Solution = new Solution(m_Package);
            if (m_Solution == null)
            {
                return false;
            }

            //
            // Register event listener for Visual Studio solution events
            //
            m_Solution.AdviseSolutionEvents(this);

            //
            // Get Solution directory
            //
            m_Solution.GetInfo(out C_File.m_SolutionDir);

            //
            // Create Window: Output
            //
            m_Wnd_Output = new Window_Output(m_Package, m_DTE);
            if (m_Wnd_Output == null)
            {
                return false;
            }

            //
            // Create Window: StatusBar
            //
            m_Wnd_StatusBar = new Window_StatusBar(m_Package);
            if (m_Wnd_StatusBar == null)
            {
                return false;
            }

            //
            // Create Window: Error list
            //
            m_Wnd_ErrorList = new Window_ErrorList(m_Package);
            if (m_Wnd_ErrorList == null)
            {
                return false;
            }

            //
            // Get HWND for Visual Studio main window
            //
            EnvDTE.Window tWindow = this.m_DTE.ActiveWindow;
            if (tWindow != null)
            {
                // If the active window has no handle, is not a document window, or is linked into
                // another frame, the loop follows LinkedWindowFrame until it reaches a
                // document-type window with a handle and no further linked frame. If the chain
                // runs out first, tWindow ends up null.
                if (tWindow.HWnd == IntPtr.Zero || tWindow.Type != EnvDTE.vsWindowType.vsWindowTypeDocument || tWindow.LinkedWindowFrame != null)
                {
                    do
                    {
                        tWindow = tWindow.LinkedWindowFrame;
                    } while (tWindow != null && (tWindow.HWnd == IntPtr.Zero || tWindow.Type != EnvDTE.vsWindowType.vsWindowTypeDocument || tWindow.LinkedWindowFrame != null));
                }
            }

            if (tWindow != null)
            {
                // Kept as Int32, which matches the HWND parameter type of Exp_BasicSetting.
                m_HWND_VisualStudio_Main = tWindow.HWnd.ToInt32();
            }


            //
            // Add include header directories to all projects
            //
            if(m_Solution != null)
            { 
                // Covers projects already loaded at startup. Projects opened later are handled by
                // OnAfterOpenSolution and OnAfterOpenProject.
                m_Solution.Set_AddIncludeHeader_AllProjects(m_Cpp4RobotsEngine_Dir);
            }

            return true;
        }


        //-----------------------------------------------------
        // Create_Extension_LegoEV3
        //-----------------------------------------------------
        private bool Create_Extension_LegoEV3()
        {
            // Repeated calls reuse the existing extension rather than building a second one.
            if (m_Extension_LegoEV3  != null)
            {
                return true;
            }

            m_Extension_LegoEV3 = new Cpp4LegoEV3(m_Package, m_Wnd_Output, m_Wnd_StatusBar, m_Wnd_ErrorList);
            if(m_Extension_LegoEV3 == null)
            {
                return false;
            }

            //
            // Send Object address of Visual Studio DTE interface
            // - On object construct to DLL
            //
            if(m_DTE != null)            
            { 
                // The DTE and the solution helper are passed only when present. Set_Parent always
                // runs, so the extension can reach this object's public getters.
                m_Extension_LegoEV3.Set_DTE(m_DTE);
            }
            if (m_Solution != null)
            {
                m_Extension_LegoEV3.Set_Solution(m_Solution);
            }

            m_Extension_LegoEV3.Set_Parent(this);

            return true;
        }


        //-----------------------------------------------------
        // Set_CmdHandler_LegoEV3
        //-----------------------------------------------------
        private void Set_CmdHandler_LegoEV3(OleMenuCommandService mcs)
        {
            // Without the command service, no commands are registered and the EV3 extension is not
            // created.
            if (mcs == null)
            {
                return;
            }

            if (!Create_Extension_LegoEV3())
            {
                return;
            }

            //
            // Connect | Disconnect
            //
            var cmdId_Connect = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3Connect);
            // Connect and Disconnect share Connect_Callback. Both MenuCommand objects are handed
            // to the extension so it can switch them later. Connect starts visible and enabled;
            // Disconnect starts hidden and disabled.
            var cmdConnect = new MenuCommand(this.m_Extension_LegoEV3.Connect_Callback, cmdId_Connect);
            cmdConnect.Enabled = true;
            cmdConnect.Visible = true;
            m_Extension_LegoEV3.Set_Cmd_Connect(cmdConnect);

            mcs.AddCommand(cmdConnect);


            var cmdId_Disconnect = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3Disconnect);
            var cmdDisconnect = new MenuCommand(this.m_Extension_LegoEV3.Connect_Callback, cmdId_Disconnect);
            cmdDisconnect.Enabled = false;
            cmdDisconnect.Visible = false;
            m_Extension_LegoEV3.Set_Cmd_Disconnect(cmdDisconnect);

            mcs.AddCommand(cmdDisconnect);


            //
            // EV3 Compile One
            //
            var cmdId_CompileFile = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3CompileOne);
            // This command and those that follow keep MenuCommand's default state and are not
            // passed to the extension.
            var cmdCompileFile = new MenuCommand(this.m_Extension_LegoEV3.CompileFile_Callback, cmdId_CompileFile);

            mcs.AddCommand(cmdCompileFile);


            //
            // EV3 Build
            //
            var cmdId_BuildProject = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3Build);
            var cmdBuildProject = new MenuCommand(this.m_Extension_LegoEV3.BuildProject_Callback, cmdId_BuildProject);

            mcs.AddCommand(cmdBuildProject);


            //
            // EV3 Rebuild
            //
            var cmdId_RebuildProject = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3Rebuild);
            var cmdRebuildProject = new MenuCommand(this.m_Extension_LegoEV3.RebuildProject_Callback, cmdId_RebuildProject);

            mcs.AddCommand(cmdRebuildProject);


            //
            // EV3 Download
            //
            var cmdId_DownloadApp = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3DownloadApp);
            var cmdDownloadApp = new MenuCommand(this.m_Extension_LegoEV3.DownloadApp_Callback, cmdId_DownloadApp);

            mcs.AddCommand(cmdDownloadApp);


            //
            // EV3 Run App
            //
            var cmdId_RunApp = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3RunApp);
            var cmdRunApp = new MenuCommand(this.m_Extension_LegoEV3.RunApp_Callback, cmdId_RunApp);

            mcs.AddCommand(cmdRunApp);


            //
            // EV3 Stop App
            //
            var cmdId_StopApp = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3StopApp);
            var cmdStopApp = new MenuCommand(this.m_Extension_LegoEV3.StopApp_Callback, cmdId_StopApp);

            mcs.AddCommand(cmdStopApp);



            //
            // EV3 Delete App
            //
            var cmdId_DeleteApp = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3DeleteApp);
            var cmdDeleteApp = new MenuCommand(this.m_Extension_LegoEV3.DeleteApp_Callback, cmdId_DeleteApp);

            mcs.AddCommand(cmdDeleteApp);


            //
            // EV3 File Explorer
            //
            var cmdId_DlgFileExplorer = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3DlgFileExplorer);
            var cmdDlgFileExplorer = new MenuCommand(this.m_Extension_LegoEV3.DlgFileExplorer_Callback, cmdId_DlgFileExplorer);

            mcs.AddCommand(cmdDlgFileExplorer);


            //
            // EV3 Settings
            //
            var cmdId_DlgSettings = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3Settings);
            var cmdDlgSettings = new MenuCommand(this.m_Extension_LegoEV3.DlgSettings_Callback, cmdId_DlgSettings);

            mcs.AddCommand(cmdDlgSettings);


            //
            // EV3 Doc
            //
            var cmdId_Doc = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3Doc);
            var cmdDoc = new MenuCommand(this.m_Extension_LegoEV3.StartDoc_Callback, cmdId_Doc);

            mcs.AddCommand(cmdDoc);

            //
            // EV3 Compile One from Solution Explorer context menu
            //
            var cmdId_CompileFile_SolutionMenu = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3CompileOne_SolutionMenu);
            // A separate command ID with its own callback, so compiling from the Solution Explorer
            // context menu is handled apart from CMD_ID_EV3CompileOne.
            var cmdCompileFile_SolutionMenu = new MenuCommand(this.m_Extension_LegoEV3.CompileFileSolutionMenu_Callback, cmdId_CompileFile_SolutionMenu);

            mcs.AddCommand(cmdCompileFile_SolutionMenu);

        }

        /// <summary>
        /// Read Cpp4Robots extension directory from Windows registry
        /// </summary>
        private void Set_EngineDir()
        {
            // Tries HKCU, then HKCU Wow6432Node, then HKLM, then HKLM Wow6432Node, and stops at
            // the first non-empty value. Registry.GetValue returns null for a missing key and ""
            // for a missing value; both fall through, and so does any exception, including a
            // failed string cast.
            try
            {
                //
                // 1. Get directory from HKEY_CURRENT_USER
                //
                m_Cpp4RobotsEngine_Dir = (System.String)Registry.GetValue
                    (
                      "HKEY_CURRENT_USER\\SOFTWARE\\MeltaRix\\Cpp4Robots\\Engine",
                      "InstallDir",
                      ""
                    );

                if (!string.IsNullOrEmpty(m_Cpp4RobotsEngine_Dir))
                {
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                //
                // 2. Get directory from HKEY_CURRENT_USER / Wow6432Node
                //
                m_Cpp4RobotsEngine_Dir = (System.String)Registry.GetValue
                    (
                      "HKEY_CURRENT_USER\\SOFTWARE\\Wow6432Node\\MeltaRix\\Cpp4Robots\\Engine",
                      "InstallDir",
                      ""
                    );

                if (!string.IsNullOrEmpty(m_Cpp4RobotsEngine_Dir))
                {
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                //
                // 3. Get directory from HKEY_LOCAL_MACHINE
                //
                m_Cpp4RobotsEngine_Dir = (System.String)Registry.GetValue
                    (
                      "HKEY_LOCAL_MACHINE\\SOFTWARE\\MeltaRix\\Cpp4Robots\\Engine",
                      "InstallDir",
                      ""
                    );

                if (!string.IsNullOrEmpty(m_Cpp4RobotsEngine_Dir))
                {
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                //
                // 4. Get directory from HKEY_LOCAL_MACHINE Wow64 Node
                //
                m_Cpp4RobotsEngine_Dir = (System.String)Registry.GetValue
                    (
                      "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\MeltaRix\\Cpp4Robots\\Engine",
                      "InstallDir",
                      ""
                    );

                // When all four lookups come back empty, the fixed default below is used, and
                // CTOR_Init's probe then decides whether it works.
                if (!string.IsNullOrEmpty(m_Cpp4RobotsEngine_Dir))
                {
                    return;
                }
            }
            catch (Exception)
            {
            }


            //
            // 5. Default
            //
            m_Cpp4RobotsEngine_Dir = "C:\\Program Files (x86)\\MeltaRix\\Cpp4Robots";
        }




    }
}
