/*
 * Deletes, with all their contents, each direct subfolder of the current user's temp directory
 * that holds a file named header.bin, info.bin or gameinfo.bin in any letter case, and reports
 * each attempt on the console.
 */
using System;
using System.IO;
using System.Linq;

namespace AMTempClean
{
    class Program
    {
        static void Main(string[] args)
        {
            string tempPath = Path.GetTempPath();
            Console.WriteLine("Telmero Temporarily Files Cleaner.");
            Console.WriteLine();
            Console.WriteLine("Temporarily Folder: {0}", tempPath);
            Console.WriteLine("Processing...");
            Console.WriteLine("----------------------------------------------------------");
            DirectoryInfo directory = new DirectoryInfo(tempPath);
            foreach (var item in directory.GetDirectories())
            {
                FileInfo[] files;
                try
                {
                    // Only this folder's own top-level files are listed, so a marker file sitting
                    // deeper inside it does not cause a match.
                    files = item.GetFiles();
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                // Names are lowercased before comparing, so HEADER.BIN also matches; one matching
                // file is enough.
                if (files.Where(p => (p.Name.ToLower() == "header.bin")
                    || (p.Name.ToLower() == "info.bin")
                    || (p.Name.ToLower() == "gameinfo.bin")).Count() > 0)
                {
                    // GetFiles sits outside this try, so an unreadable folder is skipped above
                    // instead of printing Fail.
                    try
                    {
                        // Write leaves the line open so the outcome is appended to it, giving for
                        // example "Removing 'abc': Removed."
                        Console.Write("Removing '{0}'", item.Name);
                        item.Delete(true);
                        Console.WriteLine(": Removed.");
                    }
                    catch
                    {
                        // Any exception from the recursive delete lands here, so the folder may be
                        // left partly emptied.
                        Console.WriteLine(": Fail.");
                    }
                }
            }
            Console.WriteLine("");
            Console.WriteLine("Done.");
        }
    }
}
