/*
 * Formats debug, error and success messages with a bracketed class tag, which defaults to
 * "PriteDor", and routes every message through Print.
 */
using System;

namespace PriteDor.Utils
{
    public static class Log
    {
        public static void D(string log)
        {
            D("PriteDor", log);
        }
        
        public static void D(string cls, string log)
        {
            Print("[" + cls + "] " + log);
        }

        public static void E(Exception ex)
        {
            E("PriteDor", ex);
        }
        
        public static void E(string cls, Exception ex)
        {
            // An exception gives two Print calls: the tagged message, then the raw stack trace on
            // its own.
            Print("[" + cls + "] [Error]: " + ex.Message);
            Print(ex.StackTrace);
        }

        public static void LogSuccess(string log, string cls = "PriteDor")
        {
            Print("[" + cls + "] [Success] " + log);
        }

        private static void Print(string msg)
        {
        }
    }
}
