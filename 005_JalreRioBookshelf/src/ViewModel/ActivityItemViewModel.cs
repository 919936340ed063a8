/*
 * Holds one activity row's timestamp, description and status as plain strings, and orders two rows
 * by a named column so a list of them can be sorted.
 */
using System;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	public class ActivityItemViewModel : ViewModelBase
	{
		public ActivityItemViewModel()
		{
		}

		#region -=Properties=-

		public string Timestamp
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}

		public string Status
		{
			get;
			set;
		}

		#endregion

		#region -=Public API=-

		/// <summary>
		/// Uses string.CompareTo on the chosen property of both rows. Any field name other than
		/// "Timestamp" or "Description" falls through to Status, so passing "Status" or an unknown
		/// name such as "Date" both compare by Status.
		/// </summary>
		public int CompareTo(ActivityItemViewModel other, string field)
		{
			int retVal = 0;

			if (field.Equals(TIMESTAMP))
				retVal = Timestamp.CompareTo(other.Timestamp);
			else if (field.Equals(DESCRIPTION))
				retVal = Description.CompareTo(other.Description);
			else
				retVal = Status.CompareTo(other.Status);

			return retVal;
		}
		#endregion

		#region -=Members=-

		private readonly string TIMESTAMP = "Timestamp";
		private readonly string DESCRIPTION = "Description";

		#endregion
	}
}
