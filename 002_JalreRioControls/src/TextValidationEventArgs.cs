namespace JalreRio.Controls
{
    /// <summary>
    /// Carries the text to be validated and receives the validation result.
    /// </summary>
    public class TextValidationEventArgs
    {
        private string fValue;

        public TextValidationEventArgs(string val)
        {
            fValue = val;
            // HasError starts false, so a handler only sets it to keep focus on invalid text.
            HasError = false;
        }

        public string Value
        {
            get { return fValue; }
        }

        public bool HasError { get; set; }
    }
}
