using System.Collections.Generic;
using System.Windows;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Full screen mode, shared by every monitored window: when set, each of them is shown
	/// maximized without a frame; when cleared, each gets back its own style and state.
	/// </summary>
	public sealed class FullScreen
	{
		static readonly FullScreen fInstance = new FullScreen();

		readonly Dictionary<Window, KeyValuePair<WindowStyle, WindowState>> fSaved = new Dictionary<Window, KeyValuePair<WindowStyle, WindowState>>();
		readonly List<Window> fWindows = new List<Window>();
		bool fIsSet;

		FullScreen() { }

		public static FullScreen Instance
		{
			get { return fInstance; }
		}

		public bool IsSet
		{
			get { return fIsSet; }
		}

		public bool IsMonitored(Window w)
		{
			return fWindows.Contains(w);
		}

		public void StartMonitor(Window w)
		{
			if (w == null || fWindows.Contains(w))
				return;
			fWindows.Add(w);
			if (fIsSet)
				Enter(w);
		}

		public void StopMonitor(Window w)
		{
			if (w != null && fWindows.Remove(w))
				Leave(w);
		}

		/// <summary>
		/// Switches the mode for all monitored windows; the window that asked stays in front.
		/// </summary>
		public void Toggle(Window w)
		{
			fIsSet = !fIsSet;
			foreach (Window mw in fWindows)
			{
				if (fIsSet)
					Enter(mw);
				else
					Leave(mw);
			}
			if (w != null && w.IsVisible)
				w.Activate();
		}

		void Enter(Window w)
		{
			if (fSaved.ContainsKey(w))
				return;
			fSaved[w] = new KeyValuePair<WindowStyle, WindowState>(w.WindowStyle, w.WindowState);
			// The state is reset first so a window already maximized is laid out again without its frame.
			w.WindowState = WindowState.Normal;
			w.WindowStyle = WindowStyle.None;
			w.WindowState = WindowState.Maximized;
		}

		void Leave(Window w)
		{
			KeyValuePair<WindowStyle, WindowState> saved;
			if (!fSaved.TryGetValue(w, out saved))
				return;
			fSaved.Remove(w);
			w.WindowStyle = saved.Key;
			w.WindowState = saved.Value;
		}
	}
}
