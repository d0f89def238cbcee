using System;
using System.Threading;
using System.Threading.Tasks;

namespace EngineeringSoftwareCommon.ApiClient;

/// <summary>
/// Interface for API Data Provider factories
/// <para>Design-Time factories intended to create run-time instances of type <typeparamref name="T1"/></para>
/// </summary>
/// <typeparam name="T1">A API Data Provider type</typeparam>
public interface IApiDataProviderFactory<T1>
{
    /// <summary>
    /// Wraps <paramref name="queryFunc"/> in a call to <see cref="CreateClientAsync(CancellationToken)"/>.
    /// </summary>
    /// <typeparam name="T2">Return type of the <paramref name="queryFunc"/> method</typeparam>
    /// <param name="queryFunc">Function that uses a data provider to work with the server</param>
    /// <returns>The resultof <paramref name="queryFunc"/>.</returns>
    Task<T2> WithProviderAsync<T2>(Func<T1, Task<T2>> queryFunc, CancellationToken cancellationToken = default);

	/// <summary>
	/// Creates a data provider
	/// </summary>
	/// <returns>The new data provider</returns>
	Task<T1> CreateClientAsync(CancellationToken cancellationToken = default);
}
