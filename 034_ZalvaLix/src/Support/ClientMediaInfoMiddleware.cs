/*
 * Reads client media info as JSON from the X-briritor-media-info request header and stores it in
 * MediaInfoAccessor before the rest of the pipeline runs.
 */
using TalleRia.Support;
using MibeNor.Model.Request;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System.Linq;

namespace ZalvaLix.Support
{
    public class ClientMediaInfoMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly MediaInfoAccessor _mediaInfoAccessor;

        public ClientMediaInfoMiddleware(RequestDelegate next, MediaInfoAccessor mediaInfoAccessor)
        {
            this._next = next;
            _mediaInfoAccessor = mediaInfoAccessor;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            var mediaInfo = context.Request.Headers["X-briritor-media-info"];

            ClientMediaModel? clientInfo = null;
            // A missing header yields StringValues.Empty. With several header values only the
            // first is deserialized, and invalid JSON leaves the value null.
            if (mediaInfo != StringValues.Empty)
            {
                try
                {
                    clientInfo = JsonConvert.DeserializeObject<ClientMediaModel>(mediaInfo.First());
                }
                catch
                {
                    // normally,  the object passed to the server cannot fail deserialization.
                }
            }

            // Assigned on every request, even when null, so any earlier value is always replaced.
            _mediaInfoAccessor.Value = clientInfo;

            await _next.Invoke(context);
        }
    }
}
