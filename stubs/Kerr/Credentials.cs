// Stand-in for the Kerr credential-prompt library that HttpServiceCall uses: the Windows credential
// dialog (credui.dll) and the stored generic credentials (advapi32.dll), called members only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;

namespace Kerr
{
	public sealed class PromptForCredential : IDisposable
	{
		const int CREDUI_MAX_USERNAME = 513, CREDUI_MAX_PASSWORD = 256;
		const int ERROR_CANCELLED = 1223;

		[Flags]
		enum Flags
		{
			DoNotPersist = 0x2, RequireSmartCard = 0x100, ExcludeCertificates = 0x8, RequireCertificate = 0x10,
			ShowSaveCheckBox = 0x40, GenericCredentials = 0x40000, ExpectConfirmation = 0x20000
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		struct CREDUI_INFO { public int cbSize; public IntPtr hwndParent; public string pszMessageText; public string pszCaptionText; public IntPtr hbmBanner; }

		[DllImport("credui.dll", CharSet = CharSet.Unicode)]
		static extern int CredUIPromptForCredentials(ref CREDUI_INFO info, string targetName, IntPtr reserved, int authError,
			StringBuilder userName, int userNameMax, StringBuilder password, int passwordMax, ref bool save, Flags flags);

		[DllImport("credui.dll", CharSet = CharSet.Unicode)]
		static extern int CredUIConfirmCredentials(string targetName, bool confirm);

		public string Title { get; set; }
		public string Message { get; set; }
		public string TargetName { get; set; }
		public string UserName { get; set; }
		public SecureString Password { get; private set; }
		public bool SaveChecked { get; set; }
		public bool GenericCredentials { get; set; }
		public bool ExpectConfirmation { get; set; }
		public bool DoNotPersist { get; set; }
		public bool ShowSaveCheckBox { get; set; }
		public bool ExcludeCertificates { get; set; }
		public bool RequireCertificate { get; set; }
		public bool RequireSmartCard { get; set; }

		public DialogResult ShowDialog()
		{
			var info = new CREDUI_INFO { pszCaptionText = Title, pszMessageText = Message };
			info.cbSize = Marshal.SizeOf(info);
			var user = new StringBuilder(UserName ?? string.Empty, CREDUI_MAX_USERNAME);
			var pass = new StringBuilder(CREDUI_MAX_PASSWORD);
			bool save = SaveChecked;
			Flags flags = (GenericCredentials ? Flags.GenericCredentials : 0) | (ExpectConfirmation ? Flags.ExpectConfirmation : 0)
				| (DoNotPersist ? Flags.DoNotPersist : 0) | (ShowSaveCheckBox ? Flags.ShowSaveCheckBox : 0)
				| (ExcludeCertificates ? Flags.ExcludeCertificates : 0) | (RequireCertificate ? Flags.RequireCertificate : 0)
				| (RequireSmartCard ? Flags.RequireSmartCard : 0);
			int result = CredUIPromptForCredentials(ref info, TargetName, IntPtr.Zero, 0, user, CREDUI_MAX_USERNAME, pass, CREDUI_MAX_PASSWORD, ref save, flags);
			if (result == ERROR_CANCELLED)
				return DialogResult.Cancel;
			if (result != 0)
				throw new System.ComponentModel.Win32Exception(result);
			UserName = user.ToString();
			SaveChecked = save;
			var secure = new SecureString();
			for (int i = 0; i < pass.Length; i++)
				secure.AppendChar(pass[i]);
			pass.Clear();
			secure.MakeReadOnly();
			Password = secure;
			return DialogResult.OK;
		}

		public void ConfirmCredentials()
		{
			CredUIConfirmCredentials(TargetName, true);
		}

		public void Dispose()
		{
			if (Password != null)
				Password.Dispose();
		}
	}

	/// <summary>A credential stored for the current user.</summary>
	public sealed class Credential
	{
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern bool CredDelete(string target, int type, int flags);

		readonly int fType;

		internal Credential(string targetName, int type)
		{
			TargetName = targetName;
			fType = type;
		}

		public string TargetName { get; private set; }

		public void Delete()
		{
			if (!CredDelete(TargetName, fType, 0))
				throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
		}
	}

	/// <summary>The credentials stored for the current user, read when the set is made.</summary>
	public sealed class CredentialSet : IEnumerable<Credential>, IDisposable
	{
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern bool CredEnumerate(string filter, int flags, out int count, out IntPtr credentials);

		[DllImport("advapi32.dll")]
		static extern void CredFree(IntPtr buffer);

		// CREDENTIAL: Flags, Type, TargetName, ... (only the leading fields are read).
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		struct CREDENTIAL_HEAD { public int Flags; public int Type; public string TargetName; }

		readonly List<Credential> fCredentials = new List<Credential>();

		public CredentialSet()
		{
			int count;
			IntPtr list;
			if (!CredEnumerate(null, 0, out count, out list))
				return;
			try {
				for (int i = 0; i < count; i++) {
					IntPtr item = Marshal.ReadIntPtr(list, i * IntPtr.Size);
					var head = (CREDENTIAL_HEAD)Marshal.PtrToStructure(item, typeof(CREDENTIAL_HEAD));
					fCredentials.Add(new Credential(head.TargetName, head.Type));
				}
			}
			finally {
				CredFree(list);
			}
		}

		public IEnumerator<Credential> GetEnumerator() { return fCredentials.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		public void Dispose() { fCredentials.Clear(); }
	}
}
