/*
 * Reads one complete text message from a client WebSocket, gathering its frames in a memory stream
 * until EndOfMessage, and decodes it as UTF-8.
 */
using System.Net.WebSockets;
using System.Text;

namespace BELVEMEX.AI.Enterprise.MarketData.Client;

public static class WebSocketText
{
    /// <summary>One whole text message, its fragments joined; null once the peer closes.</summary>
    public static async Task<string?> ReceiveAsync(ClientWebSocket socket, byte[] buffer, CancellationToken cancellationToken)
    {
        using var message = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, cancellationToken).ConfigureAwait(false);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                return null;
            }

            message.Write(buffer, 0, result.Count);
        }
        while (!result.EndOfMessage);

        // GetBuffer returns the stream's backing array, which can be longer than the data, so only
        // Length bytes are decoded.
        return Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
    }
}
