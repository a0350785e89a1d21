// Stand-in for the phone's system web view: the real Blazor WebViewManager, whose page is a browser tab
// connected over a WebSocket (the bridge script gives blazor.webview.js its window.external pair).
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Extensions.FileProviders;

namespace PhoneHost;

sealed class BrowserWebViewManager(IServiceProvider services, Uri baseUri, IFileProvider files, string hostPage)
    : WebViewManager(services, Microsoft.AspNetCore.Components.Dispatcher.CreateDefault(), baseUri, files, new JSComponentConfigurationStore(), hostPage)
{
    public const string Bridge = """
        <script>(() => {
          const ws = new WebSocket(location.origin.replace(/^http/, 'ws') + '/_phone'), queue = [];
          let receive;
          window.external = { sendMessage: m => ws.readyState === 1 ? ws.send(m) : queue.push(m), receiveMessage: f => receive = f };
          ws.onopen = () => queue.splice(0).forEach(m => ws.send(m));
          ws.onmessage = e => receive && receive(e.data);
          addEventListener('load', () => Blazor.start());
        })();</script>

        """;

    readonly Uri _baseUri = baseUri;
    WebSocket? _socket;
    Task _sending = Task.CompletedTask;

    // The browser loads pages itself (a forced load reconnects and attaches the new page).
    protected override void NavigateCore(Uri absoluteUri) { }

    protected override void SendMessage(string message)
    {
        // Until a browser tab has connected there is no socket, so messages from the app are
        // dropped, not queued. Sends are chained so that each frame finishes before the next one
        // starts.
        if (_socket is not { } socket) return;
        var bytes = Encoding.UTF8.GetBytes(message);
        lock (this) _sending = _sending.ContinueWith(_ => socket.SendAsync(bytes, WebSocketMessageType.Text, true, default)).Unwrap();
    }

    public async Task ServeAsync(HttpContext ctx)
    {
        if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
        using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
        // Each new tab replaces the socket, so only the latest tab receives output.
        _socket = socket;
        var buffer = new byte[64 * 1024];
        using var text = new MemoryStream();
        try
        {
            while (true)
            {
                var r = await socket.ReceiveAsync(buffer, ctx.RequestAborted);
                if (r.MessageType == WebSocketMessageType.Close) break;
                text.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                MessageReceived(_baseUri, Encoding.UTF8.GetString(text.GetBuffer(), 0, (int)text.Length));
                text.SetLength(0);
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException) { } // tab closed or reloaded
    }
}
