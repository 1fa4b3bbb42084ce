/*
 * Writes a message to the console prefixed with the local time to milliseconds, as in
 * "14:03:07.125 - msg".
 */
using System;

namespace bleUtils
{
    public class Log
    {
        private static string Timestamp => $"{DateTime.Now:HH:mm:ss.fff}";
        public static void Info(string msg)
        {
            Console.WriteLine(Timestamp + " - " + msg);
        }
    }
}
