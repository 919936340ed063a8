/*
 * Spin control that selects one string from a read-only list by index. SelectedIndex is coerced
 * into the range 0 to Count-1, or to -1 when the list is empty. Its change callback first notifies
 * any automation peer, then raises SelectedIndexChanged, and only then copies the matching item
 * into ValueString, whose own change raises ValueStringChanged. Up and Down keys run class
 * commands that step the index, leaving clamping to coercion. When the template supplies an
 * editable text box, its text is committed to ValueString on lost focus, and focus is held in the
 * box while validation reports an error.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalreRio.Controls
{
    /// <summary>
    /// Spin control that selects one string out of a read-only list of items.
    /// </summary>
    [TemplatePart(Name = PART_EditableTextBox, Type = typeof(TextBox))]
    public class DomainUpDown : Control
    {
        /// <summary>
        /// OnApplyTemplate looks this name up; if the part is missing or is not a TextBox, all text
        /// box handling is skipped.
        /// </summary>
        internal const string PART_EditableTextBox = "PART_EditableTextBox";
        private const int DefaultSelectedIndex = 0;

        public static readonly DependencyProperty ItemsProperty;
        public static readonly DependencyProperty SelectedIndexProperty;
        public static readonly DependencyProperty ValueStringProperty;
        public static readonly DependencyProperty IsEditableProperty;

        public static readonly RoutedEvent SelectedIndexChangedEvent;
        public static readonly RoutedEvent ValueStringChangedEvent;

        private static RoutedCommand fIncreaseCommand;
        private static RoutedCommand fDecreaseCommand;

        private TextBox fTextBox;

        static DomainUpDown()
        {
            // Items has no change callback, so replacing the list does not itself update
            // SelectedIndex or ValueString.
            ItemsProperty = DependencyProperty.RegisterAttached("Items", typeof(ReadOnlyCollection<string>), typeof(DomainUpDown), new PropertyMetadata((PropertyChangedCallback)null));
            SelectedIndexProperty = DependencyProperty.RegisterAttached("SelectedIndex", typeof(int), typeof(DomainUpDown), new PropertyMetadata(DefaultSelectedIndex, new PropertyChangedCallback(OnSelectedIndexChanged), new CoerceValueCallback(CoerceSelectedIndex)));
            // The validate callback rejects null, so assigning null to ValueString fails instead
            // of storing it.
            ValueStringProperty = DependencyProperty.RegisterAttached("ValueString", typeof(string), typeof(DomainUpDown), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnValueStringChanged), new CoerceValueCallback(CoerceValueString)), new ValidateValueCallback(ValidateValueString));
            // Editing is allowed by default.
            IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(DomainUpDown), new UIPropertyMetadata(true));

            // Both events bubble, so a parent element can handle changes from any DomainUpDown
            // inside it.
            SelectedIndexChangedEvent = EventManager.RegisterRoutedEvent("SelectedIndexChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(DomainUpDown));
            ValueStringChangedEvent = EventManager.RegisterRoutedEvent("ValueStringChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(DomainUpDown));

            InitializeCommands();

            // Passing true for handled events means the handler still runs when a child such as
            // the text box has already handled the mouse down.
            EventManager.RegisterClassHandler(typeof(DomainUpDown), Mouse.MouseDownEvent, new MouseButtonEventHandler(OnMouseButtonDown), true);

            // Points default style lookup at this type so a theme style for DomainUpDown supplies
            // the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DomainUpDown), new FrameworkPropertyMetadata(typeof(DomainUpDown)));
        }

        public DomainUpDown()
        {
        }

        #region Properties

        /// <summary>
        /// Returns -1 for a null or empty list and 0 otherwise; the automation peer reports this as
        /// its range minimum.
        /// </summary>
        public int Minimum
        {
            get
            {
                if (Items == null || Items.Count == 0)
                    return -1;
                return 0;
            }
        }

        /// <summary>
        /// Count-1, so three items give 2, and an empty list gives -1 like a null one.
        /// </summary>
        public int Maximum
        {
            get
            {
                if (Items == null)
                    return -1;
                return Items.Count - 1;
            }
        }

        public ReadOnlyCollection<string> Items
        {
            get { return (ReadOnlyCollection<string>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Because ValueString is updated last, SelectedIndexChanged handlers still read the old
        /// ValueString.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DomainUpDown control = (DomainUpDown)obj;
            int oldValue = (int)args.OldValue;
            int newValue = (int)args.NewValue;

            // FromElement yields a peer only once automation has created one, so without a client
            // this step is skipped.
            DomainUpDownAutomationPeer peer = UIElementAutomationPeer.FromElement(control) as DomainUpDownAutomationPeer;
            if (peer != null)
                peer.RaiseSelectedIndexChangedEvent(oldValue, newValue);

            RoutedPropertyChangedEventArgs<int> e = new RoutedPropertyChangedEventArgs<int>(oldValue, newValue, SelectedIndexChangedEvent);
            control.OnSelectedIndexChanged(e);
            control.updateValueString();
        }

        protected virtual void OnSelectedIndexChanged(RoutedPropertyChangedEventArgs<int> args)
        {
            RaiseEvent(args);
        }

        private static object CoerceSelectedIndex(DependencyObject element, object value)
        {
            int index = (int)value;
            DomainUpDown control = (DomainUpDown)element;
            index = control.CoerceSelectedIndex(index);
            return index;
        }

        /// <summary>
        /// Clamps into range: with three items, 5 becomes 2 and -4 becomes 0; with no items every
        /// value becomes -1. Stepping past either end therefore coerces back to the current index,
        /// which raises no change.
        /// </summary>
        protected virtual int CoerceSelectedIndex(int val)
        {
            if (Items == null || Items.Count == 0)
                val = -1;
            else
                val = Math.Max(0, Math.Min(Maximum, val));
            return val;
        }

        public string ValueString
        {
            get { return (string)GetValue(ValueStringProperty); }
            set { SetValue(ValueStringProperty, value); }
        }

        private void updateValueString()
        {
            // An index of -1 maps to an empty string, keeping ValueString valid for the validate
            // callback.
            string text = IndexToString(SelectedIndex);
            SetValue(ValueStringProperty, text);
        }

        protected virtual string IndexToString(int value)
        {
            // With null Items, Maximum is -1, so this test also prevents indexing into a null
            // list.
            if (value >= 0 && value <= Maximum)
                return Items[value];
            return string.Empty;
        }

        /// <summary>
        /// The base handling only raises the event; SelectedIndex is not recomputed from a new
        /// ValueString.
        /// </summary>
        private static void OnValueStringChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DomainUpDown control = (DomainUpDown)obj;
            string oldValue = (string)args.OldValue;
            string newValue = (string)args.NewValue;

            RoutedPropertyChangedEventArgs<string> e = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue, ValueStringChangedEvent);
            control.OnValueStringChanged(e);
        }

        protected virtual void OnValueStringChanged(RoutedPropertyChangedEventArgs<string> args)
        {
            RaiseEvent(args);
        }

        private static object CoerceValueString(DependencyObject element, object value)
        {
            string text = (string)value;
            return text;
        }

        private static bool ValidateValueString(object value)
        {
            // The as-cast makes non-string values fail validation the same way null does.
            string text = value as string;
            if (text == null)
                return false;
            return true;
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        #endregion

        #region Events

        public event RoutedPropertyChangedEventHandler<int> SelectedIndexChanged
        {
            add { AddHandler(SelectedIndexChangedEvent, value); }
            remove { RemoveHandler(SelectedIndexChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<string> ValueStringChanged
        {
            add { AddHandler(ValueStringChangedEvent, value); }
            remove { RemoveHandler(ValueStringChangedEvent, value); }
        }

        /// <summary>
        /// When anything subscribes, TextHasError asks it instead of the text box's binding
        /// validation.
        /// </summary>
        public event TextValidationEventHandler TextValidation;

        #endregion

        #region Commands

        public static RoutedCommand IncreaseCommand
        {
            get { return fIncreaseCommand; }
        }

        public static RoutedCommand DecreaseCommand
        {
            get { return fDecreaseCommand; }
        }

        /// <summary>
        /// Class bindings apply to every instance, so each DomainUpDown answers the Up and Down
        /// keys without per-instance setup.
        /// </summary>
        private static void InitializeCommands()
        {
            fIncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(DomainUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(DomainUpDown), new CommandBinding(fIncreaseCommand, OnIncreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(DomainUpDown), new InputBinding(fIncreaseCommand, new KeyGesture(Key.Up)));

            fDecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(DomainUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(DomainUpDown), new CommandBinding(fDecreaseCommand, OnDecreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(DomainUpDown), new InputBinding(fDecreaseCommand, new KeyGesture(Key.Down)));
        }

        private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DomainUpDown control = sender as DomainUpDown;
            if (control != null)
                control.OnIncrease();
        }

        private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DomainUpDown control = sender as DomainUpDown;
            if (control != null)
                control.OnDecrease();
        }

        protected virtual void OnIncrease()
        {
            // No bounds check here; coercion clamps the result, so pressing Up on the last item
            // leaves it selected.
            SelectedIndex += 1;
        }

        protected virtual void OnDecrease()
        {
            // Decreasing from 0 gives -1, which coercion turns back into 0 when items exist.
            SelectedIndex -= 1;
        }

        #endregion

        public void SelectAll()
        {
            // Without a template text box this does nothing.
            if (fTextBox != null)
                fTextBox.SelectAll();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new DomainUpDownAutomationPeer(this);
        }

        private static void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            DomainUpDown control = (DomainUpDown)sender;

            // take focus when the user clicks anywhere on the control
            if (!control.IsKeyboardFocusWithin)
                e.Handled = control.Focus() || e.Handled;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            object part = Template.FindName(PART_EditableTextBox, this);

            // Unhooks the previous text box before replacing it, so a new template does not leave
            // handlers on an old box.
            DetachTextBoxEvents();

            if (part is TextBox)
            {
                fTextBox = (TextBox)part;
                AttachTextBoxEvents();
                return;
            }

            fTextBox = null;
        }

        #region TextBox Handling

        private void AttachTextBoxEvents()
        {
            if (fTextBox == null)
                return;

            fTextBox.PreviewTextInput += OnTextBoxPreviewTextInput;
            fTextBox.PreviewLostKeyboardFocus += OnTextBoxPreviewLostFocus;
            fTextBox.LostFocus += OnTextBoxLostFocus;
        }

        private void DetachTextBoxEvents()
        {
            if (fTextBox == null)
                return;

            fTextBox.PreviewTextInput -= OnTextBoxPreviewTextInput;
            fTextBox.PreviewLostKeyboardFocus -= OnTextBoxPreviewLostFocus;
            fTextBox.LostFocus -= OnTextBoxLostFocus;
        }

        /// <summary>
        /// Handling the preview event cancels the focus move, and selecting all the text lets the
        /// user retype it.
        /// </summary>
        private void OnTextBoxPreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // keep the focus in the text box while its text is invalid
            if (TextHasError())
            {
                e.Handled = true;
                fTextBox.SelectAll();
            }
        }

        private void OnTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled stops typed characters from reaching the text box when
            // editing is off.
            if (!IsEditable)
                e.Handled = true;
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Commits the typed text without checking it against Items or changing SelectedIndex.
            if (IsEditable)
                ValueString = fTextBox.Text;
        }

        private bool TextHasError()
        {
            bool hasError;
            TextValidationEventHandler handler = TextValidation;

            // Every subscriber gets the same args object, so the HasError value left after the
            // last one runs decides the result.
            if (handler != null)
            {
                TextValidationEventArgs args = new TextValidationEventArgs(fTextBox.Text);
                handler(this, args);
                hasError = args.HasError;
            }
            else
            {
                // Falls back to validation errors from bindings on the text box itself.
                hasError = Validation.GetHasError(fTextBox);
            }

            return hasError;
        }

        #endregion

        public delegate void FocusDelegate();

        /// <summary>
        /// Signature of the TextValidation event; subscribers set HasError on the args to block
        /// focus leaving the box.
        /// </summary>
        public delegate void TextValidationEventHandler(object sender, TextValidationEventArgs e);
    }
}
