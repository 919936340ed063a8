using System;
using System.Collections.Generic;

namespace JalreRio.Bookshelf.Base
{
	public class MMenuItem : IDisposable
	{
		private readonly unsafe NativeWeakPtr fWeak;
		private List<MMenuItem> fChildren;

		private void leave()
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
					leave();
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
