namespace Zensaro.AFV.Lib
{
    using System.IO;

    public static class IoUtils
    {
        /// <summary>
        /// Returns the second path relative to the first path
        /// </summary>
        /// <param name="FolderPath">We make the second path relative to this one</param>
        /// <param name="FilePath">This is make relative to the first assuming both folder are with in the same hierarchy</param>
        public static string MakeRelativePath(string FolderPath, string FilePath)
        {
            string result;
            try
            {
                //check if null or empty
                if (string.IsNullOrWhiteSpace(FolderPath)) throw new System.ArgumentNullException(Zensaro.AFV.Lib.ConstResource.FolderPathIsNull);
                if (string.IsNullOrWhiteSpace(FilePath)) throw new System.ArgumentNullException(Zensaro.AFV.Lib.ConstResource.FilePathIsNull);

                //setup folder
                DirectoryInfo folderDi = new DirectoryInfo(FolderPath);
                // Every failure here, including the null checks, is rewrapped by the catch at the
                // end into one ApplicationException carrying the original as its inner exception.
                if (!folderDi.Exists) throw new System.ApplicationException(
                        string.Format(Zensaro.AFV.Lib.ConstResource.DirectoryNotExist, folderDi.FullName)
                    );

                //setup file
                FileInfo FileFi = new FileInfo(FilePath);
                // The file must exist on disk, not only its path be valid.
                if (!FileFi.Exists) throw new System.ApplicationException(
                        string.Format(Zensaro.AFV.Lib.ConstResource.DirectoryNotExist, FileFi.FullName)
                    );

                //reset to fully qualified
                FolderPath = folderDi.FullName;
                FilePath = FileFi.FullName;

                //  Setup
                //--------------
                DriveInfo folderDrive = new DriveInfo(FolderPath);
                DriveInfo fileDrive = new DriveInfo(FilePath);
                // A relative path cannot cross drives, so differing roots are rejected.
                if (fileDrive.Name != folderDrive.Name) throw new System.ApplicationException(
                        string.Format(Zensaro.AFV.Lib.ConstResource.FolderNotSameDrive, folderDi.FullName, FileFi.FullName)
                    );


                //Make sure the directory ends in the system directory separator 
                //--------------
                FolderPath = FolderPath.TrimEnd(System.IO.Path.DirectorySeparatorChar)
                    + System.IO.Path.DirectorySeparatorChar;


                // if the FilePath is a child of the FolderPath then return here
                //--------------
                if(FilePath.StartsWith(FolderPath, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    // Direct child case, e.g. folder C:\Data and file C:\Data\Run1\a.csv give
                    // Run1\a.csv.
                    return FilePath.Substring(FolderPath.Length);
                }


                //  Break up the hierarchy
                //--------------

                System.Collections.Generic.List<string> folderHieraList = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<string> fileHieraList = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<string> folderLowerHieraList = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<string> fileLowerHieraList = new System.Collections.Generic.List<string>();

                //Build a list of parent folders from the supplied folder
                string parentPath = System.IO.Path.GetDirectoryName(FolderPath);
                // Each step adds the last folder name; at the root GetFileName returns an empty
                // string, and the loop ends when GetDirectoryName returns null.
                while (!string.IsNullOrWhiteSpace(parentPath))
                {
                    folderHieraList.Add(System.IO.Path.GetFileName(parentPath));
                    // Lowercase copies are compared so that matching ignores case, while the
                    // original names go into the result.
                    folderLowerHieraList.Add(System.IO.Path.GetFileName(parentPath).ToLower());
                    parentPath = System.IO.Path.GetDirectoryName(parentPath);
                }

                //Build a list of parent folders from the supplied file
                parentPath = System.IO.Path.GetDirectoryName(FilePath);
                while (!string.IsNullOrWhiteSpace(parentPath))
                {
                    fileHieraList.Add(System.IO.Path.GetFileName(parentPath));
                    fileLowerHieraList.Add(System.IO.Path.GetFileName(parentPath).ToLower());
                    parentPath = System.IO.Path.GetDirectoryName(parentPath);
                }

                //make same same order and remove unnecessary root elements
                //--------------
                fileHieraList.Reverse();
                folderHieraList.Reverse();
                fileLowerHieraList.Reverse();
                folderLowerHieraList.Reverse();

                while (fileLowerHieraList.Count > 0 &&
                    folderLowerHieraList.Count > 0 &&
                    fileLowerHieraList[0].CompareTo(folderLowerHieraList[0]) == 0)
                {
                    fileHieraList.RemoveAt(0);
                    folderHieraList.RemoveAt(0);
                    fileLowerHieraList.RemoveAt(0);
                    folderLowerHieraList.RemoveAt(0);
                }

                // now fold in "..\\" for each directory in the folder path
                //--------------
                string returnPath = string.Empty;
                // One ".." for each folder left on the folder side, e.g. folder C:\Data\A\B and
                // file C:\Data\C\f.txt leave A and B, giving ..\..\C\f.txt.
                for (int folderIndex = 0; folderIndex < folderHieraList.Count; folderIndex++)
                {
                    if (folderIndex > 0) returnPath = returnPath + System.IO.Path.DirectorySeparatorChar;
                    returnPath += @".." ;
                }

                for (int fileIndex = 0; fileIndex < fileHieraList.Count; fileIndex++)
                {
                    if (!string.IsNullOrWhiteSpace(returnPath)) returnPath = returnPath + System.IO.Path.DirectorySeparatorChar;
                    returnPath += fileHieraList[fileIndex];
                }

                // and finally the file name
                //--------------
                if (string.IsNullOrWhiteSpace(returnPath))
                    returnPath = System.IO.Path.GetFileName(FilePath);
                else
                    returnPath = returnPath + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(FilePath);

                result = returnPath;
            }
            catch (System.Exception ex)
            {
                throw new System.ApplicationException(Zensaro.AFV.Lib.ConstResource.ErrorMakeRelativePath, ex);
            }
            return result;
        }
    }
}
