// Stand-in for the application server: the host. It listens on 127.0.0.1 and speaks the .NET
// Message Framing protocol as the WCF NetTcp client sends it with SecurityMode.None, one thread
// and one AppServerService a connection, reading and writing the messages with the WCF client
// package's binary session encoder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Xml;

namespace AppServer
{
    using AppServerClient.ServiceReference;

    public class AppServerHost
    {
        private const string Namespace = "http://kactus";
        private static readonly BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
        private readonly TcpListener listener;
        private readonly string[] providers;
        private readonly TextWriter log;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        /// <summary>
        /// Port 0 takes a free port; Port tells which. Each call received is written to log.
        /// </summary>
        public AppServerHost(int port, string[] providers, TextWriter log)
        {
            this.providers = providers;
            this.log = log;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        /// <summary>
        /// Holds each reply this long after its call has run, as a busy server does.
        /// </summary>
        public TimeSpan Delay { get; set; }

        /// <summary>
        /// Stops listening and resets the open connections, as a server going down does.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients)
                {
                    client.LingerState = new LingerOption(true, 0);
                    client.Close();
                }
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stop() closed the listener.
            }
        }

        /// <summary>
        /// The preamble's records (version, mode, via, encoding) up to its end, then one 0x06
        /// record a message each way, until the client's 0x07 end.
        /// </summary>
        private void Serve(TcpClient client)
        {
            try
            {
                Stream stream = client.GetStream();
                int record;
                while ((record = stream.ReadByte()) != 0x0C)
                {
                    switch (record)
                    {
                        case 0x00:
                            Read(stream, 2);
                            break;
                        case 0x01:
                        case 0x03:
                            Read(stream, 1);
                            break;
                        case 0x02:
                            Read(stream, ReadSize(stream));
                            break;
                        default:
                            return;
                    }
                }
                stream.WriteByte(0x0B);
                MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                AppServerService service = new AppServerService(providers);
                while ((record = stream.ReadByte()) == 0x06)
                {
                    byte[] data = Read(stream, ReadSize(stream));
                    Message reply = Dispatch(service, encoder.ReadMessage(new ArraySegment<byte>(data), buffers, encoder.ContentType));
                    Thread.Sleep(Delay);
                    ArraySegment<byte> bytes = encoder.WriteMessage(reply, int.MaxValue, buffers);
                    stream.WriteByte(0x06);
                    WriteSize(stream, bytes.Count);
                    stream.Write(bytes.Array, bytes.Offset, bytes.Count);
                }
                if (record == 0x07)
                    stream.WriteByte(0x07);
            }
            catch (IOException)
            {
                // The connection dropped, or Stop() reset it.
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                lock (clients)
                    clients.Remove(client);
                client.Close();
            }
        }

        /// <summary>
        /// The Action's last segment names the operation. The body holds its in and ref
        /// parameters; the reply holds its result, then its out and ref parameters.
        /// </summary>
        private Message Dispatch(AppServerService service, Message request)
        {
            string action = request.Headers.Action;
            MethodInfo method = typeof(IAppServerService).GetMethod(action.Substring(action.LastIndexOf('/') + 1));
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Namespace);
            foreach (ParameterInfo parameter in parameters.Where(p => !p.IsOut))
                args[parameter.Position] = Serializer(parameter.ParameterType, parameter.Name).ReadObject(body);
            lock (log)
                log.WriteLine(method.Name + " " + string.Join(", ", parameters.Where(p => !p.IsOut).Select(p => Format(args[p.Position]))));

            Message reply;
            try
            {
                object result = method.Invoke(service, args);
                StringBuilder xml = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(xml))
                {
                    writer.WriteStartElement(method.Name + "Response", Namespace);
                    if (method.ReturnType != typeof(void))
                        Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                    foreach (ParameterInfo parameter in parameters.Where(p => p.ParameterType.IsByRef))
                        Serializer(parameter.ParameterType, parameter.Name).WriteObject(writer, args[parameter.Position]);
                    writer.WriteEndElement();
                }
                reply = Message.CreateMessage(request.Version, action + "Response", XmlReader.Create(new StringReader(xml.ToString())));
            }
            catch (TargetInvocationException ex) when (ex.InnerException is FaultException)
            {
                FaultException fault = (FaultException)ex.InnerException;
                reply = Message.CreateMessage(request.Version, fault.Code, fault.Message, action + "Response");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        private static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Namespace, new[] { typeof(object[]) });
        }

        private static string Format(object value)
        {
            object[] items = value as object[];
            return items == null ? Convert.ToString(value) : "[" + string.Join(", ", items.Select(Format)) + "]";
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] data = new byte[count];
            stream.ReadExactly(data);
            return data;
        }

        /// <summary>
        /// A size is 7 bits a byte, lowest first, with the top bit set on every byte but the last.
        /// </summary>
        private static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                size |= (b & 0x7F) << shift;
                if (b < 0x80)
                    return size;
            }
        }

        private static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
                stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }
    }
}
