/*
 * Carries changes in highlight and note counts to listeners through one shared HighlightNotify. A
 * caller builds a HighlightStatsEventArgs with the two deltas and passes it to Instance.Notify,
 * which raises HighlightStatsChanged for every subscriber.
 */
using System;

namespace JalreRio.Bookshelf.Base
{
	public sealed class HighlightStatsEventArgs : EventArgs 
	{
		#region Constructors
		/// <summary>
		/// The deltas are stored exactly as given, so they may be negative or zero, since no range
		/// is checked.
		/// </summary>
		public HighlightStatsEventArgs(int inHighlightDelta, int inNotesDelta)
		{
			fHighlightDelta = inHighlightDelta;
			fNotesDelta = inNotesDelta;
		}
		#endregion Constructors

		#region Properties

		public int HighlightDelta
		{
			get { return fHighlightDelta; }
		}

		public int NotesDelta
		{
			get { return fNotesDelta; }
		}

		#endregion Properties

		private int fHighlightDelta;
		private int fNotesDelta;
	}

	public sealed class HighlightNotify
	{
		#region Events
		public event EventHandler<HighlightStatsEventArgs> HighlightStatsChanged;
		#endregion Events

		#region Properties
		public static HighlightNotify Instance
		{
			get
			{
				if (fInstance == null)
				{
					throw new NullReferenceException ();
				}

				return fInstance;
			}
		}
		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Given the changes to the highlights and notes, update the stats.
		/// </summary>
		/// <param name="ea"></param>
		public void Notify(HighlightStatsEventArgs ea)
		{
			// The delegate is copied first so that a handler removed after the null check cannot
			// leave a null to invoke.
			EventHandler<HighlightStatsEventArgs> handler = HighlightStatsChanged;
			if (handler != null)
			{
				handler (this, ea);
			}
		}

		#endregion Public Methods

        #region Private Variables

        /// <summary>
        /// This object is created once when the type initializes, so every read of Instance returns
        /// the same object.
        /// </summary>
        private static readonly HighlightNotify fInstance = new HighlightNotify();

        #endregion Private Variables

		#region Private Constructors

		/// <summary>
		/// Constructor is private so it cannot be instantiated.
		/// </summary>
		private HighlightNotify()
		{
		}
		#endregion Private Constructors
	}

}
