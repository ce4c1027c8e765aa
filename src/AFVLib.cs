/*
 * Static entry points that take a manifest path, load it into an AfvFile through LoadAfvFile, act
 * on it and, for edits, write it back through SaveAfvFile. Also holds the hashing helpers:
 * GetDataFileHash hashes data files and CreateInnerText builds the file-list hash, both returning
 * uppercase hex without separators. Failures from lower layers are logged once and passed on as
 * AfvException, or, in the IsValid overloads, handed back through out parameters instead of
 * thrown.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;

using Zensaro.Core.Common;

namespace Zensaro.AFV.Lib
{
    public static class AFVLib
    {

        #region Public Enums
        public enum AFHHashAlgo { MD5, SHA1, SHA256, SHA384, SHA512 };
        #endregion Public Enums

        #region Public Methods (Static)
        /// <summary>
        /// The data file must exist; its path is made relative to the manifest directory so it
        /// matches the names AfvFile stores. Loading validates data-file hashes, so a changed data
        /// file blocks the add, and the final unsealed save throws if the loaded manifest was
        /// sealed.
        /// </summary>
        public static void AddFile(string afvFilename, string filenameToAdd,
                            AFHHashAlgo algo, bool isRequired, bool isEditable, bool delayHash)
        {
            AffyLogger.Write(string.Format("Adding the file {0}.", filenameToAdd), Category.FileIO, Severity.Informational);
            FileInfo fi = new FileInfo(filenameToAdd);

            if (!fi.Exists)
            {
                throw AfvException.CreateAndLogException(string.Format(ConstResource.FileExistsErr, fi.FullName));
            }
            AfvFile afv = LoadAfvFile(afvFilename);
            try
            {
                string filenameToAddRelative = IoUtils.MakeRelativePath(afv.AfvFileInfo.DirectoryName, fi.FullName);
                afv.AddFile(filenameToAddRelative, algo, isRequired, isEditable, delayHash);
            }
            catch (System.Exception e)
            {
                if (e.GetType() != typeof(AfvException)
                    && e.GetType() != typeof(AfvValidationException))
                {
                    AffyLogger.Write(e);
                }
                // Every failure from the add is wrapped in a new AfvException; only causes that
                // are not already AFV exceptions were logged, and the wrapper itself is not
                // logged.
                throw new AfvException(string.Format(ConstResource.FileAddErr, fi.FullName), e);
            }

            SaveAfvFile(afv);
        }

        /// <summary>
        /// Loads without throwing and without hashing data files on load, then checks each entry
        /// that has a stored hash. Each checked path gets a key holding null on success or its
        /// exception; a load failure yields one key, the manifest name, holding the load exception.
        /// </summary>
        public static bool IsValid(string afvFilename, out Dictionary<string, System.Exception> exceptions)
        {
            exceptions = new Dictionary<string, System.Exception>();
            bool isValid = true;
            System.Exception loadException;
            AfvFile afv = LoadAfvFile(afvFilename, false, out loadException, false);
            if (afv != null)
            {
                foreach (string dataFilename in afv.GetAllFilePaths(true))
                {
                    exceptions.Add(dataFilename, null);
                    try
                    {
                        if (!afv.IsValid(dataFilename))
                        {
                            isValid = false;
                        }
                    }
                    catch (System.Exception e)
                    {
                        isValid = false;
                        if (e.GetType() != typeof(AfvException)
                            && e.GetType() != typeof(AfvValidationException))
                        {
                            AffyLogger.Write(e);
                        }
                        exceptions[dataFilename] = e;
                    }
                }
            }
            else
            {
                isValid = false;
                exceptions.Add(afvFilename, loadException);
            }
            return isValid;
        }

        /// <summary>
        /// Exception stays null on success; false comes back with Exception set when the manifest
        /// cannot be loaded, the data file does not exist, or its hash does not match. The path is
        /// made relative to the manifest directory before lookup.
        /// </summary>
        public static bool IsValid(string afvFilename, string dataFilename, out System.Exception Exception)
        {
            Exception = null;
            bool isValid = false;
            AfvFile afv = LoadAfvFile(afvFilename, false, out Exception, false);
            if (afv != null)
            {
                try
                {
                    FileInfo fi = new FileInfo(dataFilename);
                    if (!fi.Exists)
                    {
                        throw AfvException.CreateAndLogException(string.Format(ConstResource.FileExistsErr, fi.FullName));
                    }

                    string dataFilenameRelative = IoUtils.MakeRelativePath(afv.AfvFileInfo.DirectoryName, fi.FullName);
                    isValid = afv.IsValid(dataFilenameRelative);
                }
                catch (System.Exception e)
                {
                    if (e.GetType() != typeof(AfvException)
                        && e.GetType() != typeof(AfvValidationException))
                    {
                        AffyLogger.Write(e);
                    }
                    Exception = e;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Returns true or throws: loading may throw, and any required entry without a hash throws,
        /// with one message form for a single name and a comma-separated list for several.
        /// </summary>
        public static bool IsComplete(string afvFilename)
        {
            AfvFile afv = LoadAfvFile(afvFilename);
            List<string> missingFiles = afv.MissingRequiredFiles();
			if (missingFiles.Count == 1) {
				throw AfvValidationException.CreateAndLogException(string.Format(ConstResource.OnemissingRequiredFiles, missingFiles[0]));
			} else if (missingFiles.Count > 1) {
				throw AfvValidationException.CreateAndLogException(string.Format(ConstResource.MoremissingRequiredFiles, string.Join(", ", missingFiles.ToArray())));
            }
            return true;
		}

        /// <summary>
        /// Loading validates every hashed data file and the file-list hash, then the save writes
        /// the sealed form; a manifest already sealed is rejected by SaveToXMLFile.
        /// </summary>
        public static void Seal(string afvFilename)
        {
            AfvFile afv = LoadAfvFile(afvFilename);
            SaveAfvFile(afv, true);
        }
        #endregion Public Methods (Static)

        #region Public Methods
        /// <summary>
        /// AfvException passes through unchanged; every other exception, including
        /// AfvValidationException, which does not derive from it, is wrapped with a save error
        /// message.
        /// </summary>
        public static void SaveAfvFile(AfvFile AfvFile, bool Seal = false, string NewFullName = null)
        {
            try
            {
                AfvFile.SaveToXMLFile(Seal, NewFullName);
            }
            catch (AfvException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                throw AfvException.CreateAndLogException(string.Format(ConstResource.FileSaveErr, AfvFile.AfvFileInfo.FullName), e);
            }
        }
        /// <summary>
        /// Returns the file-list hash as stored, after a load that validates it.
        /// </summary>
        public static string GetAFVHash(string afvFilename)
        {
            return LoadAfvFile(afvFilename).FileListHash;
        }
        /// <summary>
        /// dataFilename must match a stored relative name exactly; no path conversion happens here.
        /// The final return is never reached because ThrowMissingFileException always throws.
        /// </summary>
        public static string GetAFVHash(string afvFilename, string dataFilename)
        {
            AfvFile afv = LoadAfvFile(afvFilename);
            DataFile df = afv.GetDataFile(dataFilename);
            if (df != null)
            {
                return df.HashAttribute;
            }
            afv.ThrowMissingFileException(dataFilename);
            return string.Empty;
        }
        /// <summary>
        /// Opens the file read-only while allowing other readers, hashes the whole stream and
        /// always closes the stream and disposes the provider; failures are logged and rethrown
        /// unchanged. BitConverter gives "AB-01" for bytes 0xAB, 0x01, which becomes "AB01".
        /// </summary>
        public static string GetDataFileHash(AFHHashAlgo algo, string fileName)
        {
            String hashText = null;
            Byte[] hashBytes = null;
            FileInfo fi = new FileInfo(fileName);
            HashAlgorithm hashProvider = GetHashAlgorithm(algo);

            FileStream fs = null;
            try
            {
                fs = new FileStream(fi.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                hashBytes = hashProvider.ComputeHash(fs);
            }
            catch (System.Exception ex)
            {
                AffyLogger.Write(ex);
                throw;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                hashProvider.Dispose();
            }

            //Create string out of bytes. 
            hashText = System.BitConverter.ToString(hashBytes);
            hashText = hashText.Replace("-", ""); //To mimic CSV FHA Hash outputs
            hashText = hashText.ToUpper();
            return hashText;
        }
        /// <summary>
        /// Throws on failure and validates data-file hashes while loading.
        /// </summary>
        public static AfvFile LoadAfvFile(string AfvFilename)
        {
            System.Exception e;
            return LoadAfvFile(AfvFilename, true, out e, true);
        }
        public static AfvFile LoadAfvFile(string AfvFilename, bool ValidateDataFilesOnLoad)
        {
            System.Exception e;
            return LoadAfvFile(AfvFilename, true, out e, ValidateDataFilesOnLoad);
        }
        /// <summary>
        /// A missing manifest produces a logged AfvException; a failed load wraps the cause in a
        /// new AfvException, logging the cause first unless it is already an AFV exception.
        /// ThrowException decides whether that exception is thrown or returned through Exception
        /// alongside a null result.
        /// </summary>
        public static AfvFile LoadAfvFile(string AfvFilename, bool ThrowException, out System.Exception Exception, bool ValidateDataFilesOnLoad)
        {
            Exception = null;
            FileInfo afvFile = new FileInfo(AfvFilename);
            if (afvFile.Exists)
            {
                try
                {
                    AfvFile afv = new AfvFile(AfvFilename);
                    afv.LoadFromXMLFile(ValidateDataFilesOnLoad);
                    return afv;
                }
                catch (System.Exception e)
                {
                    if (e.GetType() != typeof(AfvException)
                        && e.GetType() != typeof(AfvValidationException))
                    {
                        AffyLogger.Write(e);
                    }
                    AfvException afvEx = new AfvException(string.Format(ConstResource.FileLoadErr, AfvFilename), e);
                    if (ThrowException)
                    {
                        throw afvEx;
                    }
                    else
                    {
                        Exception = afvEx;
                        return null;
                    }
                }
            }
            else
            {
                AfvException afvEx = AfvException.CreateAndLogException(string.Format(ConstResource.FileExistsErr, afvFile.FullName));
                if (ThrowException)
                {
                    throw afvEx;
                }
                else
                {
                    Exception = afvEx;
                    return null;
                }
            }
        }

        #endregion Public Methods

        #region Static Methods
        public static AFHHashAlgo GetAlgorithmFromString(string AlgStr)
        {
            // Case-insensitive, so "sha256" maps to SHA256; unknown names throw
            // ApplicationException.
            switch (AlgStr.ToUpper())
            {
                case "MD5": return AFHHashAlgo.MD5;
                case "SHA1": return AFHHashAlgo.SHA1;
                case "SHA256": return AFHHashAlgo.SHA256;
                case "SHA384": return AFHHashAlgo.SHA384;
                case "SHA512": return AFHHashAlgo.SHA512;
                default: throw new ApplicationException(string.Format(ConstResource.FileRecognizErr, AlgStr));
            }
        }
        /// <summary>
        /// Each character becomes one byte, keeping only its low eight bits. For sealing, each byte
        /// also gets its index plus a fixed offset, wrapping modulo 256, so 'a' (97) at index 0
        /// becomes 331 mod 256 = 75; the hash then differs from the plain form, which lets loading
        /// tell the two apart.
        /// </summary>
        internal static string CreateInnerText(AFHHashAlgo algo, string textToHash, bool ForSealing)
        {
            // Get all bytes
            String hashText = null;
            Byte[] hashBytes = new byte[textToHash.Length];

            for (int i = 0; i < textToHash.Length; i++)
            {
                if (ForSealing)
                {
                    hashBytes[i] = (byte)(((byte)textToHash[i]) + i + 234);
                }
                else
                {
                    hashBytes[i] = (byte)textToHash[i];
                }
            }

            HashAlgorithm hashProvider = GetHashAlgorithm(algo);

            // Compute the hash
            hashBytes = hashProvider.ComputeHash(hashBytes);
            hashProvider.Dispose();

            //Create string out of bytes. 
            hashText = System.BitConverter.ToString(hashBytes);
            hashText = hashText.Replace("-", ""); //To mimic CSV FHA Hash outputs
            hashText = hashText.ToUpper();
            return hashText;
        }
        /// <summary>
        /// Returns a new provider on every call, which the caller must dispose; values outside the
        /// five enum members throw.
        /// </summary>
        private static HashAlgorithm GetHashAlgorithm(AFHHashAlgo algo)
        {
            HashAlgorithm hashProvider = null;
            switch (algo)
            {
                case AFHHashAlgo.MD5: hashProvider = new MD5CryptoServiceProvider(); break;
                case AFHHashAlgo.SHA1: hashProvider = new SHA1CryptoServiceProvider(); break;
                case AFHHashAlgo.SHA256: hashProvider = new SHA256CryptoServiceProvider(); break;
                case AFHHashAlgo.SHA384: hashProvider = new SHA384CryptoServiceProvider(); break;
                case AFHHashAlgo.SHA512: hashProvider = new SHA512CryptoServiceProvider(); break;
                default: throw new System.Exception(ConstResource.HashAlgorithmErr);
            }
            return hashProvider;
        }
        #endregion Static Methods
    }
}
