// Stand-in for System.ServiceModel.NetNamedPipe (WCF's net.pipe transport), which is not served here and
// is Windows-only; Mono's net.pipe client cannot create this channel. Requests go over System.IO.Pipes.
using System.IO;
using System.IO.Pipes;
using System.ServiceModel.Channels;

namespace System.ServiceModel
{
    /// <summary>
    /// Security of a named pipe binding; the stand-in has none
    /// </summary>
    public enum NetNamedPipeSecurityMode
    {
        None,
    }

    /// <summary>
    /// Binary message encoding over a named pipe on this machine
    /// </summary>
    public class NetNamedPipeBinding : Binding
    {
        /// <summary>
        /// Create the binding
        /// </summary>
        public NetNamedPipeBinding(NetNamedPipeSecurityMode SecurityMode)
        {
        }

        public override string Scheme => "net.pipe";

        public override BindingElementCollection CreateBindingElements() => new() { new BinaryMessageEncodingBindingElement(), new PipeTransportBindingElement() };
    }

    /// <summary>
    /// Pipe names and message framing, shared with the service stand-in
    /// </summary>
    public static class PipeFraming
    {
        /// <summary>
        /// The encoder of both ends: binary, as the real binding's
        /// </summary>
        public static readonly MessageEncoder Encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().Encoder;

        /// <summary>
        /// Pipe name of an address: its path, as one file name
        /// </summary>
        public static string PipeName(Uri Address) => Address.AbsolutePath.Trim('/').Replace('/', '.');

        /// <summary>
        /// Write a message, encoded, behind its length
        /// </summary>
        public static void Write(Stream Pipe, Message Message)
        {
            var buffer = new MemoryStream();
            Encoder.WriteMessage(Message, buffer);
            new BinaryWriter(Pipe).Write((int)buffer.Length);
            buffer.WriteTo(Pipe);
        }

        /// <summary>
        /// Read a message that Write wrote
        /// </summary>
        public static Message Read(Stream Pipe)
        {
            var reader = new BinaryReader(Pipe);
            return Encoder.ReadMessage(new MemoryStream(reader.ReadBytes(reader.ReadInt32())), int.MaxValue);
        }
    }

    class PipeTransportBindingElement : TransportBindingElement
    {
        public override string Scheme => "net.pipe";

        public override BindingElement Clone() => new PipeTransportBindingElement();

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context) => typeof(TChannel) == typeof(IRequestChannel);

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context) => (IChannelFactory<TChannel>)new PipeChannelFactory();
    }

    class PipeChannelFactory : ChannelFactoryBase<IRequestChannel>
    {
        protected override IRequestChannel OnCreateChannel(EndpointAddress address, Uri via) => new PipeRequestChannel(this, address, via);

        protected override void OnOpen(TimeSpan timeout) { }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();

        protected override void OnEndOpen(IAsyncResult result) => throw new NotSupportedException();
    }

    class PipeRequestChannel(PipeChannelFactory Factory, EndpointAddress RemoteAddress, Uri Via) : ChannelBase(Factory), IRequestChannel
    {
        public EndpointAddress RemoteAddress { get; } = RemoteAddress;

        public Uri Via { get; } = Via;

        public Message Request(Message message) => Request(message, DefaultSendTimeout);

        public Message Request(Message message, TimeSpan timeout)
        {
            using var pipe = new NamedPipeClientStream(".", PipeFraming.PipeName(Via));
            try
            {
                pipe.Connect(0);
            }
            catch (TimeoutException e)
            {
                throw new EndpointNotFoundException($"No service listens at {Via}", e);
            }
            RemoteAddress.ApplyTo(message);
            PipeFraming.Write(pipe, message);
            return PipeFraming.Read(pipe);
        }

        public IAsyncResult BeginRequest(Message message, AsyncCallback callback, object state) => throw new NotSupportedException();

        public IAsyncResult BeginRequest(Message message, TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();

        public Message EndRequest(IAsyncResult result) => throw new NotSupportedException();

        protected override void OnAbort() { }

        protected override void OnOpen(TimeSpan timeout) { }

        protected override void OnClose(TimeSpan timeout) { }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();

        protected override void OnEndOpen(IAsyncResult result) => throw new NotSupportedException();

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();

        protected override void OnEndClose(IAsyncResult result) => throw new NotSupportedException();
    }
}
