/*
 * Holds the attributes of one File entry in an XML file list and converts between them and an
 * XmlElement. A new entry is built from the folder and stamped with the current time. A stored
 * entry is read attribute by attribute through XmlUtils.ReadAttribute, which throws when any
 * attribute is missing. CreateFileElement writes the same attributes back, and using en-US for
 * both formatting and parsing lets dates and booleans round-trip.
 */
namespace Zensaro.AFV.Lib {

    using System;
    using System.IO;
    using System.Xml;
    using System.Globalization;
    using static AFVLib;


    class DataFile
    {
        public const string FILE_LIST_ELEMENT_NAME = "FileList";
        public const string FILE_ELEMENT_NAME = "File";
        private const string DATE_TIME_FORMAT = "{0:g}";


        /// <summary>
        /// Only the folder and added time are set here; name, algorithm, required and editable must
        /// be assigned before CreateFileElement, because their getters throw ArgumentNullException
        /// while unset.
        /// </summary>
        public DataFile(string AfvFileFolder)
        {
            this._DateTimeAddedAttribute = DateTime.Now;
            this._afvFileFolder = AfvFileFolder;
        }

        /// <summary>
        /// Every attribute, including dateTimeHashed and hash, must be present or ReadAttribute
        /// throws, and Enum.Parse, bool.Parse or DateTime.Parse throw on unreadable values, so a
        /// malformed element fails the whole construction.
        /// </summary>
        public DataFile(XmlElement existingElement, string AfvFileFolder)
        {
            // The folder must be stored before NameAttribute is assigned, since that setter
            // combines the two into NameFI.
            this._afvFileFolder = AfvFileFolder;
            this.NameAttribute = XmlUtils.ReadAttribute(existingElement, "name");
            this.AlgorithmAttribute = (AFHHashAlgo)Enum.Parse(typeof(AFHHashAlgo), XmlUtils.ReadAttribute(existingElement, "algorithm"));
            this.RequiredAttribute = bool.Parse(XmlUtils.ReadAttribute(existingElement, "required"));
            this.EditableAttribute = bool.Parse(XmlUtils.ReadAttribute(existingElement, "editable"));
            CultureInfo provider = new CultureInfo("en-US");
            this.DateTimeAddedAttribute = DateTime.Parse(XmlUtils.ReadAttribute(existingElement, "dateTimeAdded"), provider);
            // An empty dateTimeHashed, which CreateFileElement writes for a never-hashed entry,
            // leaves the hashed time null instead of failing to parse.
            string s = XmlUtils.ReadAttribute(existingElement, "dateTimeHashed");
            if (!string.IsNullOrWhiteSpace(s))
            {
                this.DateTimeHashedAttribute = DateTime.Parse(s, provider);
            }
            // A blank hash is ignored by the HashAttribute setter, so the property stays null.
            this.HashAttribute = XmlUtils.ReadAttribute(existingElement, "hash");
        }

        public FileInfo NameFI
        {
            get;
            private set;
        }

        public string NameAttribute
        {
            get
            {
                if (this._NameAttribute == null)
                {
                    throw new ArgumentNullException();
                }
                return this._NameAttribute;
            }
            set
            {
                // A rooted name makes Path.Combine return it unchanged, so NameFI then ignores the
                // folder.
                this._NameAttribute = value;
                string fullPath = System.IO.Path.Combine(this._afvFileFolder, this._NameAttribute);
                this.NameFI = new FileInfo(fullPath);
            }
        }

        /// <summary>
        /// Reading while unset throws ArgumentNullException, so any value returned always has a
        /// value; the nullable type only marks the unset state.
        /// </summary>
        public AFHHashAlgo? AlgorithmAttribute
        {
            get
            {
                if (!this._AlgorithmAttribute.HasValue)
                {
                    throw new ArgumentNullException();
                }
                return this._AlgorithmAttribute;
            }
            set
            {
                this._AlgorithmAttribute = value;
            }
        }

        public bool? RequiredAttribute
        {
            get
            {
                if (!this._RequiredAttribute.HasValue)
                {
                    throw new ArgumentNullException();
                }
                return this._RequiredAttribute;
            }
            set
            {
                this._RequiredAttribute = value;
            }
        }

        public bool? EditableAttribute
        {
            get
            {
                if (!this._EditableAttribute.HasValue)
                {
                    throw new ArgumentNullException();
                }
                return this._EditableAttribute;
            }
            set
            {
                this._EditableAttribute = value;
            }
        }

        public DateTime? DateTimeAddedAttribute
        {
            get
            {
                if (!this._DateTimeAddedAttribute.HasValue)
                {
                    throw new ArgumentNullException();
                }
                return this._DateTimeAddedAttribute;
            }
            private set
            {
                this._DateTimeAddedAttribute = value;
            }
        }

        /// <summary>
        /// The only date allowed to stay null; null is written out as an empty attribute.
        /// </summary>
        public DateTime? DateTimeHashedAttribute
        {
            get
            {
                return this._DateTimeHashedAttribute;
            }
            set
            {
                 this._DateTimeHashedAttribute = value;
            }
        }

        public string HashAttribute
        {
            get
            {
                return this._HashAttribute;
            }
            set
            {
                // Null or empty input is ignored and the previous hash kept, so the hash cannot be
                // cleared through this setter.
                if ((value != null) && (value.Length > 0))
                {
                    this._HashAttribute = value;
                }
            }
        }

        /// <summary>
        /// Returns an element created by xmlDoc but not inserted; the caller must attach it. Throws
        /// if any required attribute was never set.
        /// </summary>
        public XmlElement CreateFileElement(XmlDocument xmlDoc)
        {
            CultureInfo provider = new CultureInfo("en-US");
            XmlElement fileElement = xmlDoc.CreateElement(FILE_ELEMENT_NAME);
            this.AddAttributeToElement(xmlDoc, fileElement, "name", this.NameAttribute);
            // The enum name is written so that the loading constructor's Enum.Parse can read it
            // back.
            this.AddAttributeToElement(xmlDoc, fileElement, "algorithm", this.AlgorithmAttribute.ToString());
            this.AddAttributeToElement(xmlDoc, fileElement, "required", this.RequiredAttribute.Value.ToString());
            this.AddAttributeToElement(xmlDoc, fileElement, "editable", this.EditableAttribute.Value.ToString());
            // The en-US g pattern gives short date and short time, so seconds are dropped and a
            // reloaded time keeps only whole minutes.
            this.AddAttributeToElement(xmlDoc, fileElement, "dateTimeAdded",
                        string.Format(provider, DATE_TIME_FORMAT, this.DateTimeAddedAttribute));
            // string.Format renders a null hashed time as an empty string, which the loading
            // constructor treats as unset.
            this.AddAttributeToElement(xmlDoc, fileElement, "dateTimeHashed",
                        string.Format(provider, DATE_TIME_FORMAT, this.DateTimeHashedAttribute));
            if (this.HashAttribute != null)
            {
                this.AddAttributeToElement(xmlDoc, fileElement, "hash", this.HashAttribute);
            }
            else
            {
                this.AddAttributeToElement(xmlDoc, fileElement, "hash", string.Empty);
            }
            return fileElement;
        }

        /// <summary>
        /// Attributes are created from xmlDoc so they belong to the same document as the element,
        /// and are appended in call order.
        /// </summary>
        private void AddAttributeToElement(XmlDocument xmlDoc, XmlElement element, string attributeName, string attributeValue)
        {
            XmlAttribute attribute = xmlDoc.CreateAttribute(attributeName);
            attribute.Value = attributeValue;
            element.Attributes.Append(attribute);
        }

        private DateTime? _DateTimeAddedAttribute = null;
        private DateTime? _DateTimeHashedAttribute = null;
        private string _NameAttribute;
        private AFHHashAlgo? _AlgorithmAttribute = null;
        private bool? _RequiredAttribute = null;
        private bool? _EditableAttribute = null;
        private string _HashAttribute;
        private string _afvFileFolder;
    }
}
