/*
 * Caches C_File records by full path and decides, one pass at a time, whether a source file or any
 * header it includes, directly or through other headers, has changed since it was cached.
 * m_CurrentMark numbers the pass. isFileChanged stamps each record it evaluates with that mark and
 * stores the outcome in m_isChange, so a file met again in the same pass returns the stored answer
 * instead of being rescanned. SetCurrentMark starts a new pass, and SetCurrentMarkFile with 0
 * makes one file count as changed on its next check. Newly seen headers are added to the cache as
 * changed.
 */
using System;
using System.Collections.Generic;



namespace Cpp4RobotsVisualStudioExtension
{
    class C_FileSourceMap
    {
        /// <summary>
        /// Not set by the constructor, so it is 0 until SetCurrentMark is called; while it is 0, a
        /// record marked 0 is taken as already evaluated in this pass.
        /// </summary>
        int                                 m_CurrentMark;

        SortedDictionary<String, C_File>    m_SrcFiles;             // String => C_File - 대상 파일(.cpp, .c)의 중첩된 Include 중 들어간 파일

        //------------------------------
        #region C_FileSourceMap

        public C_FileSourceMap()
        {
            m_SrcFiles = new SortedDictionary<String, C_File>();
        }

        #endregion C_FileSourceMap

        //------------------------------
        #region public: Clear, Add, Delete

        public void Clear()
        {
            if (m_SrcFiles == null)
            {
                return;
            }

            m_SrcFiles.Clear();
        }

        public bool Add( String inFilePath, C_File inFile)
        {
            if (m_SrcFiles == null)
            {
                return false;
            }

            if (m_SrcFiles.ContainsKey( inFilePath) == true)
            {
                // Equality ignores the marks, so an equal record is kept with its marks and the
                // new object is dropped; a differing one replaces it.
                if (inFile == m_SrcFiles[inFilePath])
                {
                    return true;            // 올바름 : 동일한 파일(Name, Size, Hash)
                }

                m_SrcFiles[inFilePath] = inFile;

                return true;
            }

            m_SrcFiles.Add( inFilePath, inFile);

            return true;
        }

        public bool Delete( String inFilePath)
        {
            if (m_SrcFiles == null)
            {
                return false;
            }

            if (m_SrcFiles.ContainsKey( inFilePath) == false)
            {
                return false;
            }

            return m_SrcFiles.Remove( inFilePath);
        }

        #endregion public: Clear, Add, Delete

        //------------------------------
        #region GetCurrentMark, SetCurrentMark, SetCurrentMarkFile

        public int GetCurrentMark()
        {
            return m_CurrentMark;
        }

        public void SetCurrentMark( int inCurMark)
        {
            m_CurrentMark = inCurMark;
        }

        public void SetCurrentMarkFile( String inFilePath, int inCurMark)
        {
            if (m_SrcFiles == null)
            {
                return;
            }

            if (m_SrcFiles.ContainsKey(inFilePath) == false)
            {
                return;
            }

            // Only the mark changes; 0 makes isFileChanged treat the file as edited on its next
            // call, as long as the current mark is not 0.
            m_SrcFiles[inFilePath].m_ChangeMark = inCurMark;
        }

        #endregion

        //------------------------------
        #region isFileChanged

        public bool isFileChanged( C_File inFile, bool isAdd)
        {
            // A path not yet cached counts as changed. Its nested includes are registered first:
            // unknown ones as changed, known ones rechecked so their marks are current for this
            // pass. The file itself is stored only when isAdd is true.
            if (m_SrcFiles.ContainsKey(inFile.m_PathName) == false)
            {
                List<C_File> I_IncludeFiles = new List<C_File>();

                if (inFile.Get_IncludeFiles(ref I_IncludeFiles, true) == true)
                {
                    if (I_IncludeFiles.Count > 0)
                    {
                        foreach (C_File I_File in I_IncludeFiles)
                        {
                            if (m_SrcFiles.ContainsKey(I_File.m_PathName) == false)
                            {
                                I_File.m_ChangeMark = m_CurrentMark;
                                I_File.m_isChange = true;
                                m_SrcFiles.Add(I_File.m_PathName, I_File);
                            }
                            else
                            {
                                // The result is not needed, since the new file already counts as
                                // changed; the call brings the header's cached state up to this
                                // pass.
                                isFileChanged(I_File, true);
                            }
                        }
                    }
                }

                if (isAdd == true)
                {
                    inFile.m_ChangeMark = m_CurrentMark;
                    inFile.m_isChange = true;
                    m_SrcFiles.Add( inFile.m_PathName, inFile);
                }

                return true;
            }

            // 이미 mark된 파일이면 리턴
            if (m_SrcFiles[inFile.m_PathName].m_ChangeMark == m_CurrentMark)
            {
                // The answer stored earlier in this pass is reused, which also ends the check when
                // headers include each other.
                if (m_SrcFiles[inFile.m_PathName].m_isChange == true)
                {
                    return true;
                }

                return false;
            }
            // The != operator compares name, path, type, size and MD5, so a change to the file's
            // content changes the MD5 and lands here even when the size stays the same.
            if (m_SrcFiles[inFile.m_PathName] != inFile
                || m_SrcFiles[inFile.m_PathName].m_ChangeMark == 0       // 소스코드를 수정한 경우는 무조건 재체크
               )
            {
                // File이 변경된 경우, Include 파일에 대해서도 변경된 마킹.
                // Marked first, so a header that includes this one back gets the cached result.
                m_SrcFiles[inFile.m_PathName].m_ChangeMark = m_CurrentMark;
                m_SrcFiles[inFile.m_PathName].m_isChange = true;

                List<C_File> I_IncludeFiles = new List<C_File>();

                // Every nested include is registered or rechecked so that its mark is current,
                // even though the answer is already true.
                if (inFile.Get_IncludeFiles(ref I_IncludeFiles, true) == true)
                {
                    if (I_IncludeFiles.Count > 0)
                    {
                        foreach (C_File I_File in I_IncludeFiles)
                        {
                            if (m_SrcFiles.ContainsKey(I_File.m_PathName) == false)
                            {
                                I_File.m_ChangeMark = m_CurrentMark;
                                I_File.m_isChange = true;
                                m_SrcFiles.Add(I_File.m_PathName, I_File);
                            }
                            else
                            {
                                isFileChanged(I_File, true);
                            }
                        }
                    }
                }

                // With isAdd the new scan replaces the cached record; otherwise the old record
                // stays, marked changed.
                if (isAdd == true)
                {
                    inFile.m_ChangeMark = m_CurrentMark;
                    inFile.m_isChange = true;
                    m_SrcFiles[inFile.m_PathName] = inFile;
                }

                return true;
            }

            // 중첩된 include 파일에 대해서도 변경 체크.
            List<C_File> I_AllIncludeFiles = new List<C_File>();

            if (inFile.Get_IncludeFiles(ref I_AllIncludeFiles, true) == false)
            {
                return true;            // 이상상황은 true
            }

            // A file that equals its record and has no includes is unchanged.
            if (I_AllIncludeFiles.Count == 0)
            {
                m_SrcFiles[inFile.m_PathName].m_ChangeMark = m_CurrentMark;
                m_SrcFiles[inFile.m_PathName].m_isChange = false;

                return false;
            }

            // Marked unchanged first, so a header that includes this one back gets the cached
            // result; its own check covers the headers of the cycle. Only the cached entry is
            // marked; the inFile object passed in is not updated.
            m_SrcFiles[inFile.m_PathName].m_ChangeMark = m_CurrentMark;
            m_SrcFiles[inFile.m_PathName].m_isChange = false;

            bool bChanged = false;
            // All includes are visited even after one is found changed, so each is marked for this
            // pass. For example, with b.h changed and c.h not, b.h sets bChanged and c.h is still
            // marked unchanged.
            foreach (C_File I_File in I_AllIncludeFiles)
            {
                if (m_SrcFiles.ContainsKey(I_File.m_PathName) == false)
                {
                    I_File.m_ChangeMark = m_CurrentMark;
                    I_File.m_isChange = true;
                    m_SrcFiles.Add(I_File.m_PathName, I_File);
                    bChanged = true;
                }
                else
                {
                    if (isFileChanged(I_File, true) == true)
                    {
                        bChanged = true;
                    }
                }
            }

            if (bChanged == true)
            {
                if (isAdd == true)
                {
                    inFile.m_ChangeMark = m_CurrentMark;
                    inFile.m_isChange = true;
                    m_SrcFiles[inFile.m_PathName] = inFile;
                }

                return true;
            }

            // Unchanged: the cached record keeps the false set above.
            return false;
        }

        #endregion isFileChanged
    }
}
