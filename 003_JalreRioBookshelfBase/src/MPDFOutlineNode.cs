/*
 * Wraps one native outline entry together with a list of its child nodes, which InitChildList
 * fills before GetChild or Children reads it.
 */
using System;
using System.Collections.Generic;

namespace JalreRio.Bookshelf.Base
{
	public partial class MPDFOutlineNode : IDisposable
	{
		private readonly unsafe NativeResource fNode;
		private List<MPDFOutlineNode> fChildren;
		private string fBaseURL;

		private void Cleanup()
		{
			// Cleanup drops the child list's references before it resets the native node.
			fChildren.Clear();
			fNode.Reset();
		}

		public MPDFOutlineNode GetChild(int inIndex)
		{
			InitChildList();
			// The list indexer throws ArgumentOutOfRangeException for an index outside the
			// children.
			return fChildren[inIndex];
		}

		public List<MPDFOutlineNode> Children
		{
			get
			{
				InitChildList();
				return fChildren;
			}
		}

		public unsafe bool IsValid()
		{
			// The node is valid only while its native pointer is non-null.
			return fNode.Get() != null;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					Cleanup();
				}
				finally
				{
					((IDisposable)fNode).Dispose();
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
