/*
 * Two exception types for an unsupported book version and a damaged book, each carrying only a
 * message string.
 */
using System;

namespace JalreRio.Bookshelf.Base
{
	public class BookVersionException : System.Exception
	{
		public BookVersionException( String inWhat)
            : base(inWhat)
		{}
	}

	public class BookCorruptedException : System.Exception
	{
		public BookCorruptedException( String inWhat)
            : base(inWhat)
        { }
	}
}
