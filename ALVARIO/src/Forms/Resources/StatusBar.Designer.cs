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
    internal class StatusBar {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification="Advanced function")]
        internal StatusBar() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ALVARIO.Forms.Resources.StatusBar", typeof(StatusBar).Assembly);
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
        ///   Looks up a localized string similar to DETECTING....
        /// </summary>
        internal static string LicenseDetect {
            get {
                return ResourceManager.GetString("LicenseDetect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to INVALID.
        /// </summary>
        internal static string LicenseInvalid {
            get {
                return ResourceManager.GetString("LicenseInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License is not valid. The validity starts from: {0}..
        /// </summary>
        internal static string LicenseInvalidFromTooltip {
            get {
                return ResourceManager.GetString("LicenseInvalidFromTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License is not valid for this hardware..
        /// </summary>
        internal static string LicenseInvalidHwStampTooltip {
            get {
                return ResourceManager.GetString("LicenseInvalidHwStampTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License is not valid for this ALVARIO version..
        /// </summary>
        internal static string LicenseInvalidMaxVerTooltip {
            get {
                return ResourceManager.GetString("LicenseInvalidMaxVerTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License is not valid for this version..
        /// </summary>
        internal static string LicenseInvalidModuleTooltip {
            get {
                return ResourceManager.GetString("LicenseInvalidModuleTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License is not valid. The validity terminates at: {0}..
        /// </summary>
        internal static string LicenseInvalidToTooltip {
            get {
                return ResourceManager.GetString("LicenseInvalidToTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OFF.
        /// </summary>
        internal static string LicenseOff {
            get {
                return ResourceManager.GetString("LicenseOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License is not active..
        /// </summary>
        internal static string LicenseOffTooltip {
            get {
                return ResourceManager.GetString("LicenseOffTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ON.
        /// </summary>
        internal static string LicenseOn {
            get {
                return ResourceManager.GetString("LicenseOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License is active and it is valid from: {0}... to: {1}.
        /// </summary>
        internal static string LicenseOnTooltip {
            get {
                return ResourceManager.GetString("LicenseOnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DETECTING....
        /// </summary>
        internal static string ReaderDetect {
            get {
                return ResourceManager.GetString("ReaderDetect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OFF.
        /// </summary>
        internal static string ReaderOff {
            get {
                return ResourceManager.GetString("ReaderOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ALVARIO does not currently support readers..
        /// </summary>
        internal static string ReaderOffTooltip {
            get {
                return ResourceManager.GetString("ReaderOffTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ON.
        /// </summary>
        internal static string ReaderOn {
            get {
                return ResourceManager.GetString("ReaderOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Click to view readers logs..
        /// </summary>
        internal static string ReaderOnTooltip {
            get {
                return ResourceManager.GetString("ReaderOnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DETECTING....
        /// </summary>
        internal static string ServerDetect {
            get {
                return ResourceManager.GetString("ServerDetect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OFF.
        /// </summary>
        internal static string ServerOff {
            get {
                return ResourceManager.GetString("ServerOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open file manager..
        /// </summary>
        internal static string ServerOffTooltip {
            get {
                return ResourceManager.GetString("ServerOffTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ON.
        /// </summary>
        internal static string ServerOn {
            get {
                return ResourceManager.GetString("ServerOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open file manager..
        /// </summary>
        internal static string ServerOnTooltip {
            get {
                return ResourceManager.GetString("ServerOnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DETECTING....
        /// </summary>
        internal static string ServiceDetect {
            get {
                return ResourceManager.GetString("ServiceDetect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OFF.
        /// </summary>
        internal static string ServiceOff {
            get {
                return ResourceManager.GetString("ServiceOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service stopped to prevent the disposal of ALVARIO.
        ///
        ///Service will start again in a while..
        /// </summary>
        internal static string ServiceOffTooltip {
            get {
                return ResourceManager.GetString("ServiceOffTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ON.
        /// </summary>
        internal static string ServiceOn {
            get {
                return ResourceManager.GetString("ServiceOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service stopped to prevent the disposal of ALVARIO..
        /// </summary>
        internal static string ServiceOnTooltip {
            get {
                return ResourceManager.GetString("ServiceOnTooltip", resourceCulture);
            }
        }
    }
}
