namespace DriveMaker
{
    /// <summary>
    /// A combo box entry: the shown text and the value stored for it.
    /// </summary>
    public class ComboBoxItem
    {
        public string Text;
        public string Value;

        public ComboBoxItem(string text, string value)
        {
            Text = text;
            Value = value;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
