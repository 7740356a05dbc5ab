namespace ALVARIO.Forms.Resources {
    /// <summary>
    ///   Class for retrieving locale-specific strings.
    ///   Use strongly-typed resource class to access localized strings.
    /// </summary>
    /// <remarks>
    ///   Class is auto-generated with resgen tool; DO NOT EDIT.
    /// </remarks>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Labels {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification="Advanced function")]
        internal Labels() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ALVARIO.Forms.Resources.Labels", typeof(Labels).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add:CR.
        /// </summary>
        internal static string AddCr {
            get {
                return ResourceManager.GetString("AddCr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Confirm reset.
        /// </summary>
        internal static string ConfirmReset {
            get {
                return ResourceManager.GetString("ConfirmReset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to re-initialize fields?.
        /// </summary>
        internal static string ConfirmResetText {
            get {
                return ResourceManager.GetString("ConfirmResetText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Format:.
        /// </summary>
        internal static string Format {
            get {
                return ResourceManager.GetString("Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        internal static string FormatNone {
            get {
                return ResourceManager.GetString("FormatNone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate password.
        /// </summary>
        internal static string GeneratePassword {
            get {
                return ResourceManager.GetString("GeneratePassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password with same properties already generated..
        /// </summary>
        internal static string GeneratePasswordExists {
            get {
                return ResourceManager.GetString("GeneratePasswordExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Length:.
        /// </summary>
        internal static string Length {
            get {
                return ResourceManager.GetString("Length", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Numeric:.
        /// </summary>
        internal static string Numeric {
            get {
                return ResourceManager.GetString("Numeric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Moderate.
        /// </summary>
        internal static string PasswordStrengthModerate {
            get {
                return ResourceManager.GetString("PasswordStrengthModerate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Strong.
        /// </summary>
        internal static string PasswordStrengthStrong {
            get {
                return ResourceManager.GetString("PasswordStrengthStrong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Very Strong.
        /// </summary>
        internal static string PasswordStrengthVeryStrong {
            get {
                return ResourceManager.GetString("PasswordStrengthVeryStrong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Very Weak.
        /// </summary>
        internal static string PasswordStrengthVeryWeak {
            get {
                return ResourceManager.GetString("PasswordStrengthVeryWeak", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Weak.
        /// </summary>
        internal static string PasswordStrengthWeak {
            get {
                return ResourceManager.GetString("PasswordStrengthWeak", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prefix:.
        /// </summary>
        internal static string Prefix {
            get {
                return ResourceManager.GetString("Prefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove:CRLF.
        /// </summary>
        internal static string RemoveCrLf {
            get {
                return ResourceManager.GetString("RemoveCrLf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove from left:.
        /// </summary>
        internal static string RemoveFromLeft {
            get {
                return ResourceManager.GetString("RemoveFromLeft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove from right:.
        /// </summary>
        internal static string RemoveFromRight {
            get {
                return ResourceManager.GetString("RemoveFromRight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 000 -&gt; 0.
        /// </summary>
        internal static string RemoveZeros {
            get {
                return ResourceManager.GetString("RemoveZeros", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reverse bits.
        /// </summary>
        internal static string ReverseBits {
            get {
                return ResourceManager.GetString("ReverseBits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Suffix:.
        /// </summary>
        internal static string Suffix {
            get {
                return ResourceManager.GetString("Suffix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Swap bytes.
        /// </summary>
        internal static string SwapBytes {
            get {
                return ResourceManager.GetString("SwapBytes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File:.
        /// </summary>
        internal static string ToolsExportImportFile {
            get {
                return ResourceManager.GetString("ToolsExportImportFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password:.
        /// </summary>
        internal static string ToolsExportImportPassword {
            get {
                return ResourceManager.GetString("ToolsExportImportPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repeat password:.
        /// </summary>
        internal static string ToolsExportImportRepeat {
            get {
                return ResourceManager.GetString("ToolsExportImportRepeat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Turn bytes.
        /// </summary>
        internal static string TurnBytes {
            get {
                return ResourceManager.GetString("TurnBytes", resourceCulture);
            }
        }
    }
}
