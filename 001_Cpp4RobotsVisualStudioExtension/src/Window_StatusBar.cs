/*
 * Wraps the Visual Studio status bar service for text and a percentage progress bar. The service
 * is requested in the constructor, and Write or SetProgressBar_Percent request it again whenever
 * it is still null. Every service call is wrapped so that a failure returns false instead of
 * throwing.
 */
using System;
using System.Diagnostics.Eventing;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE100;
using EnvDTE90;
using EnvDTE80;

using Interop = Microsoft.VisualStudio.Shell.Interop;
using Shell = Microsoft.VisualStudio.Shell;
using ServiceProvider = Microsoft.VisualStudio.Shell.ServiceProvider;

internal class Window_StatusBar : Microsoft.VisualStudio.Shell.Package
{
    //
    // -------------------------- Class members --------------------------
    //

    private Microsoft.VisualStudio.Shell.Package m_Package = null;

    /// <summary>
    /// Can be null after construction. Both public methods retry CreateStatusBar before using it.
    /// </summary>
    private Microsoft.VisualStudio.Shell.Interop.IVsStatusbar m_StatusBar = null;

    //
    // -------------------------- Constructor --------------------------
    //
    public Window_StatusBar(Microsoft.VisualStudio.Shell.Package package)
    {
        if (package == null)
        {
            throw new ArgumentNullException("package");
        }

        m_Package = package;
        m_StatusBar = null;

        CreateStatusBar();
    }

    //
    // -------------------------- Public methods --------------------------
    //

    //-----------------------------------------------------
    // Write()
    // - Write a Text in StatusBar window
    //-----------------------------------------------------
    public bool Write(string inText, bool isBeforeClear)
    {
        if (m_StatusBar == null)
        {
            // A late retry lets writes succeed if the service was unavailable at construction.
            if(! CreateStatusBar())
            { 
                return false;
            }
        }

        try
        {
            // Unfreezing comes first so SetText takes effect. Freezing again afterwards keeps this
            // text until the next Write unfreezes the bar.
            m_StatusBar.FreezeOutput(0);

            if (isBeforeClear)
            {
                m_StatusBar.Clear();
            }

            m_StatusBar.SetText(inText); 

            m_StatusBar.FreezeOutput(1);
        }
        catch(Exception )
        {
            return false;
        }

        return true;
    }

    //-----------------------------------------------------
    // SetProgressBar_Percent()
    // - Set ProgressBar 
    //-----------------------------------------------------
    public bool SetProgressBar_Percent(string inText, UInt32 inPercent)
    {
        if (m_StatusBar == null)
        {
            if (!CreateStatusBar())
            {
                return false;
            }
        }

        try
        {
            UInt32 pdwCookie = 0;
            // The total is fixed at 100, so inPercent fills that share of the bar; for example, 25
            // shows a quarter. A fresh zero cookie is passed on every call.
            m_StatusBar.Progress(ref pdwCookie, 1, inText, inPercent, 100);
        }
        catch(Exception )
        {
            return false;
        }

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
    // CreateStatusBar()
    // - Create a StatusBar window
    //-----------------------------------------------------
    private bool CreateStatusBar()
    {            
        m_StatusBar = ServiceProvider.GetService(typeof(Interop.SVsStatusbar)) as Microsoft.VisualStudio.Shell.Interop.IVsStatusbar;
        if (m_StatusBar == null)
        {
            return false;
        }

        return true;
    }

}
