/*
 * Static file-system helpers: emptying or removing a directory tree, listing files under a folder,
 * and finding a file by name anywhere below the solution directory held in C_File.m_SolutionDir.
 * The solution listing is read once into a static array and reused by later lookups until
 * Clear_FileInfo_SolutionDir drops it.
 */
using System;
using System.Collections.Generic;

using System.IO;

namespace Cpp4RobotsVisualStudioExtension
{
    class C_Utils_Directory
    {
        //------------------------------
        #region Delete_Directory

        public static bool Delete_Directory( String inRootDir, bool isDeleteRootDir)
        {
            // With the root included, the whole tree goes in one recursive call; otherwise the
            // top-level files and then each subdirectory are removed, leaving the root empty.
            // Failures surface as System.IO exceptions, so true comes back whenever none is
            // thrown.
            if (isDeleteRootDir == true)
            {
                Directory.Delete(inRootDir, true);
                return true;
            }

            String[] I_Directories = Directory.GetDirectories(inRootDir);
            String[] I_Files = Directory.GetFiles(inRootDir);

            foreach (String I_File in I_Files)
            {
                File.Delete(I_File);
            }

            foreach (String I_Directory in I_Directories)
            {
                Directory.Delete(I_Directory, true);
            }

            return true;
        }

        #endregion Delete_Directory

        //------------------------------
        #region Get_AllFiles

        public static bool Get_AllFiles(String inStartDir, ref List<String> outFiles, SearchOption inOption)
        {
            if (String.IsNullOrEmpty(inStartDir))
            {
                return false;
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(inStartDir);

            FileInfo[] files = directoryInfo.GetFiles("*", inOption);

            // Full paths are appended to outFiles, which is not cleared and must not be null;
            // inOption chooses the top level only or every subdirectory.
            foreach( FileInfo file in files)
            {
                outFiles.Add( file.FullName);
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Listing of every file under the solution directory. It does not record which directory
        /// it was read from, so Clear_FileInfo_SolutionDir is needed after m_SolutionDir changes.
        /// </summary>
        private static FileInfo[] m_FileInfo_SolutionDir = null;

        public static void Clear_FileInfo_SolutionDir()
        {
            m_FileInfo_SolutionDir = null;
        }

        public static bool isFileBelongToSolution(String inFileName, out String outFileNamePath)
        {
            outFileNamePath = String.Empty;

            if (String.IsNullOrEmpty(C_File.m_SolutionDir) == true)
            {
                return false;
            }

            DirectoryInfo I_DirectoryInfo = new DirectoryInfo(C_File.m_SolutionDir);

            // An empty listing is treated like no listing, so a solution with no files is
            // rescanned on every call; an exception while reading returns false and leaves the
            // cache null.
            if (   m_FileInfo_SolutionDir == null
                || m_FileInfo_SolutionDir.Length == 0
               )
            {
                try
                {
                    m_FileInfo_SolutionDir = I_DirectoryInfo.GetFiles("*", System.IO.SearchOption.AllDirectories);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            if (m_FileInfo_SolutionDir.Length > 0)
            {
                foreach (FileInfo I_FileInfo in m_FileInfo_SolutionDir)
                {
                    // Names are compared exactly and case-sensitively, and the first match in the
                    // listing's order is returned when two folders hold files with the same name.
                    if (I_FileInfo.Name == inFileName)
                    {
                        outFileNamePath = I_FileInfo.FullName;
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
