namespace Installer.Client.Converter.ValueConverter
{
    /// <summary>
    /// A combo box entry: the enum value and its description
    /// </summary>
    public class ComboBoxCustomValue
    {
        public ComboBoxCustomValue(int value, string description)
        {
            Value = value;
            Description = description;
        }

        public int Value { get; }

        public string Description { get; }
    }
}
