/*
 * Builds a files.afv list in the folder named by the single argument and records every other file
 * of that folder in it, each hashed at once with SHA-256. It then prints whether the list is
 * complete and valid, seals it, and prints the stored hash of each recorded file followed by the
 * list's own hash. Any exception is caught, its message is printed and the exit code becomes 1
 * instead of 0.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Zensaro.AFV.Lib.Example
{
    /// <summary>
    /// Lists every file of one folder in a new files.afv, checks it, seals it and prints the hashes.
    /// </summary>
    public static class Program
    {
        #region Main
        public static int Main(string[] Args)
        {
            try
            {
                // A missing or extra argument throws here, so it takes the same path as any other
                // failure: message printed, exit code 1.
                if (Args.Length != 1)
                {
                    throw new ArgumentException("Give the folder whose files are to be listed.");
                }
                string folder = Path.GetFullPath(Args[0]);

                AfvFile afv = new AfvFile(Path.Combine(folder, "files.afv"));
                afv.NameAttribute = Path.GetFileName(folder);
                afv.ContentVersionAttribute = "1.0";
                afv.DescriptionAttribute = "Files in " + folder;
                afv.GuidAttribute = Guid.NewGuid().ToString();
                afv.EditableAttribute = true;
                // The list must exist on disk before files are added, because AddFile and the
                // later checks take the list's path, not this object.
                AFVLib.SaveAfvFile(afv);
                string afvFilename = afv.AfvFileInfo.FullName;

                List<string> names = new List<string>();
                foreach (string file in Directory.GetFiles(folder))
                {
                    // Skips the list itself, which now sits in the same folder and would otherwise
                    // be listed as one of its own files.
                    if (Path.GetFileName(file) != afv.AfvFileInfo.Name)
                    {
                        // The flags are, in order, required, editable and delay hash, so each file
                        // is hashed now and counted by IsComplete.
                        AFVLib.AddFile(afvFilename, file, AFVLib.AFHHashAlgo.SHA256, true, true, false);
                        names.Add(Path.GetFileName(file));
                    }
                }

                Dictionary<string, System.Exception> exceptions;
                Console.WriteLine("Complete: {0}", AFVLib.IsComplete(afvFilename));
                // The per-file exceptions are not used here; only the overall result is printed.
                Console.WriteLine("Valid: {0}", AFVLib.IsValid(afvFilename, out exceptions));

                // Sealing comes after both checks, because a sealed list refuses further AddFile
                // calls, as the tests show.
                AFVLib.Seal(afvFilename);
                foreach (string name in names)
                {
                    Console.WriteLine("{0}: {1}", name, AFVLib.GetAFVHash(afvFilename, name));
                }
                Console.WriteLine("{0}: {1}", afv.AfvFileInfo.Name, AFVLib.GetAFVHash(afvFilename));
                return 0;
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
        #endregion Main
    }
}
