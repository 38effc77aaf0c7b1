/*
 * Describes one C, C++, header or resource file on disk by name, full path, type, size and MD5,
 * and compares two descriptions by those five values, so an edited file no longer equals its
 * earlier record. Set_Hash fills in the MD5 by reading the file through Get_MD5.
 * Get_IncludeFiles_Basic reads the file's lines for include directives whose target exists beside
 * it and returns a new, hashed C_File for each. Get_IncludeFiles either returns that direct list
 * or walks it depth first, sharing one list of scanned paths through the recursion. The static
 * solution directory is kept here for the directory helpers to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Security.Cryptography;


using System.IO;                                // for DirectoryInfo, FileInfo

namespace Cpp4RobotsVisualStudioExtension
{
    class C_File
    {
        /// <summary>
        /// Get_FileType maps extensions to these values; FileType_None covers every other or
        /// missing extension.
        /// </summary>
        public enum E_FileType
        {
            FileType_None,                      // (unknown)
            FileType_c,
            FileType_cpp,
            FileType_h,
            FileType_rsf,                       // Resource Script file
            FileType_rgf,                       // Resource Graphic file
        }

        public String       m_Name;
        public String       m_PathName;
        public E_FileType   m_Type;
        public Int64        m_Size = -1;                            // < 0 : no exist, >= 0 : exist
        /// <summary>
        /// Null until Set_Hash succeeds; GetHashCode reads it, so a file must be hashed before it
        /// is used as a key in a hash-based collection.
        /// </summary>
        public S_HashData   m_Hash;
        /// <summary>
        /// Static and shared by every C_File; C_Utils_Directory.isFileBelongToSolution reads it and
        /// returns false while it is null or empty.
        /// </summary>
        public static String m_SolutionDir;

        /// <summary>
        /// Written by C_FileSourceMap: the pass number that last evaluated this file, and whether
        /// that pass found it or its includes changed. A mark of 0 makes isFileChanged recheck the
        /// file.
        /// </summary>
        public int          m_ChangeMark=0;
        public bool         m_isChange=false;

        //------------------------------
        #region C_File

        public C_File()
        {
            m_Name = null;
            m_PathName = null;
            m_Type = E_FileType.FileType_None;
            m_Size = -1;
            m_Hash = null;
        }

        #endregion C_File

        //------------------------------
        #region == operator, != operator

        public static bool operator == (C_File inLeft, C_File inRight)
        {
            // The cast to Object makes these null tests reference checks; comparing the C_File
            // operands directly would call this operator again without end.
            if ((Object)inLeft == null)
            {
                if ((Object)inRight == null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // A non-null left side defers to Equals, which returns false for a null right side.
            return inLeft.Equals(inRight);
        }

        public static bool operator !=(C_File inLeft, C_File inRight)
        {
            return !(inLeft == inRight);
        }

        #endregion == operator, != operator

        #region override Equals

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The runtime types must match exactly, so an object of a class derived from C_File
            // never equals a plain C_File.
            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            C_File I_Other = (C_File)obj;
            // m_Hash is compared with S_HashData's operator, so the hashes match only when their
            // MD5 strings match or both are null; m_ChangeMark and m_isChange are ignored, so
            // marking a cached file does not make it differ from a fresh scan.
            return ( m_Name == I_Other.m_Name
                  && m_PathName == I_Other.m_PathName
                  && m_Type == I_Other.m_Type
                  && m_Size == I_Other.m_Size
                  && m_Hash == I_Other.m_Hash
                   );
        }

        public override int GetHashCode()
        {
            // Uses only the hash, which agrees with Equals since equal files share an MD5; a null
            // m_Hash throws here.
            return m_Hash.GetHashCode()
                 ;
        }

        #endregion override Equals

        //------------------------------
        #region public: isSource, isHeader, isResource

        public bool isSource()
        {
            if (   m_Type == E_FileType.FileType_c
                || m_Type == E_FileType.FileType_cpp
               )
            {
                return true;
            }

            return false;
        }

        public bool isHeader()
        {
            if (   m_Type == E_FileType.FileType_h)
            {
                return true;
            }

            return false;
        }

        public bool isResource()
        {
            if (   m_Type == E_FileType.FileType_rsf
                || m_Type == E_FileType.FileType_rgf)
            {
                return true;
            }

            return false;
        }

        #endregion public: isSource, isHeader, isResource

        //------------------------------
        #region Set_Hash

        public bool Set_Hash()
        {
            String outMD5 = null;

            // On failure m_Hash keeps its previous value; an existing S_HashData object is reused
            // rather than replaced, so every holder of it sees the new MD5.
            if (Get_MD5(ref outMD5) == false)
            {
                return false;
            }

            if (m_Hash == null)
            {
                m_Hash = new S_HashData();
            }

            m_Hash.m_MD5 = outMD5;

            return true;
        }

        #endregion Set_Hash

        //------------------------------
        #region Get_IncludeFiles, Get_MD5

        /// <summary>
        /// With isNested, inScannedPaths holds the paths already scanned in this call, this file's
        /// first; a header met again is skipped, so headers that include each other end the scan.
        /// </summary>
        public bool Get_IncludeFiles(ref List<C_File> outIncludeFiles, bool isNested, List<String> inScannedPaths = null)
        {
            // Without nesting, only the directives in this file are returned and inScannedPaths is
            // ignored.
            if (isNested == false)
            {
                return Get_IncludeFiles_Basic(ref outIncludeFiles);
            }

            if (outIncludeFiles == null)
            {
                return false;
            }

            // Cleared before scanning, so a false return leaves the list empty or partly filled.
            outIncludeFiles.Clear();

            if (inScannedPaths == null)
            {
                // Seeded with this file's path so that a header including the file being scanned
                // is not scanned again.
                inScannedPaths = new List<String>() { m_PathName };
            }

            List< C_File> I_TempIncludeFiles = new List< C_File>();

            if (Get_IncludeFiles_Basic(ref I_TempIncludeFiles) == false)
            {
                return false;
            }

            if (I_TempIncludeFiles.Count > 0)
            {
                foreach (C_File I_File in I_TempIncludeFiles)
                {
                    // Checked and added before recursing, so a header reached through two sibling
                    // includes is scanned only once per top-level call.
                    if (inScannedPaths.Contains(I_File.m_PathName))
                    {
                        continue;
                    }
                    inScannedPaths.Add(I_File.m_PathName);

                    List<C_File> I_NestedIncludeFiles = new List< C_File>();

                    // A failing nested scan stops the whole walk; the includes gathered so far
                    // stay in outIncludeFiles.
                    if (I_File.Get_IncludeFiles(ref I_NestedIncludeFiles, true, inScannedPaths) == false)
                    {
                        return false;
                    }
                    if (I_NestedIncludeFiles.Count > 0)
                    {
                        foreach (C_File I_NestedFile in I_NestedIncludeFiles)
                        {
                            // Contains uses Equals, so duplicates are dropped by path, name, type,
                            // size and hash rather than by reference. Nested includes go in before
                            // the header that pulls them in: if a.cpp includes b.h and b.h
                            // includes c.h, the result is c.h then b.h.
                            if (outIncludeFiles.Contains(I_NestedFile) == false)
                            {
                                outIncludeFiles.Add(I_NestedFile);
                            }
                        }
                    }

                    if (outIncludeFiles.Contains(I_File) == false)
                    {
                        outIncludeFiles.Add(I_File);
                    }
                }
            }

            return true;
        }

        private bool Get_IncludeFiles_Basic(ref List<C_File> outIncludeFiles)
        {
            if (outIncludeFiles == null)
            {
                return false;
            }

            outIncludeFiles.Clear();

            if (m_PathName == null)
            {
                return false;
            }

            // All lines are read at once; a path that does not exist makes File.ReadAllLines throw
            // rather than return false.
            foreach (String sLine in File.ReadAllLines(m_PathName))
            {
                int    iPos_Index_StartWithLine_Char_Sharp = 0;
                String I_TempString;

                // Only the first '#' on a line counts, and only the first 'include' after it; the
                // two checks below then require that nothing but spaces comes before the '#' and
                // between it and the word.
                iPos_Index_StartWithLine_Char_Sharp = sLine.IndexOf("#", 0);
                if (iPos_Index_StartWithLine_Char_Sharp < 0)
                {
                    continue;
                }

                int iPos_ContainWord_Include = sLine.IndexOf("include", iPos_Index_StartWithLine_Char_Sharp + 1);
                if (iPos_ContainWord_Include < 0)
                {
                    continue;
                }

                // '#' 앞의 문자가 공백만 있으면 통과시킴
                if (iPos_Index_StartWithLine_Char_Sharp > 0)
                {
                    // A tab or any other character before the '#', as in '// #include', drops the
                    // line.
                    I_TempString = sLine.Substring(0, iPos_Index_StartWithLine_Char_Sharp);
                    if (String.IsNullOrEmpty(I_TempString)
                        || C_Utils_String.isContains_OneCharacter(I_TempString, ' ') == false)
                    {
                        continue;
                    }
                }

                // '#' 다음의 'include' 사이의 문자열이 공백만 있으면 통과시킴
                if (iPos_ContainWord_Include > (iPos_Index_StartWithLine_Char_Sharp + 1))
                {
                    I_TempString = sLine.Substring(iPos_Index_StartWithLine_Char_Sharp + 1, iPos_ContainWord_Include - iPos_Index_StartWithLine_Char_Sharp - 1);
                    if (String.IsNullOrEmpty(I_TempString)
                        || C_Utils_String.isContains_OneCharacter(I_TempString, ' ') == false)
                    {
                        continue;
                    }
                }

                // The offset 7 skips the word 'include' itself. A double quote anywhere after the
                // word is looked for first; only when the line has none is '<' used, with '>' as
                // the closing character.
                Char I_ClosingChar = '\"';
                int iPos_Next_WordCharacter_AfterInclude = sLine.IndexOf("\"", iPos_ContainWord_Include + 7);
                if (iPos_Next_WordCharacter_AfterInclude < 0)
                {
                    iPos_Next_WordCharacter_AfterInclude = sLine.IndexOf("<", iPos_ContainWord_Include + 7);
                    if (iPos_Next_WordCharacter_AfterInclude < 0)
                    {
                        continue;
                    }
                    I_ClosingChar = '>';
                }

                // A directive with no closing character is skipped.
                int iPos_Closing_Char = sLine.IndexOf(I_ClosingChar, iPos_Next_WordCharacter_AfterInclude + 1);
                if (iPos_Closing_Char >= 0)
                {
                    String I_TempIncludingFileName = sLine.Substring(iPos_Next_WordCharacter_AfterInclude + 1, (iPos_Closing_Char - iPos_Next_WordCharacter_AfterInclude - 1));
                    // Trim removes spaces inside the delimiters, so '< x.h >' gives 'x.h'.
                    I_TempIncludingFileName = I_TempIncludingFileName.Trim();

                    // 상대경로가 있을 수 있음.
                    String I_RelativePath = string.Empty;
                    // For "./sub/x.h", "sub/x.h" is kept.
                    if (   I_TempIncludingFileName.Length > 1
                        && I_TempIncludingFileName[0] == '.'
                        && (   I_TempIncludingFileName[1] == '/'
                            || I_TempIncludingFileName[1] == '\\'
                           )
                       )
                    {
                        I_RelativePath = I_TempIncludingFileName.Substring(2);
                    }
                    else
                    {
                        I_RelativePath = I_TempIncludingFileName;
                    }

                    // Quoted and angle-bracket names alike are resolved only against the including
                    // file's own directory; for example, 'sub/x.h' in C:\p\a.cpp becomes
                    // C:\p\sub/x.h. Names not found there are left out of the list.
                    String I_FileNamePath = Path.GetDirectoryName(m_PathName) + "\\" + I_RelativePath;

                    if (File.Exists(I_FileNamePath) == true)
                    {
                        C_File I_File = new C_File();
                        // The name is the last part of the relative path, so the type comes from
                        // the included file's own extension.
                        I_File.m_Name = System.IO.Path.GetFileName(I_RelativePath);
                        I_File.m_PathName = I_FileNamePath;
                        I_File.m_Type = C_File.Get_FileType(I_File.m_Name);
                        // Size and MD5 are read now, so each returned file can be compared by
                        // value with a cached record.
                        I_File.m_Size = new System.IO.FileInfo(I_File.m_PathName).Length;

                        // The result is not checked; a failed hash leaves m_Hash null.
                        I_File.Set_Hash();

                        I_File.m_ChangeMark = 0;
                        I_File.m_isChange = false;

                        outIncludeFiles.Add(I_File);
                    }
                }
            }

            return true;
        }

        private bool Get_MD5(ref String outMD5)
        {
            // Set to null first, so every false return leaves it null.
            outMD5 = null;

            if (m_PathName == null)
            {
                return false;
            }

            MD5 I_MD5 = MD5CryptoServiceProvider.Create();
            if (I_MD5 == null)
            {
                return false;
            }
            System.IO.FileStream I_FileStream = System.IO.File.OpenRead(m_PathName);
            if (I_FileStream == null)
            {
                return false;
            }

            byte[] I_MD5Bytes;
            // The using blocks dispose both the hash object and the file stream once hashing ends.
            using (I_MD5)
            using (I_FileStream)
            {
                I_MD5Bytes = I_MD5.ComputeHash(I_FileStream);
            }

            // The 16 digest bytes as hex, so two different digests never give the same string.
            outMD5 = BitConverter.ToString(I_MD5Bytes);

            return true;
        }

        #endregion Get_IncludeFiles, Get_MD5

        //------------------------------
        public static E_FileType Get_FileType(String inFileName)
        {
            if (String.IsNullOrEmpty(inFileName))
            {
                return E_FileType.FileType_None;
            }

            // The extension is compared case-insensitively, so 'Main.CPP' gives FileType_cpp; a
            // name without an extension, or with any other extension, gives FileType_None.
            String I_Extension = System.IO.Path.GetExtension(inFileName);
            if (I_Extension.ToLower() == ".c")
            {
                return E_FileType.FileType_c;
            }
            else if (I_Extension.ToLower() == ".cpp")
            {
                return E_FileType.FileType_cpp;
            }
            else if (I_Extension.ToLower() == ".h")
            {
                return E_FileType.FileType_h;
            }
            else if (I_Extension.ToLower() == ".rgf")
            {
                return E_FileType.FileType_rgf;
            }
            else if (I_Extension.ToLower() == ".rsf")
            {
                return E_FileType.FileType_rsf;
            }

            return E_FileType.FileType_None;
        }
    }
}
