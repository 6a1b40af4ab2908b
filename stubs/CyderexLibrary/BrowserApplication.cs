// Stand-in for the maker's CyderexLibrary (not to be had): lists the browsers installed on Windows
// (the registry's StartMenuInternet clients) and opens one with a URL.
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;

namespace CyderexLibrary
{
    public class BrowserApplication
    {
        private const string CLIENTS_KEY = @"SOFTWARE\Clients\StartMenuInternet";

        public string Command { get; private set; }

        public static List<BrowserApplication> ListBrowsers()
        {
            var browsers = new List<BrowserApplication>();
            foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey clients = root.OpenSubKey(CLIENTS_KEY))
                {
                    if (clients == null) continue;
                    foreach (string name in clients.GetSubKeyNames())
                    {
                        using (RegistryKey open = clients.OpenSubKey(name + @"\shell\open\command"))
                        {
                            string command = open?.GetValue(null) as string;
                            if (command != null)
                                browsers.Add(new BrowserApplication { Command = command.Trim('"') });
                        }
                    }
                }
            }
            return browsers;
        }

        public void OpenUrl(string url)
        {
            Process.Start(Command, url);
        }
    }
}
