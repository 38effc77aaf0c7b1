/*
 * Runs the Lego EV3 menu commands by calling one engine export per command for the EV3 target and
 * reporting its Int32 code, where 0 means success. The owner hands in the DTE, parent and both
 * connect commands through the Set_ methods and then calls Init, which registers Engine_Callback
 * so the engine can switch those commands when the brick connects or disconnects. Compile, build
 * and download first pick a VC++ configuration whose evaluated target extension marks it as an EV3
 * project, and send its folders and names to the engine. Build compiles only the sources
 * m_SourceMap reports as changed, links only when every compile passed, and sends the GCC text to
 * the Output pane and the Error List.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Text;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.VCProjectEngine;

using EnvDTE;

using Cpp4RobotsVisualStudioExtension;
using Solution = Cpp4RobotsVisualStudioExtension.Solution;

namespace Cpp4Robots_Extension
{
    //
    // -------------------------- Lego EV3 commands -----------------------------
    //

    /// <summary>
    /// Runs the EV3 menu commands through Cpp4Robots_Engine.dll and reports their results in the
    /// Output pane, the status bar and the Error List.
    /// </summary>
    internal sealed class Cpp4LegoEV3
    {
        //
        // -------------------------- Class members --------------------------
        //

        private const Int32 EV3 = Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3;

        private Window_Output m_Wnd_Output = null;
        private Window_StatusBar m_Wnd_StatusBar = null;
        private Window_ErrorList m_Wnd_ErrorList = null;

        /// <summary>
        /// Set through the Set_ methods after construction and read without null checks, so each
        /// must be set before the callbacks that use it run; m_Parent is needed by Init.
        /// </summary>
        private EnvDTE.DTE m_DTE = null;
        private Solution m_Solution = null;
        private Cpp4Robots m_Parent = null;

        /// <summary>
        /// Engine_Callback switches these two so that only one of Connect and Disconnect is offered
        /// at a time, and Connect_Callback compares its sender with m_Cmd_Disconnect.
        /// </summary>
        private MenuCommand m_Cmd_Connect = null;
        private MenuCommand m_Cmd_Disconnect = null;

        /// <summary>
        /// The engine keeps this delegate; it is held here for as long as the object lives, so that
        /// the collector never frees what the engine calls.
        /// </summary>
        private Callback_Engine m_Callback_Engine = null;

        /// <summary>
        /// What changed since the last build pass. Each pass sets a new mark, starting at 1, since
        /// mark 0 makes a source count as changed.
        /// </summary>
        private C_FileSourceMap m_SourceMap = new C_FileSourceMap();

        /// <summary>
        /// Exp_Build_GetText_Compile and Exp_Build_GetText_Link.
        /// </summary>
        private delegate Int32 Fn_GetText(Int32 inTargetDeviceType, StringBuilder outText, ref UInt32 outTextLen, ref UInt32 outErr, ref UInt32 outWarn);

        //
        // -------------------------- Constructor --------------------------
        //
        public Cpp4LegoEV3(Package package, Window_Output wndOutput, Window_StatusBar wndStatusBar, Window_ErrorList wndErrorList)
        {
            m_Wnd_Output = wndOutput;
            m_Wnd_StatusBar = wndStatusBar;
            m_Wnd_ErrorList = wndErrorList;
        }

        //
        // -------------------------- Public methods --------------------------
        //

        public void Set_DTE(EnvDTE.DTE dte)
        {
            m_DTE = dte;
        }

        public void Set_Solution(Solution solution)
        {
            m_Solution = solution;
        }

        public void Set_Parent(Cpp4Robots parent)
        {
            m_Parent = parent;
        }

        public void Set_Cmd_Connect(MenuCommand cmd)
        {
            m_Cmd_Connect = cmd;
        }

        public void Set_Cmd_Disconnect(MenuCommand cmd)
        {
            m_Cmd_Disconnect = cmd;
        }

        //-----------------------------------------------------
        // Init
        //-----------------------------------------------------
        public void Init()
        {
            // Stored in the field before it goes to the engine; this call needs m_Parent for the
            // main window handle, so Set_Parent must come first.
            m_Callback_Engine = new Callback_Engine(Engine_Callback);

            // A nonzero code is only reported, as "EV3 Init: failed (n)" on the status bar.
            Write_Result("Init", DLL_Cpp4Robots.Exp_BasicSetting(EV3, m_Parent.get_HWND_VisualStudio_Main(), m_Callback_Engine));
        }

        //-----------------------------------------------------
        // Connect_Callback - Connect and Disconnect
        //-----------------------------------------------------
        public void Connect_Callback(object sender, EventArgs e)
        {
            // Both commands share this handler: any sender other than the Disconnect command, the
            // Connect command included, opens the device.
            if (sender == m_Cmd_Disconnect)
            {
                Write_Result("Disconnect", DLL_Cpp4Robots.Exp_CloseDevice(EV3));
            }
            else
            {
                Write_Result("Connect", DLL_Cpp4Robots.Exp_OpenDevice(EV3));
            }
        }

        //-----------------------------------------------------
        // CompileFile_Callback - the active document
        //-----------------------------------------------------
        public void CompileFile_Callback(object sender, EventArgs e)
        {
            // false takes the project of the active document; a non-null result also means
            // ActiveDocument was non-null, which the lines below rely on.
            VCConfiguration tConfig = Get_Configuration(false);
            if (tConfig == null)
            {
                return;
            }

            C_File tFile = new C_File();
            tFile.m_Name = m_DTE.ActiveDocument.Name;
            tFile.m_PathName = m_DTE.ActiveDocument.FullName;
            // The type comes from the file name alone; a file that isn't a source reaches
            // Compile_Files, which skips it with a status message.
            tFile.m_Type = C_File.Get_FileType(tFile.m_Name);

            Compile_Files(tConfig, new List<C_File> { tFile });
        }

        //-----------------------------------------------------
        // CompileFileSolutionMenu_Callback - the files selected in Solution Explorer
        //-----------------------------------------------------
        public void CompileFileSolutionMenu_Callback(object sender, EventArgs e)
        {
            // true takes the first project selected in Solution Explorer, and all selected files
            // compile with that project's configuration.
            VCConfiguration tConfig = Get_Configuration(true);
            if (tConfig == null)
            {
                return;
            }

            List<C_File> tFiles = new List<C_File>();
            // An empty selection reaches Compile_Files, which then compiles nothing and writes no
            // summary.
            m_Solution.GetSelectedFiles(ref tFiles);

            Compile_Files(tConfig, tFiles);
        }

        //-----------------------------------------------------
        // BuildProject_Callback
        //-----------------------------------------------------
        public void BuildProject_Callback(object sender, EventArgs e)
        {
            // Build (false) compiles changed sources only; Rebuild (true) first cleans every
            // source and the output and empties the source map.
            Build("Build", false);
        }

        //-----------------------------------------------------
        // RebuildProject_Callback
        //-----------------------------------------------------
        public void RebuildProject_Callback(object sender, EventArgs e)
        {
            Build("Rebuild", true);
        }

        //-----------------------------------------------------
        // DownloadApp_Callback
        //-----------------------------------------------------
        public void DownloadApp_Callback(object sender, EventArgs e)
        {
            VCConfiguration tConfig = Get_Configuration(true);
            if (tConfig == null || !Set_EngineProject(tConfig))
            {
                return;
            }

            //
            // Project output files and resource files
            //
            List<String> tFiles = new List<String>();
            // Only files directly in the output folder are taken, not its subfolders; Path.Combine
            // returns OutDir unchanged when it is an absolute path.
            C_Utils_Directory.Get_AllFiles(Path.Combine(tConfig.Evaluate("$(ProjectDir)"), tConfig.Evaluate("$(OutDir)")), ref tFiles, SearchOption.TopDirectoryOnly);

            foreach (C_File tFile in Get_ProjectFiles(tConfig))
            {
                if (tFile.isResource())
                {
                    tFiles.Add(tFile.m_PathName);
                }
            }

            //
            // The engine downloads on a worker thread while its progress is shown here
            //
            String[] tDownloadFiles = tFiles.ToArray();
            // The engine receives the array with its own length, so the count always matches the
            // list.
            System.Threading.Tasks.Task<Int32> tDownload = System.Threading.Tasks.Task.Run(
                () => DLL_Cpp4Robots.Exp_DownloadFiles_ProjectOutput(EV3, tDownloadFiles, (UInt32)tDownloadFiles.Length));

            // Wait(100) returns false every 100 ms while the task runs, and each time the download
            // percentage is read from the engine and shown; the handler returns only once the task
            // has ended.
            while (!tDownload.Wait(100))
            {
                m_Wnd_StatusBar.SetProgressBar_Percent("EV3 Download", (UInt32)DLL_Cpp4Robots.Exp_GetProgress(EV3, Constant_ProgressType.E_ProgressType_Download));
            }

            // If the task threw, Result rethrows the exception wrapped in an AggregateException.
            Write_Result("Download", tDownload.Result);
        }

        //-----------------------------------------------------
        // RunApp_Callback
        //-----------------------------------------------------
        public void RunApp_Callback(object sender, EventArgs e)
        {
            // Run, Stop, Delete and the dialog commands call the engine directly and check for no
            // selected project.
            Write_Result("Run", DLL_Cpp4Robots.Exp_RunApplication(EV3));
        }

        //-----------------------------------------------------
        // StopApp_Callback
        //-----------------------------------------------------
        public void StopApp_Callback(object sender, EventArgs e)
        {
            Write_Result("Stop", DLL_Cpp4Robots.Exp_StopApplication(EV3));
        }

        //-----------------------------------------------------
        // DeleteApp_Callback
        //-----------------------------------------------------
        public void DeleteApp_Callback(object sender, EventArgs e)
        {
            Write_Result("Delete", DLL_Cpp4Robots.Exp_DeleteApplicationFiles(EV3));
        }

        //-----------------------------------------------------
        // DlgFileExplorer_Callback
        //-----------------------------------------------------
        public void DlgFileExplorer_Callback(object sender, EventArgs e)
        {
            Write_Result("File Explorer", DLL_Cpp4Robots.Exp_DlgFileExplorer(EV3));
        }

        //-----------------------------------------------------
        // DlgSettings_Callback
        //-----------------------------------------------------
        public void DlgSettings_Callback(object sender, EventArgs e)
        {
            Write_Result("Settings", DLL_Cpp4Robots.Exp_DlgSettings(EV3));
        }

        //-----------------------------------------------------
        // StartDoc_Callback
        //-----------------------------------------------------
        public void StartDoc_Callback(object sender, EventArgs e)
        {
            Write_Result("Documentation", DLL_Cpp4Robots.Exp_DocumentationRun(EV3));
        }

        //
        // -------------------------- Private methods --------------------------
        //

        //-----------------------------------------------------
        // Engine_Callback - the device was connected or disconnected
        //-----------------------------------------------------
        private void Engine_Callback(Int32 inCallbackType)
        {
            // Only the connect and disconnect notifications are handled; any other callback type
            // leaves the menus as they are.
            bool isConnect = (inCallbackType == Constant_CallbackType.E_CallbackType_Device_LegoEV3_Connect);
            if (!isConnect && inCallbackType != Constant_CallbackType.E_CallbackType_Device_LegoEV3_Disconnect)
            {
                return;
            }

            // Connected hides and disables Connect and shows and enables Disconnect; disconnected
            // does the reverse.
            m_Cmd_Connect.Visible = !isConnect;
            m_Cmd_Connect.Enabled = !isConnect;
            m_Cmd_Disconnect.Visible = isConnect;
            m_Cmd_Disconnect.Enabled = isConnect;

            m_Wnd_StatusBar.Write(isConnect ? "EV3 connected" : "EV3 disconnected", true);
        }

        //-----------------------------------------------------
        // Get_Configuration
        // - Active configuration of the EV3 project: of the active document, or of the project
        //   selected in Solution Explorer
        //-----------------------------------------------------
        private VCConfiguration Get_Configuration(bool isSelectedProject)
        {
            Project tProject = null;
            if (isSelectedProject)
            {
                // ActiveSolutionProjects yields an array; when several projects are selected only
                // the first counts, and an empty or non-array value leaves tProject null.
                Array tProjects = m_DTE.ActiveSolutionProjects as Array;
                if (tProjects != null && tProjects.Length > 0)
                {
                    tProject = tProjects.GetValue(0) as Project;
                }
            }
            else if (m_DTE.ActiveDocument != null && m_DTE.ActiveDocument.ProjectItem != null)
            {
                // A document outside any project has no ProjectItem and leaves tProject null.
                tProject = m_DTE.ActiveDocument.ProjectItem.ContainingProject;
            }

            // The as casts give null for a project that isn't VC++, and a missing active
            // configuration gives null too; both end in the message below.
            VCProject tVCProject = (tProject == null) ? null : tProject.Object as VCProject;
            VCConfiguration tConfig = (tVCProject == null) ? null : tVCProject.ActiveConfiguration;
            // The same message covers having no project and having a project of the wrong type.
            if (tConfig == null || !Constant_TargetExt.isProject_Cpp4Robots(tConfig.Evaluate("$(TargetExt)")))
            {
                m_Wnd_StatusBar.Write("EV3: no EV3 project is selected", true);
                return null;
            }

            return tConfig;
        }

        //-----------------------------------------------------
        // Set_EngineProject - hands the engine the project to compile, link or download
        //-----------------------------------------------------
        private bool Set_EngineProject(VCConfiguration inConfig)
        {
            // The && chain stops at the first failing setter, so the later ones are not sent and
            // the status bar names the step that failed; each caller returns when this is false.
            // The macros are evaluated by the active configuration, so its folders are the ones
            // sent.
            return Write_Result("Project Directory", DLL_Cpp4Robots.Exp_SetProjectDir(EV3, inConfig.Evaluate("$(ProjectDir)")))
                && Write_Result("Project Name", DLL_Cpp4Robots.Exp_SetProjectName(EV3, inConfig.Evaluate("$(ProjectName)")))
                && Write_Result("Output Directory", DLL_Cpp4Robots.Exp_Build_SetOutputDir(EV3, inConfig.Evaluate("$(OutDir)")))
                && Write_Result("Output File", DLL_Cpp4Robots.Exp_Build_SetOutputFile(EV3, inConfig.Evaluate("$(TargetFileName)")))
                && Write_Result("Intermediate Directory", DLL_Cpp4Robots.Exp_Build_SetIntermediateDir(EV3, inConfig.Evaluate("$(IntDir)")));
        }

        //-----------------------------------------------------
        // Get_ProjectFiles - the project's sources and resources
        //-----------------------------------------------------
        private List<C_File> Get_ProjectFiles(VCConfiguration inConfig)
        {
            List<C_File> tFiles = new List<C_File>();

            // The configuration came from a VCProject in Get_Configuration, which is why the
            // direct cast of inConfig.project is expected to hold.
            foreach (VCFile tVCFile in (IVCCollection)((VCProject)inConfig.project).Files)
            {
                C_File tFile = new C_File();
                tFile.m_Name = tVCFile.Name;
                tFile.m_PathName = tVCFile.FullPath;
                tFile.m_Type = C_File.Get_FileType(tFile.m_Name);
                // Only sources and resources are kept, and their size and hash are read from disk;
                // FileInfo.Length throws FileNotFoundException for a listed file that is missing
                // on disk.
                if (!tFile.isSource() && !tFile.isResource())
                {
                    continue;
                }
                tFile.m_Size = new System.IO.FileInfo(tFile.m_PathName).Length;
                tFile.Set_Hash();                                          // MD5

                tFiles.Add(tFile);
            }

            return tFiles;
        }

        //-----------------------------------------------------
        // Compile_Files
        //-----------------------------------------------------
        private void Compile_Files(VCConfiguration inConfig, List<C_File> inFiles)
        {
            if (!Set_EngineProject(inConfig))
            {
                return;
            }

            // An exact, case-sensitive match: only a configuration named "Debug" compiles as
            // debug.
            bool isDebug = (inConfig.ConfigurationName == "Debug");
            // Stays true until the first source compiles, so that compile clears the Output pane
            // and the Error List and later ones append; it also records whether anything compiled
            // at all.
            bool isClearBefore = true;
            Int32 tResult = 0;
            UInt32 tErr = 0;
            UInt32 tWarn = 0;

            foreach (C_File tFile in inFiles)
            {
                if (!tFile.isSource())
                {
                    m_Wnd_StatusBar.Write("EV3 Compile: " + tFile.m_Name + " is not a C/C++ source file", true);
                    continue;
                }

                // Errors and warnings add up over all files, while tResult keeps the first nonzero
                // code. Example: a.c returns 0 with 2 errors and c.c returns 5, so the summary
                // reads "failed (5), 2 error(s)".
                Int32 tFileResult = Compile_File(tFile, isDebug, isClearBefore, ref tErr, ref tWarn);
                if (tResult == 0)
                {
                    tResult = tFileResult;
                }
                isClearBefore = false;
            }

            // Still true means every file was skipped, so no summary is written after the skip
            // messages.
            if (!isClearBefore)
            {
                Write_BuildEnd("Compile", (tResult != 0 || tErr > 0) ? "failed" : "succeeded", tResult, tErr, tWarn);
            }
        }

        //-----------------------------------------------------
        // Compile_File
        //-----------------------------------------------------
        private Int32 Compile_File(C_File inFile, bool isDebug, bool isClearBefore, ref UInt32 ioErr, ref UInt32 ioWarn)
        {
            // The compile text is fetched and written even when the compile call fails; a nonzero
            // compile code wins over the text code.
            Int32 tResult = DLL_Cpp4Robots.Exp_Build_CompileFile(EV3, inFile.m_PathName, isDebug);
            Int32 tTextResult = Write_BuildText(DLL_Cpp4Robots.Exp_Build_GetText_Compile, false, isClearBefore, ref ioErr, ref ioWarn);

            return (tResult != 0) ? tResult : tTextResult;
        }

        //-----------------------------------------------------
        // Build - compiles what changed since the last pass, then links
        //-----------------------------------------------------
        private void Build(String inCommand, bool isRebuild)
        {
            VCConfiguration tConfig = Get_Configuration(true);
            if (tConfig == null || !Set_EngineProject(tConfig))
            {
                return;
            }

            List<C_File> tSources = Get_ProjectFiles(tConfig).FindAll(tFile => tFile.isSource());

            if (isRebuild)
            {
                foreach (C_File tFile in tSources)
                {
                    // The first failing clean stops the rebuild before the output is cleaned and
                    // before the source map is emptied.
                    if (!Write_Result("Clean " + tFile.m_Name, DLL_Cpp4Robots.Exp_Build_CleanSourceFile(EV3, tFile.m_PathName)))
                    {
                        return;
                    }
                }
                if (!Write_Result("Clean", DLL_Cpp4Robots.Exp_Build_CleanOutputFile(EV3)))
                {
                    return;
                }

                m_SourceMap.Clear();
            }

            // Raised once per pass before the change checks below, which then run against the new
            // mark.
            m_SourceMap.SetCurrentMark(m_SourceMap.GetCurrentMark() + 1);

            bool isDebug = (tConfig.ConfigurationName == "Debug");
            bool isClearBefore = true;
            Int32 tResult = 0;
            UInt32 tErr = 0;
            UInt32 tWarn = 0;

            //
            // Compile
            //
            foreach (C_File tFile in tSources)
            {
                // Unchanged sources are skipped; if none changed, the pass goes straight to the
                // link with isClearBefore still true.
                if (!m_SourceMap.isFileChanged(tFile, true))
                {
                    continue;
                }

                // Errors are counted per file so a failing file can be picked out and given mark
                // 0, while warnings add straight into tWarn.
                UInt32 tFileErr = 0;
                Int32 tFileResult = Compile_File(tFile, isDebug, isClearBefore, ref tFileErr, ref tWarn);
                isClearBefore = false;

                // A nonzero code or any error marks the file as failed; tResult keeps only the
                // first nonzero code.
                if (tFileResult != 0 || tFileErr > 0)
                {
                    // Compiled again on the next build, although its content is the same.
                    m_SourceMap.SetCurrentMarkFile(tFile.m_PathName, 0);
                    if (tResult == 0)
                    {
                        tResult = tFileResult;
                    }
                }
                tErr += tFileErr;
            }

            if (tResult != 0 || tErr > 0)
            {
                Write_BuildEnd(inCommand, "compile failed", tResult, tErr, tWarn);
                return;
            }

            //
            // Link - its results join the compile results
            //
            tResult = DLL_Cpp4Robots.Exp_Build_Link(EV3, isDebug);
            // If nothing was compiled, the link text clears the panes; otherwise it is appended
            // after the compile text. tErr and tWarn still hold the compile counts, so the summary
            // covers both steps: with link code 0 and 1 link error it reads "link failed, 1
            // error(s)".
            Int32 tTextResult = Write_BuildText(DLL_Cpp4Robots.Exp_Build_GetText_Link, true, isClearBefore, ref tErr, ref tWarn);
            if (tResult == 0)
            {
                tResult = tTextResult;
            }

            Write_BuildEnd(inCommand, (tResult != 0 || tErr > 0) ? "link failed" : "succeeded", tResult, tErr, tWarn);
        }

        //-----------------------------------------------------
        // Write_BuildText
        // - The GCC text (its length first, then the text) goes to the Output pane and the Error List
        //-----------------------------------------------------
        private Int32 Write_BuildText(Fn_GetText inGetText, bool isLink, bool isClearBefore, ref UInt32 ioErr, ref UInt32 ioWarn)
        {
            // The same getter is called twice: first with a null buffer to get the text length,
            // then with a buffer of that size.
            UInt32 tTextLen = 0;
            UInt32 tErr = 0;
            UInt32 tWarn = 0;

            // A failing length query returns before anything is written, so the counts and the
            // panes stay as they were.
            Int32 tResult = inGetText(EV3, null, ref tTextLen, ref tErr, ref tWarn);
            if (tResult != 0)
            {
                return tResult;
            }

            // One more char than the reported length leaves room for a terminating NUL, and
            // tTextLen is set to the buffer's capacity: a length of 120 gives 121.
            StringBuilder tText = new StringBuilder((Int32)tTextLen + 1);
            tTextLen = (UInt32)tText.Capacity;
            tResult = inGetText(EV3, tText, ref tTextLen, ref tErr, ref tWarn);

            // The counts of the second call are added, and its text written, even when that call
            // returned nonzero.
            ioErr += tErr;
            ioWarn += tWarn;

            m_Wnd_Output.Write(tText.ToString(), isClearBefore);
            m_Wnd_Output.Show();
            // The Error List gets the same text as the Output pane, with isLink and isClearBefore
            // passed on unchanged.
            m_Wnd_ErrorList.Write_GCCBuild(tText.ToString(), isLink, isClearBefore);

            return tResult;
        }

        //-----------------------------------------------------
        // Write_BuildEnd - how a compile or build ended, with the counts
        //-----------------------------------------------------
        private void Write_BuildEnd(String inCommand, String inEnd, Int32 inResult, UInt32 inErr, UInt32 inWarn)
        {
            // Example: a Build with code 3, 1 error and 0 warnings reads "EV3 Build: link failed
            // (3), 1 error(s), 0 warning(s)"; a code of 0 leaves out the parentheses.
            m_Wnd_StatusBar.Write("EV3 " + inCommand + ": " + inEnd
                + ((inResult != 0) ? " (" + inResult + ")" : "")
                + ", " + inErr + " error(s), " + inWarn + " warning(s)", true);
        }

        //-----------------------------------------------------
        // Write_Result - an engine result: 0 is success
        //-----------------------------------------------------
        private bool Write_Result(String inCommand, Int32 inResult)
        {
            // Returns true only for 0, which lets Set_EngineProject and the clean loop stop at the
            // first failure.
            if (inResult != 0)
            {
                m_Wnd_StatusBar.Write("EV3 " + inCommand + ": failed (" + inResult + ")", true);
                return false;
            }

            m_Wnd_StatusBar.Write("EV3 " + inCommand + ": done", true);
            return true;
        }
    }
}
