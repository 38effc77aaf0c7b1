/*
 * Shows GCC compile or link output as Visual Studio Error List entries. The constructor creates an
 * ErrorListProvider from the package. Write_GCCBuild splits the build text into lines and hands
 * each one to GCC_Build's compile or link parser. Each line that parses becomes an error or
 * warning task, after which the Error List is forced into view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE100;
using EnvDTE90;
using EnvDTE80;
using System.Security.Policy;
using Cpp4Robots_Extension;
using Cpp4RobotsVisualStudioExtension;

using OutputWindow = Microsoft.VisualStudio.Shell.Interop.IVsOutputWindow;
using Interop = Microsoft.VisualStudio.Shell.Interop;
using Shell = Microsoft.VisualStudio.Shell;
using ServiceProvider = Microsoft.VisualStudio.Shell.ServiceProvider;
using Microsoft.VisualStudio.Shell.Interop;

internal class Window_ErrorList
{
    //
    // -------------------------- Class members --------------------------
    //

    private Microsoft.VisualStudio.Shell.Package m_Package = null;

    /// <summary>
    /// Null if Init was not reached. Clear and Write_GCCBuild then do nothing.
    /// </summary>
    private Microsoft.VisualStudio.Shell.ErrorListProvider m_Provider_ErrorList = null;

    /// <summary>
    /// Becomes true only once Init has created and named the provider.
    /// </summary>
    private bool m_isInit = false;

    //
    // -------------------------- Constructor --------------------------
    //
    public Window_ErrorList(Microsoft.VisualStudio.Shell.Package package)
    {
        if (package == null)
        {
            throw new ArgumentNullException("package");
        }

        // Fields are reset here, and Init alone fills them.
        m_Package = null;
        m_Provider_ErrorList = null;
        m_isInit = false;

        Init(package);
    }

    //
    // -------------------------- Public methods --------------------------
    //

    //-----------------------------------------------------
    // isInit
    //-----------------------------------------------------
    public bool isInit()
    {
        return m_isInit;
    }

    //-----------------------------------------------------
    // Clear
    //-----------------------------------------------------
    public void Clear()
    {
        if (m_Provider_ErrorList == null)
        {
            return;
        }

        // Refresh makes the Error List drop the removed tasks right away.
        m_Provider_ErrorList.Tasks.Clear();
        m_Provider_ErrorList.Refresh();
    }

    //-----------------------------------------------------
    // Write_GCCBuild()
    //-----------------------------------------------------
    public bool Write_GCCBuild(string inBuildMsg, bool isLink, bool isClearBefore)
    {
        //
        // Write GCC build message to the Error List
        //
        if (m_Provider_ErrorList == null)
        {
            return false;
        }

        // When isClearBefore is false, new tasks are added on top of those already listed.
        if (isClearBefore)
        {
            m_Provider_ErrorList.Tasks.Clear();
            m_Provider_ErrorList.Refresh();
        }

        // Reading stops at the null that ReadLine returns at the end of the text. Empty lines are
        // skipped without parsing.
        System.IO.StringReader tReadBuildMsg = new System.IO.StringReader(inBuildMsg);

        string tLine;
        do
        {
            tLine = tReadBuildMsg.ReadLine();
            if (tLine == null)
            {
                break;
            }

            if (tLine == string.Empty)
            {
                continue;
            }

            string tFileName = null;
            UInt32 tLineNumber = 0;
            string tMessageLine = null;
            GCC_Build.E_ErrorType tErrorType = GCC_Build.E_ErrorType.Err_Type_None;

            bool tErrorFound = false;

            // Link and compile output use separate parsers. A false return leaves the line out of
            // the list.
            if (isLink)
            {
                tErrorFound = GCC_Build.Output_ParseString_Link(tLine, ref tFileName, ref tLineNumber, ref tMessageLine, ref tErrorType);
            }
            else
            {
                tErrorFound = GCC_Build.Output_ParseString_Compile(tLine, ref tFileName, ref tLineNumber, ref tMessageLine, ref tErrorType);
            }

            if (tErrorFound)
            {
                Microsoft.VisualStudio.Shell.ErrorTask tTask_Error = new Microsoft.VisualStudio.Shell.ErrorTask();

                tTask_Error.Category = Microsoft.VisualStudio.Shell.TaskCategory.BuildCompile;
                // Any parsed type other than Err_Type_Error is listed as a warning.
                if (tErrorType == GCC_Build.E_ErrorType.Err_Type_Error)
                {
                    tTask_Error.ErrorCategory = Microsoft.VisualStudio.Shell.TaskErrorCategory.Error;
                }
                else
                { 
                    tTask_Error.ErrorCategory = Microsoft.VisualStudio.Shell.TaskErrorCategory.Warning;
                }
                tTask_Error.Document = tFileName;
                tTask_Error.Line = (Int32)(tLineNumber) - 1;
                tTask_Error.Priority = Microsoft.VisualStudio.Shell.TaskPriority.High;
                tTask_Error.Text = tMessageLine;                    
                m_Provider_ErrorList.Tasks.Add(tTask_Error);

            }

        } while (tLine != null);

        // Runs even if no line parsed, so the Error List comes forward after every call.
        m_Provider_ErrorList.ForceShowErrors();          
        m_Provider_ErrorList.Refresh();

        return true;
    }

    //
    // -------------------------- Private methods --------------------------
    //

    //-----------------------------------------------------
    // Init
    //-----------------------------------------------------
    private bool Init(Microsoft.VisualStudio.Shell.Package package)
    {
        if (package == null)
        {
            return false;
        }
        m_Package = package;

        //
        // Create Error List Provider
        //
        m_Provider_ErrorList = new Microsoft.VisualStudio.Shell.ErrorListProvider(package);
        // The GUID and name set below identify this provider's tasks in the Error List.
        if (m_Provider_ErrorList == null)
        {
            return false;
        }

        // Define Guid for error list provider
        m_Provider_ErrorList.ProviderGuid = new Guid("{52FB32C6-4A05-4FDC-B357-D89A699C1E38}");
        // Define the name
        m_Provider_ErrorList.ProviderName = "MyErrList";

        m_isInit = true;

        return true;
    }
}
