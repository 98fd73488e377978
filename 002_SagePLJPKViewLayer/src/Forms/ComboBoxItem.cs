/*
 * Pairs display text with a typed value for combo box entries. The generic base keeps both
 * mutable, and its constructors chain to the two-argument one, so omitted parts get type defaults.
 */
namespace Sage.PL.JPK.ViewLayer.Forms
{
    public abstract class ComboBoxItem<T>
    {
        private string text;

        private T value;

        public string Text
        {
            get { return text; }
            set { this.text = value; }
        }

        public T Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public ComboBoxItem(string text, T value)
        {
            this.text = text;
            this.value = value;
        }

        public ComboBoxItem(string text)
            : this(text, default(T))
        {
        }

        public ComboBoxItem()
            : this(default(string), default(T))
        {
        }
    }
    public class IdentifierTypeItem : ComboBoxItem<ApplicationLayer.Interface.TaxIdentifierType>
    {
        public IdentifierTypeItem(string text, ApplicationLayer.Interface.TaxIdentifierType value)
        {
            this.Text = text;
            this.Value = value;
        }
    }
}
