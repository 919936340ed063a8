using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("JalreRio.Bookshelf.Tests")]
