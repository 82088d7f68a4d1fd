/*
 * Sends each word after the agent name as a message through AgentNotifier and prints the EventId
 * it returns, then clears EventId 1 and prints the result.
 */
using System;
using System.Linq;
using Brimeto.Empower.Notifier;

namespace Example
{
    /// <summary>
    /// dotnet run --project example -- [--hub] AGENT MESSAGE...
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            bool hub = args[0] == "--hub";
            var words = args.Skip(hub ? 1 : 0).ToArray();
            using var notifier = new AgentNotifier(words[0]);
            foreach (var message in words.Skip(1))
                Console.WriteLine($"{message}: EventId {notifier.Notify(message, hub)}");
            Console.WriteLine($"Clear(1): {notifier.Clear(1)}");
        }
    }
}
