/*
 * Sorts strings in natural order by splitting each into leading symbols, leading digits, middle
 * text, trailing digits and trailing symbols, then comparing those parts in turn until one
 * differs. The instance comparer passes its stored case flag to the static Compare, which parses
 * both inputs with ParseString and compares digit runs with CompareNum.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Renlenor.Interfaces.Tools
{
    public class NumberedStringComparer : IComparer<string>
    {
        private readonly bool casesens;

        public NumberedStringComparer(bool CaseSens)
        {
            casesens = CaseSens;
        }

        private static void ParseString(string inStr, out string PreN, out string S, out string PostN, out string PreS, out string PostS)
        {
            PreN = string.Empty;
            PostN = string.Empty;
            S = inStr;
            PreS = string.Empty;
            PostS = string.Empty;
            // A full match splits into an empty string, the five groups and another empty string,
            // hence 7 items; the lazy middle leaves trailing digits to group 4, so "item12" gives
            // S "item" and PostN "12". Without a match, such as with an inner newline, the whole
            // string stays in S.
            Regex rx = new Regex(@"^(\W*)(\d*)(.*?)(\d*)(\W*)$");
            string[] Lis = rx.Split(inStr);
            if (Lis.Length == 7)
            {
                PreS = Lis[1];
                PreN = Lis[2];
                S = Lis[3];
                PostN = Lis[4];
                PostS = Lis[5];
            }
        }

        public int Compare(string x, string y)
        {
            return Compare(x, y, casesens);
        }

        private static int CompareNum(string s1, string s2)
        {
            int Len1 = string.IsNullOrEmpty(s1) ? 0 : s1.Length;
            int Len2 = string.IsNullOrEmpty(s2) ? 0 : s2.Length;

            // A shorter digit run sorts first, so "9" comes before "10"; runs of equal length fall
            // back to culture comparison.
            if (Len1 < Len2) return -1;
            if (Len1 > Len2) return 1;
            
            return string.Compare(s1, s2); 
        }

        public static int Compare(string x, string y, bool CaseSens)
        {
            //assume that x and y are wellformed strings, no NULLs
            
            string PreNx; string Sx; string PostNx; string PreSx; string PostSx;
            ParseString(x, out PreNx, out Sx, out PostNx, out PreSx, out PostSx);
            string PreNy; string Sy; string PostNy; string PreSy; string PostSy;
            ParseString(y, out PreNy, out Sy, out PostNy, out PreSy, out PostSy);
            int ret = 0;
            // A string with leading symbols sorts before one without them.
            ret = ret != 0 ? ret : (string.IsNullOrEmpty(PreSx) ? (string.IsNullOrEmpty(PreSy) ? 0 : 1) : (string.IsNullOrEmpty(PreSy) ? -1 : string.Compare(PreSx, PreSy)));
            ret = ret != 0 ? ret : (CompareNum(PreNx, PreNy));
            ret = ret != 0 ? ret : (string.Compare(Sx, Sy, CaseSens?StringComparison.CurrentCulture:StringComparison.CurrentCultureIgnoreCase));
            ret = ret != 0 ? ret : (CompareNum(PostNx, PostNy));
            ret = ret != 0 ? ret : (string.Compare(PostSx, PostSy));
            return ret;
        }
    }

}
