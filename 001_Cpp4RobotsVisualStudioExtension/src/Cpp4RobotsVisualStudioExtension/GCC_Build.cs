/*
 * Splits single lines of GCC compiler and linker output into file, line, message text and error or
 * warning kind. The compile parser finds 'error:' or 'warning:' and then walks the colon-separated
 * fields from the start of the line. The link parser recognises lines containing 'undefined',
 * 'multiple' or 'file not recognized' in any case. Each parser returns false for a line it does
 * not recognise.
 */
using System;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using EnvDTE80;


namespace Cpp4RobotsVisualStudioExtension
{
    class GCC_Build
    {
        public enum E_ErrorType
        {
            Err_Type_None,                  // Not Valid
            Err_Type_Error,
            Err_Type_Warning,
        }

        /// <summary>
        /// Expects "file:line:col: error|warning: text". A first colon right after one letter is
        /// skipped so that a drive-letter path like "C:\a.c" stays whole; a path without a drive
        /// letter, such as "a.c:12:3: error: x", ends at its first colon. A line whose line field is
        /// not a number, such as "gcc: error: a.c: No such file", is not a compile message.
        /// </summary>
        public static bool Output_ParseString_Compile( String sLine, ref String outFile, ref uint outLine, ref String outText, ref E_ErrorType outErrType)
        {
            outErrType = E_ErrorType.Err_Type_None;

            // 'error:' is searched first, so a line containing both words counts as an error; the
            // keyword only decides the kind, and the fields are then read from the start of the
            // line.
            int index = sLine.IndexOf("error:");

            if (index < 0)
            {
                index = sLine.IndexOf("warning:");
                if (index < 0)
                {
                    return false;
                }

                outErrType = E_ErrorType.Err_Type_Warning;
            }
            else
            {
                outErrType = E_ErrorType.Err_Type_Error;
            }

            index = sLine.IndexOf(':');
            if (index < 0)
            {
                return false;
            }
            // For 'C:\a.c:12:3: error: x' the first colon is at 1, so the search restarts at 2 and
            // finds the colon at 6, giving the file 'C:\a.c'.
            int oldIndex = (index == 1) ? index + 1 : 0;

            index = sLine.IndexOf(':', oldIndex);
            if (index < 0)
            {
                return false;
            }

            outFile = sLine.Substring(0, index);

            oldIndex = index + 1;
            index = sLine.IndexOf(':', oldIndex);
            if (index < 0)
            {
                return false;
            }
            String sNum = sLine.Substring(oldIndex, index - oldIndex);
            // This gives 12 for that example; outFile and outErrType are already written when this
            // returns false.
            if (uint.TryParse(sNum, out outLine) == false)
            {
                return false;
            }

            // The column field is skipped without being checked as a number, and the text keeps
            // its leading space and the keyword: ' error: x' in the example.
            oldIndex = index + 1;
            index = sLine.IndexOf(':', oldIndex);
            if (index < 0)
            {
                return false;
            }

            // The text starts after the colon that follows the column, as in "C:\a.c:12:3: error: x".
            outText = sLine.Substring(index + 1);

            return true;
        }

        public static bool Output_ParseString_Link(String sLine, ref String outFile, ref uint outLine, ref String outText, ref E_ErrorType outErrType)
        {
            outLine = 0;
            outErrType = E_ErrorType.Err_Type_None;

            // The keywords are matched on a lower-case copy and its positions are used on sLine,
            // so 'Undefined' also matches while outFile and outText keep the original case.
            String sTemp = sLine.ToLower();

            int findKeyword = sTemp.IndexOf("undefined");
            if (findKeyword >= 0)
            {
                outErrType = E_ErrorType.Err_Type_Error;

                outText = sLine;
                int findLastColon = sLine.LastIndexOf(':', findKeyword);
                if (findLastColon < 0)
                {
                    return true;
                }
                int findLineStartColon = sLine.LastIndexOf(':', findLastColon - 1);
                if (findLineStartColon < 0)
                {
                    return true;
                }

                outFile = sLine.Substring(0, findLineStartColon);
                String sNum = sLine.Substring(findLineStartColon + 1, findLastColon - findLineStartColon - 1);
                uint.TryParse(sNum, out outLine);                   // 0 when not a number

                outText = sLine.Substring(findKeyword);

                return true;
            }
            else
            {
                // Checked only when 'undefined' is absent; the file is everything before the last
                // colon ahead of the keyword, and outLine stays 0.
                findKeyword = sTemp.IndexOf("multiple");
                if (findKeyword >= 0)
                {
                    outErrType = E_ErrorType.Err_Type_Error;

                    outText = sLine;
                    int findLastColon = sLine.LastIndexOf(':', findKeyword);
                    if (findLastColon < 0)
                    {
                        return true;
                    }

                    outFile = sLine.Substring(0, findLastColon);
                    outText = sLine.Substring(findKeyword);
                    return true;
                }
                else
                {
                    findKeyword = sTemp.IndexOf("file not recognized");
                    if (findKeyword >= 0)
                    {
                        outErrType = E_ErrorType.Err_Type_Error;

                        outText = sLine;
                        int findLastColon = sLine.LastIndexOf(':', findKeyword);
                        if (findLastColon < 0)
                        {
                            return true;
                        }

                        outFile = sLine.Substring(0, findLastColon);
                        outText = sLine.Substring(findKeyword);
                        return true;
                    }
                }
            }

            // A line with none of the three keywords leaves outErrType as Err_Type_None.
            return false;
        }
    }
}
