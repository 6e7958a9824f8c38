/*
 * Orders strings so that leading and trailing digit runs compare by length before text, e.g. "item
 * 9" before "item 10". Each string is split into a non-word prefix, leading digits, a middle,
 * trailing digits and a non-word suffix. The parts are compared in that order, stopping at the
 * first difference. Only the middle part honours the case-sensitivity flag.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System
{
  public class NumberedStringComparer : IComparer<string>
  {
    private readonly bool casesens = false;

    public NumberedStringComparer(bool CaseSens)
    {
      casesens = CaseSens;
    }

    private static void ParseString(string inStr, out string PreN, out string S, out string PostN, out string PreS, out string PostS)
    {
      PreN = string.Empty; PostN = string.Empty;
      S = inStr; PreS = string.Empty; PostS = string.Empty;

      var r = new Regex(@"^(\W*)(\d*)(.*?)(\d*)(\W*)$");
      // Split with capture groups returns the text before the match, the five groups and the text
      // after, seven items in all; with no match it returns only the input, which then stays whole
      // in S.
      var m = r.Split(inStr);
      if (m.Length == 7)
      {
        PreS = m[1]; PreN = m[2];
        S = m[3];
        PostN = m[4]; PostS = m[5];
      }
    }


    #region IComparer:string Members

    public int Compare(string x, string y)
    {
      if (x == null && y == null)
        return 0;
      if (x == null)
        return -1;
      if (y == null)
        return 1;

      return Compare(x, y, casesens);
    }

    private static int CompareNum(string s1, string s2)
    {
      var l1 = (string.IsNullOrEmpty(s1)) ? 0 : s1.Length;
      var l2 = (string.IsNullOrEmpty(s2)) ? 0 : s2.Length;
      // A shorter digit run sorts first, and runs of equal length compare as text, so "007" sorts
      // after "10".
      return (l1 < l2) ? -1 : (l1 > l2) ? 1 : String.Compare(s1, s2);
    }

    public static int Compare(string x, string y, bool CaseSens)
    {
      string PreX, PreY, PostX, PostY, PreSX, PreSY, PostSX, PostSY;
      string stringX, stringY;
      ParseString(x, out PreX, out stringX, out PostX, out PreSX, out PostSX);
      ParseString(y, out PreY, out stringY, out PostY, out PreSY, out PostSY);
      //---------------------------------------
      int result = 0;
      if (result == 0)
        result = string.IsNullOrEmpty(PreSX) ? string.IsNullOrEmpty(PreSY) ? 0 : 1 : string.IsNullOrEmpty(PreSY) ? -1 : string.Compare(PreSX, PreSY);

      if (result == 0)
        result = CompareNum(PreX, PreY);

      if (result == 0)
        result = String.Compare(stringX, stringY, CaseSens ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase);

      if (result == 0)
        result = CompareNum(PostX, PostY);

      if (result == 0)
        result = String.Compare(PostSX, PostSY);

      return result;
    }
    #endregion
  }
}
