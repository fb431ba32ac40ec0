/*
 * Message handler that adds the signature headers from DigitalBrainClient to requests for gateway
 * hosts before passing them on; other requests are sent unchanged.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace IntelligentClass.CommonData.DigitalBrain
{
    public sealed class DigitalBrainClientHandler : HttpClientHandler
    {
        public DigitalBrainClientHandler() : base() { }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (DigitalBrainClient.IsGateway(request.RequestUri))
            {
                foreach (var item in await DigitalBrainClient.GetHeadersAsync(request.RequestUri, request.Method.Method))
                {
                    // Adding without validation keeps header format checks from rejecting the
                    // values; an empty header list leaves the request unsigned.
                    request.Headers.TryAddWithoutValidation(item.name, item.value);
                }
            }
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
