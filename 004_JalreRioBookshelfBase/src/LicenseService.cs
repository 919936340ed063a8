/*
 * Tracks whether this machine and user are licensed and builds credential strings for
 * authentication calls. The single instance is built in the static constructor, whose private
 * constructor runs Reset. Reset reads license data from MAssetManager and checks the license's
 * machine code against this host. That check uses an encrypted code cached under the current
 * user's registry key, the MAC addresses, or the operating system ID and disk serial numbers. When
 * there is no license file or no match, Reset clears the saved email and password preferences.
 * Passwords are encrypted with Triple DES under a key derived from the machine code and kept in
 * MViewerPrefs. SetPassword decrypts them lazily when SignedIn, Password or GetCredentials is
 * used.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Microsoft.Win32;

namespace JalreRio.Bookshelf.Base
{
    // Proxy for management of licensing.

    public class LicenseService
    {
        #region Variables

        /// <summary>
        /// Reset refreshes both flags, while SoftReset clears only fMachineRegistered.
        /// </summary>
        private bool fMachineRegistered = false;
        private bool fIsDemo = false;
        private bool fLicenseExists;
        private string fEmail = string.Empty;
        /// <summary>
        /// fPass holds a decrypted remembered password or one just entered. fSessionPass is set
        /// only by SaveCredentials, so SignedIn stays false until that call even when a remembered
        /// password was decrypted.
        /// </summary>
        private string fPass = string.Empty;
        private string fSessionPass = string.Empty;

        private static string fAppRegistryPath;
        private static string fKeyName;
        private static LicenseService fInstance;

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters. Reset runs inside the private constructor and reads fAppRegistryPath and
        /// fKeyName, so both are assigned before the instance is created.
        /// </summary>
        static LicenseService()
        {
            fAppRegistryPath = "SOFTWARE\\DORREZO\\Viewer";
            fKeyName = "hvmc";
            fInstance = new LicenseService();
        }

        private LicenseService()
        {
            Reset();
        }

        #endregion

        #region Properties

        public static LicenseService Instance
        {
            get
            {
                return fInstance;
            }
        }

        /// <summary>
        /// Return true if user has been authenticated.
        /// </summary>
        public bool SignedIn
        {
            get
            {
                // Needs both an email and a session password. SetPassword is called for its side
                // effect of loading the remembered email and password, which can replace fEmail,
                // but only fSessionPass decides the result.
                if (fEmail.Equals(string.Empty))
                    return false;
                SetPassword();
                if (fSessionPass.Equals(string.Empty))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Return true if license file exists.
        /// </summary>
        public bool LicenseExists
        {
            get { return fLicenseExists; }
        }

        /// <summary>
        /// Return true if license file exists and its data is valid.
        /// </summary>
        public bool Licensed
        {
            get
            {
                if (!LicenseExists)
                    return false;
                // A license file alone is not enough. Either demo mode or a machine-code match
                // from the last Reset is also required.
                return fIsDemo || fMachineRegistered;
            }
        }

        /// <summary>
        /// Return true if machine is registered.
        /// </summary>
        public bool MachineRegistered
        {
            get { return fMachineRegistered; }
        }

        /// <summary>
        /// Return true if a nonempty authToken exists.
        /// </summary>
        public bool RegisteredWithAuthToken
        {
            get 
            {
                bool retVal = false;
                // Any exception while reading the token counts as false. For example, a null token
                // makes Equals throw, and the catch absorbs it.
                try 
                {
                    retVal = MachineRegistered && !MAssetManager.Instance.UserAuthToken.Equals(string.Empty);
                }
                catch (Exception)
                {}
                return retVal;
            }
        }

        /// <summary>
        /// Return true if license file points to Test network.
        /// </summary>
        public bool IsTestNetwork
        {
            get
            {
                // Decided only by the prefix of Constants.LicenseHREF, not by anything in the
                // license file.
                return Constants.LicenseHREF.StartsWith("http://test");
            }
        }

        /// <summary>
        /// Get the machine code of the license, or the default machine code.
        /// </summary>
        public string MachineCode
        {
            get
            {
                string code = string.Empty;
                // The license's own code is used only for a registered, non-demo license.
                // Otherwise, or when that code is empty, the SystemProfile default is returned.
                if (!MAssetManager.Instance.IsDemo && MachineRegistered)
                    code = MAssetManager.Instance.MachineCode;
                if (code.Length == 0)
                    code = Base.SystemProfile.DefaultMachineCode;
                return code;
            }
        }

        /// <summary>
        /// Return true if demo mode is in effect.
        /// </summary>
        public bool IsDemo
        {
            get { return fIsDemo; }
        }

        /// <summary>
        /// Password used to authenticate user.
        /// </summary>
        public string Password
        {
            get 
            {
                SetPassword();
                return fPass;  
            }
        }

        /// <summary>
        /// Account (JalreRio user name) of current user.
        /// </summary>
        public string Account
        {
            get 
            {
                MAssetManager.Instance.LicensedUser.Trim();
                // The localized "NotRegistered" text stands in when no email is known.
                if (string.IsNullOrEmpty(fEmail))
                    return JalreRio.Bookshelf.Base.UIAssets.GetString("NotRegistered");
                return fEmail;
            }
        }

        /// <summary>
        /// User's email address from Account data.
        /// </summary>
        public string Email
        {
            get { return fEmail; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determine if host resources (hard drive, MAC address) match a seed of the cache, or a new seed.
        /// </summary>
        private bool IsMachineRegistered()
        {
            // Colons are stripped, so a code such as "00:11:22" is compared as "001122" against
            // every candidate below.
            string mCache = MAssetManager.Instance.MachineCode;
            mCache = mCache.Replace(":", string.Empty);
            System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "MCReg - License mc: " + mCache, Constants.Verbose);
            // An empty license code can never match.
            if (mCache.Length == 0)
                return false;
            // Check for match to cached code
            if (mCache.IndexOf("|") < 0)
            {
                // A code without "|" is first checked against the registry cache. The cached value
                // is decrypted with each hardware seed candidate under both the SHA-256 and MD5
                // key schemes, and a match with either result means the machine was accepted
                // before. Failed decrypts return empty strings, which cannot equal the non-empty
                // code.
                try
                {
                    RegistryKey appKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(fAppRegistryPath);
                    if (appKey != null)
                    {
                        string aCache = (string)appKey.GetValue(fKeyName, string.Empty);
                        foreach (string seed in SystemProfile.HardwareSeedCandidates)
                        {
                            string hashA = DecryptSHA(aCache, seed);
                            string hashB = DecryptMD5(aCache, seed);
                            if (!hashA.Equals(string.Empty))
                                System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "MCReg - Candidate mc A: " + hashA, Constants.Verbose);
                            if (!hashB.Equals(string.Empty))
                                System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "MCReg - Candidate mc B: " + hashB, Constants.Verbose);
                            if (mCache.Equals(hashA) || mCache.Equals(hashB))
                            {
                                System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "MCReg - Cache match", Constants.Verbose);
                                return true;
                            }
                        }
                        appKey.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Registry and decrypt failures are traced, and the hardware check below still
                    // runs.
                    System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceError, "MCReg Cache failure - " + ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
                }
                // Check for match to hardware
                try
                {
                    // Falls back to comparing the code with each MAC address. A match is written
                    // to the cache so the registry check can succeed on the next run.
                    foreach (string macAddr in SystemProfile.MACAddresses)
                    {
                        if (!macAddr.Equals(string.Empty))
                            System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "MCReg - Candidate mc C: " + macAddr, Constants.Verbose);
                        if (mCache.Equals(macAddr))
                        {
                            CacheMachineCode(mCache);
                            System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "MCReg - HW match 1", Constants.Verbose);
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceError, "MCReg HW failure 1 - " + ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
                }
            }
            else
            {
                try
                {
                    // A code containing "|" is read as an operating system ID followed by a disk
                    // serial number. For example, "A|B" passes when A equals OperatingSystemID and
                    // B equals either one of the disk serial numbers or the OS ID itself.
                    string[] cacheVals = mCache.Split('|');
                    if (cacheVals[0].Equals(SystemProfile.OperatingSystemID))
                    {
                        System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "MCReg - Part 1 match", Constants.Verbose);
                        foreach (string serNum in SystemProfile.DiskSerialNumbers)
                        {
                            System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "MCReg - Part 2 candidate: " + serNum, Constants.Verbose);
                            if (cacheVals[1].Equals(serNum))
                            {
                                System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "MCReg - HW match 2a", Constants.Verbose);
                                CacheMachineCode(mCache);
                                return true;
                            }
                        }
                        if (cacheVals[1].Equals(SystemProfile.OperatingSystemID))
                        {
                            System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "MCReg - HW match 2b", Constants.Verbose);
                            CacheMachineCode(mCache);
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceError, "MCReg HW failure 2 - " + ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
                }
            }

            // Every path that found no match ends here.
            System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "MCReg - No match", Constants.Verbose);
            return false;
        }

        /// <summary>
        /// The code is encrypted with a SHA-256-derived key built from the current HardwareSeed and
        /// stored under the current user's registry key. The cache check reads it back when that
        /// seed is among the candidates it tries. If encryption fails and returns an empty string,
        /// nothing is written.
        /// </summary>
        private void CacheMachineCode(string mcode)
        {
            string encodedCode = EncryptSHA(mcode, Base.SystemProfile.HardwareSeed);
            if (!encodedCode.Equals(string.Empty))
            {
                RegistryKey appKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(fAppRegistryPath);
                appKey.SetValue(fKeyName, encodedCode);
                appKey.Close();
                System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "MCReg - Match cached", Constants.Verbose);
            }
        }

        /// <summary>
        /// Resets status to reflect the absence of a license.
        /// </summary>
        public void SoftReset()
        {
            // Only rechecks the license file and drops the machine match. Email, the demo flag and
            // preferences are left untouched.
            fLicenseExists = System.IO.File.Exists(MOFileRef.LicenseFile);
            fMachineRegistered = false;
        }

        /// <summary>
        /// Set state and defaults from license data.
        /// </summary>
        public void Reset()
        {
            // The email and demo flag are read before the machine check. The combined result is
            // then published to MAssetManager as MachineValidForLicense.
            fLicenseExists = System.IO.File.Exists(MOFileRef.LicenseFile);
            string email = MAssetManager.Instance.EmailAddress;
            fEmail = email;
            fIsDemo = MAssetManager.Instance.IsDemo;
            fMachineRegistered = IsMachineRegistered();
            MAssetManager.Instance.MachineValidForLicense = (fMachineRegistered || fIsDemo);

            // Without a license file or a machine match, the saved email and password are cleared,
            // so nothing can be decrypted later. A demo license with no machine match is still
            // Licensed, yet its saved credentials are cleared too.
            if (!fLicenseExists || !fMachineRegistered)
            {
                MViewerPrefs.Instance.SetValue("password", string.Empty);
                MViewerPrefs.Instance.SetValue("email", string.Empty);
            }
        }

        /// <summary>
        /// Allows the Asset Manager to set the credentials.
        /// </summary>
        public void SaveCredentials(string email, string upass)
        {
            bool changed = false;
            // Null, empty or unchanged values are ignored. Calling this twice with the same email
            // and password neither rewrites preferences nor raises the event.
            if (email != null && !email.Equals(string.Empty) && !fEmail.Equals(email))
            {
                fEmail = email;
                changed = true;
            }
            if (upass != null && !upass.Equals(string.Empty) && !fSessionPass.Equals(upass))
            {
                fSessionPass = upass;
                // Set stored password to input until intended syncpoint for saving
                fPass = upass;
                changed = true;
            }

            // The machine code is the encryption key, so nothing is saved without one. The email
            // is saved whenever something changed, but the password only when RememberMe is set
            // and encryption succeeded.
            string mc = MachineCode;
            if (changed && !mc.Equals(string.Empty))
            {
                string pass = EncryptSHA(upass, mc);
                MViewerPrefs.Instance.SetValue("email", email);
                if (MViewerPrefs.Instance.RememberMe && !pass.Equals(string.Empty))
                {
                    // Base64 output holds only letters, digits, '+', '/' and '=', so escaping runs
                    // only if that text is not valid XML text.
                    if (!SecurityElement.IsValidText(pass))
                        pass = SecurityElement.Escape(pass);
                    MViewerPrefs.Instance.SetValue("password", pass);
                }
            }
            // Raised whenever either value changed, even when no machine code was available and
            // nothing was saved.
            if (changed && CredentialsChanged != null)
            {
                CredentialsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removes the password from user preferences
        /// </summary>
        public void ClearPassword()
        {
            MViewerPrefs.Instance.SetValue("password", string.Empty);
        }

        /// <summary>
        /// Credentials used to authenticate user.
        /// </summary>
        public string Credentials
        {
            // Uses the session password only, not a remembered one loaded by SetPassword.
            get { return GetCredentials(fEmail, fSessionPass); }
        }

        /// <summary>
        /// Get credentials used in authentication service calls.
        /// </summary>
        public string GetCredentials(string inEmail, string inPassword)
        {
            // Builds a query fragment in which each present value starts with "&", such as
            // "&mc=X&mn=Y&bundleName=Z". Empty values are left out. The machine name, email and
            // password are URL-encoded, while the machine code and bundle name are appended as
            // they are.
            string mc = MachineCode;
            string mn = SystemProfile.MachineName;
            StringBuilder sb = new StringBuilder();
            if (!mc.Equals(string.Empty))
            {
                sb.Append("&mc=");
                sb.Append(MachineCode);
            }
            if (!mn.Equals(string.Empty))
            {
                sb.Append("&mn=");
                sb.Append(HttpUtility.UrlEncode(SystemProfile.MachineName));
            }

            string bundleName = MAssetManager.Instance.BundleName;
            if (!bundleName.Equals(string.Empty))
            {
                sb.Append("&bundleName=");
                sb.Append(bundleName);
            }

            // Only refreshes the cached email and password. The password written below is the
            // inPassword argument.
            SetPassword();
            if (!inEmail.Equals(string.Empty))
            {
                sb.Append("&email=");
                sb.Append(HttpUtility.UrlEncode(inEmail));
            }
            if (!inPassword.Equals(string.Empty))
            {
                sb.Append("&password=");
                sb.Append(HttpUtility.UrlEncode(inPassword));
            }
            return sb.ToString();
        }

        private void SetPassword()
        {
            // Without a machine code there is no key, so nothing is decrypted.
            string mc = MachineCode;
            if (mc.Equals(string.Empty))
                return;

            // Retrieve encrypted password from cache, decrypt
            if (fPass.Equals(string.Empty) && MViewerPrefs.Instance.RememberMe)
            {
                // Runs only when no password is loaded and RememberMe is set. The saved email
                // replaces fEmail, and the saved password is decrypted only if that email equals
                // the license email ignoring case, or the license has no email. A failed decrypt
                // leaves fPass empty, so the next call tries again.
                string liceEmail = MAssetManager.Instance.EmailAddress;
                fEmail = MViewerPrefs.Instance.GetStringValue("email", string.Empty);
                if (liceEmail.Equals(string.Empty) || fEmail.ToLower().Equals(liceEmail.ToLower()))
                {
                    if (!fEmail.Equals(string.Empty))
                    {
                        string encPass = MViewerPrefs.Instance.GetStringValue("password", string.Empty);
                        if (!encPass.Equals(string.Empty))
                        {
                            fPass = DecryptSHA(encPass, mc);
                        }
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        private string EncryptSHA(string input, string seed)
        {
            try
            {
                // Triple DES in ECB mode with a key from GetKeySHA, producing Base64 text that
                // preferences and the registry can store. Any exception, such as a null input, is
                // traced and yields an empty string, which callers treat as failure.
                TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                byte[] key = GetKeySHA(seed);
                des.Key = key;
                des.Mode = CipherMode.ECB;
                byte[] plainByte = ASCIIEncoding.ASCII.GetBytes(input);
                string retVal = Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(plainByte, 0, plainByte.Length));
                des = null;
                return retVal;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceError, "LicenseService::Encrypt - " + ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
            }
            return string.Empty;
        }

        // Used to decrypt small keys for checking license machine code
        private string DecryptMD5(string input, string seed)
        {
            try
            {
                // The 16-byte MD5 digest of the seed serves as a two-key Triple DES key. A
                // CryptographicException, such as bad padding from a wrong seed, returns empty
                // without tracing. Other errors, such as input that is not Base64, are traced
                // first.
                MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider();
                TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                des.Key = hash.ComputeHash(ASCIIEncoding.ASCII.GetBytes(seed));
                hash = null;
                des.Mode = CipherMode.ECB;
                byte[] encodedByte = Convert.FromBase64String(input);
                string retVal = ASCIIEncoding.ASCII.GetString(des.CreateDecryptor().TransformFinalBlock(encodedByte, 0, encodedByte.Length));
                des = null;
                return retVal;
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceError, "LicenseService::Decrypt - " + ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
            }
            return string.Empty;
        }

        // Used to decrypt large keys for checking machine code and user password
        private string DecryptSHA(string input, string seed)
        {
            try
            {
                // Uses the same key derivation and mode as EncryptSHA, so it reverses EncryptSHA
                // output made with the same seed.
                TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                byte[] key = GetKeySHA(seed);
                des.Key = key;
                des.Mode = CipherMode.ECB;
                byte[] encodedByte = Convert.FromBase64String(input);
                string retVal = ASCIIEncoding.ASCII.GetString(des.CreateDecryptor().TransformFinalBlock(encodedByte, 0, encodedByte.Length));
                des = null;
                return retVal;
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceError, "LicenseService::Decrypt - " + ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
            }
            return string.Empty;
        }

        private byte[] GetKeySHA(string seed)
        {
            // SHA-256 gives 32 bytes. A 24-byte window starting at offset 0 is taken, and while
            // Triple DES reports it as weak the window slides one byte, up to offset 7, which
            // still ends inside the digest. If all eight windows are weak, the last one is
            // returned.
            SHA256Managed sha = new SHA256Managed();
            byte[] seedByte = ASCIIEncoding.ASCII.GetBytes(seed);
            byte[] seedHash = sha.ComputeHash(seedByte);
            byte[] key = new byte[24];
            bool weak = true;
            for (int i = 0; weak && (i < 8); i++)
            {
                Array.Copy(seedHash, i, key, 0, 24);
                weak = TripleDES.IsWeakKey(key);    
            }
            sha = null;
            return key;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised by SaveCredentials after the email or session password changes, on the caller's
        /// thread.
        /// </summary>
        public event EventHandler<EventArgs> CredentialsChanged;

        #endregion
    }
}
