/*
 * A WPF user control whose layout is loaded from a XAML resource by Application.LoadComponent when
 * the constructor calls InitializeComponent. A _contentLoaded flag keeps later calls from loading
 * it again. For UI automation, the control supplies its own peer, which passes the view and a
 * fixed name to ViewAutomationPeer.
 */
#pragma warning disable 1591

namespace JalreRio.Bookshelf.View {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// GeneralPreferencesView
    /// </summary>
    public class GeneralPreferencesView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Set before the load starts, so any repeated InitializeComponent call returns without
        /// reloading the XAML.
        /// </summary>
        private bool _contentLoaded;

        public GeneralPreferencesView() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Automation clients get this control-specific peer in place of the default one.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GeneralPreferencesViewAutomationPeer(this);
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/JalreRio.Bookshelf;component/view/generalpreferencesview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\view\GeneralPreferencesView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // No named elements or events are wired here; the method only marks the content as
            // loaded.
            this._contentLoaded = true;
        }
    }
}

namespace JalreRio.Bookshelf.View {
    public class GeneralPreferencesViewAutomationPeer : ViewAutomationPeer {
        public GeneralPreferencesViewAutomationPeer(GeneralPreferencesView view) : base(view, "GeneralPreferencesView") { }
    }
}
