using System;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using System.IO;

namespace torneTec.MSI.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {            
        private static global::System.Resources.ResourceManager resourceMan;                
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is created on first use and then reused. FailureMSI is looked up
                // with Culture; a null Culture uses the current UI culture.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("torneTec.MSI.Properties.Resources", typeof(global::torneTec.MSI.Properties.Resources).Assembly);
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

        /// <summary>
        /// Format string used by MSIPackage.HandleError, with {0} the translated error text and {1}
        /// the log file path.
        /// </summary>
        internal static string FailureMSI {
            get {
                return ResourceManager.GetString("FailureMSI", resourceCulture);
            }
        }
    }
}

namespace torneTec.MSI
{
    /// <summary>
    /// Return the <see cref="VersionCompareResult"/> for the comparision of two <see cref="ModuleVersion"/>'s.
    /// </summary>
    /// <remarks>
    /// The version comparison uses the following logic:<br></br><pre>
    /// (a.b.c.d)
    /// 
    /// Compare a<br></br>
    /// IF lvalue is greater than rvalue, return Greater<br></br>
    /// IF lvalue is less than rvalue, return Less<br></br>
    /// IF a is Equal, compare using b value<br></br>
    /// IF b is Equal, compare using c value<br></br>
    /// IF c is Equal, compare using d value<br></br>
    /// IF d is Equal, return Equal</pre>
    /// </remarks>
    public enum VersionCompareResult
    {
        /// <summary>
        /// The comparison was not complete, <code>Compare</code> is default.
        /// </summary>
        None,
        /// <summary>
        /// The left side was less than the right side.  An upgrade is possible.
        /// </summary>
        Less,
        /// <summary>
        /// The sides are equal to each other.  The operation can be skipped.
        /// </summary>
        Equal,
        /// <summary>
        /// The left side was greater than the right side.
        /// </summary>
        Greater
    }

    /// <summary>
    /// Sealed, with a private constructor: it holds only P/Invoke declarations and static wrappers.
    /// </summary>
    internal sealed class NativeMethods
    {
        #region Internal Types

        [Flags]
        internal enum INSTALLOGMODE
        {
            /// <summary>
            /// Each log flag is one bit whose position is the message type's top byte. ERROR is
            /// 0x01000000, shifted right by 24 that gives 1, so the flag is 1 &lt;&lt; 1 = 2;
            /// FATALEXIT gives 1 &lt;&lt; 0 = 1.
            /// </summary>
            FATALEXIT = (1 << ((int)INSTALLMESSAGE.FATALEXIT >> 24)),
            ERROR = (1 << ((int)INSTALLMESSAGE.ERROR >> 24)),
            WARNING = (1 << ((int)INSTALLMESSAGE.WARNING >> 24)),
            USER = (1 << ((int)INSTALLMESSAGE.USER >> 24)),
            INFO = (1 << ((int)INSTALLMESSAGE.INFO >> 24)),
            RESOLVESOURCE = (1 << ((int)INSTALLMESSAGE.RESOLVESOURCE >> 24)),
            OUTOFDISKSPACE = (1 << ((int)INSTALLMESSAGE.OUTOFDISKSPACE >> 24)),
            ACTIONSTART = (1 << ((int)INSTALLMESSAGE.ACTIONSTART >> 24)),
            ACTIONDATA = (1 << ((int)INSTALLMESSAGE.ACTIONDATA >> 24)),
            COMMONDATA = (1 << ((int)INSTALLMESSAGE.COMMONDATA >> 24)),
            /// <summary>
            /// These four log-only flags reuse the bits of PROGRESS, INITIALIZE, TERMINATE and
            /// SHOWDIALOG (0x0A, 0x0C, 0x0D, 0x0E give 1024, 4096, 8192, 16384). The same number
            /// therefore means one thing in a log mode and another for an external handler.
            /// </summary>
            PROPERTYDUMP = (1 << ((int)INSTALLMESSAGE.PROGRESS >> 24)),    // log only
            VERBOSE = (1 << ((int)INSTALLMESSAGE.INITIALIZE >> 24)),       // log only
            EXTRADEBUG = (1 << ((int)INSTALLMESSAGE.TERMINATE >> 24)),     // log only
            LOGONLYONERROR = (1 << ((int)INSTALLMESSAGE.SHOWDIALOG >> 24)),// log only
            PROGRESS = (1 << ((int)INSTALLMESSAGE.PROGRESS >> 24)),    // external handler only
            INITIALIZE = (1 << ((int)INSTALLMESSAGE.INITIALIZE >> 24)),    // external handler only
            TERMINATE = (1 << ((int)INSTALLMESSAGE.TERMINATE >> 24)),    // external handler only
            SHOWDIALOG = (1 << ((int)INSTALLMESSAGE.SHOWDIALOG >> 24)),    // external handler only
            /// <summary>
            /// FILESINUSE comes from 0x05000000, giving 1 &lt;&lt; 5 = 32.
            /// </summary>
            FILESINUSE = (1 << ((int)INSTALLMESSAGE.FILESINUSE >> 24))     // external handler only, not in installlog
        }

        internal enum INSTALLMESSAGE
        {
            /// <summary>
            /// The message type sits in the top byte. INSTALLOGMODE derives its bits from these
            /// values, so changing one here moves the matching log flag.
            /// </summary>
            FATALEXIT = unchecked((int)0x00000000), // premature termination, possibly fatal OOM
            ERROR = unchecked((int)0x01000000), // formatted error message
            WARNING = unchecked((int)0x02000000), // formatted warning message
            USER = unchecked((int)0x03000000), // user request message
            INFO = unchecked((int)0x04000000), // informative message for log
            FILESINUSE = unchecked((int)0x05000000), // list of files in use that need to be replaced
            RESOLVESOURCE = unchecked((int)0x06000000), // request to determine a valid source location
            OUTOFDISKSPACE = unchecked((int)0x07000000), // insufficient disk space message
            ACTIONSTART = unchecked((int)0x08000000), // start of action: action name & description
            ACTIONDATA = unchecked((int)0x09000000), // formatted data associated with individual action item
            PROGRESS = unchecked((int)0x0A000000), // progress gauge info: units so far, total
            COMMONDATA = unchecked((int)0x0B000000), // product info for dialog: language Id, dialog caption
            INITIALIZE = unchecked((int)0x0C000000), // sent prior to UI initialization,no string data
            TERMINATE = unchecked((int)0x0D000000), // sent after UI termination, no string data
            SHOWDIALOG = unchecked((int)0x0E000000)  // sent prior to display or authored dialog or wizard
        }

        [Flags]
        internal enum REINSTALLMODE
        {
            REPAIR = (1 << 0),  /* Reinstall all files regardless of version */
            FILEMISSING = (1 << 1),  /* Reinstall only if local file is missing or not a key file */
            FILEOLDERVERSION = (1 << 2),  /* Reinstall missing key file or if key file has a lesser version */
            FILEEQUALVERSION = (1 << 3),  /* Reinstall missing key file or if key file is equal or lesser version */
            FILEEXACT = (1 << 4),  /* Reinstall missing key file or if key file has different timestamp or size, not version */
            FILEVERIFY = (1 << 5),  /* Recache all local key files, reinstall if missing or corrupt */
            FILEREPLACE = (1 << 6),  /* Reinstall all key files present, regardless of version, even if the file does not currently exist */
            MACHINEDATA = (1 << 7),  /* Rewrite all required local machine tables and registration */
            USERDATA = (1 << 8),  /* Rewrite all required user specific tables and registration */
            SHORTCUT = (1 << 9),  /* Reinstall all shortcuts, icons and file extension information (defunct) */
            PACKAGE = (1 << 10)  /* Reinstall Package, maximize user experience impact, download from maintance location if present */
        }

        internal enum INSTALLUILEVEL
        {
            NOCHANGE = 0,   // UI level is unchanged
            DEFAULT = 1,   // default UI is used
            NONE = 2,   // completely silent installation
            BASIC = 3,   // simple progress and error handling
            REDUCED = 4,   // authored UI, wizard dialogs suppressed
            FULL = 5,   // authored UI with wizards, progress, errors
            /// <summary>
            /// Values 0 to 5 are exclusive levels; the higher values are flags that can be OR-ed
            /// onto a level.
            /// </summary>
            ENDDIALOG = unchecked((int)0x80),  // display success/failure dialog at end of install
            PROGRESSONLY = unchecked((int)0x40),   // display only progress dialog
            HIDECANCEL = unchecked((int)0x20),   // do not display the cancel button in basic UI
            SOURCERESONLY = unchecked((int)0x0100), // force display of source resolution even if quiet
        }

        [Flags]
        internal enum INSTALLLOGATTRIBUTES
        {
            APPEND = (1 << 0),
            FLUSHEACHLINE = (1 << 1),
        }

        #endregion

        #region Public Methods

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiDoAction(IntPtr hInstall, string szAction);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiEnableLog(uint dwLogMode, [MarshalAs(UnmanagedType.LPWStr)] string szLogFile, uint dwLogAttributes);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiDatabaseOpenView(UIntPtr hDatabase, [MarshalAs(UnmanagedType.LPWStr)] string szQuery, out UIntPtr phView);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiViewExecute(UIntPtr hView, UIntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiViewFetch(UIntPtr hView, out UIntPtr phRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiRecordGetString(UIntPtr hRecord, uint iField, [Out] StringBuilder valueBuf, ref int len);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiGetProductInfo(string product, string property, [Out] StringBuilder valueBuf, ref int len);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiRecordSetString(UIntPtr hRecord, uint iField, [MarshalAs(UnmanagedType.LPWStr)] string szValue);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern UIntPtr MsiCreateRecord(uint cParams);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiViewModify(UIntPtr hView, int eModifyMode, UIntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiOpenDatabase([MarshalAs(UnmanagedType.LPWStr)] string szDatabasePath, UIntPtr szPersist, out UIntPtr phDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiGetSummaryInformation(UIntPtr hDatabase, [MarshalAs(UnmanagedType.LPWStr)] string szDatabasePath, uint uiUpdateCount, out UIntPtr phSummaryInfo);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiSummaryInfoSetProperty(UIntPtr hSummaryInfo, uint uiProperty, uint uiDataType, int iValue, UIntPtr pftValue, [MarshalAs(UnmanagedType.LPWStr)] string szValue);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiSummaryInfoPersist(UIntPtr hSummaryInfo);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiDatabaseCommit(UIntPtr hDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiCloseHandle(UIntPtr hAny);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiInstallProduct(string szPackagePath, string szCommandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiReinstallProduct(string product, int reinstallMode);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiSetInternalUI(INSTALLUILEVEL dwUILevel, ref IntPtr phWnd);

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception instead of a return value.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        internal static extern void SHGetFolderPathW(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, IntPtr pszPath);

        #endregion

        #region Internal Constants

        internal const int MAX_PATH = 260;

        internal const uint SHGFP_TYPE_CURRENT = 0;
        internal const uint SHGFP_TYPE_DEFAULT = 1;

        /// <summary>
        /// ERROR_SUCCESS, 3010 and 1641 are the codes HandleError treats as success.
        /// </summary>
        internal const uint ERROR_SUCCESS = 0;
        internal const uint ERROR_SUCCESS_REBOOT_REQUIRED = 3010;
        internal const uint ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        internal const uint ERROR_NO_MORE_ITEMS = 259;
        internal const uint ERROR_MORE_DATA = 234;

        // Property names for MsiGetProductInfo
        internal const string INSTALLPROPERTY_HELPLINK = "HelpLink";
        internal const string INSTALLPROPERTY_HELPTELEPHONE = "HelpTelephone";
        internal const string INSTALLPROPERTY_INSTALLDATE = "InstallDate";
        internal const string INSTALLPROPERTY_INSTALLEDLANGUAGE = "InstalledLanguage";
        internal const string INSTALLPROPERTY_INSTALLEDPRODUCTNAME = "InstalledProductName";
        internal const string INSTALLPROPERTY_INSTALLLOCATION = "InstallLocation";
        internal const string INSTALLPROPERTY_INSTALLSOURCE = "InstallSource";
        internal const string INSTALLPROPERTY_LOCALPACKAGE = "LocalPackage";
        internal const string INSTALLPROPERTY_PUBLISHER = "Publisher";
        internal const string INSTALLPROPERTY_URLINFOABOUT = "URLInfoAbout";
        internal const string INSTALLPROPERTY_URLUPDATEINFO = "URLUpdateInfo";
        internal const string INSTALLPROPERTY_VERSIONMINOR = "VersionMinor";
        internal const string INSTALLPROPERTY_VERSIONMAJOR = "VersionMajor";
        internal const string INSTALLPROPERTY_VERSIONSTRING = "VersionString";


        #endregion

        private NativeMethods()
        {
        }

        /// <summary>
        /// Native access for MsiRecordGetString.
        /// </summary>
        /// <param name="szValueBuf">Contains the requested MSI record data.</param>
        /// <returns>Returns ERROR_SUCCESS if the MSI information was retrieved or a MSI error code.</returns>
        internal static uint MsiRecordGetString(UIntPtr hRecord, uint iField, out string szValueBuf)
        {
            // The buffer starts at 512 characters and grows by 512 on each ERROR_MORE_DATA. A
            // 1,200-character value needs two retries (512, 1024, 1536). The count is reset to the
            // new capacity before each call because the API overwrites it.
            int cchValueBuf = 512;
            StringBuilder sbValueBuf = new StringBuilder(cchValueBuf);
            uint er = MsiRecordGetString(hRecord, iField, sbValueBuf, ref cchValueBuf);

            while (NativeMethods.ERROR_MORE_DATA == er)
            {
                sbValueBuf.Capacity += 512;
                cchValueBuf = sbValueBuf.Capacity;
                er = MsiRecordGetString(hRecord, iField, sbValueBuf, ref cchValueBuf);
            }

            if (NativeMethods.ERROR_SUCCESS == er)
            {
                szValueBuf = sbValueBuf.ToString();
            }
            else
            {
                // The out value is null on any failure; callers that need a string must replace
                // it, as GetProductInfo and GetMSIProperty do.
                szValueBuf = null;
            }

            return er;
        }

        /// <summary>
        /// Native access for MsiGetProductInfo.
        /// </summary>
        /// <param name="szValueBuf">Contains the Product Info.</param>
        /// <returns>Returns ERROR_SUCCESS if the Product Info was retrieved or a MSI error code.</returns>
        internal static uint MsiGetProductInfo(string szProduct, string szAttribute, out string szValueBuf)
        {
            // Same growth scheme as MsiRecordGetString: 512 characters first, then 512 more per
            // ERROR_MORE_DATA.
            int cchValueBuf = 512;
            StringBuilder sbValueBuf = new StringBuilder(cchValueBuf);
            uint er = MsiGetProductInfo(szProduct, szAttribute, sbValueBuf, ref cchValueBuf);

            while (NativeMethods.ERROR_MORE_DATA == er)
            {
                sbValueBuf.Capacity += 512;
                cchValueBuf = sbValueBuf.Capacity;
                er = MsiGetProductInfo(szProduct, szAttribute, sbValueBuf, ref cchValueBuf);
            }

            if (NativeMethods.ERROR_SUCCESS == er)
            {
                szValueBuf = sbValueBuf.ToString();
            }
            else
            {
                szValueBuf = null;
            }

            return er;
        }

        /// <summary>
        /// Native access for SHGetFolderPathW
        /// </summary>
        /// <param name="nFolder">CSIDL of the folder we are interested in.</param>
        /// <returns>The path corresponding to nFolder.</returns>
        /// <remarks>This is a simplified version of the API function. The original optional
        /// parameters have been removed.</remarks>
        internal static string SHGetFolderPath(int nFolder)
        {
            //Allocate the needed space for our string array
            string sPath = new string(' ', MAX_PATH);
            //Convert the string to a BSTR
            IntPtr bstrPath = Marshal.StringToBSTR(sPath);
            // Accessing the GetFolderPath function on Shell32
            SHGetFolderPathW(IntPtr.Zero, nFolder, IntPtr.Zero, SHGFP_TYPE_CURRENT, bstrPath);
            // The BSTR keeps its full 260-character length, so the text holds the path, a
            // terminating '\0' and leftover spaces. Cutting at the first '\0' keeps only the path.
            string folderPath = Marshal.PtrToStringBSTR(bstrPath);
            int i = folderPath.IndexOf('\0');
            string retPath = folderPath.Substring(0, i);
            //Make sure that we free the memory that was allocated
            Marshal.FreeBSTR(bstrPath);
            //Return the path
            return retPath;
        }

    }

    /// <summary>
    /// Encapsulates the information provided by a call to msi.dll's MsiGetProductInfo.
    /// </summary>
    public class MSIProductInfo
    {
        private string productCode;

        /// <summary>
        /// Creates a new instance of the <see cref="MSIProductInfo"/> class.
        /// </summary>
        /// <param name="productCode">The product code of the package the object 
        /// instance will provide product information for.</param>
        /// <remarks>The current implementation will fail if productCode does not
        /// designate an installed MSI package. In this case properties will be 
        /// set to string.empty.</remarks>
        public MSIProductInfo(string productCode)
        {
            // The code is not checked here; properties for a product that is not installed come
            // back as empty strings.
            this.productCode = productCode;
        }

        /// <summary>
        /// Gets the HelpLink product property.
        /// </summary>
        public string HelpLink { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_HELPLINK); } }

        /// <summary>
        /// Gets the HelpTelephone product property.
        /// </summary>
        public string HelpTelephone { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_HELPTELEPHONE); } }

        /// <summary>
        /// Gets the InstallDate product property.
        /// </summary>
        public string InstallDate { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_INSTALLDATE); } }

        /// <summary>
        /// Gets the InstalledLanguage product property.
        /// </summary>
        public string InstalledLanguage { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_INSTALLEDLANGUAGE); } }

        /// <summary>
        /// Gets the InstalledProductName product property.
        /// </summary>
        public string InstalledProductName { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_INSTALLEDPRODUCTNAME); } }

        /// <summary>
        /// Gets the InstallLocation product property.
        /// </summary>
        public string InstallLocation { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_INSTALLLOCATION); } }

        /// <summary>
        /// Gets the InstallSource product property.
        /// </summary>
        public string InstallSource { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_INSTALLSOURCE); } }

        /// <summary>
        /// Gets the LocalPackage product property.
        /// </summary>
        public string LocalPackage { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_LOCALPACKAGE); } }

        /// <summary>
        /// Gets the Publisher product property.
        /// </summary>
        public string Publisher { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_PUBLISHER); } }

        /// <summary>
        /// Gets the URLInfoAbout product property.
        /// </summary>
        public string UrlInfoAbout { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_URLINFOABOUT); } }

        /// <summary>
        /// Gets the URLUpdateInfo product property.
        /// </summary>
        public string URLUpdateInfo { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_URLUPDATEINFO); } }

        /// <summary>
        /// Gets the VersionMinor product property.
        /// </summary>
        public string VersionMinor { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_VERSIONMINOR); } }

        /// <summary>
        /// Gets the VersionMajor product property.
        /// </summary>
        public string VersionMajor { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_VERSIONMAJOR); } }

        /// <summary>
        /// Gets the VersionString product property.
        /// </summary>
        public string VersionString { get { return GetProductInfo(NativeMethods.INSTALLPROPERTY_VERSIONSTRING); } }

        #region Private Methods

        /// <summary>
        /// Wrapper for the native access.
        /// </summary>
        /// <param name="name">The name of the product property.
        /// Must be one of the following values: 
        /// HelpLink, HelpTelephone, InstallDate, InstalledLanguage,
        /// InstalledProductName, InstallLocation, InstallSource,
        /// LocalPackage, Publisher, URLInfoAbout, URLUpdateInfo,
        /// VersionMinor, VersionMajor, VersionString.</param>
        /// <returns>The value of the product property if information is available.
        /// string.empty otherwise.</returns>
        /// <remarks>The gathered property information is created by Windows Installer 
        /// during installation. The method will only be effective for a given productCode
        /// argument, if the corresponding package is installed. It access Windows Installer
        /// properties added with MSI version 2.0 and above.</remarks>
        private string GetProductInfo(string name)
        {
            // The wrapper sets its out value to null on failure, so ret is reset to empty. Each
            // property access calls the installer again, since nothing is cached.
            string ret = string.Empty;

            uint er = NativeMethods.MsiGetProductInfo(productCode, name, out ret);

            if (NativeMethods.ERROR_SUCCESS != er)
            {
                ret = string.Empty;
            }

            return ret;
        }

        #endregion
    }

    public class MSIPackage
    {
        #region Constants

        private const string DefaultLogFilename = "torneTecInstaller.log";
        private const string RepairLogFilename = "torneTecRepair.log";
        private const string InstallLogFilename = "torneTecInstall.log";
        private const string UninstallLogFilename = "torneTecUninstall.log";

        #endregion

        #region Fields

        private string packagePath;
        private ModuleVersion version = null;
        private MSIProductInfo productInfo = null;

        #endregion

        public MSIPackage(string packagePath)
        {
            // The path is only stored; the package is first opened when a property is read.
            this.Path = packagePath;
        }

        #region Public Properties

        public MSIProductInfo ProductInfo
        {
            get 
            {
                if (productInfo == null)
                {
                    // The product code is read from the package once, on first access, and
                    // MSIProductInfo then queries the installed product with it.
                    productInfo = new MSIProductInfo(this.ProductCode); 
                }
                return productInfo;
            }
        }

        public string Path
        {
            get { return packagePath; }
            private set { packagePath = value; }
        }

        public string ProductVersion
        {
            // Each of these properties opens the package and queries its Property table anew.
            get { return GetMSIProperty("ProductVersion"); }
        }

        public ModuleVersion Version
        {
            get
            {
                // The overloaded == treats two nulls as equal, so this is true only before the
                // first read. The package version is then cached for the object's lifetime, while
                // the other properties re-read the package every time.
                if (version == default(ModuleVersion))
                {
                    version = new ModuleVersion(ProductVersion);
                }
                return version;
            }
        }

        public string ProductCode
        {
            get { return GetMSIProperty("ProductCode"); }
        }

        public string Manufacturer
        {
            get { return GetMSIProperty("Manufacturer"); }
        }

        /// <summary>
        /// Reading this creates the log folders on disk as a side effect, and it opens the package
        /// to get the product code.
        /// </summary>
        public string LogFilePath
        {
            get { return GetDefaultLogfilePath(); }
        }

        #endregion

        #region Public Methods

        public void Install()
        {
            // The default log name is the same for install, uninstall and repair. Since the log is
            // not appended, each default call replaces the previous log in the product folder.
            string logFileName = System.IO.Path.Combine(LogFilePath, DefaultLogFilename);
            this.Install(logFileName);
        }

        public void Install(string logFileName)
        {
            PrepareMsiAction(logFileName);
            // REBOOT=ReallySuppress keeps the installer from restarting the machine, so a pending
            // restart comes back as 3010, which HandleError lets through as success.
            uint er = NativeMethods.MsiInstallProduct(this.Path, "ACTION=INSTALL REBOOT=ReallySuppress");
            HandleError(logFileName, er);
        }

        public void Uninstall()
        {
            string logFileName = System.IO.Path.Combine(LogFilePath, DefaultLogFilename);
            this.Uninstall(logFileName);
        }

        public void Uninstall(string logFileName)
        {
            PrepareMsiAction(logFileName);
            // REMOVE=ALL is applied through the package at Path, so it acts on the product that
            // package describes.
            uint er = NativeMethods.MsiInstallProduct(this.packagePath, "REMOVE=ALL REBOOT=ReallySuppress");
            HandleError(logFileName, er);
        }

        public void Repair()
        {
            string logFileName = System.IO.Path.Combine(LogFilePath, DefaultLogFilename);
            this.Repair(logFileName);
        }

        public void Repair(string logFileName)
        {
            PrepareMsiAction(logFileName);
            // REINSTALLMODE letters: a reinstalls all files regardless of version, u and m rewrite
            // user and machine registry data, s reinstalls shortcuts, v runs from source and
            // recaches the local package. REINSTALL=ALL applies this to every installed feature.
            uint er = NativeMethods.MsiInstallProduct(this.packagePath, "REBOOT=ReallySuppress REINSTALL=ALL REINSTALLMODE=aumsv");
            HandleError(logFileName, er);
        }

        /// <summary>
        /// Compares the version of the current MSIPackage with the currently
        /// installed version of the product.
        /// </summary>
        public VersionCompareResult CompareToInstalledVersion()
        {
            // For two non-null versions exactly one of >, < and == holds, so None comes back only
            // when the installed version string is empty.
            VersionCompareResult result = VersionCompareResult.None;

            // A product that is not installed yields an empty VersionString, so IsValid is false
            // and the result stays None.
            ModuleVersion installedVersion = new ModuleVersion(this.ProductInfo.VersionString);
            
            if (installedVersion.IsValid)
            {
                if (installedVersion > this.Version)
                {
                    result = VersionCompareResult.Less;
                }
                else if (installedVersion < this.Version)
                {
                    result = VersionCompareResult.Greater;
                }
                else if (installedVersion == this.Version)
                {
                    result = VersionCompareResult.Equal;
                }
            }

            return result;
        }

        #endregion
        
        #region Helpers

        private static void HandleError(string logFileName, uint errorCode)
        {
            // Three codes count as success: 0, 3010 (restart required) and 1641 (restart started).
            // Any other code throws, so callers of Install, Uninstall and Repair see either a
            // return or an MSIException.
            if (NativeMethods.ERROR_SUCCESS != errorCode && NativeMethods.ERROR_SUCCESS_REBOOT_REQUIRED != errorCode && NativeMethods.ERROR_SUCCESS_REBOOT_INITIATED != errorCode)
            {
                // FailureMSI is a format string; it receives the translated message as {0} and the
                // log file path as {1}.
                MSIException e = new MSIException(string.Format(torneTec.MSI.Properties.Resources.FailureMSI, MSIException.TranslateCode(errorCode), logFileName));
                e.ErrorCode = errorCode;
                throw e;
            }
        }

        /// <summary>
        /// This must run before each MsiInstallProduct call, because the UI level and the log
        /// target apply to installer calls made after it.
        /// </summary>
        private static void PrepareMsiAction(string logFileName)
        {
            IntPtr ptr = System.IntPtr.Zero;
            // Setting the internal UI level to NONE makes the following install, removal or repair
            // run silently. The setting holds for later installer calls in this process, not just
            // for this package.
            NativeMethods.MsiSetInternalUI(NativeMethods.INSTALLUILEVEL.NONE, ref ptr);
            // Only the VERBOSE bit (1 << 12 = 4096) is passed as the log mode. FLUSHEACHLINE is
            // set without APPEND, so every line is flushed as it is written and each action starts
            // the log file anew.
            NativeMethods.MsiEnableLog((uint)NativeMethods.INSTALLOGMODE.VERBOSE, logFileName, (uint)NativeMethods.INSTALLLOGATTRIBUTES.FLUSHEACHLINE);
        }

        /// <summary>
        /// Access to property information stored in the Property table of the
        /// MSI package. Queries for the value of the requested property by name.
        /// </summary>
        /// <param name="name">The name of the MSI package property to retrieve.</param>
        /// <returns>The retrieved MSI property value or an empty string.</returns>
        private string GetMSIProperty(string name)
        {
            // Every call opens the package afresh. Any failure along the way, including a property
            // absent from the table, leaves the empty string.
            string ret = string.Empty;

            UIntPtr hDatabase = System.UIntPtr.Zero;
            UIntPtr hView = System.UIntPtr.Zero;
            UIntPtr hRecord = System.UIntPtr.Zero;

            // Open the MSI database in read only mode (no UI)
            uint er = NativeMethods.MsiOpenDatabase(this.packagePath, System.UIntPtr.Zero, out hDatabase);

            if (NativeMethods.ERROR_SUCCESS == er)
            {
                // Open a view on the Property table for the property we wish to read
                string query = "SELECT * FROM Property WHERE Property = ?";
                // Field 1 of this record fills the ? in the query, so the name is bound as a value
                // rather than placed into the SQL text.
                UIntPtr hParams = NativeMethods.MsiCreateRecord(1);
                NativeMethods.MsiRecordSetString(hParams, 1, name);
                er = NativeMethods.MsiDatabaseOpenView(hDatabase, query, out hView);
                if (NativeMethods.ERROR_SUCCESS == er)
                {
                    // Execute the query
                    er = NativeMethods.MsiViewExecute(hView, hParams);

                    if (NativeMethods.ERROR_SUCCESS == er)
                    {
                        // Get one record
                        er = NativeMethods.MsiViewFetch(hView, out hRecord);
                        // A missing property makes the fetch return ERROR_NO_MORE_ITEMS (259),
                        // which skips the read and leaves ret empty.
                        if (NativeMethods.ERROR_SUCCESS == er)
                        {
                            // Field 2 is the Value column of the Property table; field 1 holds the
                            // property name.
                            er = NativeMethods.MsiRecordGetString(hRecord, 2, out ret);
                            if (NativeMethods.ERROR_SUCCESS != er)
                            {
                                ret = string.Empty;
                            }
                            // Handles are released innermost first: record, then view, then the
                            // parameter record and the database.
                            NativeMethods.MsiCloseHandle(hRecord);
                        }
                    }

                    NativeMethods.MsiCloseHandle(hView);
                }

                NativeMethods.MsiCloseHandle(hParams);
                NativeMethods.MsiCloseHandle(hDatabase);
            }

            return ret;
        }

        private string GetDefaultLogfilePath()
        {
            char[] curlies = new char[] { '{', '}' };
            // Product codes are stored with braces; trimming turns "{A-B}" into "A-B" for the
            // folder name.
            string pcode = this.ProductCode.Trim(curlies);

            // The layout is <CommonApplicationData>\torneTec\<product code>\torneTecInstaller.
            // Each level is created if absent, and the product folder is the path returned. An
            // empty product code makes Path.Combine return the torneTec folder itself.
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            DirectoryInfo torneTecDir = new DirectoryInfo(System.IO.Path.Combine(appData, "torneTec"));
            if (false == torneTecDir.Exists)
            {
                torneTecDir.Create();
            }

            DirectoryInfo productDir = new DirectoryInfo(System.IO.Path.Combine(torneTecDir.FullName, pcode));
            if (false == productDir.Exists)
            {
                productDir.Create();
            }

            DirectoryInfo installerDir = new DirectoryInfo(System.IO.Path.Combine(productDir.FullName, "torneTecInstaller"));
            if (false == installerDir.Exists)
            {
                installerDir.Create();
            }

            return productDir.FullName;
        }

        #endregion
    }

    /// <summary>
    /// Represents the parsed value of a <code>File.Version</code>.
    /// </summary>
    public class ModuleVersion
    {
        #region Fields

        private string versionString;
        /// <summary>
        /// Slot 4 holds the qualifier; slots 0 to 3 hold the numeric text parsed into version.
        /// Parts missing from the string stay "0".
        /// </summary>
        private string[] versionParts = new string[] { "0", "0", "0", "0", string.Empty };
        private int[] version = new int[] { 0, 0, 0, 0 };

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleVersion"/> class.
        /// </summary>
        /// <param name="versionString">The version string.</param>
        public ModuleVersion(string versionString)
        {
            this.versionString = versionString;
            DoParse();
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the <code>ModuleVersion</code> could be parsed from the version string parameter.
        /// </summary>
        public bool IsValid
        {
            // Valid only means the string was non-empty; "abc" still counts as valid and parses as
            // 0.0.0.0.
            get { return !string.IsNullOrEmpty(this.versionString); }
        }

        /// <summary>
        /// Gets the major part of the version.
        /// </summary>
        public int Major
        {
            get { return version[0]; }
        }

        /// <summary>
        /// Gets the Minor part of the version.
        /// </summary>
        public int Minor
        {
            get { return this.version[1]; }
        }

        /// <summary>
        /// Gets the Maintenance part of the version.
        /// </summary>
        public int Maintenance
        {
            get { return this.version[2]; }
        }

        /// <summary>
        /// Gets the Build part of the version.
        /// </summary>
        public int Build
        {
            get { return this.version[3]; }
        }

        /// <summary>
        /// Gets any additional qualifier to the version string.
        /// </summary>
        public string Qualifier
        {
            get { return this.versionParts[4]; }
        }

        #endregion Properties

        #region Operators

        public static bool operator <(ModuleVersion x, ModuleVersion y)
        {
            bool result = false;

            // These != tests go through the overloaded == with a null side, which falls to its
            // reference check and does not recurse.
            if ((default(ModuleVersion) != x) && (default(ModuleVersion) != y))
            {
                int versionPart = GetDifferentVersionPart(x, y);

                if (-1 != versionPart)
                {
                    result = (x.version[versionPart] < y.version[versionPart]);
                }
                else
                {
                    result = (string.Compare(x.Qualifier, y.Qualifier, true) > 0);
                }
            }
            else
            {
                // Null sorts below any instance: null < v is true, while v < null and null < null
                // are false.
                result = (default(ModuleVersion) == x && default(ModuleVersion) != y);
            }
            return result;
        }

        public static bool operator >(ModuleVersion x, ModuleVersion y)
        {
            bool result = false;

            if ((default(ModuleVersion) != x) && (default(ModuleVersion) != y))
            {
                int versionPart = GetDifferentVersionPart(x, y);

                if (-1 != versionPart)
                {
                    result = (x.version[versionPart] > y.version[versionPart]);
                }
                else
                {
                    result = (string.Compare(x.Qualifier, y.Qualifier, true) < 0);
                }
            }
            else
            {
                // This mirrors <: v > null is true, while null > v and null > null are false.
                result = (default(ModuleVersion) != x && default(ModuleVersion) == y);
            }
            return result;
        }

        public static bool operator ==(ModuleVersion x, ModuleVersion y)
        {
            bool result = false;

            // The casts to object stop the null checks from calling this operator again and
            // recursing.
            if (((object)x != null) && ((object)y != null))
            {
                int versionPart = GetDifferentVersionPart(x, y);

                if (-1 == versionPart)
                {
                    result = (string.Compare(x.Qualifier, y.Qualifier, true) == 0);
                }
            }
            else
            {
                result = ((object)x == null && (null == (object)y));
            }

            return result;
        }

        public static bool operator >=(ModuleVersion x, ModuleVersion y)
        {
            // Built from > and ==, so two nulls give true.
            return (x > y) || (x == y);
        }

        public static bool operator <=(ModuleVersion x, ModuleVersion y)
        {
            return (x < y) || (x == y);
        }

        public static bool operator !=(ModuleVersion x, ModuleVersion y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            bool result = false;

            if (obj != null && obj.GetType() == this.GetType())
            {
                // Equals requires the exact same runtime type, then defers to ==.
                result = (this == ((ModuleVersion)obj));
            }
            return result;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion Operators

        #region Helpers

        private static int GetDifferentVersionPart(ModuleVersion x, ModuleVersion y)
        {
            int i = 0;
            for (; i < x.version.Length; i++)
            {
                if (x.version[i] != y.version[i])
                {
                    break;
                }
            }

            // i reaches the length only when the loop found no difference.
            if (i == x.version.Length)
            {
                i = -1;
            }
            return i;
        }

        /// <summary>
        /// Parses the <code>version</code> field from the datas.
        /// </summary>
        private void DoParse()
        {
            int i = 0;

            // Each match takes optional digits, then zero or more letter-digit pairs as the
            // qualifier, then any one separator. "2.0b3" gives the matches "2.", "0b3" and an
            // empty one at the end, so the parts are 2, 0, 0, 0 with Qualifier "b3". A letter with
            // no digit after it is eaten as a separator and dropped.
            Regex regExpr = new Regex(@"(?<version>[0-9]+)?(?<qual>([a-z][0-9])*).?", RegexOptions.IgnoreCase);

            // A null version string makes Regex.Matches throw ArgumentNullException; the callers
            // shown pass an empty string rather than null.
            MatchCollection matches = regExpr.Matches(this.versionString);

            foreach (Match match in matches)
            {
                GroupCollection groups = match.Groups;

                if (!string.IsNullOrEmpty(groups["version"].Value))
                {
                    this.versionParts[i] = groups["version"].Value;
                }

                if (!string.IsNullOrEmpty(groups["qual"].Value))
                {
                    this.versionParts[4] = groups["qual"].Value;
                }
                // The slot index moves on every match, so a fifth number lands in the qualifier
                // slot: "1.2.3.4.5" gives Qualifier "5". A letter-digit pair anywhere also
                // overwrites that slot.
                i++;

                // At most five matches are used; the rest of the string is ignored.
                if (i >= versionParts.Length)
                {
                    break;
                }
            }
            i = 0;
            for (; i < version.Length; ++i)
            {
                // TryParse leaves 0 for text that does not fit in an int, so "99999999999" makes
                // that part 0.
                int.TryParse(this.versionParts[i], out version[i]);
            }
        }
        #endregion
    }

    /// <summary>
    /// Use this class to manage MSI package initiated exceptions/errors and messages.
    /// </summary>
    [Serializable]
    public class MSIException : Exception
    {
        #region Error Codes

        /// <summary>
        /// ERROR_INSTALL_USEREXIT, 1602
        /// </summary>
        public const int ErrorInstallUserexit = 1602;

        /// <summary>
        /// ERROR_INSTALL_FAILURE, 1603
        /// </summary>
        public const int ErrorInstallFailure = 1603;

        /// <summary>
        /// ERROR_INSTALL_SUSPEND, 1604
        /// </summary>
        public const int ErrorInstallSuspend = 1604;

        /// <summary>
        /// ERROR_UNKNOWN_PRODUCT, 1605
        /// </summary>
        public const int ErrorUnknownProduct = 1605;

        /// <summary>
        /// ERROR_UNKNOWN_FEATURE, 1606
        /// </summary>
        public const int ErrorUnknownFeature = 1606;

        /// <summary>
        /// ERROR_UNKNOWN_COMPONENT, 1607
        /// </summary>
        public const int ErrorUnknownComponent = 1607;

        /// <summary>
        /// ERROR_UNKNOWN_PROPERTY, 1608
        /// </summary>
        public const int ErrorUnknownProperty = 1608;

        /// <summary>
        /// ERROR_INVALID_HANDLESTATE, 1609
        /// </summary>
        public const int ErrorInvalidHandlestate = 1609;

        /// <summary>
        /// ERROR_BAD_CONFIGURATION, 1610
        /// </summary>
        public const int ErrorBadConfiguration = 1610;

        /// <summary>
        /// ERROR_INDEX_ABSENT, 1611
        /// </summary>
        public const int ErrorIndexAbsent = 1611;

        /// <summary>
        /// ERROR_INSTALL_SOURCE_ABSENT, 1612
        /// </summary>
        public const int ErrorInstallSourceAbsent = 1612;

        /// <summary>
        /// ERROR_PRODUCT_UNINSTALLED, 1614
        /// </summary>
        public const int ErrorProductUninstalled = 1614;

        /// <summary>
        /// ERROR_BAD_QUERY_SYNTAX, 1615
        /// </summary>
        public const int ErrorBadQuerySyntax = 1615;

        /// <summary>
        /// ERROR_INVALID_FIELD, 1616
        /// </summary>
        public const int ErrorInvalidField = 1616;


        /// <summary>
        /// ERROR_INSTALL_SERVICE_FAILURE, 1601
        /// </summary>
        public const int ErrorInstallServiceFailure = 1601;

        /// <summary>
        /// ERROR_INSTALL_PACKAGE_VERSION, 1613
        /// </summary>
        public const int ErrorInstallPackageVersion = 1613;

        /// <summary>
        /// ERROR_INSTALL_ALREADY_RUNNING, 1618
        /// </summary>
        public const int ErrorInstallAlreadyRunning = 1618;

        /// <summary>
        /// ERROR_INSTALL_PACKAGE_OPEN_FAILED, 1619
        /// </summary>
        public const int ErrorInstallPackageOpenFailed = 1619;

        /// <summary>
        /// ERROR_INSTALL_PACKAGE_INVALID, 1620
        /// </summary>
        public const int ErrorInstallPackageInvalid = 1620;

        /// <summary>
        /// ERROR_INSTALL_UI_FAILURE, 1621
        /// </summary>
        public const int ErrorInstallUIFailure = 1621;

        /// <summary>
        /// ERROR_INSTALL_LOG_FAILURE, 1622
        /// </summary>
        public const int ErrorInstallLogFailure = 1622;

        /// <summary>
        /// ERROR_INSTALL_LANGUAGE_UNSUPPORTED, 1623
        /// </summary>
        public const int ErrorInstallLanguageUnsupported = 1623;

        /// <summary>
        /// ERROR_INSTALL_PACKAGE_REJECTED, 1625
        /// </summary>
        public const int ErrorInstallPackageRejected = 1625;

        /// <summary>
        /// ERROR_FUNCTION_NOT_CALLED, 1626
        /// </summary>
        public const int ErrorFunctionNotCalled = 1626;

        /// <summary>
        /// ERROR_FUNCTION_FAILED, 1627
        /// </summary>
        public const int ErrorFunctionFailed = 1627;

        /// <summary>
        /// ERROR_INVALID_TABLE, 1628
        /// </summary>
        public const int ErrorInvalidTable = 1628;

        /// <summary>
        /// ERROR_DATATYPE_MISMATCH, 1629
        /// </summary>
        public const int ErrorDatatypeMismatch = 1629;

        /// <summary>
        /// ERROR_UNSUPPORTED_TYPE, 1630
        /// </summary>
        public const int ErrorUnsupportedType = 1630;

        /// <summary>
        /// ERROR_CREATE_FAILED, 1631
        /// </summary>
        public const int ErrorCreateFailed = 1631;

        /// <summary>
        /// ERROR_INSTALL_TEMP_UNWRITABLE, 1632
        /// </summary>
        public const int ErrorInstallTempUnwritable = 1632;

        /// <summary>
        /// ERROR_INSTALL_PLATFORM_UNSUPPORTED, 1633
        /// </summary>
        public const int ErrorInstallPlatformUnsupported = 1633;

        /// <summary>
        /// ERROR_INSTALL_NOTUSED, 1634
        /// </summary>
        public const int ErrorInstallNotUsed = 1634;

        /// <summary>
        /// ERROR_INSTALL_TRANSFORM_FAILURE, 1624
        /// </summary>
        public const int ErrorInstallTransformFailure = 1624;

        /// <summary>
        /// ERROR_PATCH_PACKAGE_OPEN_FAILED, 1635
        /// </summary>
        public const int ErrorPatchPackageOpenFailed = 1635;

        /// <summary>
        /// ERROR_PATCH_PACKAGE_INVALID, 1636
        /// </summary>
        public const int ErrorPatchPackageInvalid = 1636;

        /// <summary>
        /// ERROR_PATCH_PACKAGE_UNSUPPORTED, 1637
        /// </summary>
        public const int ErrorPatchPackageUnsupported = 1637;

        /// <summary>
        /// ERROR_PRODUCT_VERSION, 1638
        /// </summary>
        public const int ErrorProductVersion = 1638;

        /// <summary>
        /// ERROR_INVALID_COMMAND_LINE, 1639
        /// </summary>
        public const int ErrorInvalidCommandLine = 1639;

        /// <summary>
        /// ERROR_INSTALL_REMOTE_DISALLOWED, 1640
        /// </summary>
        public const int ErrorInstallRemoteDisallowed = 1640;

        /// <summary>
        /// ERROR_SUCCESS_REBOOT_INITIATED, 1641
        /// </summary>
        public const int ErrorSuccessRebootInitiated = 1641;

        /// <summary>
        /// ERROR_PATCH_TARGET_NOT_FOUND, 1642
        /// </summary>
        public const int ErrorPatchTargetNotFound = 1642;

        /// <summary>
        /// ERROR_PATCH_PACKAGE_REJECTED, 1643
        /// </summary>
        public const int ErrorPatchPackageRejected = 1643;

        /// <summary>
        /// ERROR_INSTALL_TRANSFORM_REJECTED, 1644
        /// </summary>
        public const int ErrorInstallTransformRejected = 1644;

        /// <summary>
        /// ERROR_INSTALL_REMOTE_PROHIBITED, 1645
        /// </summary>
        public const int ErrorInstallRemoteProhibited = 1645;

        /// <summary>
        /// ERROR_PATCH_REMOVAL_UNSUPPORTED, 1646
        /// </summary>
        public const int ErrorPatchRemovalUnsupported = 1646;

        /// <summary>
        /// ERROR_UNKNOWN_PATCH, 1647
        /// </summary>
        public const int ErrorUnknownPatch = 1647;

        /// <summary>
        /// ERROR_PATCH_NO_SEQUENCE, 1648
        /// </summary>
        public const int ErrorPatchNoSequence = 1648;

        /// <summary>
        /// ERROR_PATCH_REMOVAL_DISALLOWED, 1649
        /// </summary>
        public const int ErrorPatchRemovalDisallowed = 1649;

        /// <summary>
        /// ERROR_INVALID_PATCH_XML, 1650
        /// </summary>
        public const int ErrorInvalidPatchXml = 1650;

        /// <summary>
        /// ERROR_PATCH_MANAGED_ADVERTISED_PRODUCT, 1651
        /// </summary>
        public const int ErrorPatchManagedAdvertisedProduct = 1651;

        /// <summary>
        /// ERROR_INSTALL_SERVICE_SAFEBOOT, 1652
        /// </summary>
        public const int ErrorInstallServiceSafeboot = 1652;

        /// <summary>
        /// ERROR_ROLLBACK_DISABLED, 1653
        /// </summary>
        public const int ErrorRollbackDisabled = 1653;

        /// <summary>
        /// ERROR_SUCCESS_REBOOT_REQUIRED, 3010
        /// </summary>
        public const int ErrorSuccessRebootRequired = 3010;

        #endregion Error Codes

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MSIException"/> class.
        /// </summary>
        public MSIException() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MSIException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public MSIException(uint errorCode) : base(TranslateCode(errorCode))
        {
            // The message is the translated text, and ErrorCode keeps the raw value for callers
            // that branch on it.
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MSIException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public MSIException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MSIException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="inner">The inner exception.</param>
        public MSIException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Implements ISerializable.
        /// </summary>
        protected MSIException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the MSI error code.
        /// </summary>
        /// <value>The MSI error code.</value>
        public uint ErrorCode { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Text representation of MSI error codes.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>The error message.</returns>
        public static string TranslateCode(uint errorCode)
        {
            // The case labels are int constants that convert to uint implicitly because they are
            // non-negative. Codes with no case, such as 1641 or 1642, fall to "Unknown error
            // code".
            switch (errorCode)
            {
                case MSIException.ErrorInstallServiceFailure:
                    return "The Windows Installer service could not be accessed. Contact your support personnel to verify that the Windows Installer service is properly registered.";
                case MSIException.ErrorInstallUserexit:
                    return "User cancel installation.";
                case MSIException.ErrorInstallFailure:
                    return "Fatal error during installation.";
                case MSIException.ErrorInstallSuspend:
                    return "Installation suspended, incomplete.";
                case MSIException.ErrorUnknownProduct:
                    return "This action is only valid for products that are currently installed.";
                case MSIException.ErrorUnknownFeature:
                    return "Feature ID not registered.";
                case MSIException.ErrorUnknownComponent:
                    return "Component ID not registered.";
                case MSIException.ErrorUnknownProperty:
                    return "Unknown property.";
                case MSIException.ErrorInvalidHandlestate:
                    return "Handle is in an invalid state.";
                case MSIException.ErrorBadConfiguration:
                    return "The configuration data for this product is corrupt. Contact your support personnel.";
                case MSIException.ErrorIndexAbsent:
                    return "Component qualifier not present.";
                case MSIException.ErrorInstallSourceAbsent:
                    return "The installation source for this product is not available. Verify that the source exists and that you can access it.";
                case MSIException.ErrorInstallPackageVersion:
                    return "This installation package cannot be installed by the Windows Installer service. You must install a Windows service pack that contains a newer version of the Windows Installer service.";
                case MSIException.ErrorProductUninstalled:
                    return "Product is uninstalled.";
                case MSIException.ErrorBadQuerySyntax:
                    return "SQL query syntax invalid or unsupported.";
                case MSIException.ErrorInvalidField:
                    return "Record field does not exist.";
                case MSIException.ErrorInstallAlreadyRunning:
                    return "Another installation is already in progress. Complete that installation before proceeding with this install.";
                case MSIException.ErrorInstallPackageOpenFailed:
                    return "This installation package could not be opened. Verify that the package exists and that you can access it, or contact the application vendor to verify that this is a valid Windows Installer package.";
                case MSIException.ErrorInstallPackageInvalid:
                    return "This installation package could not be opened. Contact the application vendor to verify that this is a valid Windows Installer package.";
                case MSIException.ErrorInstallUIFailure:
                    return "There was an error starting the Windows Installer service user interface. Contact your support personnel.";
                case MSIException.ErrorInstallLogFailure:
                    return "Error opening installation log file. Verify that the specified log file location exists and is writable.";
                case MSIException.ErrorInstallLanguageUnsupported:
                    return "This language of this installation package is not supported by your system.";
                case MSIException.ErrorInstallPackageRejected:
                    return "This installation is forbidden by system policy. Contact your system administrator.";
                case MSIException.ErrorFunctionNotCalled:
                    return "Function could not be executed.";
                case MSIException.ErrorFunctionFailed:
                    return "Function failed during execution.";
                case MSIException.ErrorInvalidTable:
                    return "Invalid or unknown table specified.";
                case MSIException.ErrorDatatypeMismatch:
                    return "Data supplied is of wrong type.";
                case MSIException.ErrorUnsupportedType:
                    return "Data of this type is not supported.";
                case MSIException.ErrorCreateFailed:
                    return "The Windows Installer service failed to start. Contact your support personnel.";
                case MSIException.ErrorInstallTempUnwritable:
                    return "The temp folder is either full or inaccessible. Verify that the temp folder exists and that you can write to it.";
                case MSIException.ErrorInstallPlatformUnsupported:
                    return "This installation package is not supported on this platform. Contact your application vendor.";
                case MSIException.ErrorInstallNotUsed:
                    return "Component not used on this machine.";
                case MSIException.ErrorInstallTransformFailure:
                    return "Error applying transforms. Verify that the specified transform paths are valid.";
                case MSIException.ErrorPatchPackageOpenFailed:
                    return "This patch package could not be opened. Verify that the patch package exists and that you can access it, or contact the application vendor to verify that this is a valid Windows Installer patch package.";
                case MSIException.ErrorPatchPackageInvalid:
                    return "This patch package could not be opened. Contact the application vendor to verify that this is a valid Windows Installer patch package.";
                case MSIException.ErrorPatchPackageUnsupported:
                    return "This patch package cannot be processed by the Windows Installer service. You must install a Windows service pack that contains a newer version of the Windows Installer service.";
                case MSIException.ErrorProductVersion:
                    return "Another version of this product is already installed. Installation of this version cannot continue. To configure or remove the existing version of this product, use Add/Remove Programs on the Control Panel.";
                case MSIException.ErrorInvalidCommandLine:
                    return "Invalid command line argument. Consult the Windows Installer SDK for detailed command line help.";
                case MSIException.ErrorSuccessRebootRequired:
                    return "A restart is required to complete the install. This does not include installs where the ForceReboot action is run. Note that this error will not be available until future version of the installer.";
                case NativeMethods.ERROR_SUCCESS:
                    return "Success running installer";

                default:
                    return "Unknown error code";
            }
        }

        #endregion Methods
    }
}
