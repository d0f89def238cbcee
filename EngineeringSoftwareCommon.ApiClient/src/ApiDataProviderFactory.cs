using EngineeringSoftwareCommon.GroupIdentityClient;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace EngineeringSoftwareCommon.ApiClient;

/// <summary>
/// Base class for API Data Provider factories
/// </summary>
/// <typeparam name="T">Type of the Api client</typeparam>
public abstract class ApiDataProviderFactory<T> : IApiDataProviderFactory<T>
{
	/// <summary>
	/// Create an instance of a data provider
	/// </summary>
	/// <param name="serverUrl">The URL of the server</param>
	/// <param name="httpClient">An HttpClient with the right authentication</param>
	/// <returns>A ready to use data provider</returns>
	public abstract T CreateClient(string serverUrl, HttpClient httpClient);

	/// <summary>
	/// Create a new instance of an <see cref="ApiDataProviderFactory{T}"/>
	/// </summary>
	/// <param name="serverUrl">The URL of the server this <see cref="ApiDataProviderFactory{T}"/> will connect to</param>
	/// <param name="identityProvider">A provider for access tokens used to authenticate <see cref="CreateClientAsync(CancellationToken)"/> calls</param>
	protected ApiDataProviderFactory(string serverUrl, IAccessTokenProvider identityProvider)
	{
		_serverUrl = serverUrl ?? throw new ArgumentNullException(nameof(serverUrl));
		_identityProvider = identityProvider ?? throw new ArgumentNullException(nameof(identityProvider));
	}

	/// <summary>
	/// The URL of the server this <see cref="ApiDataProviderFactory{T}"/> will connect to
	/// </summary>
	protected readonly string _serverUrl;

	private readonly IAccessTokenProvider _identityProvider;

	/// <summary>
	/// Creates a data provider
	/// </summary>
	/// <returns>The new data provider</returns>
	public async Task<T> CreateClientAsync(CancellationToken cancellationToken = default)
	{
		// Get authenticated with server and set the bearer token
		HttpClient httpClient = new();

		string token = await _identityProvider.GetAccessTokenAsync(cancellationToken);

		if (!string.IsNullOrEmpty(token))
		{
			// Add to headers
			httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
			return CreateClient(_serverUrl, httpClient);
		}
		else
			throw new AuthenticationException("Could not find token for authorization!");
	}

	/// <summary>
	/// Wraps <paramref name="queryFunc"/> in a call to <see cref="CreateClientAsync(CancellationToken)"/>.
	/// </summary>
	/// <typeparam name="T2">Return type of the <paramref name="queryFunc"/> method</typeparam>
	/// <param name="queryFunc">Function that uses a data provider to work with the server</param>
	/// <returns>The resultof <paramref name="queryFunc"/>.</returns>
	public async Task<T2> WithProviderAsync<T2>(Func<T, Task<T2>> queryFunc, CancellationToken cancellationToken = default)
	{
		T dataProvider = await CreateClientAsync(cancellationToken);
		return await queryFunc.Invoke(dataProvider);
	}
}
