using System;
using System.Windows.Input;

namespace JalreRio.Mvvm {
	/// <summary>
	/// A parameter-enabled ICommand object which key off static methods to operate.
	/// </summary>
	public class RelayCommand : ICommand, IDisposable {
		#region Members

		private Action<object> fExecute;

		/// <summary>
		/// Reference to bound method
		/// </summary>
		private Predicate<object> fCanExecute;

		#endregion Members

		#region Constructor

		/// <summary>
		/// Create a new RelayCommand with lambda
		/// </summary>
		public RelayCommand(Action<object> execute) : this(execute, null) { }

		/// <summary>
		/// Create a new RelayCommand with a lambda
		/// </summary>
		public RelayCommand(Action<object> execute, Predicate<object> canExecute) {
			if (execute == null) throw new ArgumentNullException();
			this.fExecute = execute;
			this.fCanExecute = canExecute;
		}

		#endregion Constructor

		#region ICommand Members

		/// <summary>
		/// Determine if this ICommand can execute
		/// </summary>
		/// <param name="parameter">The parameter to run with</param>
		/// <returns>True if we can execute, false otherwise</returns>
		public bool CanExecute(object parameter) { return fCanExecute == null || this.fCanExecute(parameter); }

		/// <summary>
		/// Raised when the CommandManager suggests that the ability to execute may have changed.
		/// </summary>
		public event EventHandler CanExecuteChanged {
			// Handlers go to CommandManager.RequerySuggested, so re-evaluation follows WPF's
			// requery cycle; this class never raises the event itself.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		/// <summary>
		/// Executes this ICommand
		/// </summary>
		/// <param name="parameter">The parameter to run with</param>
		public void Execute(object parameter) { this.fExecute(parameter); }

		#endregion ICommand Members

		#region IDisposable Members
		
		/// <summary>
		/// Release resources
		/// </summary>
		public void Dispose() {
			// After Dispose, CanExecute returns true and Execute throws NullReferenceException.
			this.fExecute = null;
			this.fCanExecute = null;
		}

		#endregion IDisposable Members
	}
}
