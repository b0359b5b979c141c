/*
 * Stores, reads and removes named values under the current user's Software registry branch. The
 * branch below Software is given as a list of key names that is walked one level at a time. Each
 * method opens Software for writing, descends through the non-blank trimmed names, closes each
 * parent as it moves down, and closes the last key at the end. SetKey and GetKey create any
 * missing level on the way, while DeleteKey stops at the first missing one. Any failure, including
 * a thrown exception, is reported as false or null and is never propagated.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Melsarex.Common
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Sets a key in registry
        /// </summary>
        /// <param name="path">Array of subpath</param>
        /// <param name="keyName">Key name</param>
        /// <param name="value">Key value</param>
        public static bool SetKey(List<String> path, String keyName, Object value)
        {
            try
            {
                // Software is opened writable because values and subkeys are added further down;
                // if it cannot be opened the method returns false.
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);
                if (key == null)
                    return false;

                RegistryKey subKey = key;
                foreach (string s in path)
                {
                    string regKey = s.Trim();
                    // Blank or whitespace-only names are skipped, so a path made only of blanks
                    // writes straight into Software.
                    if (regKey != String.Empty)
                    {
                        key = subKey.OpenSubKey(regKey, true);
                        if (key == null)
                            key = subKey.CreateSubKey(regKey);
                        // The parent is closed only after the child has been obtained, so subKey
                        // always holds the single open handle that must be released.
                        subKey.Close();
                        subKey = key;
                    }
                }

                //set value
                key.SetValue(keyName, value);
                key.Close();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a key stored in registory
        /// </summary>
        /// <param name="path">Array of subpath</param>
        /// <param name="keyName">Key name</param>
        /// <param name="defaultValue">It sets the key to this value if doesn't already exist</param>
        public static String GetKey(List<String> path, String keyName, String defaultValue)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);
                if (key == null)
                    return null;

                RegistryKey subKey = key;
                foreach (string s in path)
                {
                    string regKey = s.Trim();
                    if (regKey != String.Empty)
                    {
                        key = subKey.OpenSubKey(regKey, true);
                        if (key == null)
                            key = subKey.CreateSubKey(regKey);
                        subKey.Close();
                        subKey = key;
                    }
                }

                // A missing value is written back with the default, so later reads find it. For
                // example, a first read of Port with default "10244" stores and returns "10244". A
                // null default ends in the catch block, and the method returns null.
                Object value = key.GetValue(keyName.Trim());
                if (value == null)
                {
                    key.SetValue(keyName, defaultValue);
                    value = defaultValue;
                }
                key.Close();

                return value.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes a key stored in registry
        /// </summary>
        /// <param name="path">Array of subpath</param>
        /// <param name="keyName">Key name</param>
        public static bool DeleteKey(List<String> path, String keyName)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);
                if (key == null)
                    return false;

                foreach (string s in path)
                {
                    string regKey = s.Trim();
                    if (regKey != String.Empty)
                    {
                        // Unlike the other two methods, a missing level is not created; the parent
                        // is closed and the method returns false.
                        RegistryKey subKey = key.OpenSubKey(regKey, true);
                        key.Close();
                        key = subKey;
                        if (key == null)
                            return false;
                    }
                }

                Object value = key.GetValue(keyName.Trim());
                // A value that is already absent still counts as success, so deleting the same
                // value twice returns true both times.
                if (value != null)
                {
                    key.DeleteValue(keyName.Trim());
                }
                key.Close();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
