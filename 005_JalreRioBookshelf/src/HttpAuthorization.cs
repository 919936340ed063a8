using System;
using System.Security;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf
{
    /// <summary>
    /// Common HTTP Authorization data used with HttpAuthorizationManager.
    /// </summary>
    public class HttpAuthorization
    {
        /// <summary>
        /// Group 1 takes the first run of non-space characters as the scheme, group 2 the quoted
        /// realm. Example: Digest realm="books", nonce="a1" gives Digest and books. A challenge
        /// with no quoted realm does not match.
        /// </summary>
        private static Regex REALM_REGEX = new Regex(@"([^\s]*).*realm=[""]([^""]*)[""]",
                    RegexOptions.IgnoreCase);

        private string    fRealm ;
        private string    fKind ;
        private string    fUserName ;
        private SecureString fPassword ;
        private Uri       fUri;
        private string    fChallengeHeader ;
        private string    fChallengeValue ;
        private string    fDomain ;
        private string    fTargetName;

        /// <summary>
        /// Realm for basic authentication
        /// </summary>
        public string Realm
        {
            get { return fRealm; }
        }


        /// <summary>
        /// Kind of header required - Ex: Basic or Digest
        /// </summary>
        public string Kind
        {
            get { return fKind; }
        }

        /// <summary>
        /// Basic user name
        /// </summary>

        public string UserName
        {
            get { return fUserName; }
            set { fUserName = value; }
        }

        public SecureString Password
        {
            get { return fPassword; }
            set { fPassword = value; }
        }


        public string BasicPassword
        {
            get { return GetBasicPassword(); }
            set { SetPassword(value); }
        }

        /// <summary>
        /// URI for the basic authorization - it is up to the caller to include all appropriate URI's
        /// </summary>

        public Uri  Uri
        {
            get { return fUri; }
            set { fUri = value; }
        }

        /// <summary>
        /// The challenge header parameter - Ex: WWW-Authenticate
        /// </summary>
        public string ChallengeHeader
        {
            get { return fChallengeHeader; }
            set 
            {
                // reset target
                fChallengeHeader = value;
                fTargetName = string.Empty;
            }
        }

        /// <summary>
        /// The header value associated with the challenge header
        /// </summary>

        public string ChallengeValue
        {
            get { return fChallengeValue;  }
            set 
            { 
                // reset target name
                fChallengeValue = value;
                fTargetName = string.Empty;
                // process the value
                ProcessChallenge();
            }
        }


        public string Domain
        {
            get { return fDomain; }
            set { fDomain = value; }
        }

        /// <summary>
        /// A unique name based on the Challenge and Realm
        /// </summary>

        public string TargetName
        {
            get 
            {
                if (string.IsNullOrEmpty(fTargetName))
                {
                    // Cached until ChallengeHeader or ChallengeValue changes. The non-verbatim
                    // literal gives two backslashes, so WWW-Authenticate, Basic and books give
                    // Bookshelf\\WWW-Authenticate\Basic\books.
                    fTargetName = "Bookshelf" +
                        "\\\\" + fChallengeHeader + @"\" + fKind + @"\" + fRealm;
                }
                return fTargetName; 
            }
        }



        /// <summary>
        /// Constructor
        /// </summary>
        public HttpAuthorization()
        {
            Clear();
        }

        /// <summary>
        /// Clear all data
        /// </summary>

        public void Clear()
        {
            // Strings start empty rather than null so Valid and the Is checks can call Length and
            // ToLower; Uri is left as it is.
            fChallengeHeader = string.Empty;
            fChallengeValue = string.Empty;
            fRealm = string.Empty;
            fKind = string.Empty;
            fUserName = string.Empty;
            fPassword = new SecureString();
            fDomain = string.Empty;
        }

        /// <summary>
        /// Valid if any data is bound
        /// </summary>
        /// <returns>true if data is bound</returns>

        public bool Valid()
        {
            // Only the user name counts; an empty password still gives true.
            return fUserName.Length > 0;
        }

        /// <summary>
        /// Is the Challenge ara Basic Header
        /// </summary>
        /// <returns></returns>

        public bool IsBasic()
        {
            return fKind.ToLower().Equals("basic");
        }

        /// <summary>
        /// Is the challenge for a digest server
        /// </summary>
        /// <returns></returns>

        public bool IsDigest()
        {
            return fKind.ToLower().Equals("digest");
        }

        /// <summary>
        /// Is the challenge for NTLM authentication
        /// </summary>
        /// <returns>true if the challenge is NTLM</returns>

        public bool IsNTLM()
        {
            // NTLM and Kerberos match as prefixes, Basic and Digest only as the whole word, all
            // ignoring case.
            return fKind.ToLower().StartsWith("ntlm");
        }

        /// <summary>
        /// Is the challenge for Kerberos authentication
        /// </summary>
        /// <returns>true if the challenge is Kerberos</returns>

        public bool IsKerberos()
        {
            return fKind.ToLower().StartsWith("kerberos");
        }


        /// <summary>
        /// Separate the challenge into a realm and authentication type
        /// </summary>
        private void ProcessChallenge()
        {
            Match m = REALM_REGEX.Match(ChallengeValue);
            // On no match the first word is taken as the kind and the realm is cleared, so a bare
            // NTLM challenge still reports its scheme.
            if (m.Success)
            {
                fKind = m.Groups[1].ToString();
                fRealm = m.Groups[2].ToString();
            }
            else
            {
                fKind = Regex.Match(ChallengeValue, @"^\s*(\S*)").Groups[1].Value;
                fRealm = string.Empty;
            }
            
        }

        /// <summary>
        /// Convert a secured string into a clear string
        /// </summary>
        /// <returns>the decoded password</returns>
        private string GetBasicPassword()
        {
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToBSTR(fPassword);
                return Marshal.PtrToStringBSTR(valuePtr);
            }
            finally
            {
                // Runs even if the conversion throws, so the unmanaged copy of the clear password
                // does not outlive the call.
                Marshal.FreeBSTR(valuePtr);
            }
        }

        private void SetPassword(string password)
        {
            // A new SecureString replaces the old one; a null password throws while enumerating.
            fPassword = new SecureString();
            foreach (char c in password)
            {
                fPassword.AppendChar(c);
            }
        }

    }

}
