/*
 * Exposes a DomainUpDown to automation clients through the range value pattern, using the item
 * index as the value. Minimum, Maximum and Value read the owner's Minimum, Maximum and
 * SelectedIndex, so an empty list reports a range of -1 to -1. SetValue checks the range and then
 * assigns SelectedIndex, which the owner still coerces. The owner calls
 * RaiseSelectedIndexChangedEvent from its index change callback so clients see value changes.
 */
using System;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace JalreRio.Controls
{
    /// <summary>
    /// Exposes a DomainUpDown to UI automation as a range value.
    /// </summary>
    public class DomainUpDownAutomationPeer : FrameworkElementAutomationPeer, IRangeValueProvider
    {
        public DomainUpDownAutomationPeer(DomainUpDown control)
            : base(control)
        {
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            // Returning the peer itself makes it the provider for the range value pattern.
            if (patternInterface == PatternInterface.RangeValue)
                return this;
            return base.GetPattern(patternInterface);
        }

        protected override string GetClassNameCore()
        {
            return "DomainUpDown";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Spinner;
        }

        private DomainUpDown MyOwner
        {
            get { return (DomainUpDown)Owner; }
        }

        internal void RaiseSelectedIndexChangedEvent(int oldValue, int newValue)
        {
            // Indices are sent as doubles because the pattern's Value property is a double.
            RaisePropertyChangedEvent(RangeValuePatternIdentifiers.ValueProperty, (double)oldValue, (double)newValue);
        }

        #region IRangeValueProvider Members

        bool IRangeValueProvider.IsReadOnly
        {
            // A disabled control reports read-only, matching the check in SetValue.
            get { return !IsEnabled(); }
        }

        double IRangeValueProvider.LargeChange
        {
            // Large and small changes are both one item.
            get { return 1d; }
        }

        double IRangeValueProvider.Maximum
        {
            get { return MyOwner.Maximum; }
        }

        double IRangeValueProvider.Minimum
        {
            get { return MyOwner.Minimum; }
        }

        void IRangeValueProvider.SetValue(double value)
        {
            if (!IsEnabled())
                throw new ElementNotEnabledException();

            // Converting a NaN or infinite double to decimal throws OverflowException before the
            // range check.
            decimal index = (decimal)value;
            // With three items, 2.5 fails this check, while 1.6 passes and is truncated to index 1
            // below.
            if (index < MyOwner.Minimum || index > MyOwner.Maximum)
                throw new ArgumentOutOfRangeException("value");

            MyOwner.SelectedIndex = (int)index;
        }

        double IRangeValueProvider.SmallChange
        {
            get { return 1d; }
        }

        double IRangeValueProvider.Value
        {
            get { return MyOwner.SelectedIndex; }
        }

        #endregion
    }
}
