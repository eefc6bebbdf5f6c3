/*
 * Finds the Uninstall registry entry whose DisplayName equals a given name and returns the name of
 * that entry's key, which for MSI installs is the product code. It searches HKLM under the 32-bit
 * registry view and then the 64-bit view, and returns the first match. It returns null for an
 * empty name or when no entry matches.
 */
using System;
using Microsoft.Win32;

namespace ELLEDEX.Monitor.Addons.Webroot.Utils
{
    public static class RegistryHelper
    {
        public static String GetProductCode(String name)
        {
            if (String.IsNullOrEmpty(name))
                return null;

            // The 32-bit view is searched first, so a name present in both views returns the
            // 32-bit entry.
            foreach (RegistryView regView in new[] { RegistryView.Registry32, RegistryView.Registry64 })
            {
                RegistryKey productCodesKey = null;
                RegistryKey baseKey = null;

                try
                {
                    baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regView);
                    productCodesKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
                }
                catch (Exception)
                {
                    // If a view or its Uninstall key cannot be opened, the search moves on to the
                    // next view instead of failing.
                    continue;
                }

                using (baseKey)
                using (productCodesKey)
                {
                    // OpenSubKey returns null when the Uninstall key is absent, so that view is
                    // skipped.
                    if (baseKey != null && productCodesKey != null)
                    {
                        foreach (String productCodeKeyName in productCodesKey.GetSubKeyNames())
                        {
                            try
                            {
                                // Each entry is opened read-only and disposed after the check. An
                                // entry without DisplayName makes GetValue return null, so Equals
                                // throws and the catch below skips that entry. The match is exact
                                // and case-sensitive.
                                using (var mySubKey = productCodesKey.OpenSubKey(productCodeKeyName))
                                {
                                    // My sub key doesn't exist
                                    if (mySubKey == null)
                                        continue;

                                    // DisplayName doesn't exist or has wrong value
                                    if (!mySubKey.GetValue("DisplayName").Equals(name))
                                        continue;

                                    // The result is the name of the subkey, not its display name.
                                    return productCodeKeyName;
                                }
                            }
                            catch (Exception)
                            {
                                // Silently continue and swallow exceptions if maybe 
                                // something's wrong with the checked subTree in the registry
                                // or checked value is missing
                            }
                        }    
                    }
                }
            }

            // Reached when neither view holds a matching entry.
            return null;
        }
    }
}
