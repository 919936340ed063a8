namespace JalreRio.Bookshelf.View
   {
   using System.Runtime.CompilerServices;
   using System.Windows;
   using System.Windows.Automation.Peers;
   using System.Windows.Controls;

   /// <summary>
   ///     Interaction logic for SyncingPreferencesView.xaml
   /// </summary>
   public partial class SyncingPreferencesView : UserControl
      {
      #region Constructors and Destructors

      /// <summary>
      ///     Initializes a new instance of the <see cref="SyncingPreferencesView" /> class.
      /// </summary>
      public SyncingPreferencesView()
         {
         // Must run first: it loads the layout from the markup, so no named child exists before
         // it.
         this.InitializeComponent();
         }

      #endregion

      #region Public Methods

      /// <summary>
      ///     The on create automation peer.
      /// </summary>
      /// <returns>
      ///     The <see cref="AutomationPeer" />.
      /// </returns>
      protected override AutomationPeer OnCreateAutomationPeer()
         {
         // Returns a custom peer so accessibility tools see this view as its own element; without
         // the override WPF would supply the default UserControl peer.
         return new SyncingPreferencesViewAutomationPeer(this);
         }

      #endregion
      }
   }
