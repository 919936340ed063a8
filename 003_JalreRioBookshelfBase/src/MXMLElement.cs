using System;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// An XML element the viewer library built, e.g. the "no results" message of quick lookup.
	/// </summary>
	public class MXMLElement
	{
		private readonly unsafe XMLElement* fElement;

		internal unsafe MXMLElement(XMLElement* inElement)
		{
			fElement = inElement;
		}

		internal unsafe XMLElement* Get()
		{
			return fElement;
		}
	}
}
