/*
 * Reads installed-product entries from the 64-bit local-machine registry and turns each entry that
 * has a configuration path into a ConnectPrograms item. Registry errors are swallowed, so callers
 * always get a non-empty collection: either the found entries or a single placeholder item.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;
using QuanoDex.Commands;
using QuanoDex.Models;
using System.IO.Compression;
using System.Windows.Forms;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        public ObservableCollection<ConnectPrograms> findConnectInstalls()
        {
            ObservableCollection<ConnectPrograms> installConnectedPrograms = new ObservableCollection<ConnectPrograms>();
            try
            {
                // The 64-bit view is forced so the same hive is read even from a 32-bit process.
                // If the subkey is missing, RegKey is null, GetSubKeyNames throws, and the outer
                // catch leads to the placeholder result.
                using (var RegBase = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                using (var RegKey = RegBase.OpenSubKey(@"SOFTWARE\Bentley\Installed_Products"))
                {
                    foreach (string subKey in RegKey.GetSubKeyNames())
                    {
                        // A per-entry try means one unreadable entry is skipped without discarding
                        // entries already collected. A failing string cast on a non-string value
                        // is one such case.
                        try
                        {
                            using (RegistryKey myKey = RegKey.OpenSubKey(subKey))
                            {
                                if (myKey != null)
                                {
                                    string checkforemptypath = "";
                                    // The empty-string default applies only when the value is
                                    // absent, so entries with no ConfigurationPath or an empty one
                                    // are left out.
                                    if (myKey.GetValue("ConfigurationPath", checkforemptypath) == null || (string)myKey.GetValue("ConfigurationPath", checkforemptypath) == "")
                                    {
                                        continue;
                                    }
                                    string appPath = (string)myKey.GetValue("ApplicationPath", "");
                                    string name = (string)myKey.GetValue("DisplayProductName", "");
                                    string version = (string)myKey.GetValue("Version", "");
                                    string configPath = (string)myKey.GetValue("ConfigurationPath", "");
                                    // Uppercasing makes the match case-insensitive, so a display
                                    // name containing either phrase in any casing is excluded.
                                    if (name.ToUpper().Contains("BENTLEY VIEW") || name.ToUpper().Contains("MICROSTATION POWERDRAFT"))
                                    {
                                        //Skip these
                                        continue;
                                    }
                                    installConnectedPrograms.Add(new ConnectPrograms() { ConfigPath = configPath, apppath = appPath, Name = name, versionNum = version });
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            if (installConnectedPrograms.Count > 0)
            {
                return installConnectedPrograms;
            }
            else
            {
                // The placeholder keeps bound lists from being empty. It has blank paths, so
                // callers must tell it apart from a real install.
                installConnectedPrograms.Add(new ConnectPrograms() { ConfigPath = "", apppath = "", Name = "No valid Programs Installed", versionNum = "" });
                return installConnectedPrograms;
            }
        }
    }
}
