/*
 * Builds a profile of the local Windows machine from the registry, WMI and native kernel32 and
 * iphlpapi calls: the OS name and identifiers, processor, memory, network adapters, disk volume
 * serials and free space. SystemProfile is a static facade, and each of its properties forwards to
 * the single SystemProfileImp instance. That instance is created during type initialization, and
 * its constructor runs Reset, so the WMI queries for the OS serial number and the disk serials
 * happen on first use of the type. Most properties compute their value once, cache it in a field,
 * and turn a failure into "Unknown" or an empty collection instead of throwing. The OS serial, the
 * disk serials and the adapter MAC addresses are combined into the hardware seed and machine code
 * strings. The structs and enums at the end mirror native Windows layouts for the P/Invoke calls.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace JalreRio.Bookshelf.Base
{
    /// <summary>
    /// Every member forwards to SystemProfileImp.Instance, so all callers share one set of cached
    /// values; CLRVersion, IPAddresses and DefaultMACAddress are reachable only through the
    /// instance.
    /// </summary>
    public class SystemProfile
    {
        public static bool IsXPOrNewerOS
        {
            get { return SystemProfileImp.Instance.IsXPOrNewerOS; }
        }

        public static String OperatingSystemID
        {
            get { return SystemProfileImp.Instance.OperatingSystemID; }
        }

        public static String OperatingSystemName
        {
            get { return SystemProfileImp.Instance.OperatingSystemName; }
        }

        public static String OperatingSystemInfo
        {
            get { return SystemProfileImp.Instance.OperatingSystemInfo; }
        }

        public static String MachineName
        {
            get { return SystemProfileImp.Instance.MachineName; }
        }

        public static String ProcessorName
        {
            get { return SystemProfileImp.Instance.ProcessorName; }
        }

        public static String ProcessorType
        {
            get { return SystemProfileImp.Instance.ProcessorType; }
        }

        public static String ProcessorCount
        {
            get { return SystemProfileImp.Instance.ProcessorCount; }
        }

        public static bool HasNetworkIP
        {
            get { return SystemProfileImp.Instance.HasNetworkIP; }
        }

        public static String DefaultMachineCode
        {
            get { return SystemProfileImp.Instance.DefaultMachineCode; }
        }

        public static String HardwareSeed
        {
            get { return SystemProfileImp.Instance.HardwareSeed; }
        }

        public static String InternetExplorerVersion
        {
            get { return SystemProfileImp.Instance.InternetExplorerVersion; }
        }

        public static String TotalPhysicalMemory
        {
            get { return SystemProfileImp.Instance.TotalPhysicalMemory; }
        }

        public static StringCollection MACAddresses
        {
            get { return SystemProfileImp.Instance.MACAddresses; }
        }

        public static StringCollection DiskSerialNumbers
        {
            get { return SystemProfileImp.Instance.DiskSerialNumbers; }
        }

        public static StringCollection HardwareSeedCandidates
        {
            get { return SystemProfileImp.Instance.HardwareSeedCandidates; }
        }

        public static String GetDiskFreeSpaceString(string inFolderName)
        {
            return SystemProfileImp.Instance.GetDiskFreeSpaceString(inFolderName);
        }
    }

    /// <summary>
    /// Cached values stay fixed for the life of the process, with three exceptions: the OS ID and
    /// the disk serial list, which Reset reloads, and fHasNetwork, which the network-availability
    /// event updates.
    /// </summary>
    public class SystemProfileImp
    {
        public const int PROCESSOR_ARCHITECTURE_INTEL = 0; // Intel x86
        public const int PROCESSOR_ARCHITECTURE_MIPS = 1;  // least used
        public const int PROCESSOR_ARCHITECTURE_ALPHA = 2; // least used
        public const int PROCESSOR_ARCHITECTURE_PPC = 3;   // least used

        /// <summary>
        /// These paths are opened under HKEY_LOCAL_MACHINE; CPURegKey names the entry for processor
        /// index 0, which ProcessorName reads.
        /// </summary>
        private const string CPURegKey = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        private const string OSVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string IEVersionKey = @"SOFTWARE\Microsoft\Internet Explorer";
        private const string ComputerNameKey = @"SYSTEM\ControlSet001\Control\ComputerName\ActiveComputerName";

        /// <summary>
        /// Null means the MAC list has not been built yet; once built, even an empty list is kept.
        /// </summary>
        private StringCollection fMACAddr = null;
        /// <summary>
        /// ProcessorType fills this struct through GetSystemInfo and ProcessorCount reads
        /// dwNumberOfProcessors from it, so ProcessorCount first goes through ProcessorType to make
        /// sure the struct has been populated.
        /// </summary>
        private SYSTEM_INFO fSysInfo = new SYSTEM_INFO();
        private MEMORYSTATUS fMemoryInfo = new MEMORYSTATUS();
        /// <summary>
        /// The static initializer builds the only instance, because the constructor is private, and
        /// that construction runs Reset.
        /// </summary>
        private readonly static SystemProfileImp fInstance = new SystemProfileImp();

        [DllImport("Kernel32.dll", EntryPoint = "GetSystemInfo")]
        private static extern void GetSystemInfo(ref SYSTEM_INFO pSI);

        [DllImport("kernel32", EntryPoint = "GlobalMemoryStatus")]
        private static extern void GlobalMemoryStatus(ref MEMORYSTATUS buf);

        /// <summary>
        /// For each of these fields, null means the value has not been computed yet; once set, the
        /// getter returns it without reading the source again.
        /// </summary>
        private string fOperatingSystemName = null;
        private string fOperatingSystemProductName = null;
        private string fOperatingSystemCSD = null;
        private string fOperatingSystemID = null;
        private string fInternetExplorerVersion = null;
        private string fProcessorType = null;
        private string fProcessorName = null;
        private string fProcessorCount = null;
        private string fTotalPhysicalMemory = null;
        private StringCollection fIPAddr = null;
        /// <summary>
        /// fHasNetwork holds the current answer for HasNetworkIP, and fNetworkInit records that the
        /// first check and the event subscription have completed.
        /// </summary>
        private bool fHasNetwork = false;
        private bool fNetworkInit = false;
        private StringCollection fDiskSerialNumbers = null;
        private StringCollection fHardwareSeedCandidates = null;

        /// <summary>
        /// Clears all cached system profile data
        /// </summary>
        public void Reset()
        {
            // Clearing the field makes OperatingSystemID query WMI again. That getter stores
            // "Unknown" before it queries, so it returns a non-null value and execution continues
            // on to rebuild the disk serial list.
            fOperatingSystemID = null;
            if (OperatingSystemID == null) return;
            fDiskSerialNumbers = null;
            // Reading the property forces the WMI disk query to run now instead of on first use;
            // the returned value itself is discarded.
            object o = this.DiskSerialNumbers;
        }
 
        private SystemProfileImp() 
        {
            // Because this runs inside the static initializer, the first touch of either class
            // pays for the OS serial and disk serial WMI queries.
            this.Reset();
        }

        public static SystemProfileImp Instance
        {
            get { return fInstance; }
        }

        public bool IsXPOrNewerOS
        {
            get
            {
                // Version 5.1 passes the first clause, 5.0 fails both clauses, and 6.0 fails the
                // first clause because its minor version is 0 but passes the second because its
                // major version is above 5.
                if ((Environment.OSVersion.Version.Major > 4 &&
                     Environment.OSVersion.Version.Minor > 0) ||
                     Environment.OSVersion.Version.Major > 5)
                {
                    return true;
                }
                return false;
            }
        }

        public String OperatingSystemInfo
        {
            // Returns the full dotted version string; OperatingSystemName compares its "6.0" and
            // "6.1" prefixes.
            get { return Environment.OSVersion.Version.ToString(); }
        }

        public String CLRVersion
        {
            get { return Environment.Version.ToString(); }
        }

        public String MachineName
        {
            get { return Environment.MachineName; }
        }

        public String OperatingSystemName
        {
            get 
            {
                if (fOperatingSystemName == null)
                {
                    try
                    {
                        // If the key is missing, OpenSubKey returns null and the next line throws,
                        // which sends execution to the version-based fallback in the catch block.
                        RegistryKey _regOSInfo = Registry.LocalMachine.OpenSubKey(OSVersionKey);
                        string os_name = ((string)_regOSInfo.GetValue("ProductName")).Trim();

                        // A ProductName without the "Microsoft Windows" prefix is normalized by
                        // substring: text containing "Vista" or "Windows 7" maps to that name, and
                        // anything else becomes the plain "Microsoft Windows".
                        if ((os_name.StartsWith("Microsoft Windows") == false))
                        {
                            // Check the OS versions manually - we're in a perfectly normal XP environment
                            // yet we have no Microsoft Windows entries.  Maybe we're in a VM?

                            if (os_name.Contains("Vista"))
                            {
                                os_name = "Microsoft Windows Vista";
                            }
                            else if (os_name.Contains("Windows 7"))
                            {
                                os_name = "Microsoft Windows 7";
                            }
                            else
                            {
                                os_name = "Microsoft Windows";
                            }
                        }
                        else if (OperatingSystemInfo.StartsWith("6.0") == true)
                        {
                            // When the registry name does have the prefix, version 6.0 or 6.1
                            // replaces it with a fixed label; other versions keep the registry
                            // text as read.
                            os_name = "Microsoft Windows Vista";
                        }
                        else if (OperatingSystemInfo.StartsWith("6.1") == true)
                        {
                            os_name = "Microsoft Windows 7";
                        }

                        // Close is reached only when every step above succeeds; an exception skips
                        // it and goes straight to the catch.
                        _regOSInfo.Close();

                        fOperatingSystemName = os_name.Trim();
                    }
                    catch (System.Exception)
                    {
                        // sometimes registry keys are missing or moved, a COM exception is thrown.
                        Version ver = Environment.OSVersion.Version;
                        // The fallback uses the version numbers alone: 5.1 or any 5.x above it
                        // gives "XP or later", 5.0 gives 2000, and every other major version,
                        // including 6, gives "Unsupported".
                        if (ver.Major == 5 && ver.Minor >= 1)
                            fOperatingSystemName = "Microsoft Windows XP or later";
                        else if (ver.Major == 5)
                            fOperatingSystemName = "Microsoft Windows 2000";
                        else
                            fOperatingSystemName = "Microsoft Windows (Unsupported)";
                    }
                }
                return fOperatingSystemName;
            }
        }

        /// <summary>
        /// Reads the same ProductName value as OperatingSystemName but returns it trimmed as is,
        /// without any remapping.
        /// </summary>
        public String OperatingSystemProductName
        {
            get
            {
                if (fOperatingSystemProductName == null)
                {
                    try
                    {
                        RegistryKey _regOSInfo = Registry.LocalMachine.OpenSubKey(OSVersionKey);
                        string productName = ((string)_regOSInfo.GetValue("ProductName")).Trim();
                        _regOSInfo.Close();

                        fOperatingSystemProductName = productName.Trim();
                    }
                    catch (System.Exception)
                    {
                        fOperatingSystemProductName = "Unknown";
                    }
                }
                return fOperatingSystemProductName;
            }
        }

        public String OperatingSystemCSD
        {
            get
            {
                if (fOperatingSystemCSD == null)
                {
                    try
                    {
                        RegistryKey _regOSInfo = Registry.LocalMachine.OpenSubKey(OSVersionKey);
                        // If CSDVersion is absent the value is null, Trim throws, and the cached
                        // result becomes "Unknown".
                        string CSD = (string)_regOSInfo.GetValue("CSDVersion");
                        _regOSInfo.Close();

                        fOperatingSystemCSD = CSD.Trim();
                    }
                    catch (System.Exception)
                    {
                        fOperatingSystemCSD = "Unknown";
                    }
                }

                return fOperatingSystemCSD;
            }
        }

        public String OperatingSystemID
        {
            get
            {
                try
                {
                    if (fOperatingSystemID == null)
                    {
                        // Storing "Unknown" before the query means the cache is non-null even if
                        // no WMI instance has a SerialNumber, so a failed lookup is never retried
                        // except through Reset.
                        fOperatingSystemID = "Unknown";
                        using (ManagementClass clOsInfo = new ManagementClass("Win32_OperatingSystem"))
                        {
                            using (ManagementObjectCollection moc = clOsInfo.GetInstances())
                            {
                                // Only the first instance with a non-null SerialNumber is used;
                                // the loop breaks right after it.
                                foreach (ManagementObject mo in moc)
                                {
                                    object val = mo.Properties["SerialNumber"].Value;
                                    if (val != null)
                                    {
                                        fOperatingSystemID = val.ToString();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                    fOperatingSystemID = "Unknown";
                }
                return fOperatingSystemID;
            }
        }

        public String InternetExplorerVersion
        {
            get
            {
                if (fInternetExplorerVersion == null)
                {
                    try
                    {
                        // A missing key or a missing Version value throws inside this block, and
                        // the cache then becomes "Unknown".
                        RegistryKey _regIEVer = Registry.LocalMachine.OpenSubKey(IEVersionKey);
                        string IEVersion = (string)_regIEVer.GetValue("Version");
                        _regIEVer.Close();

                        fInternetExplorerVersion = IEVersion.Trim();
                    }
                    catch (System.Exception)
                    {
                        fInternetExplorerVersion = "Unknown";
                    }
                }
                return fInternetExplorerVersion;
            }
        }

        public String ProcessorType
        {
            get
            {
                if (fProcessorType == null)
                {
                    try
                    {
                        // Architecture and level are printed as raw numbers. Model is the revision
                        // masked with 0xF0 without shifting, and Stepping is the low nibble:
                        // revision 0x0F25 gives Model 32 (0x20) and Stepping 5.
                        fSysInfo = new SYSTEM_INFO();
                        GetSystemInfo(ref fSysInfo);
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Architecture ");
                        sb.Append(fSysInfo.wProcessorArchitecture);
                        sb.Append(", Level ");
                        sb.Append(fSysInfo.wProcessorLevel);
                        sb.Append(", Model ");
                        sb.Append(fSysInfo.wProcessorRevision & 0xF0);
                        sb.Append(", Stepping ");
                        sb.Append(fSysInfo.wProcessorRevision & 0x0F);
                        fProcessorType = sb.ToString();
                    }
                    catch (System.Exception)
                    {
                        fProcessorType = "Unknown";
                    }
                }
                return fProcessorType;
            }
        }

        public String ProcessorName
        {
            get
            {
                if (fProcessorName == null)
                {
                    try
                    {
                        RegistryKey _regCPUInfo = Registry.LocalMachine.OpenSubKey(CPURegKey);
                        string ProcName = (string)_regCPUInfo.GetValue("ProcessorNameString");
                        _regCPUInfo.Close();

                        fProcessorName = ProcName.Trim();
                    }
                    catch (System.Exception)
                    {
                        fProcessorName = "Unknown";
                    }
                }
                return fProcessorName;
            }
        }

        public string ProcessorCount
        {
            get
            {
                if (fProcessorCount == null)
                {
                    // Calling ProcessorType populates fSysInfo if needed; if that call failed and
                    // cached "Unknown", the count is reported as "0" instead of reading the
                    // struct.
                    if (this.ProcessorType.Equals("Unknown"))
                    {
                        fProcessorCount = "0";
                    }
                    else
                    {
                        // When ProcessorType was already cached, fSysInfo still holds the struct
                        // from that earlier GetSystemInfo call, because the field persists on the
                        // singleton.
                        fProcessorCount = fSysInfo.dwNumberOfProcessors.ToString();
                    }
                }
                return fProcessorCount;
            }
        }

        public String TotalPhysicalMemory
        {
            get
            {
                if (fTotalPhysicalMemory == null)
                {
                    try
                    {
                        fMemoryInfo = new MEMORYSTATUS();
                        GlobalMemoryStatus(ref fMemoryInfo);

                        StringBuilder sb = new StringBuilder();
                        // dwTotalPhys is a byte count divided by 1,048,576, so 2,147,483,648 bytes
                        // gives 2048.000, and the string becomes "2048.000 MB".
                        Double TotalPhysicalMemory = fMemoryInfo.dwTotalPhys / (1024.00 * 1024.00);
                        sb.Append(String.Format("{0:#.000}", TotalPhysicalMemory));
                        sb.Append(" MB");
                        fTotalPhysicalMemory = sb.ToString();
                    }
                    catch (System.Exception)
                    {
                        fTotalPhysicalMemory = "Unknown";
                    }
                }
                return fTotalPhysicalMemory;
            }
        }

        public StringCollection IPAddresses
        {
            get
            {
                // Only the first address of each adapter's IpAddressList is read; the chained
                // entries reached through its Next field are not followed.
                if (fIPAddr == null)
                {
                    fIPAddr = new StringCollection();

                    try
                    {
                        ArrayList adapters = GetAdapters();
                        foreach (Object adapObj in adapters)
                        {
                            IP_ADAPTERINFO_STRUCTURE adapInfo = (IP_ADAPTERINFO_STRUCTURE)adapObj;
                            string ipAddress = new string (adapInfo.IpAddressList.IpAddress);
                            // The fixed 16-char buffer is cut at its first NUL. If the buffer has
                            // no NUL, Substring throws and the catch keeps whatever addresses were
                            // added before that point.
                            int idx = ipAddress.IndexOf('\0');
                            string str = ipAddress.Substring(0, idx);
                            if (str.Length != 0 && !str.Equals("0.0.0.0"))
                            {
                                fIPAddr.Add(str);
                            }
                        }
                    }
                    catch
                    {
                        // unmanaged code might cause exceptions
                    }
                }
                return fIPAddr;
            }
        }

        public bool HasNetworkIP
        {
            get
            {
                // When the network is available and no addresses were found, the result is true.
                // Otherwise it is true only if some address is neither loopback nor zero; if the
                // network is not available, the field keeps its false default.
                if (!fNetworkInit)
                {
                    try
                    {
                        if (NetworkInterface.GetIsNetworkAvailable())
                        {
                            StringCollection col = this.IPAddresses;
                            if (col.Count == 0)
                            {
                                fHasNetwork = true;
                            }
                            else
                            {
                                foreach (string str in col)
                                {
                                    if (!str.Equals("127.0.0.1") && !str.Equals("0.0.0.0"))
                                    {
                                        fHasNetwork = true;
                                    }
                                }
                            }
                        }
                        // The handler is attached only after a check that did not throw, so the
                        // success path subscribes once.
                        System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(OnNetworkAvailabilityChanged);
                        fNetworkInit = true;
                    }
                    catch (System.Exception)
                    {
                        // we don't want it to crash.
                        fHasNetwork = true;
                    }
                }
                return fHasNetwork;
            }
        }

        /// <summary>
        /// Callback for the network availability being changed
        /// </summary>
        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // IPAddresses returns the list cached on the first read, so this handler checks the
            // same addresses each time. The available branch only ever sets true; if every address
            // is loopback or zero, the previous value is kept.
            if (e.IsAvailable)
            {
                StringCollection col = this.IPAddresses;
                if (col.Count == 0)
                {
                    fHasNetwork = true;
                    return;
                }
                foreach (string str in col)
                {
                    if (!str.Equals("127.0.0.1") && !str.Equals("0.0.0.0"))
                    {
                        fHasNetwork = true;
                    }
                }
            }
            else
            {
                fHasNetwork = false;
            }
        }

        /// <summary>
        /// Nothing is cached here: each read calls GetAdapters, which replaces the unmanaged
        /// adapter buffer, and returns the first adapter that passes the filters, or null.
        /// </summary>
        public String DefaultMACAddress
        {
            get
            {
                try
                {
                    ArrayList adapters = GetAdapters();
                    foreach (IP_ADAPTERINFO_STRUCTURE adapInfo in adapters)
                    {
                        byte[] addr = adapInfo.Address;
                        int len = adapInfo.AddressLength;
                        // Only adapters whose Type equals 6 and that report a non-zero address
                        // length are considered.
                        if (adapInfo.Type == System.Convert.ToUInt32(6) && len > 0)
                        {
                            // Each byte becomes two uppercase hex digits, so a 6-byte address
                            // gives 12 characters, such as "001A2B3C4D5E".
                            StringBuilder sb = new StringBuilder ( 12 );
                            for ( int i = 0; i < len; i++ )
                                sb.Append ( addr[i].ToString ( "X2" ));
 
                            string str = sb.ToString ( );

                            // Addresses with the listed prefixes and the two exact values are
                            // skipped. Because the hex digits are uppercase, the exact values are
                            // compared after lowercasing.
                            if (str.Length > 0 && !str.StartsWith("000000") && !str.StartsWith("020000") 
                                && !str.StartsWith("44")
                                && !str.StartsWith("45")
                                && !str.ToLower().Equals("00059a3c7800")
                                && !str.ToLower().Equals("00038a000011")) // Cisco VPN Adapter Jabber
                            {
                                return str;
                            }
                        }
                    }
                }
                catch
                {
                    // unmanaged code might cause exceptions
                }
                return null;
            }
        }

        /// <summary>
        /// Uses the same adapter selection and hex formatting as DefaultMACAddress but applies no
        /// prefix exclusions, and it caches the list after the first build.
        /// </summary>
        public StringCollection MACAddresses
        {
            get
            {
                if (fMACAddr == null)
                {
                    fMACAddr = new StringCollection();
                    try
                    {
                        ArrayList adapters = GetAdapters();
                        foreach (IP_ADAPTERINFO_STRUCTURE adapInfo in adapters)
                        {
                            byte[] addr = adapInfo.Address;
                            int len = adapInfo.AddressLength;
                            if (adapInfo.Type == System.Convert.ToUInt32(6) && len > 0)
                            {
                                StringBuilder sb = new StringBuilder(12);
                                for (int i = 0; i < len; i++)
                                    sb.Append(addr[i].ToString("X2"));

                                if (sb.Length > 0)
                                {
                                    fMACAddr.Add(sb.ToString());
                                }
                            }
                        }
                    }
                    catch
                    {
                        // unmanaged code might cause exceptions
                    }
                }
                return fMACAddr;
            }
        }

        public StringCollection DiskSerialNumbers
        {
            get
            {
                if (fDiskSerialNumbers == null)
                {
                    fDiskSerialNumbers = new StringCollection();
                    try
                    {
                        // Only logical disks with DriveType=3 are listed, in the order WMI returns
                        // them; a failure leaves whatever serials were already added.
                        using (ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk where DriveType=3"))
                        {
                            ManagementObjectCollection MOC = search.Get();
                            foreach (ManagementObject info in MOC)
                            {
                                fDiskSerialNumbers.Add((string)info["VolumeSerialNumber"]);
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        // unmanaged code might cause exceptions
                    }
                }
                return fDiskSerialNumbers;
            }
        }

        /// <summary>
        /// An empty string, not null, marks the seed as not computed yet.
        /// </summary>
        private string fHardwareSeed = String.Empty;
        public String HardwareSeed
        {
            get
            {
                if (fHardwareSeed.Equals(String.Empty))
                {
                    StringCollection disks = this.DiskSerialNumbers;
                    if (disks.Count == 0)
                    {
                        // With an OS ID of "X1" and no disks, the seed is "X1|X1"; with disks "D2"
                        // and "D3" it is "X1|D2", because only the first disk serial is used.
                        fHardwareSeed = OperatingSystemID + "|" + OperatingSystemID;
                    }
                    else
                    {
                        fHardwareSeed = OperatingSystemID + "|" + disks[0];
                    }
                }
                return fHardwareSeed;
            }
        }

        public StringCollection HardwareSeedCandidates
        {
            get
            {
                if (fHardwareSeedCandidates == null)
                {
                    fHardwareSeedCandidates = new StringCollection();
                    // Goes through the static facade, which reaches this same singleton, so the
                    // cached OS ID and disk list are reused.
                    string osId = SystemProfile.OperatingSystemID;
	                // Always the os string repeated by itself
	                fHardwareSeedCandidates.Add(osId + "|" + osId);
	                // One entry is added per disk serial. When disks exist, the entry built from
	                // the first serial equals HardwareSeed; when none exist, the OS-repeated entry
	                // does.
	                foreach (String serial in SystemProfile.DiskSerialNumbers)
	                {
		                String code = osId + "|" + serial;
		                fHardwareSeedCandidates.Add(code);
	                }
                }
                return fHardwareSeedCandidates;
            }
        }

        public String DefaultMachineCode
        {
            get
            {
                // A qualifying MAC address takes priority, and the hardware seed is used only when
                // DefaultMACAddress returns null.
                string code = this.DefaultMACAddress;
                if (code == null)
                {
                    code = HardwareSeed;
                    // A seed built from a failed OS lookup starts with "Unknown|", so the machine
                    // code becomes an empty string instead of a seed with no identifying value.
                    if (code.Equals("Unknown") || code.StartsWith("Unknown"))
                    {
                        return String.Empty;
                    }
                }
                return code;
            }
        }

        /// <summary>
        /// ulong.MaxValue is the sentinel for an IOException or a missing DLL; any other exception
        /// propagates to the caller.
        /// </summary>
        public ulong GetDiskFreeSpace(string inFolderName)
        {
            try
            {
                DISKINFO disk_info = Win32Func.GetDiskFreeSpace(inFolderName);
                return disk_info.ulTotalNumberOfFreeBytes;
            }
            catch (IOException)
            {
                return ulong.MaxValue;
            }
            catch (DllNotFoundException)
            {
                return ulong.MaxValue;
            }
        }

        public String GetDiskFreeSpaceString(string inFolderName)
        {
            // The sentinel maps to "Unknown", so a disk that really had ulong.MaxValue free bytes
            // would be reported as "Unknown".
            ulong size = this.GetDiskFreeSpace(inFolderName);
            if (size == ulong.MaxValue)
            {
                return "Unknown";
            }
            return FormatSizeString(size);
        }

        private String FormatSizeString(ulong size)
        {
            string retVal;
            float sizeF;

            // Values under 1 MiB are shown in KB, under 1 GiB in MB, and otherwise in GB, with "N"
            // formatting from the current culture. For example, 524,288 bytes gives "512.00 KB"
            // and 5,368,709,120 bytes gives "5.00 GB" where the culture uses two decimals.
            if (size < 1024 * 1024)
            {
                sizeF = (float)(size / 1024.0);
                retVal = String.Format("{0:N} KB", sizeF);
            }
            else
                if (size < 1024 * 1024 * 1024)
                {
                    sizeF = (float)(size / (1024.0 * 1024));
                    retVal = String.Format("{0:N} MB", sizeF);
                }
                else
                {
                    sizeF = (float)(size / (1024.0 * 1024 * 1024.0));
                    retVal = String.Format("{0:N} GB", sizeF);
                }

            return retVal;
        }

        /// <summary>
        /// Holds the unmanaged buffer from the latest GetAdapters call; the next call frees it, and
        /// the buffer from the last call stays allocated.
        /// </summary>
        IntPtr fAdaptersBuffer = IntPtr.Zero;

        [DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Ansi)]
        public static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref long pBufOutLen);

        public ArrayList GetAdapters()
        {
            if (fAdaptersBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(fAdaptersBuffer);
                fAdaptersBuffer = IntPtr.Zero;
            }

            IP_ADAPTERINFO_STRUCTURE nextAdapter;
            int len;
            ArrayList adapterList = new ArrayList();
            long structSize = 0;
            // The first call passes a zero pointer only to learn the required size in structSize;
            // any return code other than 111 throws before any memory is allocated.
            int iRet = GetAdaptersInfo(new IntPtr(0), ref structSize);

            if (iRet != 111)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Error retrieving buffer size");
            }

            // The buffer is sized from structSize as filled in by the sizing call, and the second
            // call writes the adapter list into it.
            fAdaptersBuffer = Marshal.AllocHGlobal((int)structSize);

            iRet = GetAdaptersInfo(fAdaptersBuffer, ref structSize);

            if (iRet != 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Error getting adapter info");
            }

            // PtrToStructure copies each node into a managed struct, so the returned list does not
            // point into the unmanaged buffer.
            nextAdapter = (IP_ADAPTERINFO_STRUCTURE)
                Marshal.PtrToStructure(fAdaptersBuffer, typeof(IP_ADAPTERINFO_STRUCTURE));
            adapterList.Add(nextAdapter);

            // Next holds the address of the following node inside the same buffer, and 0 ends the
            // list; the address is narrowed to int before it is wrapped in an IntPtr.
            while (nextAdapter.Next != 0)
            {
                nextAdapter = (IP_ADAPTERINFO_STRUCTURE)
                    Marshal.PtrToStructure(new IntPtr((int)nextAdapter.Next),
                                           typeof(IP_ADAPTERINFO_STRUCTURE));
                adapterList.Add(nextAdapter);
            }
            return adapterList;
        }
    }


    #region Windows API Defines

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct FLASHWINFO
    {
        public int cbSize;
        public IntPtr hwnd;
        public int dwFlags;
        public int uCount;
        public int dwTimeout;
    }

    /// <summary>
    /// Only ulTotalNumberOfFreeBytes is read here, by GetDiskFreeSpace.
    /// </summary>
    public struct DISKINFO
    {
        public UInt64 ulFreeBytesAvailable;
        public UInt64 ulTotalNumberOfBytes;
        public UInt64 ulTotalNumberOfFreeBytes;
    }

    public enum AlphaFlags : byte
    {
        AC_SRC_OVER = 0x00,
        AC_SRC_ALPHA = 0x01
    }

    public struct MARGINS
    {
        int cxLeftWidth;
        int cxRightWidth;
        int cyTopHeight;
        int cyBottomHeight;
    }

    [Flags]
    public enum FormatMessageFlags
    {
        FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000
    }

    public enum GetClassLongFlag
    {
        GCL_STYLE = (-26)
    }

    public enum MouseEventFlags : uint
    {
        TME_HOVER = 0x00000001,
        TME_LEAVE = 0x00000002,
        TME_NONCLIENT = 0x00000010,
        TME_QUERY = 0x40000000,
        TME_CANCEL = 0x80000000,
        /// <summary>
        /// HOVER_DEFAULT sets every bit of the uint.
        /// </summary>
        HOVER_DEFAULT = 0xFFFFFFFF
    }

    public enum FlashFlags
    {
        FLASHW_STOP = 0,
        FLASHW_CAPTION = 1,
        FLASHW_TRAY = 2,
        /// <summary>
        /// FLASHW_ALL is 1 | 2, which equals 3.
        /// </summary>
        FLASHW_ALL = FLASHW_CAPTION | FLASHW_TRAY,
        FLASHW_TIMER = 4,
        /// <summary>
        /// 12 is 8 | 4, so this value includes the FLASHW_TIMER bit.
        /// </summary>
        FLASHW_TIMERNOFG = 12
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
	    public IntPtr dwData;		 // Any value the sender chooses.  Perhaps its main window handle?
	    public int cbData;			 // The count of bytes in the message.
	    public IntPtr lpData;        // The address of the message.
    }

    public enum FileFlags : uint
    {
        FILE_ATTRIBUTE_DIRECTORY = 0x00000010,
        FILE_ATTRIBUTE_NORMAL = 0x00000080,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SIZE
    {
        public int Width;
        public int Height;
    }

    public enum IconFlags : uint
    {
        SHGFI_ICON = 0x000000100,     // get icon
        /// <summary>
        /// SHGFI_LARGEICON is zero, so it cannot be detected with a bitwise AND; it simply means
        /// that SHGFI_SMALLICON is not set.
        /// </summary>
        SHGFI_LARGEICON = 0x000000000,    // get large icon
        SHGFI_SMALLICON = 0x000000001,    // get small icon
        SHGFI_LINKOVERLAY = 0x000008000,    // put a link overlay on icon
        SHGFI_OPENICON = 0x000000002,    // get open icon
        SHGFI_USEFILEATTRIBUTES = 0x000000010    // use passed dwFileAttribute
    }

    /// <summary>
    /// Filled in place by GetSystemInfo, so the field order and types must match the native layout;
    /// the IntPtr fields change size with process bitness.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEM_INFO
    {
        public ushort wProcessorArchitecture;
        public ushort wReserved;
        public uint dwPageSize;
        public IntPtr lpMinimumApplicationAddress;
        public IntPtr lpMaximumApplicationAddress;
        public IntPtr dwActiveProcessorMask;
        public uint dwNumberOfProcessors;
        public uint dwProcessorType;
        public uint dwAllocationGranularity;
        public ushort wProcessorLevel;
        public ushort wProcessorRevision;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MEMORYSTATUS
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        /// <summary>
        /// This is a 32-bit byte count, so TotalPhysicalMemory can report at most 4,294,967,295
        /// bytes, shown as about 4096 MB.
        /// </summary>
        public uint dwTotalPhys;
        public uint dwAvailPhys;
        public uint dwTotalPageFile;
        public uint dwAvailPageFile;
        public uint dwTotalVirtual;
        public uint dwAvailVirtual;
    }

    /// <summary>
    /// Copied out of the native buffer field by field, so the order and the fixed array sizes taken
    /// from ProfileConstants must match the native structure for the offsets of IpAddressList and
    /// the later fields to come out right.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct IP_ADAPTERINFO_STRUCTURE
    {
        public uint Next;
        public int ComboIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ProfileConstants.MAX_ADAPTER_NAME_LENGTH)]
        public byte[] AdapterName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ProfileConstants.MAX_ADAPTER_DESCRIPTION_LENGTH)]
        public byte[] Description;
        public int AddressLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ProfileConstants.MAX_ADAPTER_ADDRESS_LENGTH)]
        public byte[] Address;
        public int Index;
        public uint Type;
        public uint DhcpEnabled;
        public int CurrentIpAddress;
        public IP_ADDR_STRING IpAddressList;
        public IP_ADDR_STRING GatewayList;
        public IP_ADDR_STRING DhcpServer;
        public int HaveWins;
        public IP_ADDR_STRING PrimaryWinsServer;
        public IP_ADDR_STRING SecondaryWinsServer;
        public int LeaseObtained;
        public int LeaseExpires;
    }

    public struct IP_ADDR_STRING
    {
        public int Next;

        /// <summary>
        /// Each address and mask is a fixed 16-char array padded with NULs; IPAddresses trims at
        /// the first NUL.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] IpAddress;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] IpMask;

        public int Context;
    }

    #endregion // Windows API Defines
}
