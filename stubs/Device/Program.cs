using System;
using System.IO;

namespace Briletia.Device
{
    /// <summary>
    /// Runs the app on the phone's stand-in: shows the screen, then reads touches from standard
    /// input, one a line, showing the screen after each, until quit or the app closes. The app's
    /// data folder is the first argument, by default .briletia-phone in the home folder.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dataDirectory = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".briletia-phone");
            using (var device = new Device(dataDirectory))
            {
                Console.Write(device.Start());
                string line;
                while (!device.Closed && (line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.Trim().Length == 0)
                        continue;
                    Console.WriteLine("> " + line);
                    Console.Write(device.Touch(line));
                }
            }
        }
    }
}
