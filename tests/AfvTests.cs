/*
 * Tests the list library through its file-based calls, each test working in its own temporary
 * folder that the constructor creates and Dispose deletes. CreateList saves an editable list named
 * files.afv in that folder, and AddFile writes a small data file and adds it, so most tests start
 * from these two helpers. The tests then change data files or the list's XML on disk and check how
 * loading, validation, completeness, update, sealing and hashing respond. The last tests cover the
 * relative path and algorithm name helpers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;

using Xunit;

namespace Zensaro.AFV.Lib.Tests
{
    public class AfvTests : IDisposable
    {
        #region Set Up
        /// <summary>
        /// Random name under the temp folder; xUnit makes a new instance for each test, so no two
        /// tests share files.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public AfvTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            // Recursive, so lists, data files and the subfolders made by WriteFile all go.
            Directory.Delete(_Folder, true);
        }

        private string WriteFile(string Name, string Text)
        {
            string path = Path.Combine(_Folder, Name);
            // Needed when Name holds a subfolder, as in "run/a.csv" in the relative path test.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Text);
            return path;
        }

        /// <summary>
        /// A test that must compare the Guid passes its own; null gets a fresh one.
        /// </summary>
        private string CreateList(string Guid = null)
        {
            AfvFile afv = new AfvFile(Path.Combine(_Folder, "files.afv"));
            afv.NameAttribute = "Run 1";
            afv.ContentVersionAttribute = "2.1";
            afv.DescriptionAttribute = "Scanner output";
            // System.Guid is spelled out because the parameter named Guid hides the type.
            afv.GuidAttribute = Guid ?? System.Guid.NewGuid().ToString();
            afv.EditableAttribute = true;
            AFVLib.SaveAfvFile(afv);
            return afv.AfvFileInfo.FullName;
        }

        private string AddFile(string Afv, string Name, bool Required = true, bool Editable = true, bool DelayHash = false)
        {
            // The text includes the name, so each file has distinct content and hash.
            string path = WriteFile(Name, "content of " + Name);
            AFVLib.AddFile(Afv, path, AFVLib.AFHHashAlgo.SHA256, Required, Editable, DelayHash);
            return path;
        }
        #endregion Set Up

        #region Tests
        [Fact]
        public void CreateSaveAndLoadKeepsAttributes()
        {
            string guid = Guid.NewGuid().ToString();
            AfvFile afv = AFVLib.LoadAfvFile(CreateList(guid));

            Assert.Equal("Run 1", afv.NameAttribute);
            Assert.Equal("2.1", afv.ContentVersionAttribute);
            Assert.Equal("Scanner output", afv.DescriptionAttribute);
            Assert.Equal(guid, afv.GuidAttribute);
            Assert.True(afv.EditableAttribute.Value);
            Assert.False(afv.Sealed);
            Assert.Empty(afv.GetAllFilePaths(false));
        }

        [Fact]
        public void AddFileHashesNowOrLaterAndRefusesMissingOrListedFiles()
        {
            string list = CreateList();
            string a = AddFile(list, "a.txt");
            // A delayed entry's file need not exist to load the list.
            File.Delete(AddFile(list, "b.txt", DelayHash: true));

            AfvFile afv = AFVLib.LoadAfvFile(list);
            Assert.Equal(new List<string> { "a.txt", "b.txt" }, afv.GetAllFilePaths(false));
            Assert.Equal(new List<string> { "a.txt" }, afv.GetAllFilePaths(true));
            // The stored hash equals one freshly computed from the file's current bytes.
            Assert.Equal(AFVLib.GetDataFileHash(AFVLib.AFHHashAlgo.SHA256, a), AFVLib.GetAFVHash(list, "a.txt"));
            // A delayed entry is listed but carries no hash.
            Assert.Null(AFVLib.GetAFVHash(list, "b.txt"));

            // Both a file that does not exist and a file already listed are refused.
            Assert.Throws<AfvException>(() => AFVLib.AddFile(list, Path.Combine(_Folder, "none.txt"), AFVLib.AFHHashAlgo.MD5, true, true, false));
            Assert.Throws<AfvException>(() => AFVLib.AddFile(list, a, AFVLib.AFHHashAlgo.MD5, true, true, false));
        }

        [Fact]
        public void LoadRefusesTamperedListAndChangedFile()
        {
            string list = CreateList();
            string a = AddFile(list, "a.txt");

            // Changing a listed file makes the default load fail; passing false still loads the
            // list without checking the data files.
            File.WriteAllText(a, "changed");
            AfvException changed = Assert.Throws<AfvException>(() => AFVLib.LoadAfvFile(list));
            Assert.IsType<AfvValidationException>(changed.InnerException);
            Assert.NotNull(AFVLib.LoadAfvFile(list, false));

            XmlDocument doc = new XmlDocument();
            doc.Load(list);
            XmlAttribute hash = doc.GetElementsByTagName("AfvHash")[0].Attributes["hash"];
            // Drops the first character and appends "0", so "AB12" becomes "B120": same length,
            // different value, and the list's own hash check fails even with data file checks off.
            hash.Value = hash.Value.Substring(1) + "0";
            doc.Save(list);
            AfvException tampered = Assert.Throws<AfvException>(() => AFVLib.LoadAfvFile(list, false));
            Assert.IsType<AfvValidationException>(tampered.InnerException);

            System.Exception missing;
            // This overload returns null and hands the error out instead of throwing.
            Assert.Null(AFVLib.LoadAfvFile(Path.Combine(_Folder, "none.afv"), false, out missing, true));
            Assert.IsType<AfvException>(missing);
        }

        [Fact]
        public void IsValidReportsEachChangedFileUnderItsName()
        {
            string list = CreateList();
            AddFile(list, "a.txt");
            string b = AddFile(list, "b.txt");
            Dictionary<string, System.Exception> exceptions;
            Assert.True(AFVLib.IsValid(list, out exceptions));

            File.WriteAllText(b, "changed");
            Assert.False(AFVLib.IsValid(list, out exceptions));
            // Every listed name gets a key; unchanged files map to null.
            Assert.Null(exceptions["a.txt"]);
            Assert.IsType<AfvValidationException>(exceptions["b.txt"]);
        }

        [Fact]
        public void IsValidForOneFile()
        {
            string list = CreateList();
            string a = AddFile(list, "a.txt");
            string c = WriteFile("c.txt", "not listed");
            System.Exception ex;

            Assert.True(AFVLib.IsValid(list, a, out ex));
            Assert.Null(ex);
            // A file outside the list gives a plain AfvException, not a validation one.
            Assert.False(AFVLib.IsValid(list, c, out ex));
            Assert.IsType<AfvException>(ex);
        }

        [Fact]
        public void IsCompleteNamesRequiredFilesWithoutHash()
        {
            string list = CreateList();
            AddFile(list, "a.txt");
            // An optional entry without a hash does not make the list incomplete.
            AddFile(list, "optional.txt", Required: false, DelayHash: true);
            Assert.True(AFVLib.IsComplete(list));

            AddFile(list, "b.txt", DelayHash: true);
            AfvValidationException one = Assert.Throws<AfvValidationException>(() => AFVLib.IsComplete(list));
            Assert.Contains("b.txt", one.Message);

            AddFile(list, "c.txt", DelayHash: true);
            AfvValidationException more = Assert.Throws<AfvValidationException>(() => AFVLib.IsComplete(list));
            // Several missing names are joined with ", " in the order they were added.
            Assert.Contains("b.txt, c.txt", more.Message);
            Assert.DoesNotContain("optional.txt", more.Message);
        }

        [Fact]
        public void UpdateFileHashesEditableFileAgain()
        {
            string list = CreateList();
            string a = AddFile(list, "a.txt");
            AddFile(list, "b.txt", Editable: false);
            File.WriteAllText(a, "changed");
            System.Exception ex;
            Assert.False(AFVLib.IsValid(list, a, out ex));

            AfvFile afv = AFVLib.LoadAfvFile(list, false);
            // UpdateFile changes only the loaded object; the save is what makes IsValid pass
            // again.
            afv.UpdateFile("a.txt", AFVLib.AFHHashAlgo.SHA256);
            AFVLib.SaveAfvFile(afv);
            Assert.True(AFVLib.IsValid(list, a, out ex));

            // Rehashing with another algorithm still validates, so each entry keeps its own
            // algorithm.
            afv.UpdateFile("a.txt", AFVLib.AFHHashAlgo.SHA512);
            AFVLib.SaveAfvFile(afv);
            Assert.True(AFVLib.IsValid(list, a, out ex));
            Assert.NotNull(AFVLib.LoadAfvFile(list));

            // An entry added as not editable refuses updates.
            Assert.Throws<AfvException>(() => afv.UpdateFile("b.txt", AFVLib.AFHHashAlgo.SHA256));
        }

        [Fact]
        public void SealRefusesChangesAndNewNameSavesUnsealedCopy()
        {
            string list = CreateList();
            AddFile(list, "a.txt");
            AFVLib.Seal(list);

            AfvFile afv = AFVLib.LoadAfvFile(list);
            Assert.True(afv.Sealed);
            string guid = afv.GuidAttribute;
            // Once sealed, neither adding nor sealing again is allowed.
            Assert.Throws<AfvException>(() => AddFile(list, "b.txt"));
            Assert.Throws<AfvException>(() => AFVLib.Seal(list));

            string copy = Path.Combine(_Folder, "copy.afv");
            // Saving a sealed list under a new name writes an unsealed copy with a new Guid that
            // keeps the hashed entries.
            AFVLib.SaveAfvFile(afv, false, copy);
            AfvFile unsealed = AFVLib.LoadAfvFile(copy);
            Assert.False(unsealed.Sealed);
            Assert.NotEqual(guid, unsealed.GuidAttribute);
            Assert.Equal(new List<string> { "a.txt" }, unsealed.GetAllFilePaths(true));

            // The copy's path now exists, so saving to it this way throws.
            Assert.Throws<AfvException>(() => AFVLib.SaveAfvFile(unsealed, false, copy));
        }

        [Fact]
        public void HashesOfDataFilesAndList()
        {
            string abc = WriteFile("abc.txt", "abc");
            // The uppercase hex SHA-256 of "abc"; the data file hash has this form.
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD",
                AFVLib.GetDataFileHash(AFVLib.AFHHashAlgo.SHA256, abc));

            string list = CreateList();
            string before = AFVLib.GetAFVHash(list);
            AddFile(list, "a.txt");
            XmlDocument doc = new XmlDocument();
            doc.Load(list);
            // The list hash is the AfvHash element's hash attribute and changes when an entry is
            // added.
            Assert.Equal(doc.GetElementsByTagName("AfvHash")[0].Attributes["hash"].Value, AFVLib.GetAFVHash(list));
            Assert.NotEqual(before, AFVLib.GetAFVHash(list));
            // A per-file hash comes from that entry's File element; a name not in the list throws.
            Assert.Equal(doc.GetElementsByTagName("File")[0].Attributes["hash"].Value, AFVLib.GetAFVHash(list, "a.txt"));
            Assert.Throws<AfvException>(() => AFVLib.GetAFVHash(list, "abc.txt"));
        }

        [Fact]
        public void MakeRelativePathForChildSiblingAndMissingFolder()
        {
            string child = WriteFile(Path.Combine("run", "a.csv"), "1");
            string sibling = WriteFile(Path.Combine("other", "b.csv"), "2");
            string sep = Path.DirectorySeparatorChar.ToString();

            // A child stays below the base, a sibling needs "..", and a base folder that does not
            // exist throws.
            Assert.Equal("run" + sep + "a.csv", IoUtils.MakeRelativePath(_Folder, child));
            Assert.Equal(".." + sep + "other" + sep + "b.csv", IoUtils.MakeRelativePath(Path.Combine(_Folder, "run"), sibling));
            Assert.Throws<ApplicationException>(() => IoUtils.MakeRelativePath(Path.Combine(_Folder, "none"), child));
        }

        [Fact]
        public void GetAlgorithmFromStringIgnoresCaseAndRefusesUnknown()
        {
            // Names match ignoring case; unknown names throw.
            Assert.Equal(AFVLib.AFHHashAlgo.SHA384, AFVLib.GetAlgorithmFromString("sha384"));
            Assert.Throws<ApplicationException>(() => AFVLib.GetAlgorithmFromString("CRC32"));
        }
        #endregion Tests
    }
}
