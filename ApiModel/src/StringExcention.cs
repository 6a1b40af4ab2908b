/*
 * String helpers for casing, "HH:MM" times and online checks.
 */
using System;

namespace ApiModel
{
    public static class StringExcention
    {
        public static string Decapitalize(this string str)
        {
            // Null or empty strings come back unchanged.
            if (str == null || str.Length == 0) return str;
            char[] c = str.ToCharArray();
            c[0] = char.ToLower(c[0]);
            return new string(c);
        }

        public static DateTime parseHHMM(this string str)
        {
            // Turns "HH:MM" into that time today, so "7:05" gives 07:05. Text without a colon
            // throws IndexOutOfRangeException.
            TimeSpan st = new TimeSpan(int.Parse(str.Split(':')[0]),int.Parse(str.Split(':')[1]),0);
            return DateTime.Today.Add(st);
        }

        public static bool IsOnline(this string str)
        {
            // Also true for "https" and any other string starting with "http".
            return str.StartsWith("http");
        }
    }
}
