/*
 * Captures one UI dispatcher on the first Initialize call and runs actions on it: inline when
 * already on its thread or before Initialize, otherwise queued without waiting.
 */
using System;
using System.Windows.Threading;

namespace JalreRio.Mvvm {
    public static class ViewDispatcher {
        public static Dispatcher CurrentDispatcher {
            get;
            private set;
        }

        public static void Initialize() {
            if (CurrentDispatcher != null)
                return; //Already initialized (Cannot be changed)
            CurrentDispatcher = Dispatcher.CurrentDispatcher;
        }

        public static void BeginInvoke(Action action) {
            if (CurrentDispatcher == null || CurrentDispatcher.CheckAccess())
                action.Invoke();
            else
                CurrentDispatcher.BeginInvoke(action);
        }
    }
}
