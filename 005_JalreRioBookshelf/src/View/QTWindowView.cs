/*
 * Hosts a native child window inside WPF and hands its handle to an MQTWindow, which each
 * non-default constructor builds from a URL, file reference, book and figure, or loader.
 * BuildWindowCore creates the child window and passes it to MQTWindow.Init, and later size and
 * position changes call ResizeView. The MQTWindow is disposed and set to null on application exit,
 * on Unloaded, or on Dispose. The properties, Play and the resize handlers check for null first,
 * so after cleanup they return defaults or do nothing.
 */
#region Using directives

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;
using Microsoft.Win32;
using JalreRio.Mvvm.WeakEvents;

#endregion

namespace JalreRio.Bookshelf.View
    {
    public class QTWindowView : HwndHost
    {
        /// <summary>
        /// Passed as the hMenu argument of CreateWindowEx, which for a child window is its control
        /// identifier.
        /// </summary>
        internal const int HOST_ID = 2;

        private MQTWindow fQTWindow;

        /// <summary>
        /// Every public constructor chains here first, so the AppExit and Unloaded cleanup hooks
        /// are in place before an MQTWindow exists. AppExit is subscribed through MakeWeak together
        /// with a lambda that removes the handler again. Used on its own, this constructor leaves
        /// fQTWindow null.
        /// </summary>
        public QTWindowView() 
        {
            ((App)(App.Current)).AppExit += EventHandlerUtils.MakeWeak<EventArgs>(OnAppExit, eh => ((App)(Application.Current)).AppExit -= eh);

            Unloaded += QTWindowView_Unloaded;
        }

        private void OnAppExit(object sender, EventArgs e)
        {
            Cleanup();
        }

        private void QTWindowView_Unloaded(object sender, RoutedEventArgs e)
        {
            Cleanup();
        }

        public QTWindowView(string inURL) : this()
        {
            fQTWindow = new MQTWindow(inURL);
        }

        public QTWindowView(MOFileRef inFileRef) : this()
        {
            fQTWindow = new MQTWindow(inFileRef);
        }

        public QTWindowView(MLormeFen inBook, MFigure inFigure) : this()
        {
            fQTWindow = new MQTWindow(inBook, inFigure);
        }

        public QTWindowView(MMovieLoader inLoader) : this()
        {
            fQTWindow = new MQTWindow(inLoader);
        }

        public bool AudioOnly
        {
            get
            {
                // With no MQTWindow, reports not audio-only; the size properties below report 0 in
                // the same case.
                return fQTWindow == null ? false : fQTWindow.AudioOnly;
            }
        }

        public double FullMovieHeight
        {
            get
            {
                return fQTWindow == null ? 0 : fQTWindow.FullMovieHeight;
            }
        }

        public double FullMovieWidth
        {
            get
            {
                return fQTWindow == null ? 0 : fQTWindow.FullMovieWidth;
            }
        }

        public double ControllerBarHeight
        {
            get
            {
                return fQTWindow == null ? 0 : fQTWindow.ControllerBarHeight;
            }
        }

        public void Play()
        {
            if (fQTWindow != null)
            {
                fQTWindow.Play();
            }
        }

        /// <summary>
        /// Cleanup runs only when disposing is true, but the base class is always disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Cleanup();
            }
            base.Dispose(disposing);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            if (fQTWindow != null)
            {
                fQTWindow.ResizeView();
            }
            base.OnRenderSizeChanged(sizeInfo);
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            IntPtr windowHandle = IntPtr.Zero;

            // Actual sizes are truncated to whole pixels, so 120.7 becomes 120.
            int height = (int)ActualHeight;
            int width = (int)ActualWidth;

            // Creates a visible child window of class "static", with no extended style, at 0,0,
            // parented to hwndParent and identified by HOST_ID.
            windowHandle = Win32Func.CreateWindowEx(0x00000000, "static", "",                                                   //DWORD exStyle, LPCWSTR className, LPCWSTR windowName,
                 0x10000000 | 0x40000000 /* WS_VISIBLE | WS_CHILD */, 0, 0, height, width,                       //DWORD dwStyle, unsigned int x, unsigned int y, unsigned int width, unsigned int height,
                 hwndParent.Handle, (IntPtr)HOST_ID, IntPtr.Zero, IntPtr.Zero);                     //HWND hwndParent, HMENU hMenu, HINSTANCE hInstance, LPVOID lpParam);

            // MQTWindow receives the native handle before WPF is given it.
            fQTWindow.Init(windowHandle);

            return new HandleRef(this, windowHandle);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            // Destroys the native window that BuildWindowCore created.
            Win32Func.DestroyWindow(hwnd.Handle);
        }

        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Every message goes to the base handler unchanged.
            return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
        }

        protected override void OnWindowPositionChanged(Rect rcBoundingBox)
        {
            base.OnWindowPositionChanged(rcBoundingBox);
            if (fQTWindow != null)
            {
                fQTWindow.ResizeView();
            }
        }

        /// <summary>
        /// Serialises Cleanup, which can be reached from AppExit, Unloaded and Dispose.
        /// </summary>
        private readonly object padlock = new object();
        
        private void Cleanup()
        {
            // The lock I believe prevents any further access to the QTWindow once the view has been
            // closed, which prevents the occassional crash
            lock (padlock)
            {
                // The first call disposes the window and clears the field; any later call finds
                // null and does nothing.
                if (fQTWindow != null)
                {
                    fQTWindow.Dispose();
                    fQTWindow = null;
                }    
            }
        }
    }
}
