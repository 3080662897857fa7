/*
 * Stores and reads a per-machine station identifier in the registry under
 * HKEY_LOCAL_MACHINE\SOFTWARE\ plus _reg_keyName. setNewStationID generates a GUID and writes its
 * string form, and getStationID reads it back. Both pass true for the level flag, so the value
 * sits directly in that subkey rather than in the _reg_appkeyname child. The helpers wrap registry
 * failures in a plain Exception that keeps the original as its inner exception.
 */
using Microsoft.Win32;
using System;
namespace SolviTec.Utils
{
    internal class SELVAROWreg
    {
		internal const string _reg_keyName = "djfg";
		internal const string _reg_appkeyname = @"SELVARO2";
		internal const string _reg_guidKeyName = "SELVAROStationGUID";

		/// <summary>
		/// Returns null, not an empty string, when the value has never been written, which tells
		/// callers that setNewStationID has not run yet.
		/// </summary>
		internal static string getStationID()
		{
            object GUID = getValueFromRegistry(_reg_guidKeyName, true);
            return (GUID != null ? GUID.ToString() : null);
		}

		/// <summary>
		/// Overwrites any existing ID without checking for one, and each call produces a different
		/// GUID, so anything stored under the old ID stops matching.
		/// </summary>
		internal static void setNewStationID()
		{
			Guid GUID = Guid.NewGuid();
            // The default Guid format gives 36 characters: 32 hex digits in five hyphen-separated
            // groups.
            string guidstr = GUID.ToString();
            setValueInRegistry(_reg_guidKeyName, guidstr, true);
		}

        /// <summary>
        /// With globalLevel false the value is read from the _reg_appkeyname child instead. A
        /// missing subkey at either level gives null, not an exception.
        /// </summary>
        private static object getValueFromRegistry(string key, bool globalLevel)
        {
            object value = null;
            try
            {
                //first subkey have to be SOFTWARE
                RegistryKey localmach = Registry.LocalMachine.OpenSubKey("SOFTWARE");
                RegistryKey sub = localmach.OpenSubKey(_reg_keyName);

                if (sub != null)
                {
                    if (!globalLevel)
                    {
                        RegistryKey appsub = sub.OpenSubKey(_reg_appkeyname);
                        if (appsub != null)
                        {
                            value = appsub.GetValue(key);
                            appsub.Close();
                        }
                    }
                    else
                    {
                        value = sub.GetValue(key);
                    }
                    sub.Close();
                }
                localmach.Close();
            }
            catch (System.Security.SecurityException e)
            {
                // SecurityException is caught before the general handler, so permission problems
                // get their own message.
                throw new Exception("Aplikacija nema pravo pristupa registru podešavanja operativnog sistema.", e);
            }
            catch (Exception e)
            {
                throw new Exception("Pribavljanje vrednosti iz registra podešavanja operativnog sistema nije uspelo.", e);
            }
            return value;
        }

        private static void setValueInRegistry(string key, object value, bool globalDomain)
        {
            // The keys are opened writable because CreateSubKey and SetValue below need write
            // access to HKEY_LOCAL_MACHINE.
            RegistryKey localmach = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
            RegistryKey sub = localmach.OpenSubKey(_reg_keyName, true);
            try
            {
                // Creates the subkey on the first write, so later reads find it.
                if (sub == null)
                {
                    sub = localmach.CreateSubKey(_reg_keyName);
                }

                if (sub != null)
                {
                    if (!globalDomain)
                    {
                        RegistryKey appsub = sub.OpenSubKey(_reg_appkeyname, true);
                        if (appsub == null)
                        {
                            // When globalDomain is false, the application child key is created in
                            // the same way if it is missing.
                            appsub = sub.CreateSubKey(_reg_appkeyname);
                        }

                        if (appsub != null)
                        {
                            appsub.SetValue(key, value);
                            appsub.Close();
                        }
                    }
                    else
                    {
                        sub.SetValue(key, value);
                    }
                    sub.Close();
                }
                localmach.Close();
            }
            catch (System.Security.SecurityException e)
            {
                throw new Exception("Aplikacija nema pravo pristupa registru podešavanja operativnog sistema.", e);
            }
            catch (Exception e)
            {
                throw new Exception("Upisivanje vrednosti u registar podešavanja operativnog sistema nije uspelo.", e);
            }
        }
	}
}
