using Logger;
using System;
using System.IO;
using System.Linq;

namespace NetworkFilter
{
    /// <summary>
    /// Edits the Windows hosts file in place.
    /// </summary>
    public class HostsEditor
    {
        private const string HostsPath = @"system32\drivers\etc\hosts";

        public static void Add()
        {
            // The path is built from the Windows folder. The call needs write access to the hosts
            // file, and it appends to the file, so calling it twice writes the entries twice.
            using (var writer = File.AppendText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), HostsPath)))
            {
                // WriteLine adds a second newline after Environment.NewLine. The blank lines keep
                // the first entry from running onto an existing last line that has no line ending.
                writer.WriteLine(Environment.NewLine);

                foreach (var line in Hosts.GetHosts())
                {
                    writer.WriteLine(line);
                }
            }
        }

        public static void Clean()
        {
            // Removes the lines Add wrote and the blank lines left at the end; every other entry stays.
            // It throws if the file is missing.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), HostsPath);
            var added = Hosts.GetHosts();
            File.WriteAllText(path, string.Join(Environment.NewLine, File.ReadAllLines(path).Where(line => !added.Contains(line))).TrimEnd() + Environment.NewLine);
        }
    }
}
