/*
 * Two small string helpers used by the include scanner and the project include-path update.
 */
using System;


namespace Cpp4RobotsVisualStudioExtension
{
    class C_Utils_String
    {
        public static bool isContains_OneCharacter( String inString, Char inCharacter)
        {
            // True only if every character equals inCharacter; an empty string also gives true.
            for (int i = 0; i < inString.Length; i++)
            {
                if (inString[i] != inCharacter)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool Split( String inString, char inSeparator, out String[] outStrings)  // 구분자가 분리자인 경우
        {
            // Empty pieces are kept, so 'a;;b' gives 'a', '' and 'b'.
            outStrings = inString.Split( inSeparator);

            return true;
        }
    }
}
