/*
 * True for a null sequence or one with no elements; Any may start enumerating it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Installer.Client.Core.Extensions;

public static class IEnumerableExtension
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> list)
    {
        return list == null || !list.Any();
    }
}
