/*
 * Reads this product's settings from its key under SOFTWARE in HKEY_LOCAL_MACHINE, trying the
 * native path first and the Wow6432Node path second. It also asks WMI's Win32_Product class
 * whether a program with an exact name is installed.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;
using System.ServiceProcess;

namespace VALRITO.Libraries.Utils
{
    public class IMRegistries
    {
        /// <summary>
        /// Any failure on the first path (a missing subkey gives null and then a
        /// NullReferenceException) falls back to Wow6432Node. A second failure returns an empty
        /// string, so empty means both unreadable and truly empty.
        /// </summary>
        public static string GetString(string Key)
        {
            try
            {
                return Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Integration Software").OpenSubKey("Integration Manager").GetValue(Key).ToString();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("VALRITO.Libraries.Utils.IMRegistries: GetString(string Key) Key: {0}, Exception[0]: {1}", Key, ex));
                try
                {
                    return Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Integration Software").OpenSubKey("Integration Manager").GetValue(Key).ToString();
                }
                catch (Exception ex2)
                {
                    Trace.WriteLine(string.Format("VALRITO.Libraries.Utils.IMRegistries: GetString(string Key) Key: {0}, Exception[1]: {1}", Key, ex2));
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Boolean.Parse accepts only "True" or "False" in any letter case; a value such as "1"
        /// fails on both paths and yields false.
        /// </summary>
        public static bool GetBoolean(string Key)
        {
            try
            {
                Trace.WriteLine("Trying to receive registry of 64 bit folder");
                return Boolean.Parse(Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Integration Software").OpenSubKey("Integration Manager").GetValue(Key).ToString());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("VALRITO.Libraries.Utils.IMRegistries: GetBoolean(string Key) Key: {0}, Exception[0]: {1}", Key, ex));
                try
                {
                    Trace.WriteLine("Trying to receive registry of 32 bit folder");
                    return Boolean.Parse(Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Integration Software").OpenSubKey("Integration Manager").GetValue(Key).ToString());
                }
                catch (Exception ex2)
                {
                    Trace.WriteLine(string.Format("VALRITO.Libraries.Utils.IMRegistries: GetBoolean(string Key) Key: {0}, Exception[1]: {1}", Key, ex2));
                    return false;
                }
            }
        }

        public static bool ProgramInstalledOnWindows(string program)
        {
            var kk = false;
            // Backslashes and single quotes are escaped for the WQL string literal, so O'Brien
            // Tool is queried as O\'Brien Tool.
            var escapedProgram = (program ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            using(var searcher =
                    new ManagementObjectSearcher("Select * from Win32_Product where Name='" + escapedProgram + "'"))
            using (var results = searcher.Get())
            {
                // Name must match exactly; one or more matching products give true.
                if (results.Count > 0)
                {
                    kk = true;
                }
            }
            return kk;
        }
    }
}
