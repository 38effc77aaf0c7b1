/*
 * Wraps the Visual Studio solution for the extension. The constructor fetches the DTE automation
 * object and its Solution Explorer window, and AdviseSolutionEvents obtains the IVsSolution
 * service through the owning package and subscribes an event sink. GetInfo and
 * Set_AddIncludeHeader_AllProjects need that service, so they return false before
 * AdviseSolutionEvents succeeds and after UnadviseSolutionEvents. GetSelectedFiles turns the items
 * selected in Solution Explorer into C_File records with type, size and MD5.
 * Set_AddIncludeHeader_AllProjects makes each matching C++ project configuration list the engine's
 * API include folder.
 */
using System;
using System.Collections.Generic;
using System.IO;


using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.VCProjectEngine;

namespace Cpp4RobotsVisualStudioExtension
{
    class Solution: Package
    {
        //------------------------------
        #region Member Variables

        Package                         m_Package;
        /// <summary>
        /// Null until AdviseSolutionEvents succeeds; cleared again by UnadviseSolutionEvents.
        /// </summary>
        IVsSolution                     m_Solution;
        /// <summary>
        /// Cookie returned by AdviseSolutionEvents; VSITEMID.Nil marks that no subscription is
        /// held.
        /// </summary>
        private uint                    m_SolutionEventsID = (uint)VSConstants.VSITEMID.Nil;

        DTE2                            m_DTE2;
        UIHierarchy                     m_UIHierarchy;

        #endregion Member Variables

        //------------------------------
        #region Constructor

        public Solution(Package package)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }

            m_Package = package;

            m_Solution = null;
            m_SolutionEventsID = (uint)VSConstants.VSITEMID.Nil;

            // Looked up globally rather than through the package; when the DTE is missing,
            // m_UIHierarchy stays null and GetSelectedFiles returns false.
            m_DTE2 = (DTE2)Package.GetGlobalService(typeof(SDTE));
            m_UIHierarchy = null;

            if (m_DTE2 != null)
            {
                m_UIHierarchy = m_DTE2.ToolWindows.SolutionExplorer;
            }
        }

        #endregion Constructor

        //------------------------------
        #region GetInfo

        public bool GetInfo( out String outDir)
        {
            if (m_Solution == null)
            {
                outDir = String.Empty;
                return false;
            }

            String I_SolutionDirectory, I_SolutionFile, I_UserOptsFile;
            // Only the directory is returned; the solution file and user options paths are
            // discarded.
            m_Solution.GetSolutionInfo(out I_SolutionDirectory, out I_SolutionFile, out I_UserOptsFile);
            outDir = I_SolutionDirectory;

            return true;
        }

        #endregion GetInfo

        //------------------------------
        #region GetSelectedFiles

        public bool GetSelectedFiles( ref List<C_File> outFiles)
        {
            // outFiles must not be null and is cleared before any check, so a false return leaves
            // it empty; a selection that is not an array returns true with no files.
            outFiles.Clear();

            if (m_DTE2 == null)
            {
                return false;
            }

            if (m_UIHierarchy == null)
            {
                return false;
            }


            Array selectedUIHierarchyItems = m_UIHierarchy.SelectedItems as Array;
            if (selectedUIHierarchyItems == null)
            {
                return true;
            }

            foreach (UIHierarchyItem selItem in selectedUIHierarchyItems)
            {
                if (selItem != null)
                {
                    // Selected nodes that are not project items, such as a project or the solution
                    // itself, are skipped.
                    ProjectItem prjItem = selItem.Object as ProjectItem;
                    if (prjItem != null)
                    {
                        // C_File
                        int iFileType = int.Parse(prjItem.Properties.Item("FileType").Value.ToString());
                        C_File I_File = new C_File();
                        I_File.m_Name = prjItem.Properties.Item("Name").Value.ToString();
                        I_File.m_PathName = prjItem.Properties.Item("FullPath").Value.ToString();
                        // The project's FileType property, parsed as an int, picks the case; code
                        // files are split further by extension, so a code file named x.cc gets
                        // FileType_None.
                        switch (iFileType)
                        {
                        case (int)eFileType.eFileTypeCppCode:       // Normal
                            String I_SourceExtension = Path.GetExtension(I_File.m_Name);
                            if (I_SourceExtension.ToLower() == ".c")
                            {
                                I_File.m_Type = C_File.E_FileType.FileType_c;
                            }
                            else if (I_SourceExtension.ToLower() == ".cpp")
                            {
                                I_File.m_Type = C_File.E_FileType.FileType_cpp;
                            }
                            else
                            {
                                I_File.m_Type = C_File.E_FileType.FileType_None;
                            }
                            break;
                        case (int)eFileType.eFileTypeCppHeader:     // Header
                            I_File.m_Type = C_File.E_FileType.FileType_h;
                            break;
                        // Document items count as resources only with an .rsf or .rgf extension.
                        case (int)eFileType.eFileTypeDocument:      // Resource
                            String I_ResourceExtension = Path.GetExtension(I_File.m_Name);
                            if (I_ResourceExtension.ToLower() == ".rsf")
                            {
                                I_File.m_Type = C_File.E_FileType.FileType_rsf;
                            }
                            else if (I_ResourceExtension.ToLower() == ".rgf")
                            {
                                I_File.m_Type = C_File.E_FileType.FileType_rgf;
                            }
                            else
                            {
                                I_File.m_Type = C_File.E_FileType.FileType_None;
                            }
                            break;
                        default:    // Unknown
                            I_File.m_Type = C_File.E_FileType.FileType_None;
                            break;
                        }
                        // FileInfo.Length reads the size from disk and throws if the file does not
                        // exist.
                        I_File.m_Size = new System.IO.FileInfo(I_File.m_PathName).Length;
                        I_File.Set_Hash();                                          // MD5

                        outFiles.Add(I_File);
                    }
                }
            }

            return true;
        }

        #endregion GetSelectedFiles

        //------------------------------
        #region AdviseSolutionEvents, UnadviseSolutionEvents

        public void AdviseSolutionEvents( IVsSolutionEvents pSink)
        {
            // Any earlier subscription is dropped first, so at most one sink is advised at a time.
            UnadviseSolutionEvents();

            // The service comes from the owning package through ServiceProvider; if it is missing,
            // m_Solution stays null after the unadvise above.
            m_Solution = ServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            if (m_Solution == null)
            {
                return;
            }

            m_Solution.AdviseSolutionEvents(pSink, out m_SolutionEventsID);
        }

        public void UnadviseSolutionEvents()
        {
            if (m_Solution == null)
            {
                return;
            }

            // With no cookie there is nothing to unsubscribe, but m_Solution is still released.
            if (m_SolutionEventsID == (uint)VSConstants.VSITEMID.Nil)
            {
                m_Solution = null;
                return;
            }

            m_Solution.UnadviseSolutionEvents(m_SolutionEventsID);
            m_SolutionEventsID = (uint)VSConstants.VSITEMID.Nil;

            m_Solution = null;
        }

        #endregion AdviseSolutionEvents, UnadviseSolutionEvents

        //------------------------------
        #region Set_AddIncludeHeader_AllProjects
        public bool Set_AddIncludeHeader_AllProjects(String inCpp4RobotsEngineDir)
        {
            if (m_Solution == null)
            {
                return false;
            }

            Guid I_UnavailableElements = Guid.Empty;
            IEnumHierarchies I_IEnumHierarchies;
            // EPF_LOADEDINSOLUTION lists only loaded projects, so unloaded ones are never changed.
            int I_Result = m_Solution.GetProjectEnum((uint)(__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION), ref I_UnavailableElements, out I_IEnumHierarchies);
            if (I_Result != VSConstants.S_OK)
            {
                return false;
            }

            IVsHierarchy[] I_IVsHierarchy = new IVsHierarchy[1];
            List<IVsHierarchy> I_Hierarchies = new List<IVsHierarchy>();
            uint I_uiFetched = 0;
            // The enumerator gives one project at a time; every loaded project is gathered.
            while (    (I_Result = I_IEnumHierarchies.Next(1, I_IVsHierarchy, out I_uiFetched)) == VSConstants.S_OK
                    && I_uiFetched == 1
                   )
            {
                if (   I_IVsHierarchy.Length != 0
                    && I_IVsHierarchy[0] != null
                   )
                {
                    I_Hierarchies.Add(I_IVsHierarchy[0]);
                }
            }

            bool isChanged = false;
            foreach (IVsHierarchy I_Hierarchy in I_Hierarchies)
            {
                if (I_Hierarchy == null)
                {
                    continue;
                }

                object pro;
                // The root item's extensibility object is the automation Project, whose Object is
                // a VCProject only for C++ projects.
                I_Hierarchy.GetProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_ExtObject, out pro);
                Project pj = (Project)pro;

                // Projects that are not C++ projects are skipped.
                VCProject proj = pj.Object as VCProject;
                if (proj == null)
                {
                    continue;
                }

                // Each configuration is checked on its own; one whose $(TargetExt) is not accepted
                // by Constant_TargetExt.isProject_Cpp4Robots, or whose evaluation throws, is left
                // as it is.
                foreach (VCConfiguration config in (IVCCollection)proj.Configurations)
                {
                    if (config == null)
                    { 
                        continue;
                    }

                    try
                    {
                        String I_TargetExt = config.Evaluate("$(TargetExt)");
                        if (Constant_TargetExt.isProject_Cpp4Robots(I_TargetExt) == false)
                        {
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                        continue;               // error .. 정상적이지 않은 프로젝트
                    }

                    VCCLCompilerTool vcCLCompilerTool = (VCCLCompilerTool)((IVCCollection)config.Tools).Item("VCCLCompilerTool");

                    // An empty setting becomes just the engine include folder. Otherwise the
                    // entries are split on ';', and the folder is appended only when no
                    // lower-cased entry contains either form of the known include path; for
                    // example, 'a;b' becomes 'a;b;' followed by the folder.
                    if (string.IsNullOrEmpty(vcCLCompilerTool.AdditionalIncludeDirectories)
                        == true
                       )
                    {
                        vcCLCompilerTool.AdditionalIncludeDirectories
                            = inCpp4RobotsEngineDir
                            + "\\TargetDevice\\Lego\\EV3\\API\\include"
                            ;
                        isChanged = true;
                    }
                    else
                    {
                        String[] I_IncludeDirs;
                        C_Utils_String.Split(vcCLCompilerTool.AdditionalIncludeDirectories, ';', out I_IncludeDirs);

                        Boolean bFound = false;
                        foreach (String I_String in I_IncludeDirs)
                        {
                            if (I_String.ToLower().Contains(Constant_Directory_IncludeHeader.IncludeHeader_LegoEV3_Backslash))
                            {
                                bFound = true;
                            }
                            else if(I_String.ToLower().Contains(Constant_Directory_IncludeHeader.IncludeHeader_LegoEV3_Slash))
                            {
                                bFound = true;
                            }
                        }

                        if (bFound == false)
                        {
                            vcCLCompilerTool.AdditionalIncludeDirectories 
                                =  vcCLCompilerTool.AdditionalIncludeDirectories 
                                 + ";" 
                                 + inCpp4RobotsEngineDir 
                                 + "\\TargetDevice\\Lego\\EV3\\API\\include"
                                 ;
                            isChanged = true;
                        }
                    }
                }

                // The save runs after each project once a configuration of this project or an
                // earlier one has been changed.
                if (isChanged == true)
                {
                    m_Solution.SaveSolutionElement(0, null, 0);
                }
            }

            // Returns true even when no project was changed.
            return true;
        }

        #endregion Set_AddIncludeHeader_AllProjects
        //------------------------------
        #region ServiceProvider

        private IServiceProvider ServiceProvider
        {
            // The package passed to the constructor serves as the service provider, not this
            // instance.
            get { return m_Package; }
        }

        #endregion ServiceProvider
    }
}
