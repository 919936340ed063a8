/*
 * Base view model that raises PropertyChanged through ViewDispatcher, so handlers run on the UI
 * dispatcher's thread, and exposes a lazily built close command routed to overridable hooks.
 * ObservableHelper turns a lambda such as x => x.Name into event args naming that property.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

namespace JalreRio.Mvvm {
	public class ViewModelBase : INotifyPropertyChanged {
		#region Members
		private RelayCommand fCloseCommand;
		#endregion	Members


		#region Message Handling

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName) {
			// Copying the delegate to a local fixes the handler list at raise time; handlers added
			// before a queued call runs are not invoked.
			var pc = PropertyChanged;
			if (pc != null)
				ViewDispatcher.BeginInvoke(() => {
					pc(this, new PropertyChangedEventArgs(propertyName));
				});
		}

		protected void NotifyPropertyChanged(PropertyChangedEventArgs ea) {
			var pc = PropertyChanged;
			if (pc != null)
				ViewDispatcher.BeginInvoke(() => {
					pc(this, ea);
				});
		}

		#endregion MessageHandling


		#region virtual methods
		/// <summary>
		/// With Conditional("DEBUG"), calls to this method are dropped from callers compiled
		/// without DEBUG.
		/// </summary>
		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		public void VerifyPropertyName(string propertyName) {
			// Verify that the property name matches a real,
			// public, instance property on this object.
			if (TypeDescriptor.GetProperties(this)[propertyName] == null) {
				string msg = "Invalid property name: " + propertyName;
				// The flag defaults to false with a private setter, so only an override returning
				// true makes a bad name throw.
				if (this.ThrowOnInvalidPropertyName)
					throw new Exception(msg);
			}
		}

		protected virtual bool ThrowOnInvalidPropertyName {
			get;
			private set;
		}

		#endregion


		#region Command Functions

		public ICommand CloseCommand {
			get {
				// Built once on first read; CanExecute asks OnViewCanClose and Execute calls
				// OnViewClosed, both ignoring the parameter.
				if (fCloseCommand == null) 
					fCloseCommand = new RelayCommand(param => this.OnViewClosed(), param => this.OnViewCanClose());
				return fCloseCommand;
			}
		}

		#endregion Command Fucntions

		#region Close Views

		protected virtual void OnViewClosed() { }
		protected virtual bool OnViewCanClose() { return true; }

		#endregion Close Views
	}


	/// <summary>
	/// Useful methods for easily using observables
	/// </summary>
	public static class ObservableHelper {
		/// <summary>
		/// Create a property change event argument from a specified property expression
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="propertyExpression"></param>
		/// <returns></returns>
		public static PropertyChangedEventArgs CreateArgs<T>(System.Linq.Expressions.Expression<Func<T, object>> propertyExpression) {
			System.Linq.Expressions.MemberExpression memberExpression;
			// A value-type property such as an int is boxed to object, wrapping the access in a
			// Convert UnaryExpression whose operand holds the member.
			if (propertyExpression.Body is System.Linq.Expressions.UnaryExpression) {
				var unaryExpression = (System.Linq.Expressions.UnaryExpression)propertyExpression.Body;
				memberExpression = (System.Linq.Expressions.MemberExpression)unaryExpression.Operand;
			} else memberExpression = (System.Linq.Expressions.MemberExpression)propertyExpression.Body;
			System.Reflection.PropertyInfo info = memberExpression.Member as System.Reflection.PropertyInfo;
			return new PropertyChangedEventArgs(info.Name);
		}
	}
}
