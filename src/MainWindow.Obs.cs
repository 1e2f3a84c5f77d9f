/*
 * The OBS WebSocket v5 helpers that ApplyPresetToObs calls, the Raw bypass, and the exit path that
 * purges StreamTune's filters from OBS. Frames are written and read by hand on the same raw
 * TcpClient stream that ApplyPresetToObs opens: client frames are masked (RFC 6455), server frames
 * are not.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;

namespace StreamTunePro
{
    public partial class MainWindow : Window
    {
        // The six filters ApplyPresetToObs creates on the mic, and the one it creates on the
        // desktop-audio source.
        private static readonly string[] MicFilterNames =
        {
            "0. AI Noise Suppression (RNNoise)", "0b. Deep Clean (RNNoise x2)", "1. Studio Noise Gate",
            "2. Studio Vocal EQ", "3. Broadcast Compressor", "4. Hard Limiter"
        };
        private const string DuckFilterName = "StreamTune Auto-Duck";

        /// <summary>
        /// Writes one final text frame, masked with a random 4-byte key, with a 7-bit, 16-bit or
        /// 64-bit length as the payload needs.
        /// </summary>
        private void SendWsFrame(NetworkStream stream, string message)
        {
            byte[] payload = Encoding.UTF8.GetBytes(message);
            List<byte> frame = new List<byte> { 0x81 };
            if (payload.Length < 126)
            {
                frame.Add((byte)(0x80 | payload.Length));
            }
            else if (payload.Length <= ushort.MaxValue)
            {
                frame.Add(0x80 | 126);
                frame.Add((byte)(payload.Length >> 8));
                frame.Add((byte)payload.Length);
            }
            else
            {
                frame.Add(0x80 | 127);
                for (int shift = 56; shift >= 0; shift -= 8) frame.Add((byte)((long)payload.Length >> shift));
            }

            byte[] mask = new byte[4];
            RandomNumberGenerator.Fill(mask);
            frame.AddRange(mask);
            for (int i = 0; i < payload.Length; i++) frame.Add((byte)(payload[i] ^ mask[i % 4]));
            stream.Write(frame.ToArray(), 0, frame.Count);
        }

        /// <summary>
        /// Reads the HTTP reply to the websocket upgrade up to its first empty line; the frames
        /// follow it.
        /// </summary>
        private void ReadHttpReply(NetworkStream stream)
        {
            for (int matched = 0; matched < 4;)
            {
                int b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                matched = b == "\r\n\r\n"[matched] ? matched + 1 : (b == '\r' ? 1 : 0);
            }
        }

        /// <summary>
        /// Reads frames until the message with this op code arrives, and with this requestId where
        /// one is given, and returns its "d" object. OBS also sends events on the connection, and
        /// those frames are skipped.
        /// </summary>
        private JsonNode ReadObsMessage(NetworkStream stream, int op, string requestId)
        {
            while (true)
            {
                byte[] head = new byte[2];
                stream.ReadExactly(head);
                long length = head[1] & 0x7F;
                byte[] extended = new byte[length == 126 ? 2 : length == 127 ? 8 : 0];
                stream.ReadExactly(extended);
                if (extended.Length > 0)
                {
                    length = 0;
                    foreach (byte b in extended) length = (length << 8) | b;
                }
                byte[] payload = new byte[length];
                stream.ReadExactly(payload);

                // Only text frames carry OBS messages.
                if ((head[0] & 0x0F) != 1) continue;
                JsonNode message = JsonNode.Parse(payload);
                if ((int)message["op"] == op && (requestId == null || (string)message["d"]["requestId"] == requestId)) return message["d"];
            }
        }

        private string ResolveMicSource(NetworkStream stream)
        {
            return ResolveSpecialInput(stream, "mic1", "Mic/Aux");
        }

        private string ResolveDesktopAudioSource(NetworkStream stream)
        {
            return ResolveSpecialInput(stream, "desktop1", "Desktop Audio");
        }

        /// <summary>
        /// Asks OBS (GetSpecialInputs) for the name of one of its special inputs, falling back to
        /// OBS's own default name where it reports none. The name comes back escaped for a JSON
        /// string, as every caller writes it into one.
        /// </summary>
        private string ResolveSpecialInput(NetworkStream stream, string input, string fallback)
        {
            string requestId = "special_" + input;
            SendWsFrame(stream, "{\"op\":6,\"d\":{\"requestType\":\"GetSpecialInputs\",\"requestId\":\"" + requestId + "\"}}");
            JsonNode response = ReadObsMessage(stream, 7, requestId);
            return JsonEncodedText.Encode((string)response["responseData"]?[input] ?? fallback).ToString();
        }

        /// <summary>
        /// Connects and identifies with the same steps as ApplyPresetToObs, then sends one batch
        /// holding the given request for each of StreamTune's seven filters and waits for its
        /// reply. Like ApplyPresetToObs it fails silently when OBS is not there.
        /// </summary>
        private void SendFilterBatchToObs(string requestId, string requestType, string extraFields)
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", 4455))
                {
                    using (NetworkStream stream = client.GetStream())
                    {
                        client.ReceiveTimeout = 2000;
                        client.SendTimeout = 2000;

                        byte[] handshake = Encoding.UTF8.GetBytes("GET / HTTP/1.1\r\n" +
                                                                  "Host: 127.0.0.1:4455\r\n" +
                                                                  "Upgrade: websocket\r\n" +
                                                                  "Connection: Upgrade\r\n" +
                                                                  "Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\n" +
                                                                  "Sec-WebSocket-Version: 13\r\n\r\n");
                        stream.Write(handshake, 0, handshake.Length);
                        ReadHttpReply(stream);
                        ReadObsMessage(stream, 0, null);
                        SendWsFrame(stream, "{\"op\":1,\"d\":{\"rpcVersion\":1}}");
                        ReadObsMessage(stream, 2, null);

                        string mic = ResolveMicSource(stream);
                        string desktop = ResolveDesktopAudioSource(stream);
                        string FilterRequest(string source, string filter) =>
                            $"{{\"requestType\":\"{requestType}\",\"requestData\":{{\"sourceName\":\"{source}\",\"filterName\":\"{filter}\"{extraFields}}}}}";
                        List<string> requests = new List<string>();
                        foreach (string filter in MicFilterNames) requests.Add(FilterRequest(mic, filter));
                        requests.Add(FilterRequest(desktop, DuckFilterName));

                        SendWsFrame(stream, "{\"op\":8,\"d\":{\"requestId\":\"" + requestId + "\",\"haltOnFailure\":false,\"executionType\":0,\"requests\":[" +
                                            string.Join(",", requests) + "]}}");
                        ReadObsMessage(stream, 9, requestId);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// "Bypass Raw": turns off every StreamTune filter, so the raw voice reaches OBS.
        /// </summary>
        private void DisableObsFilters()
        {
            SendFilterBatchToObs("batch_bypass", "SetSourceFilterEnabled", ",\"filterEnabled\":false");
        }

        private void ShowExitDialog()
        {
            MessageBoxResult answer = MessageBox.Show("Exit StreamTune? Its filters will be removed from OBS Studio.", "Exit StreamTune", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (answer == MessageBoxResult.Yes) ExitStreamTune();
        }

        /// <summary>
        /// The exit path of the ✕ button and the update: purges StreamTune's seven filters from
        /// OBS, hides the tray icon, stops the microphone capture and shuts the application down.
        /// </summary>
        private void ExitStreamTune()
        {
            SendFilterBatchToObs("batch_purge", "RemoveSourceFilter", "");
            trayIcon.Visible = false;
            StopMicCapture();
            Application.Current.Shutdown();
        }
    }
}
