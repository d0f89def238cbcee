/*
 * Fetches the latest news feed through the download service and maps the returned data into a
 * sequence of NewsFeedViewModel items with AutoMapper.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Installer.Client.Services.Download;
using Installer.Core.DTO;

namespace Installer.Client.ViewModel.News
{
    public class NewsRepository
    {
        public NewsRepository(IMapper mapper, IDownloadService downloadService)
        {
            // Null dependencies fail here, at construction, rather than later inside
            // GetLatestNewsAsync.
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
        }

        public async Task<IEnumerable<NewsFeedViewModel>> GetLatestNewsAsync(CancellationToken cancellationToken)
        {
            var dto = await _downloadService.GetLatestNewsFeedAsync(cancellationToken);
            // AutoMapper needs a configured map from the returned data type to NewsFeedViewModel,
            // or this call throws at runtime.
            return _mapper.Map<IEnumerable<NewsFeedViewModel>>(dto);
        }

        #region Fields

        private IMapper _mapper;
        private IDownloadService _downloadService;

        #endregion
        
    }
}
