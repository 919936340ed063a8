using System;
using System.Collections.Generic;

namespace JalreRio.Bookshelf.Base
{
	public class MMenuItem : IDisposable
	{
		private readonly unsafe NativeWeakPtr fWeak;
		private List<MMenuItem> fChildren;
		/// <summary>
		/// Holds the engine's menu item weakly, so a menu that outlives its view does nothing.
		/// </summary>
		internal unsafe MMenuItem(NativeMenuItem* inItem)
		{
			fWeak = new NativeWeakPtr(Module1.MenuItemWeakPtr(inItem));
			fChildren = new List<MMenuItem>();
		}
		public unsafe void Execute()
		{
			if (fWeak.HasRef())
				Module1.ExecuteMenuItem(fWeak.Get());
		}

		private void Cleanup()
		{
			fWeak.Reset(0);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// fWeak is disposed in finally, so a throwing reset still releases it.
				try
				{
					Cleanup();
				}
				finally
				{
					((IDisposable)fWeak).Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
