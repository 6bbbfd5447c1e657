// Stand-in for the ModernHttpClient package, which no registry serves: the handler is the
// framework's own HttpClientHandler.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
