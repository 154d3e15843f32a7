/*
 * Wraps one web socket connection to a server and exchanges encrypted messages over it. Outgoing
 * messages are queued by TrySendMessage and sent by a dedicated background thread, which wraps
 * each through WebSocketMessage.TryCreate and sends it in chunks of at most 64 KiB.
 * ReceiveMessageAsync gathers a whole binary message, checks its timestamp, decrypts it with the
 * server key using the timestamp as salt, and picks the concrete message class from its type.
 * CloseAsync starts a normal close and sets a flag that silences receive errors caused by closing;
 * Dispose stops the sending loop and releases the socket.
 */
using log4net;
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Api.WebSocket;
using Api.WebSocket.Messages;
using Newtonsoft.Json;

namespace Api.WebSocket.Models
{
   public class Client : IDisposable
   {
      private static readonly ILog log = LogManager.GetLogger("Client");

      /// <summary>
      /// Serves as the receive buffer size, the largest chunk in one SendAsync call, and the socket
      /// buffer sizes set in TryCreateClient.
      /// </summary>
      public static readonly int MaximumBufferLength = 65536;

      public Guid UniqueId { get; set; } = Guid.NewGuid();

      public string LastBrowsedFolderPath { get; set; } = string.Empty;

      private System.Net.WebSockets.WebSocket _socket { get; set; }

      private byte[] _internalBuffer;
      private ArraySegment<byte> _buffer;
      private string _key;

      /// <summary>
      /// TryAdd returns at once while the sending thread handles queued messages one at a time in
      /// arrival order, awaiting each chunk, so frames of different messages do not interleave.
      /// </summary>
      private BlockingCollection<GenericMessage> _messagesToSend = new BlockingCollection<GenericMessage>(new ConcurrentQueue<GenericMessage>());
      private CancellationTokenSource _sendCancellationTokenSource = new CancellationTokenSource();
      private Thread _sendingThread;

      public Client(System.Net.WebSockets.WebSocket socket, string key)
      {
         _socket = socket;

         _internalBuffer = new byte[MaximumBufferLength];
         _buffer = new ArraySegment<byte>(_internalBuffer);

         _key = key;

         // A background thread, so an undisposed client does not keep the process alive.
         _sendingThread = new Thread(ProcessMessagesToSend)
         {
            IsBackground = true,
            Name = "Process web socket messages to send thread"
         };
         _sendingThread.Start();
      }

      private async void ProcessMessagesToSend()
      {
         while (!_sendCancellationTokenSource.IsCancellationRequested)
         {
            try
            {
               // Take blocks until a message arrives and throws OperationCanceledException once
               // Dispose cancels the token, which ends the loop.
               var message = _messagesToSend.Take(_sendCancellationTokenSource.Token);
               try
               {
                  // If wrapping fails the message is dropped here; TryCreate logs the reason.
                  if (WebSocketMessage.TryCreate(message, _key, out var webSocketMessage))
                  {
                     var rawResponse = webSocketMessage.GetRawMessage();

                     var bytesRead = 0;
                     var bytesToSend = 0;
                     var endOfMessage = false;

                     do
                     {
                        // Example: a 150,000-byte payload goes out as 65,536 + 65,536 + 18,928
                        // bytes, with endOfMessage true only on the last send so the peer sees one
                        // message.
                        if (rawResponse.Length - bytesRead < MaximumBufferLength)
                        {
                           //If less bytes to read than MaximumBufferLength then read all available bytes
                           bytesToSend = rawResponse.Length - bytesRead;
                        }
                        else
                        {
                           bytesToSend = MaximumBufferLength;
                        }
                        endOfMessage = bytesRead + bytesToSend == rawResponse.Length;

                        await _socket.SendAsync(new ArraySegment<byte>(rawResponse, bytesRead, bytesToSend), WebSocketMessageType.Binary, endOfMessage, CancellationToken.None);
                        bytesRead += bytesToSend;
                     } while (bytesRead < rawResponse.Length); /* Load next chunk when needed*/
                  }
               }
               catch (Exception ex)
               {
                  // A failed send is logged and the loop moves on to the next queued message.
                  log.Error("An error occurred while sending message", ex);
               }
            }
            catch (OperationCanceledException)
            {
               log.Debug("Web socket message processing have been cancelled");
            }
            catch (Exception ex)
            {
               log.Error("An error occurred while processing web socket messages to send", ex);
            }
         }
      }

      /// <summary>
      /// Connects to the server's reverse-proxy private IP when one is set, else its hostname, on
      /// the API port, blocking until the attempt finishes; an empty key, a failed connect or a
      /// non-open state returns false with client null and the socket disposed.
      /// </summary>
      public static bool TryCreateClient(Server server, out Client client)
      {
         client = null;
         ClientWebSocket ws = null;
         try
         {
            if (string.IsNullOrEmpty(server.Key))
            {
               throw new Exception(server.Name + " server key is empty");
            }

            //Create web socket and try to establish connection
            ws = new ClientWebSocket();
            // Matches the socket's buffers to the chunk size used for sending and receiving.
            ws.Options.SetBuffer(MaximumBufferLength, MaximumBufferLength);

            var host = server.Hostname;
            if (!string.IsNullOrEmpty(server.ReverseProxyInformation.PrivateIp))
            {
               host = server.ReverseProxyInformation.PrivateIp;
            }

            Uri uri = new Uri($"ws://{host}:{server.ApiPort}");

            log.Debug($"Try connecting to {uri}");
            // Wait wraps connection errors in an AggregateException, which the catch below logs.
            ws.ConnectAsync(uri, CancellationToken.None).Wait();

            if (ws.State == WebSocketState.Open)
            {
               client = new Client(ws, server.Key);
               log.Debug($"Socket client: {client.UniqueId}");
            }
            else
            {
               throw new Exception($"Couldn't connect to {uri} [state: {Enum.GetName(typeof(WebSocketState), ws.State)}]");
            }

            return true;
         }
         catch (Exception ex)
         {
            log.Error("An error occurred while trying to create web socket client for server " + server.Name, ex);
            ws?.Dispose();
            return false;
         }
      }

      public bool IsOpened
      {
         get
         {
            return _socket.State.Equals(WebSocketState.Open);
         }
      }

      /// <summary>
      /// Returns false without queuing when the socket is not open or the client is being disposed.
      /// </summary>
      public bool TrySendMessage(GenericMessage genericMessage)
      {
         if (!IsOpened || _sendCancellationTokenSource.IsCancellationRequested)
         {
            return false;
         }

         return _messagesToSend.TryAdd(genericMessage);
      }

      /// <summary>
      /// Returns null when the peer sends a close frame and when any step fails, so the result
      /// alone does not tell the two apart.
      /// </summary>
      public async Task<GenericMessage> ReceiveMessageAsync()
      {
         GenericMessage message = null;
         try
         {
            StringBuilder sb = new StringBuilder();

            bool isClosedMessageReceived = false;

            WebSocketReceiveResult result;

            do
            {
               // Each read reuses the single 64 KiB buffer, so only one receive may be in progress
               // on a client at a time.
               result = await _socket.ReceiveAsync(_buffer, CancellationToken.None);

               if (result.MessageType == WebSocketMessageType.Close)
               {
                  isClosedMessageReceived = true;
                  break;
               }
               else if (result.MessageType != WebSocketMessageType.Binary)
               {
                  throw new Exception("Invalid message type");
               }

               sb.Append(Encoding.UTF8.GetString(_internalBuffer, 0, result.Count));

            } while (_socket.State.Equals(WebSocketState.Open) && !result.EndOfMessage);

            if (isClosedMessageReceived)
            {
               log.Debug($"{UniqueId} - close message has been received");
               return null;
            }

            var webSocketMessage = JsonConvert.DeserializeObject<WebSocketMessage>(sb.ToString());
            if (webSocketMessage == null)
            {
               throw new Exception("Cannot deserialize message as web socket message");
            }

            // Uses the default 300-second window, so both sides' clocks must agree to within five
            // minutes.
            if (SignedMessage.IsToolOldOrTooYoung(webSocketMessage.Timestamp))
            {
               throw new Exception("Web socket message is too old or too young");
            }

            // The timestamp's decimal text is the salt, matching TryCreate on the sending side; a
            // changed timestamp yields a different key and the text does not decrypt to the
            // original.
            string decryptedMessage = EncryptionHelper.DecryptString(_key, webSocketMessage.Timestamp.ToString(), webSocketMessage.EncryptedMessage);

            switch (webSocketMessage.Type)
            {
               case MessageType.Echo:
                  message = JsonConvert.DeserializeObject<EchoMessage>(decryptedMessage);
                  break;

               case MessageType.DirectoryContentRequest:
                  message = JsonConvert.DeserializeObject<DirectoryContentRequestMessage>(decryptedMessage);
                  break;

               case MessageType.DirectoryContent:
                  message = JsonConvert.DeserializeObject<DirectoryContentMessage>(decryptedMessage);
                  break;

               case MessageType.File:
                  message = JsonConvert.DeserializeObject<FileMessage>(decryptedMessage);
                  break;

               case MessageType.Drive:
                  message = JsonConvert.DeserializeObject<DriveMessage>(decryptedMessage);
                  break;

               case MessageType.DriveRequest:
                  message = JsonConvert.DeserializeObject<DriveRequestMessage>(decryptedMessage);
                  break;

               // An unknown type leaves message null, which the check below turns into a logged
               // error and a null return.
               default:
                  log.Error($"Unkown message [type: {webSocketMessage.Type}]");
                  break;
            }

            if (message == null)
            {
               throw new Exception("Cannot deserialize message");
            }
         }
         catch (Exception ex)
         {
            // Once CloseAsync has started closing, errors from a pending receive are expected and
            // not logged.
            if (!_isClosing)
            {
               log.Error($"An error occurred while receiving message for client {UniqueId}", ex);
            }
         }

         return message;
      }

      private bool _isClosing;

      public async Task CloseAsync()
      {
         try
         {
            if (_socket.State == WebSocketState.Open)
            {
               // Set before closing so a receive that fails during the close is not reported.
               _isClosing = true;
               // CloseOutputAsync sends the close frame without waiting for the peer's reply, so a
               // pending ReceiveAsync can still see the peer's close frame.
               await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            }
         }
         catch (Exception ex)
         {
            log.Error("An error occurred while closing web socket", ex);
         }
      }

      #region IDisposable Support
      private bool disposedValue = false;

      protected virtual void Dispose(bool disposing)
      {
         if (!disposedValue)
         {
            if (disposing)
            {
               // Cancelling stops the sending loop at its next Take; messages still queued are not
               // sent.
               _sendCancellationTokenSource.Cancel();
               if (_socket != null) 
               { 
                  _socket.Dispose();
                  _socket.Abort();
               }
            }

            disposedValue = true;
         }
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
      #endregion
   }
}
