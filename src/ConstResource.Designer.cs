namespace Zensaro.AFV.Lib {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class ConstResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ConstResource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zensaro.AFV.Lib.ConstResource", typeof(ConstResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string AFVValidErr {
            get {
                return ResourceManager.GetString("AFVValidErr", resourceCulture);
            }
        }
        
        internal static string AttributeMissing {
            get {
                return ResourceManager.GetString("AttributeMissing", resourceCulture);
            }
        }
        
        internal static string CannotUpdate {
            get {
                return ResourceManager.GetString("CannotUpdate", resourceCulture);
            }
        }
        
        internal static string DirectoryNotExist {
            get {
                return ResourceManager.GetString("DirectoryNotExist", resourceCulture);
            }
        }
        
        internal static string ErrorMakeRelativePath {
            get {
                return ResourceManager.GetString("ErrorMakeRelativePath", resourceCulture);
            }
        }
        
        internal static string ErrorReadingNode {
            get {
                return ResourceManager.GetString("ErrorReadingNode", resourceCulture);
            }
        }
        
        internal static string FileAddErr {
            get {
                return ResourceManager.GetString("FileAddErr", resourceCulture);
            }
        }
        
        internal static string FileExists {
            get {
                return ResourceManager.GetString("FileExists", resourceCulture);
            }
        }
        
        internal static string FileExistsErr {
            get {
                return ResourceManager.GetString("FileExistsErr", resourceCulture);
            }
        }
        
        internal static string FileListed {
            get {
                return ResourceManager.GetString("FileListed", resourceCulture);
            }
        }
        
        internal static string FileLoadErr {
            get {
                return ResourceManager.GetString("FileLoadErr", resourceCulture);
            }
        }
        
        internal static string FileNotExist {
            get {
                return ResourceManager.GetString("FileNotExist", resourceCulture);
            }
        }
        
        internal static string FilePathIsNull {
            get {
                return ResourceManager.GetString("FilePathIsNull", resourceCulture);
            }
        }
        
        internal static string FileRecognizErr {
            get {
                return ResourceManager.GetString("FileRecognizErr", resourceCulture);
            }
        }
        
        internal static string FileSaveErr {
            get {
                return ResourceManager.GetString("FileSaveErr", resourceCulture);
            }
        }
        
        internal static string FileSealed {
            get {
                return ResourceManager.GetString("FileSealed", resourceCulture);
            }
        }
        
        internal static string FileValidationFailed {
            get {
                return ResourceManager.GetString("FileValidationFailed", resourceCulture);
            }
        }
        
        internal static string FolderNotSameDrive {
            get {
                return ResourceManager.GetString("FolderNotSameDrive", resourceCulture);
            }
        }
        
        internal static string FolderPathIsNull {
            get {
                return ResourceManager.GetString("FolderPathIsNull", resourceCulture);
            }
        }
        
        internal static string HashAlgorithmErr {
            get {
                return ResourceManager.GetString("HashAlgorithmErr", resourceCulture);
            }
        }
        
        internal static string HashNotMatch {
            get {
                return ResourceManager.GetString("HashNotMatch", resourceCulture);
            }
        }
        
        internal static string InvalidElements {
            get {
                return ResourceManager.GetString("InvalidElements", resourceCulture);
            }
        }
        
        internal static string MoremissingRequiredFiles {
            get {
                return ResourceManager.GetString("MoremissingRequiredFiles", resourceCulture);
            }
        }
        
        internal static string NodeMissing {
            get {
                return ResourceManager.GetString("NodeMissing", resourceCulture);
            }
        }
        
        internal static string OnemissingRequiredFiles {
            get {
                return ResourceManager.GetString("OnemissingRequiredFiles", resourceCulture);
            }
        }
        
        internal static string SetCultureError {
            get {
                return ResourceManager.GetString("SetCultureError", resourceCulture);
            }
        }
        
        internal static string Unsealed {
            get {
                return ResourceManager.GetString("Unsealed", resourceCulture);
            }
        }
        
        internal static string UpdatingFile {
            get {
                return ResourceManager.GetString("UpdatingFile", resourceCulture);
            }
        }
        
        internal static string ValidatingFile {
            get {
                return ResourceManager.GetString("ValidatingFile", resourceCulture);
            }
        }
    }
}
