/*
 * Builds, serializes and parses Message objects as UTF-8 XML for the server exchange. CreateMsg
 * fills the type fields from MessageList names, SerializeMsg turns a message into bytes to send,
 * and DeserializeMsg reads received bytes back into a Message.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using PriteDor.SDK.Util;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using PriteDor.SDK.Model;
using Org.BouncyCastle.Crypto.Digests;

namespace PriteDor.SDK.Helper
{
    static class RequestHelper
    {
        static readonly string TAG = "RequestHelper";

        /// <summary>
        /// The same MessageList value serves as both the request type and the message type.
        /// </summary>
        internal static Message CreateMsg(MessageList type, string uid = null, string password = null)
        {
            return CreateMsg(type, type, uid, password);
        }
        internal static Message CreateMsg(MessageList type, MessageList msgType, string uid = null, string password = null)
        {
            var msg = new Message
            {
                MessageRequestType = type.ToString(),
                MessageType = msgType.ToString(),
            };
            msg.SetUser(uid);
            msg.Password = password;
            return msg;
        }

        internal static byte[] SerializeMsg(Message message)
        {
            try
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops the serializer from adding
                // its default xsi and xsd declarations to the root element.
                ns.Add("", "");
                StringWriter strWriter = new StringWriter();
                XmlSerializer Xml = new XmlSerializer(typeof(Message));
                Xml.Serialize(strWriter, message, ns);
                string xmlString = strWriter.ToString();
                // UPA messages are never logged in full, only as a marker line.
                if (!MessageList.UPA.ToString().Equals(message.MessageType))
                {
                    Log.D("SendMessage " + TAG, "\n" + xmlString);
                }
                else Log.D("SendMessage " + TAG, "Sending UPA");
                return Encoding.UTF8.GetBytes(xmlString);
            }
            catch (Exception e)
            {
                // Serialization failures are logged and give null instead of bytes.
                Log.E(TAG + "-SerializeMsg", e);
                return null;
            }
        }

        internal static Message DeserializeMsg(byte[] response)
        {
            string xmlString = Encoding.UTF8.GetString(response, 0, response.Length);
            Log.D(TAG, "Response:\n" + xmlString);
            XmlSerializer Xml = new XmlSerializer(typeof(Message));
            Message finalResult = new Message();
            using (TextReader strWriter = new StringReader(xmlString))
            {
                // A DTD in the response makes the reader throw, and no external resources are
                // resolved. With no catch here, that error, any other parse error and a null
                // response all reach the caller.
                using (XmlReader xmlReader = XmlReader.Create(strWriter, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    finalResult = (Message)Xml.Deserialize(xmlReader);
                }
                strWriter.Close();
            }

            return finalResult;
        }
    }
}
