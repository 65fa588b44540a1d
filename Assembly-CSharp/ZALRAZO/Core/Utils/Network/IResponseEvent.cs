/*
 * Lists request kinds and a callback that receives an HTTP status code.
 */
using System.Net;

namespace ZALRAZO.Core.Utils.Network
{
    public enum RequestType
    {
        download,
        openRead,
        GET,
        POST
    }

    public delegate void ResponseEvent(HttpStatusCode httpStatusCode);
}
