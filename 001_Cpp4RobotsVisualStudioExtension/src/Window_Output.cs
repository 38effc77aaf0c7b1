/*
 * Writes extension messages into Visual Studio's existing Build output pane. The constructor
 * fetches that pane once through the output window service. Write optionally clears the pane,
 * appends text and activates it. Show additionally opens the Output tool window through a DTE
 * command.
 */
using System;
using System.Diagnostics.Eventing;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE100;
using EnvDTE90;
using EnvDTE80;

using Microsoft.VisualStudio.Shell.Interop;
using VSConstants = Microsoft.VisualStudio.VSConstants;
using OutputWindow = Microsoft.VisualStudio.Shell.Interop.IVsOutputWindow;
using OutputWindowPane = Microsoft.VisualStudio.Shell.Interop.IVsOutputWindowPane;

internal class Window_Output : Microsoft.VisualStudio.Shell.Package
{
    //
    // -------------------------- Class members --------------------------
    //

    private Microsoft.VisualStudio.Shell.Package m_Package = null;
    private EnvDTE.DTE m_DTE = null;
    /// <summary>
    /// Fetched only once, in the constructor. If CreatePane fails, it stays null and Write keeps
    /// returning false.
    /// </summary>
    private OutputWindowPane m_Pane = null;

    //
    // -------------------------- Constructor --------------------------
    //
    public Window_Output(Microsoft.VisualStudio.Shell.Package package, EnvDTE.DTE dte)
    {
        if (package == null)
        {
            throw new ArgumentNullException("package");
        }
        if (dte == null)
        {
            throw new ArgumentNullException("DTE");
        }

        m_Package = package;
        m_DTE = dte;
        m_Pane = null;

        CreatePane();
    }

    //
    // -------------------------- Public methods --------------------------
    //

    //-----------------------------------------------------
    // Write
    // - Write a Text in Output browser window
    //-----------------------------------------------------
    public bool Write(string inTextLine, bool isBeforeClear)
    {
        // False tells the caller that the pane could not be obtained at construction.
        if (m_Pane == null)
        {
            return false;
        }

        if (isBeforeClear)
        {
            m_Pane.Clear();
        }

        // OutputString adds no line break, so callers must include any newline themselves.
        // Activate selects this pane within the Output window.
        m_Pane.OutputString(inTextLine);
        m_Pane.Activate();

        return true;
    }

    //-----------------------------------------------------
    // Show
    //-----------------------------------------------------
    public bool Show()
    {
        if (m_DTE == null)
        {
            return false;
        }

        if(m_Pane != null)
        { 
            m_Pane.Activate();
        }

        // Opens the Output tool window itself, which Activate alone does not do.
        m_DTE.ExecuteCommand("View.Output", string.Empty);

        return true;
    }

    //-----------------------------------------------------
    // ServiceProvider
    //-----------------------------------------------------
    private System.IServiceProvider ServiceProvider
    {
        get
        {
            return m_Package;
        }
    }

    //-----------------------------------------------------
    // CreatePane
    //-----------------------------------------------------
    private bool CreatePane()
    {
        OutputWindow tOutputWindow = ServiceProvider.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsOutputWindow)) as Microsoft.VisualStudio.Shell.Interop.IVsOutputWindow;
        if (tOutputWindow == null)
        {
            return false;
        }

        var tBuildPaneGuid = VSConstants.GUID_BuildOutputWindowPane;
        // GUID_BuildOutputWindowPane is the standard Build pane, so messages appear among normal
        // build output. Any result other than S_OK leaves construction without a usable pane.
        if (tOutputWindow.GetPane(ref tBuildPaneGuid, out m_Pane) != VSConstants.S_OK)
        {
            return false;
        }

        return true;
    }

}
