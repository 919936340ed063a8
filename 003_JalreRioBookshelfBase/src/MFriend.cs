/*
 * Holds a friend's name, email and whether their account is valid, all fixed by the constructor
 * and exposed read-only.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	public class MFriend : IDisposable
	{
		private string fName;

		private string fEmail;

		[MarshalAs(UnmanagedType.U1)]
		private bool fHasValidAccount;

		public MFriend(string inName, string inEmail, [MarshalAs(UnmanagedType.U1)] bool inValidAccount)
		{
			this.fName = inName;
			this.fEmail = inEmail;
			this.fHasValidAccount = inValidAccount;
		}

		private void Cleanup()
		{
		}

		public string Name => this.fName;

		public string Email => this.fEmail;

		public bool HasValidAccount
		{
			// The flag is marshalled as a one-byte value in both the constructor and this getter,
			// so native callers pass and read a single byte.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.fHasValidAccount;
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
