using System.Collections.ObjectModel;
using System.Windows.Data;

namespace Installer.Client.Converter
{
    /// <summary>
    /// Value converter collection.
    /// </summary>
    /// <seealso cref="System.Collections.ObjectModel.Collection{System.Windows.Data.IValueConverter}" />
    public sealed class ValueConverterCollection : Collection<IValueConverter>
    {
    }
}
