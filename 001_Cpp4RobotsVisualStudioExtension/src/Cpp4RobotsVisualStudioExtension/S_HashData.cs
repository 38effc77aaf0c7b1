/*
 * Holds a file's MD5 text and gives it value equality, so C_File can compare two hashes by content
 * through == and Equals.
 */
using System;

namespace Cpp4RobotsVisualStudioExtension
{
    class S_HashData
    {
        public String       m_MD5;

        //------------------------------
        #region == operator, != operator

        public static bool operator == ( S_HashData inLeft, S_HashData inRight )
        {
            // Casting to Object keeps the null tests from calling this operator again; two null
            // references are equal.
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

            return inLeft.Equals( inRight );
        }

        public static bool operator != ( S_HashData inLeft, S_HashData inRight )
        {
            return !(inLeft == inRight);
        }

        #endregion == operator, != operator

        #region override Equals

        public override bool Equals( Object obj )
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            S_HashData I_Other = (S_HashData)obj;
            // Ordinal, case-sensitive string comparison; two null strings are equal.
            return (m_MD5 == I_Other.m_MD5);
        }

        public override int GetHashCode()
        {
            // Agrees with Equals by hashing the same string; a null m_MD5 throws here.
            return m_MD5.GetHashCode()
                 ;
        }

        #endregion override Equals
    }
}
