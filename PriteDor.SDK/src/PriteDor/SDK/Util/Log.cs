/*
 * Formats SDK log lines with a bracketed tag, using PriteDorSDK when no tag is given, and passes
 * each line to Print.
 */
using System;
using System.Diagnostics;

namespace PriteDor.SDK.Util
{
    static class Log
    {
        static readonly string TAG = "PriteDorSDK";

        #region List of Methods

        public static void D(string log)
        {
            D(TAG, log);
        }

        public static void D(string cls, string log)
        {
            Print("[" + cls + "] " + log);
        }

        public static void E(Exception ex)
        {
            E(TAG, ex);
        }

        /// <summary>
        /// An error takes two Print calls: the tagged message first, then the stack trace on its
        /// own.
        /// </summary>
        public static void E(string cls, Exception ex)
        {
            Print("[" + cls + "] [Error]: " + ex.Message);
            Print(ex.StackTrace);
        }
        #endregion

        private static void Print(string msg)
        {
        }


    }
}
