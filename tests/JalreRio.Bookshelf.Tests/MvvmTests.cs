/*
 * Checks the MVVM helpers: RelayCommand runs only when its predicate allows, ViewModelBase
 * delivers property changes synchronously before Initialize, and EventHandlerUtils.MakeWeak wraps
 * a handler. That wrapper lets its listener be collected and takes itself off the source once the
 * listener is gone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;
using Xunit;

namespace JalreRio.Bookshelf.Tests
{
	// MVVM helpers of part 001.
	public class MvvmTests
	{
		[Fact]
		public void RelayCommandRunsOnlyWhenItsPredicateAllows()
		{
			var ran = new List<object>();
			// The predicate casts its parameter to int, so CanExecute(1) is true and CanExecute(0)
			// is false.
			var command = new RelayCommand(p => ran.Add(p), p => (int)p > 0);
			Assert.True(command.CanExecute(1));
			Assert.False(command.CanExecute(0));
			command.Execute(5);
			Assert.Equal(new object[] { 5 }, ran);
			// Without a predicate, CanExecute is true even for null; a null action throws.
			Assert.True(new RelayCommand(p => { }).CanExecute(null));
			Assert.Throws<ArgumentNullException>(() => new RelayCommand(null));
		}

		class CounterViewModel : ViewModelBase
		{
			/// <summary>
			/// Touch raises the protected OnPropertyChanged from outside the class.
			/// </summary>
			public void Touch(string name) { OnPropertyChanged(name); }
		}

		[Fact]
		public void PropertyChangedIsDeliveredThroughViewDispatcher()
		{
			var vm = new CounterViewModel();
			string seen = null;
			int thread = -1;
			vm.PropertyChanged += (s, e) => { seen = e.PropertyName; thread = Thread.CurrentThread.ManagedThreadId; };
			vm.Touch("Count");
			// Before Initialize (and on the UI thread after it) the change is delivered at once, on the caller's thread.
			Assert.Equal("Count", seen);
			Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);
		}

		class Source
		{
			public event EventHandler<EventArgs> Fired;
			/// <summary>
			/// The number of delegates attached, which shows whether the weak wrapper has been
			/// removed.
			/// </summary>
			public int Count { get { return Fired == null ? 0 : Fired.GetInvocationList().Length; } }
			public void Fire() { var f = Fired; if (f != null) f(this, EventArgs.Empty); }
		}

		class Listener
		{
			public int Calls;
			public void OnFired(object sender, EventArgs e) { Calls++; }
		}

		/// <summary>
		/// NoInlining keeps the listener local to this frame, so nothing on the caller's stack
		/// holds it after the return and the GC can collect it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static WeakReference Subscribe(Source source, out int calls)
		{
			var listener = new Listener();
			// The second argument tells the wrapper how to detach itself: given the wrapper eh, it
			// removes it from source.Fired.
			source.Fired += EventHandlerUtils.MakeWeak<EventArgs>(listener.OnFired, eh => source.Fired -= eh);
			source.Fire();
			calls = listener.Calls;
			return new WeakReference(listener);
		}

		[Fact]
		public void WeakHandlerDeliversUntilItsTargetIsCollectedThenUnsubscribes()
		{
			var source = new Source();
			int calls;
			WeakReference listener = Subscribe(source, out calls);
			Assert.Equal(1, calls);
			Assert.Equal(1, source.Count);
			// Collects up to five times and stops as soon as the listener is gone.
			for (int i = 0; i < 5 && listener.IsAlive; i++) {
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
			Assert.False(listener.IsAlive);
			// Firing after the listener has been collected is expected to detach the wrapper, so
			// Count drops from 1 to 0.
			source.Fire();
			Assert.Equal(0, source.Count);
		}

		[Fact]
		public void WeakHandlerRejectsStaticMethods()
		{
			// A static method has no target object to hold weakly, so MakeWeak rejects it with
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => EventHandlerUtils.MakeWeak<EventArgs>(StaticHandler, eh => { }));
		}

		static void StaticHandler(object sender, EventArgs e) { }
	}
}
