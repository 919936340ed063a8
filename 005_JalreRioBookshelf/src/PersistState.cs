/*
 * Keeps window placement in MViewerPrefs by hooking the window's SourceInitialized and Closing
 * events in the constructor. Restoring happens before the window first appears, so there is no
 * visible jump. Saving is skipped when an earlier Closing handler cancelled. The Values methods
 * give a window the same key prefix for its own settings, typically used from the two events,
 * which fire after the built-in values are applied or stored.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf
{
    /// <summary>
    /// The sender is the PersistState itself, so handlers can call its Get and Set methods.
    /// </summary>
    public delegate void PersistStateDelegate(object sender, EventArgs ea);

    /// <summary>
    /// Keeps a window's state in the preferences under "&lt;key&gt;.&lt;name&gt;": its place (and its
    /// size unless told not to) is restored before it is first shown and saved when it closes;
    /// LoadStateEvent and SaveStateEvent let the window keep its own values alongside.
    /// </summary>
    public class PersistState
    {
        private readonly Window fWindow;
        private readonly string fKey;
        private readonly bool fSaveSize;

        public event PersistStateDelegate LoadStateEvent;
        public event PersistStateDelegate SaveStateEvent;

        /// <summary>
        /// Saves size and maximized state as well as place.
        /// </summary>
        public PersistState(Window window, string key) : this(window, key, true) { }

        public PersistState(Window window, string key, bool saveSize)
        {
            fWindow = window;
            fKey = key;
            fSaveSize = saveSize;
            // These subscriptions let the window keep this object alive, so the caller need not
            // hold a reference to it.
            fWindow.SourceInitialized += OnSourceInitialized;
            fWindow.Closing += OnClosing;
        }

        /// <summary>
        /// For key "AssetVersionCheck" and name "Left", the preference name is
        /// "AssetVersionCheck.Left".
        /// </summary>
        private string Name(string name) { return fKey + "." + name; }

        #region Values

        public void SetValue(string name, int value) { MViewerPrefs.Instance.SetValue(Name(name), value); }
        public void SetValue(string name, bool value) { MViewerPrefs.Instance.SetValue(Name(name), value); }
        public void SetValue(string name, string value) { MViewerPrefs.Instance.SetValue(Name(name), value); }
        public void SetValue(string name, MDashBookmark value) { MViewerPrefs.Instance.SetValue(Name(name), value); }
        public void SetValue(string name, MPDFLocation value) { MViewerPrefs.Instance.SetValue(Name(name), value); }

        public int GetIntValue(string name, int defaultValue) { return MViewerPrefs.Instance.GetIntValue(Name(name), defaultValue); }
        public bool GetBooleanValue(string name, bool defaultValue) { return MViewerPrefs.Instance.GetBooleanValue(Name(name), defaultValue); }
        public string GetStringValue(string name, string defaultValue) { return MViewerPrefs.Instance.GetStringValue(Name(name), defaultValue); }
        public MDashBookmark GetDashBookmark(string name) { return MViewerPrefs.Instance.GetDashBookmark(Name(name)); }
        public MPDFLocation GetPDFBookmark(string name) { return MViewerPrefs.Instance.GetPDFBookmark(Name(name)); }

        #endregion

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            // A saved place is used only while it still lies on the screen area.
            int left = GetIntValue("Left", int.MinValue), top = GetIntValue("Top", int.MinValue);
            // int.MinValue marks a missing value. Left may sit up to 40 units left of the virtual
            // screen, but Top may not be above it. With a screen spanning 0 to 1920, a Left of
            // 1900 fails the check against 1880, so the window keeps its default start place.
            if (left != int.MinValue && top != int.MinValue
                && left < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - 40
                && top < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - 40
                && left > SystemParameters.VirtualScreenLeft - 40 && top >= SystemParameters.VirtualScreenTop)
            {
                // Without Manual, a centred startup location would override Left and Top.
                fWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                fWindow.Left = left;
                fWindow.Top = top;
            }
            if (fSaveSize)
            {
                // Zero or missing sizes leave the window's own Width and Height in place.
                int width = GetIntValue("Width", 0), height = GetIntValue("Height", 0);
                if (width > 0 && height > 0)
                {
                    fWindow.Width = width;
                    fWindow.Height = height;
                }
                // Set after the size, so the stored size is what the window returns to when
                // un-maximized.
                if (GetBooleanValue("Maximized", false))
                    fWindow.WindowState = WindowState.Maximized;
            }
            if (LoadStateEvent != null)
                LoadStateEvent(this, EventArgs.Empty);
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Nothing is saved, and SaveStateEvent is not raised, when an earlier Closing handler
            // cancelled.
            if (e.Cancel)
                return;
            // RestoreBounds is the normal place and size, also while minimized or maximized.
            Rect r = (fWindow.WindowState == WindowState.Normal) ? new Rect(fWindow.Left, fWindow.Top, fWindow.ActualWidth, fWindow.ActualHeight) : fWindow.RestoreBounds;
            // An empty rectangle leaves the stored place and size untouched.
            if (!r.IsEmpty)
            {
                // The cast truncates, so a Left of 100.7 is stored as 100.
                SetValue("Left", (int)r.Left);
                SetValue("Top", (int)r.Top);
                if (fSaveSize)
                {
                    SetValue("Width", (int)r.Width);
                    SetValue("Height", (int)r.Height);
                }
            }
            // Written even when the bounds were empty, so a maximized window still reopens
            // maximized.
            if (fSaveSize)
                SetValue("Maximized", fWindow.WindowState == WindowState.Maximized);
            if (SaveStateEvent != null)
                SaveStateEvent(this, EventArgs.Empty);
        }
    }
}
