// Stand-in for the maker's bundled extractor 7zg.exe, which can't be had here; the Linux reader starts it from
// DllCurrentPath as `7zg.exe x "ARCHIVE" -o"FOLDER"` and kills it once it finds the markers.
// ARCHIVE.tgz: unpacks the gzip layer (GZipStream) to FOLDER/NAME.tar and writes the marker NAME.tarsucess
// (NAME.tarfail when it can't). ARCHIVE.tar: hands on to Debian's tar and writes, for each file it extracted,
// the marker FILEsucess (FILEfail when tar fails), e.g. NAME.logsucess and NAMEi.logsucess.
// Like 7-Zip's GUI it stays open when done until it is closed (the reader kills it), 30 seconds at most.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace SevenZip
{
    public static class SevenZip
    {
        public static int Main(string[] args)
        {
            int result = Extract(args);
            Thread.Sleep(30000);
            return result;
        }

        private static int Extract(string[] args)
        {
            // The command in args[0] is ignored, so any command extracts; 7-Zip acts on it, for
            // example listing with l instead of extracting.
            string archive = args[1].Replace('\\', '/');
            string folder = args[2].Substring(2).Replace('\\', '/');

            if (archive.EndsWith(".tgz", StringComparison.OrdinalIgnoreCase))
            {
                string tar = Path.Combine(folder, Path.GetFileNameWithoutExtension(archive) + ".tar");
                try
                {
                    using (GZipStream input = new GZipStream(File.OpenRead(archive), CompressionMode.Decompress))
                    using (FileStream output = File.Create(tar))
                    {
                        input.CopyTo(output);
                    }
                    File.WriteAllText(tar + "sucess", "");
                    return 0;
                }
                catch (Exception)
                {
                    File.WriteAllText(tar + "fail", "");
                    return 1;
                }
            }

            ProcessStartInfo startInfo = new ProcessStartInfo("tar", "-xvf \"" + archive + "\" -C \"" + folder + "\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            using (Process process = Process.Start(startInfo))
            {
                string[] files = process.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                process.WaitForExit();
                foreach (string file in files)
                {
                    if (!file.EndsWith("/"))
                    {
                        File.WriteAllText(Path.Combine(folder, file) + (process.ExitCode == 0 ? "sucess" : "fail"), "");
                    }
                }
                return process.ExitCode;
            }
        }
    }
}
