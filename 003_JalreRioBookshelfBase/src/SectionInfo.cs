/*
 * Describes one position in a book (section, element, link, processing instruction, and any
 * annotation or bookmark there) as a set of settable properties, and compares two positions with
 * Equals(SectionInfo). The constructor starts SectionID at 1, ElementID and
 * ProcessingInstructionID at -1, and both flags true.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	public class SectionInfo
	{
		// Element could be something like a para, div (table).
		// Element can contain a figure element.
		// Section ID and element ID taken together can identify a figure 

		private int fSectionID;
		private int fElementID;
		private String fLinkValue;
		private bool fLinkValid;

		// Info about pi for figure/table nav.
		private int fProcessingInstructionID;
		// Annotation located in the given section.
		private MAnnotation fAnnotation;
		// Bookmark located in the given section.
		private MDashBookmark fBookmark;
		// Annotation search for this section determined this section.
		private bool fAnnotationFound;

		public SectionInfo() 
		{
			// With these defaults, two newly built instances compare equal under Equals.
			fSectionID=1;
			fElementID = -1;
			fLinkValue = null;
			fLinkValid = true;
			fProcessingInstructionID = -1;
			fAnnotation = null;
			fBookmark = null;
			fAnnotationFound = true;
		}

		public int SectionID
		{
			get { return fSectionID; }
			set { fSectionID = value; }
		}
		public int ElementID
		{
			get { return fElementID; }
			set { fElementID = value; }
		}
		public String LinkValue
		{
			get { return fLinkValue; }
			set { fLinkValue = value; }
		}
		public bool LinkValid
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return fLinkValid; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { fLinkValid = value; }
		}
		public int ProcessingInstructionID
		{
			get { return fProcessingInstructionID; }
			set { fProcessingInstructionID = value; }
		}
		public MAnnotation Annotation
		{
			get { return fAnnotation; }
			set { fAnnotation = value; }
		}
		public MDashBookmark Bookmark
		{
			get { return fBookmark; }
			set { fBookmark = value; }
		}

		public bool AnnotationFound
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return fAnnotationFound; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { fAnnotationFound=value; }
		}

		/// <summary>
		/// False when no bookmark is held; otherwise the bookmark's own IsXMLBookmark decides.
		/// </summary>
		public bool XMLBookmark
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get 
			{
				if (fBookmark!=null && fBookmark.IsXMLBookmark())
					return true;
				return false;	
			}
		}


        /// <summary>
        /// An overload, not an override of Object.Equals, so it is chosen only when the argument's
        /// static type is SectionInfo; other calls fall back to reference equality. A null argument
        /// throws NullReferenceException at the first field access.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
		public bool Equals(SectionInfo other)
		{
			// Value fields are compared first, so a mismatch returns before any string or object
			// comparison.
			if (other.fSectionID!=fSectionID)
				return false;
			if (other.fElementID!=fElementID)
				return false;
			if (other.fLinkValid!=fLinkValid)
				return false;
			if (other.fProcessingInstructionID!=fProcessingInstructionID)
				return false;
			if (other.fAnnotationFound!=fAnnotationFound)
				return false;
			// Two nulls match and one null does not; two strings match only under String.Equals,
			// which is ordinal and case-sensitive, so "a" and "A" differ.
			if (other.fLinkValue!=null)
			{
				if (fLinkValue==null)
					return false;
				if (!fLinkValue.Equals(other.fLinkValue))
					return false;
			}
			else
			{
				if (fLinkValue!=null)
					return false;
			}

			// Same null rule, with the annotation's own Equals deciding when both are set.
			if (other.fAnnotation!=null)
			{
				if (fAnnotation==null)
					return false;
				if (!fAnnotation.Equals(other.fAnnotation))
					return false;
			}
			else
			{
				if (fAnnotation!=null)
					return false;
			}
			// Same null rule again, with the bookmark's own Equals deciding when both are set.
			if (other.fBookmark!=null)
			{
				if (fBookmark==null)
					return false;
				if (!fBookmark.Equals(other.fBookmark))
					return false;
			}
			else
			{
				if (fBookmark!=null)
					return false;
			}

			return true;
		}
	}
}
