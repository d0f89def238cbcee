/*
 * Buffers every item of an async sequence into a list, in order, finishing only when the sequence
 * ends; no cancellation token is taken.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Installer.Client.Core.Extensions;

public static class AsyncEnumerableExtension
{
    public static async Task<List<T>> ToListAsync<T>(this IAsyncEnumerable<T> items)
    {
        var evaluatedItems = new List<T>();
        await foreach (var item in items)
        {
            evaluatedItems.Add(item);
        }
        return evaluatedItems;
    }
}
