// Stand-in for the vendor's license server, which can't be had here.
// It speaks the protocol of LicenseClient.Client (RSA/TripleDES handshake, gzip, JSON or BinaryFormatter)
// on loopback and refuses every command, always: there is no user, key or setting that makes it accept.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LicenseEntities;
using Newtonsoft.Json;

namespace LicenseServerStandIn
{
    public class LicenseServerStandIn
    {
        private class ClientSession
        {
            public bool UseJson;
            public TripleDESCryptoServiceProvider Des;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
        private readonly ConcurrentDictionary<string, ClientSession> sessions = new ConcurrentDictionary<string, ClientSession>();
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        public LicenseServerStandIn(string hostAndPort)
        {
            listener.Prefixes.Add($"http://{hostAndPort}/");
        }

        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "127.0.0.1:8085";
            var server = new LicenseServerStandIn(address);
            server.Start();
            Console.WriteLine($"License server stand-in listening on {address}; it refuses every command.");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                byte[] body;
                using (var ms = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                var answer = Answer(context.Request.Url.AbsolutePath.Trim('/').Split('/'), body);
                context.Response.StatusCode = 200;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 400;
            }
            context.Response.Close();
        }

        private byte[] Answer(string[] path, byte[] body)
        {
            if (path.Length == 1 && path[0] == "testconnection")
            {
                return body;
            }
            if (path.Length != 2)
            {
                throw new InvalidOperationException("Unknown request");
            }

            var clientId = path[0];
            switch (path[1])
            {
                case "getpublickey":
                    var session = new ClientSession { UseJson = body.Length > 1 && body[1] != 0 };
                    sessions[clientId] = session;
                    return Compress(Serialize(session, new GetPublicKeyResponse { ServerPublicKey = rsa.ExportParameters(false) }));
                case "sendencryption":
                    session = sessions[clientId];
                    var encryption = (SendEncryptionCommand)Deserialize(session, Decompress(body));
                    session.Des = new TripleDESCryptoServiceProvider
                    {
                        IV = rsa.Decrypt(encryption.EncryptedIV, true),
                        Key = rsa.Decrypt(encryption.EncryptedKey, true)
                    };
                    return Compress(Serialize(session, new Response()));
                case "sendcommand":
                    session = sessions[clientId];
                    var plain = session.Des.CreateDecryptor().TransformFinalBlock(body, 0, body.Length);
                    var command = Deserialize(session, Decompress(plain));
                    var refusal = new Response { ErrorMessage = $"The license server refused the command {command.GetType().Name}." };
                    var reply = Compress(Serialize(session, refusal));
                    return session.Des.CreateEncryptor().TransformFinalBlock(reply, 0, reply.Length);
                default:
                    throw new InvalidOperationException("Unknown request");
            }
        }

        private static byte[] Serialize(ClientSession session, object o)
        {
            if (session.UseJson)
            {
                return Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(o, typeof(object), jsonSettings));
            }
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, o);
                return ms.ToArray();
            }
        }

        private static object Deserialize(ClientSession session, byte[] data)
        {
            if (session.UseJson)
            {
                return JsonConvert.DeserializeObject(Encoding.ASCII.GetString(data), jsonSettings);
            }
            using (var ms = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(ms);
            }
        }

        private static byte[] Compress(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                using (var zip = new GZipStream(ms, CompressionMode.Compress))
                {
                    zip.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        private static byte[] Decompress(byte[] data)
        {
            using (var zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var ms = new MemoryStream())
            {
                zip.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
