// Stand-in for the local notifier service, a program this repository does not hold.
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Stubs
{
    /// <summary>
    /// Answers Notify and Clear on the notifier's pipe until disposed
    /// </summary>
    public class NotifierService : IDisposable
    {
        static readonly XNamespace Namespace = "https://notifier.example";
        static readonly string PipeName = PipeFraming.PipeName(new Uri("net.pipe://localhost/brimeto/empower/notifier"));
        readonly CancellationTokenSource Stop = new();
        readonly Task Listening;

        /// <summary>
        /// The message box: each message shown, by Group and Tag, and whether GotoHub was set
        /// </summary>
        public readonly Dictionary<(string Group, string Tag), (string Message, bool GotoHub)> Shown = new();

        /// <summary>
        /// Start listening
        /// </summary>
        public NotifierService() => Listening = Listen();

        /// <summary>
        /// Stop listening
        /// </summary>
        public void Dispose()
        {
            Stop.Cancel();
            Listening.Wait();
        }

        static void Main()
        {
            using var service = new NotifierService();
            Console.WriteLine("Listening");
            Thread.Sleep(Timeout.Infinite);
        }

        NamedPipeServerStream NewPipe() => new(PipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

        async Task Listen()
        {
            var pipe = NewPipe();
            try
            {
                while (true)
                {
                    await pipe.WaitForConnectionAsync(Stop.Token);
                    // Listen anew before this instance closes.
                    var next = NewPipe();
                    using (pipe)
                        PipeFraming.Write(pipe, Answer(PipeFraming.Read(pipe)));
                    pipe = next;
                }
            }
            catch (OperationCanceledException)
            {
                pipe.Dispose();
            }
        }

        Message Answer(Message Request)
        {
            var body = (XElement)XNode.ReadFrom(Request.GetReaderAtBodyContents());
            string Arg(string Name) => body.Element(Namespace + Name).Value;
            var operation = body.Name.LocalName;
            var key = (Group: Arg("Group"), Tag: Arg("Tag"));
            bool result;
            if (operation == "Notify")
            {
                result = !string.IsNullOrWhiteSpace(Arg("Message"));
                if (result)
                {
                    Shown[key] = (Arg("Message"), bool.Parse(Arg("GotoHub")));
                    Console.WriteLine($"{key}: {Arg("Message")}, GotoHub {Arg("GotoHub")}");
                }
            }
            else
            {
                var cleared = Shown.Keys.Where(k => k.Group == key.Group && (key.Tag == "" || k.Tag == key.Tag)).ToList();
                foreach (var k in cleared)
                {
                    Shown.Remove(k);
                    Console.WriteLine($"{k}: cleared");
                }
                result = cleared.Count > 0;
            }
            var reply = Message.CreateMessage(Request.Version, Request.Headers.Action + "Response",
                new XElement(Namespace + (operation + "Response"), new XElement(Namespace + (operation + "Result"), result)).CreateReader());
            reply.Headers.RelatesTo = Request.Headers.MessageId;
            return reply;
        }
    }
}
