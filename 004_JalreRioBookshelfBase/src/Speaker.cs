using System;
using System.Diagnostics;
using System.Speech.Synthesis;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// Wrapper class around the Microsoft speech library.
	/// If the speech library isn't available, all function calls on this
	/// class will succeed but do not have any effect.
	/// </summary>
	public class Speaker
	{
		#region members

		/// <summary>
		/// Flags whether the speech library is present.
		/// </summary>
		private static bool fSpeechLibPresent;

		/// <summary>
		/// The abstraction of the speech engine.
		/// When IsSpeaking is true, this is always non-null.
		/// </summary>
		private SpeechSynthesizer fSpeech;

		/// <summary>
		/// The handles the current "speak this text" event, including
		/// status about it.  This is non-null only when there's an
		/// active speech request happening.
		/// </summary>
		private Prompt fPrompt;

		#endregion

		/// <summary>
		/// Static constructor determines whether the required library is present
		/// and sets the appropriate flag.
		/// </summary>
		static Speaker()
		{
			// A failure here only clears the flag; every later call then becomes a no-op instead
			// of throwing.
			try
			{
				// Instantiating this causes the speech library to spin up.
				// If we never instantiate it, this library will sit idle!
				new SpeechSynthesizer();
				fSpeechLibPresent = true;
			}
			catch (Exception)
			{
				fSpeechLibPresent = false;
			}
		}

		/// <summary>
		/// Returns true if the speech library needed for this feature is present,
		/// false otherwise.
		/// </summary>
		public static bool SpeechLibPresent
		{
			get { return fSpeechLibPresent; }
		}

		/// <summary>
		/// Returns true if this object is in the middle of speaking, false otherwise.
		/// </summary>
		public bool IsSpeaking
		{
			get
			{
				try
				{
					// All three checks are needed: fPrompt stays set after a prompt finishes, so
					// IsCompleted is what tells a finished prompt from a running one.
					if (fSpeech != null
						&& fPrompt != null
						&& !fPrompt.IsCompleted)
					{
						return true;
					}
				}
				catch (Exception x)
				{
					Trace.WriteLineIf(Constants.TSwitch.TraceError,
						x.ToString() + "\n" + x.StackTrace,
						Constants.Exceptions);
				}

				return false;
			}
		}

		#region methods

		/// <summary>
		/// Constructor.
		/// </summary>
		public Speaker()
		{
		}

		/// <summary>
		/// Speaks the given text.
		/// </summary>
		/// <param name="speak_this_text">The text to speak.</param>
		public void Speak(String speak_this_text)
		{
			try
			{
				// A new synthesizer is created only on first use; later calls reuse it and cancel
				// any prompt still running, so two requests never overlap.
				if (fSpeech == null && fSpeechLibPresent)
				{
					fSpeech = new SpeechSynthesizer();
				}
				else if (IsSpeaking)
				{
					StopSpeaking();
				}

				// Empty text stops current speech without starting a new prompt; null text throws
				// and is only traced.
				if (speak_this_text.Length > 0)
				{
					// Call SpeakAsync() with the text to speak.  This function
					// returns a Prompt object that we store in our fPrompt member
					// and use for checking whether an asynchronous request is in
					// progress.
					fPrompt = fSpeech.SpeakAsync(speak_this_text);
				}
			}
			catch (Exception x)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError,
					x.ToString() + "\n" + x.StackTrace,
					Constants.Exceptions);
			}
		}

		/// <summary>
		/// Tells the speech synthesis library that we don't want to speak
		/// this text anymore.  This function halts what the library is currently
		/// speaking.
		/// </summary>
		public void StopSpeaking()
		{
			try
			{
				// Clearing fPrompt keeps IsSpeaking false until the next Speak call.
				if (fSpeech != null && IsSpeaking)
				{
					// Cancel the current prompt.  Note that IsSpeaking will return false
					// afterwards.
					fSpeech.SpeakAsyncCancel(fPrompt);
					fPrompt = null;
				}
			}
			catch (Exception x)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError,
					x.ToString() + "\n" + x.StackTrace,
					Constants.Exceptions);
			}
		}

		#endregion
	}
}
