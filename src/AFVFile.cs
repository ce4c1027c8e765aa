/*
 * Reads, edits and writes an XML manifest that lists data files with their hash algorithms, hashes
 * and flags, plus one file-list hash over those entries. LoadFromXMLFile parses the manifest into
 * the _dataFiles list and the header properties, optionally re-hashes each data file, and then
 * rebuilds the document through GenerateXMLDoc to check the stored file-list hash in its plain or
 * sealed form. AddFile, UpdateFile and IsValid look entries up by exact relative name and resolve
 * paths against the manifest's directory. SaveToXMLFile regenerates the whole document from
 * in-memory state, raising the revision counter, and refuses to overwrite a sealed manifest unless
 * it is saved under a new name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Security.Cryptography;

using Zensaro.Core.Common;

namespace Zensaro.AFV.Lib
{
    public class AfvFile
    {

        #region Public Constructors
        /// <summary>
        /// Leaves AfvFileInfo null, and its setter is private, so loading, adding, updating,
        /// validating and saving all fail on an instance built this way.
        /// </summary>
        public AfvFile() { }
        /// <summary>
        /// Only records the path; nothing is read until LoadFromXMLFile is called.
        /// </summary>
        public AfvFile(string xmlFileName)
        {
            AfvFileInfo = new FileInfo(xmlFileName);
        }
        #endregion Public Constructors

        #region Constants
        private const string AFH_SCHEMA_VERSION = "1.0";
        private const string ROOT_ELEMENT_NAME = "AffyFileValidator";
        private const string FILE_LIST_ELEMENT_NAME = "FileList";
        private const string AFV_HASH_ELEMENT_NAME = "AfvHash";
        #endregion Constants

        #region Attributes
        /// <summary>
        /// These header fields start null, and their getters throw ArgumentNullException until a
        /// value is set, so GenerateXMLDoc, and therefore saving, needs name, content version,
        /// description, guid and editable set first.
        /// </summary>
        private string _NameAttribute = null;
        private string _ContentVersionAttribute = null;
        private string _DescriptionAttribute = null;
        private string _GuidAttribute = null;
        private List<DataFile> _dataFiles = new List<DataFile>();
        /// <summary>
        /// Algorithm for the file-list hash; SHA1 until a load replaces it with the algorithm
        /// stored in the AfvHash element.
        /// </summary>
        private AFVLib.AFHHashAlgo _AFVFileAlgorithm = AFVLib.AFHHashAlgo.SHA1;
        #endregion Attributes

        #region Properties
        public string NameAttribute
        {
            get
            {
                if (_NameAttribute == null)
                {
                    throw new System.ArgumentNullException();
                }
                else
                {
                    return _NameAttribute;
                }
            }
            set { _NameAttribute = value; }
        }

        public string ContentVersionAttribute
        {
            get
            {
                if (_ContentVersionAttribute == null)
                {
                    throw new System.ArgumentNullException();
                }
                else
                {
                    return _ContentVersionAttribute;
                }
            }
            set { _ContentVersionAttribute = value; }
        }

        public string DescriptionAttribute
        {
            get
            {
                if (_DescriptionAttribute == null)
                {
                    throw new System.ArgumentNullException();
                }
                else
                {
                    return _DescriptionAttribute;
                }
            }
            set { _DescriptionAttribute = value; }
        }

        public string GuidAttribute
        {
            get
            {
                if (_GuidAttribute == null)
                {
                    throw new System.ArgumentNullException();
                }
                else
                {
                    return _GuidAttribute;
                }
            }
            set { _GuidAttribute = value; }
        }

        /// <summary>
        /// Starts at 1; a load overwrites it from revisionCounter, and every save raises it by one
        /// before writing, so a manifest loaded with 5 is written with 6.
        /// </summary>
        private int _RevisionCounterAttribute = 1;
        public int RevisionCounterAttribute
        {
            get { return _RevisionCounterAttribute; }
            private set { _RevisionCounterAttribute = value; }
        }

        /// <summary>
        /// The setter below never stores a value, so this stays at the supported schema version for
        /// the life of the instance.
        /// </summary>
        private Version _AfvSchemaVersionAttribute = new Version(AfvFile.AFH_SCHEMA_VERSION);
        public Version AfvSchemaVersionAttribute
        {
            get
            {
                if (_AfvSchemaVersionAttribute == null)
                {
                    throw new System.ArgumentNullException();
                }
                else
                {
                    return _AfvSchemaVersionAttribute;
                }
            }
            set
            {
                // Version compares component by component, so only an equal version passes; a
                // manifest stating "1.0.0" fails because its build part is 0 instead of undefined.
                if (value != _AfvSchemaVersionAttribute)
                {
                    throw new System.Exception("Cannot change support schema version.");
                }
            }
        }

        private bool? _EditableAttribute = null;
        /// <summary>
        /// Nullable, but the getter throws instead of returning null, so a successful read always
        /// has a value.
        /// </summary>
        public bool? EditableAttribute
        {
            get
            {
                if (!_EditableAttribute.HasValue)
                {
                    throw new System.ArgumentNullException();
                }
                else
                {
                    return _EditableAttribute;
                }
            }
            set { _EditableAttribute = value; }
        }

        public AFVLib.AFHHashAlgo AFVFileAlgorithm
        {
            get { return _AFVFileAlgorithm; }
            set { _AFVFileAlgorithm = value; }
        }
        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Entries are appended to _dataFiles without clearing it, so a second call on the same
        /// instance adds every entry again.
        /// </summary>
        public void LoadFromXMLFile(bool ValidateDataFilesOnLoad = true)
        {
            using (XmlTextReader Reader = new XmlTextReader(AfvFileInfo.FullName))
            {
                //Create new XML document and load contents from the file
                XmlDocument xmlContents = new XmlDocument();
                xmlContents.Load(Reader);

                // Throws through the setter when the stored schema version differs from the
                // supported one.
                AfvSchemaVersionAttribute = new Version(XmlUtils.ReadAttribute(xmlContents.DocumentElement, "schemaVersion"));

                XmlNodeList xmlFileListNodes = xmlContents.GetElementsByTagName(FILE_LIST_ELEMENT_NAME);
                // The file list is searched anywhere in the document, and exactly one such element
                // must exist.
                if (xmlFileListNodes.Count != 1)
                {
                    throw AfvException.CreateAndLogException(string.Format(ConstResource.NodeMissing, FILE_LIST_ELEMENT_NAME));
                }

                XmlElement element = (XmlElement)xmlFileListNodes[0];

                NameAttribute = XmlUtils.ReadAttribute(element, "name");
                ContentVersionAttribute = XmlUtils.ReadAttribute(element, "contentVersion");
                DescriptionAttribute = XmlUtils.ReadAttribute(element, "description");
                GuidAttribute = XmlUtils.ReadAttribute(element, "guid");
                RevisionCounterAttribute = Convert.ToInt32(XmlUtils.ReadAttribute(element, "revisionCounter"));
                EditableAttribute = bool.Parse(XmlUtils.ReadAttribute(element, "editable"));

                XmlNodeList xmlFileNodes = element.GetElementsByTagName(DataFile.FILE_ELEMENT_NAME);
                foreach (XmlElement fileElement in xmlFileNodes)
                {
                    DataFile df = new DataFile(fileElement, AfvFileInfo.DirectoryName);
                    // Data hashes are checked only when requested and only for entries with a
                    // stored hash; the comparison is case-sensitive against the uppercase hex that
                    // GetDataFileHash returns.
                    if (ValidateDataFilesOnLoad && df.HashAttribute != null)
                    {
                        string hash = AFVLib.GetDataFileHash(df.AlgorithmAttribute.Value, df.NameFI.FullName);
                        if (!df.HashAttribute.Equals(hash))
                        {
                            throw AfvValidationException.CreateAndLogException(string.Format(ConstResource.FileValidationFailed, df.NameAttribute));
                        }
                    }

                    _dataFiles.Add(df);
                }

                // Hash in the XML file itself
                string savedHash = GetAfvHash(xmlContents);
                // Algorithm for the AFV File
                AFVFileAlgorithm = GetHashAlgorithm(xmlContents);

                // The stored hash is checked by rebuilding the document from the state just
                // loaded; ForHashTest keeps the revision counter unchanged. Only the AfvHash value
                // is compared, and it depends on the entries' names, required flags and hashes,
                // not on header attributes.
                XmlDocument testDoc = GenerateXMLDoc(false, true);
                string generatedHash = GetAfvHash(testDoc);
                if (!generatedHash.Equals(savedHash))
                {
                    // Second attempt in sealed form: a match marks the instance Sealed, no match
                    // in either form throws; Sealed stays false when the plain form matched.
                    testDoc = GenerateXMLDoc(true, true);
                    generatedHash = GetAfvHash(testDoc);

                    if (!generatedHash.Equals(savedHash))
                    {
                        throw AfvValidationException.CreateAndLogException(ConstResource.AFVValidErr);
                    }
                    else
                    {
                        Sealed = true;
                    }
                }

                // Keeps the hash exactly as read from the manifest; this is what GetAFVHash
                // returns.
                FileListHash = savedHash;
            }
        }
        /// <summary>
        /// Set only by LoadFromXMLFile; it stays null on an instance never loaded, and saving does
        /// not update it.
        /// </summary>
        public string FileListHash { get; private set; }
        /// <summary>
        /// Set by loading when the sealed hash matches and by a successful save to Seal's value;
        /// SaveToXMLFile refuses to write while it is true unless a new name is given.
        /// </summary>
        public bool Sealed { get; private set; }

        /// <summary>
        /// Rejects a name already listed (exact, case-sensitive match). Unless DelayHash is set,
        /// the data file is hashed now and stamped with the local time; with DelayHash no hash is
        /// set here and UpdateFile can supply it later. Nothing reaches disk until a save.
        /// </summary>
        public void AddFile(string RelativeToAfvFilePath, AFVLib.AFHHashAlgo Algo, bool Required, bool Editable, bool DelayHash)
        {
            // Is the data file already in here? If so, do not allow change
            DataFile df = GetDataFile(RelativeToAfvFilePath);
            if (df != null)
            {
                throw AfvException.CreateAndLogException(string.Format(ConstResource.FileExists, RelativeToAfvFilePath));
            }
            else
            {
                df = new DataFile(AfvFileInfo.DirectoryName);
                df.NameAttribute = RelativeToAfvFilePath;
                df.AlgorithmAttribute = Algo;
                df.RequiredAttribute = Required;
                df.EditableAttribute = Editable;

                if (!DelayHash)
                {
                    df.HashAttribute = AFVLib.GetDataFileHash(Algo, df.NameFI.FullName);
                    df.DateTimeHashedAttribute = System.DateTime.Now;
                }
                _dataFiles.Add(df);
            }
        }
        /// <summary>
        /// Rehashes an existing entry with the given algorithm, which may differ from its previous
        /// one; .Value throws if the entry's editable flag has no value. An unlisted name goes to
        /// ThrowMissingFileException, which always throws.
        /// </summary>
        public void UpdateFile(string RelativeToAfvFilePath, AFVLib.AFHHashAlgo Algo)
        {
            AffyLogger.Write(string.Format(ConstResource.UpdatingFile, RelativeToAfvFilePath), Category.FileIO, Severity.Informational);
            DataFile df = GetDataFile(RelativeToAfvFilePath);
            if (df != null)
            {
                // is the datafile editable now?
                if (!df.EditableAttribute.Value)
                {
                    throw AfvException.CreateAndLogException(string.Format(ConstResource.CannotUpdate, RelativeToAfvFilePath));
                }

                string filePath = Path.Combine(AfvFileInfo.DirectoryName, RelativeToAfvFilePath);

                df.HashAttribute = AFVLib.GetDataFileHash(Algo, filePath);
                df.AlgorithmAttribute = Algo;
                df.DateTimeHashedAttribute = System.DateTime.Now;
            }
            else
            {
                ThrowMissingFileException(RelativeToAfvFilePath);
            }
        }
        /// <summary>
        /// Returns true or throws: a hash mismatch raises AfvValidationException and an unlisted
        /// name always ends in ThrowMissingFileException, so false is never returned. The string
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        public bool IsValid(string RelativeToAfvFilePath)
        {
            bool isValid = false;
            AffyLogger.Write(string.Format(ConstResource.ValidatingFile, RelativeToAfvFilePath), Category.FileIO, Severity.Informational);

            DataFile datafile = GetDataFile(RelativeToAfvFilePath);
            if (datafile != null)
            {
                string filePath = Path.Combine(AfvFileInfo.DirectoryName, RelativeToAfvFilePath);
                string hash = AFVLib.GetDataFileHash(datafile.AlgorithmAttribute.Value, filePath);
                if (datafile.HashAttribute != hash)
                {
                    throw AfvValidationException.CreateAndLogException(ConstResource.HashNotMatch);
                }
                isValid = true;
            }
            else
            {
                ThrowMissingFileException(RelativeToAfvFilePath);
            }
            return isValid;
        }
        /// <summary>
        /// With NewFullName the target must have a different file name, compared ignoring case and
        /// directory, and the copy gets a new guid and loses its sealed state, which is how a
        /// sealed manifest can be saved again. Without it, a sealed instance throws.
        /// </summary>
        public void SaveToXMLFile(bool Seal, string NewFullName)
        {
            // If a new name given, can only save unsealed file.
            if (!string.IsNullOrWhiteSpace(NewFullName))
            {
                if (Path.GetFileName(NewFullName).ToLower() == AfvFileInfo.Name.ToLower())
                {
                    throw AfvException.CreateAndLogException(ConstResource.Unsealed);

                }
                AfvFileInfo = new FileInfo(NewFullName);
                // Create a new GUID
                GuidAttribute = System.Guid.NewGuid().ToString();
                Sealed = false;
            }

            if (Sealed)
            {
                throw AfvException.CreateAndLogException(string.Format(ConstResource.FileSealed, AfvFileInfo.FullName));
            }

            // GenerateXMLDoc raises RevisionCounterAttribute here, before the write, so a failed
            // write still leaves the in-memory counter raised.
            XmlDocument xmlDoc = GenerateXMLDoc(Seal, false);
            XmlDocumentToBin(xmlDoc, "SaveToXMLFile");
            XmlTextWriter Writer = null;
            try
            {
                Writer = new XmlTextWriter(AfvFileInfo.FullName, System.Text.Encoding.UTF8);
                Writer.Formatting = Formatting.Indented;
                xmlDoc.Save(Writer);
                // Reached only after Save succeeded, so a failed write keeps the previous sealed
                // state.
                Sealed = Seal;
            }
            finally
            {
                if (Writer != null)
                {
                    Writer.Close();
                }
            }
        }
        #endregion Public Methods

        #region Save methods
        /// <summary>
        /// Writes a timestamped copy of the document into a fixed log directory, only if that
        /// directory already exists; any failure is logged and swallowed so saving continues. The
        /// name holds month, day, hour, minute, second and millisecond but no year, e.g.
        /// SaveToXMLFile_3_7_14_5_9_42.bin. BinaryWriter.Write(string) stores a length prefix
        /// before the UTF-8 text.
        /// </summary>
        private static void XmlDocumentToBin(XmlDocument XmlDoc, string Prefix)
        {
            string logDirectory = "C:\\ProgramData\\Zensaro\\ChASDX\\log";
            if (Directory.Exists(logDirectory))
            {
                try
                {
                    DateTime now = DateTime.Now;
                    string binFileName = Path.Combine(logDirectory, Prefix + string.Format("_{0}_{1}_{2}_{3}_{4}_{5}.bin",
                                                            now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond));
                    BinaryWriter binWriter = new BinaryWriter(File.Open(binFileName, FileMode.Create));
                    binWriter.Write(XmlDoc.OuterXml);
                    binWriter.Close();
                }
                catch (System.Exception e)
                {
                    AffyLogger.Write(e, Severity.Informational, "");
                }
            }
        }

        /// <summary>
        /// Builds a complete manifest from in-memory state. Seal selects the sealed form of the
        /// file-list hash; ForHashTest leaves the revision counter alone, while every other call
        /// raises it.
        /// </summary>
        private XmlDocument GenerateXMLDoc(bool Seal, bool ForHashTest)
        {
            // A new FileInfo on the same path drops any cached file-system state, so later reads
            // reflect the disk now.
            AfvFileInfo = new FileInfo(AfvFileInfo.FullName);

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, null, null));

            //Create 'AffyFileValidator' Element
            XmlElement xmlRootElem = doc.CreateElement(ROOT_ELEMENT_NAME);
            XmlUtils.AddAttributeToElement(doc, xmlRootElem, "schemaVersion", AfvSchemaVersionAttribute.ToString());

            XmlElement xmlFileElemList = doc.CreateElement(FILE_LIST_ELEMENT_NAME);
            XmlUtils.AddAttributeToElement(doc, xmlFileElemList, "name", NameAttribute);
            XmlUtils.AddAttributeToElement(doc, xmlFileElemList, "contentVersion", ContentVersionAttribute);
            XmlUtils.AddAttributeToElement(doc, xmlFileElemList, "description", DescriptionAttribute);
            XmlUtils.AddAttributeToElement(doc, xmlFileElemList, "guid", GuidAttribute);
            // Up Revision counter
            if (!ForHashTest)
            {
                RevisionCounterAttribute += 1;
            }
            XmlUtils.AddAttributeToElement(doc, xmlFileElemList, "revisionCounter", RevisionCounterAttribute.ToString());
            XmlUtils.AddAttributeToElement(doc, xmlFileElemList, "editable", EditableAttribute.ToString());

            foreach (var df in _dataFiles)
            {
                XmlElement fileElement = df.CreateFileElement(doc);
                // ImportNode deep-copies each element into doc before it is appended to the file
                // list.
                XmlNode node = doc.ImportNode(fileElement, true);
                xmlFileElemList.AppendChild(node);
            }
            xmlRootElem.AppendChild(xmlFileElemList);

            // This hash is algorithm plus string from data files
            XmlElement InnerElem = doc.CreateElement(AFV_HASH_ELEMENT_NAME);
            XmlUtils.AddAttributeToElement(doc, InnerElem, "algorithm", _AFVFileAlgorithm.ToString());
            // The hash covers only GetStringForAfvHash's text; the algorithm name is stored beside
            // it so loading can recompute with the same algorithm.
            XmlUtils.AddAttributeToElement(doc, InnerElem, "hash", AFVLib.CreateInnerText(_AFVFileAlgorithm,
                                                            GetStringForAfvHash(), Seal));
            xmlRootElem.AppendChild(InnerElem);

            // The root is appended after the declaration, so the declaration stays first in the
            // output.
            doc.AppendChild(xmlRootElem);

            return doc;
        }

        /// <summary>
        /// Any failure, such as a missing or duplicate AfvHash element or an unknown algorithm
        /// name, is rethrown as AfvException with the cause as inner exception; the SHA1 starting
        /// value is never returned on failure.
        /// </summary>
        private AFVLib.AFHHashAlgo GetHashAlgorithm(XmlDocument xmlDoc)
        {
            AFVLib.AFHHashAlgo algo = AFVLib.AFHHashAlgo.SHA1;

            try
            {
                XmlNode hashNode = GetHashNode(xmlDoc);
                string algoStr = XmlUtils.ReadAttribute(hashNode, "algorithm");
                algo = AFVLib.GetAlgorithmFromString(algoStr);
            }
            catch (System.Exception e)
            {
                throw AfvException.CreateAndLogException(string.Format(ConstResource.ErrorReadingNode, AFV_HASH_ELEMENT_NAME), e);
            }
            return algo;
        }

        private string GetAfvHash(XmlDocument xmlDoc)
        {
            XmlNode hashNode = GetHashNode(xmlDoc);
            return XmlUtils.ReadAttribute(hashNode, "hash");
        }

        /// <summary>
        /// Exactly one AfvHash element must exist anywhere in the document; zero or several throw a
        /// plain System.Exception.
        /// </summary>
        private XmlNode GetHashNode(XmlDocument xmlDoc)
        {
            XmlNodeList hashNodes = xmlDoc.GetElementsByTagName(AFV_HASH_ELEMENT_NAME);
            // Throw errors if there are no hash entries
            if (hashNodes.Count != 1)
            {
                throw new System.Exception(string.Format(ConstResource.InvalidElements, AFV_HASH_ELEMENT_NAME));
            }
            return hashNodes[0];
        }
        #endregion

        #region Utility
        /// <summary>
        /// Exact, case-sensitive match against stored relative names; returns the first match or
        /// null.
        /// </summary>
        internal DataFile GetDataFile(string FileName)
        {
            foreach (DataFile df in _dataFiles)
            {
                if (df.NameAttribute.Equals(FileName))
                {
                    return df;
                }
            }
            return null;
        }
        /// <summary>
        /// With OnlyFilesWithSavedHash true, entries whose HashAttribute is null are left out; with
        /// false, every listed name is returned in list order.
        /// </summary>
        public List<string> GetAllFilePaths(bool OnlyFilesWithSavedHash)
        {
            List<string> lst = new List<string>();
            foreach (DataFile df in _dataFiles)
            {
                if (!(OnlyFilesWithSavedHash && df.HashAttribute == null))
                {
                    lst.Add(df.NameAttribute);
                }
            }
            return lst;
        }
        /// <summary>
        /// Reports names without directory for entries marked required that have no hash; entries
        /// whose required flag has no value are skipped.
        /// </summary>
        internal List<string> MissingRequiredFiles()
        {
            List<string> lst = new List<string>();
            foreach (DataFile df in _dataFiles)
            {
                string name = Path.GetFileName(df.NameAttribute);
                if (df.RequiredAttribute.HasValue)
                {
                    if (df.RequiredAttribute.Value && df.HashAttribute == null)
                    {
                        lst.Add(name);
                    }
                }
            }
            return lst;
        }
        /// <summary>
        /// Concatenates, per entry in list order, the file name without directory, the required
        /// flag and the hash: "data/a.txt", true, "AB12" gives "a.txtTrueAB12", and a null flag or
        /// hash adds nothing. Reordering entries or changing a name, flag or hash changes the
        /// file-list hash; moving a file to another folder under the same name does not.
        /// </summary>
        internal string GetStringForAfvHash()
        {
            StringBuilder builder = new StringBuilder();
            foreach (DataFile df in _dataFiles)
            {
                string name = Path.GetFileName(df.NameAttribute);
                builder.Append(name + df.RequiredAttribute + df.HashAttribute);
            }
            return builder.ToString();
        }

        internal List<string> GetAllFileNames()
        {
            List<string> ret = new List<string>();
            foreach (DataFile df in _dataFiles)
            {
                string name = Path.GetFileName(df.NameAttribute);
                ret.Add(name);
            }
            return ret;
        }
        /// <summary>
        /// Always throws. If the name without directory matches a listed name ignoring case, the
        /// message says the file is listed (asking for "x/A.TXT" while "data/a.txt" is listed);
        /// otherwise it says the file does not exist.
        /// </summary>
        internal void ThrowMissingFileException(string DataFilename)
        {
            string name = Path.GetFileName(DataFilename);
            foreach (string s in GetAllFileNames())
            {
                if (name.Equals(s, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw AfvException.CreateAndLogException(string.Format(ConstResource.FileListed, name));
                }
            }
            throw AfvException.CreateAndLogException(string.Format(ConstResource.FileNotExist, DataFilename));
        }
        /// <summary>
        /// Path of the manifest; replaced when saving under a new name and refreshed by
        /// GenerateXMLDoc.
        /// </summary>
        public FileInfo AfvFileInfo { get; private set; }
        #endregion Utility
    }
}
