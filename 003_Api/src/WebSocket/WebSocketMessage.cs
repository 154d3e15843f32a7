/*
 * Envelope sent over the web socket: the sender's UTC Unix timestamp, the message type in clear,
 * and the inner message's JSON encrypted with the shared key using the timestamp as salt.
 * GetRawMessage serializes the envelope to UTF-8 JSON bytes for sending, and the receiving Client
 * uses Type to choose which class to deserialize the decrypted text into.
 */
using Api.WebSocket.Messages;
using log4net;
using Newtonsoft.Json;
using System;
using System.Text;

namespace Api.WebSocket
{
   public class WebSocketMessage
   {
      private static readonly ILog log = LogManager.GetLogger("WebSocketMessage");

      public uint Timestamp { get; set; }

      public MessageType Type { get; set; }

      public string EncryptedMessage { get; set; }

      private WebSocketMessage() 
      { 
         //Prevent public creation methods
      }

      public byte[] GetRawMessage()
      {
         string serializedMessage = JsonConvert.SerializeObject(this);

         return Encoding.UTF8.GetBytes(serializedMessage);
      }

      public static bool TryCreate(GenericMessage genericMessage, string encryptionKey, out WebSocketMessage webSocketMessage)
      {
         webSocketMessage = new WebSocketMessage();
         try
         {            
            // The timestamp is taken once and reused as the salt, so the value sent is the one the
            // receiver must decrypt with.
            webSocketMessage.Timestamp = SignedMessage.GetTimestamp();
            string jsonMessage = JsonConvert.SerializeObject(genericMessage);

            webSocketMessage.Type = genericMessage.Type;            
            // Serialization or encryption errors are caught below and reported as false with the
            // reason logged.
            webSocketMessage.EncryptedMessage = EncryptionHelper.EncryptString(encryptionKey, webSocketMessage.Timestamp.ToString(), jsonMessage);

            return true;
         }
         catch (Exception ex)
         {
            log.Error("An error occurred while trying to create message", ex);
            return false;
         }
      }

      public override string ToString()
      {
         return JsonConvert.SerializeObject(this);
      }
   }
}
