/*
 * Reads DER elements from a file through Asn1Translator and prints each translated message's
 * addresses, time, format, payload length and type-specific details, then the hex of the bytes
 * GetBytes re-encodes from it. The optional arguments give the translator's constructor offset and
 * a system id, which is set on ComponentIdentification.Current first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Solrovia.Emcs.Translation.Asn1;
using Solrovia.Messaging;
using Solrovia.Server.Configuration;

namespace Solrovia.Emcs.Translation.Asn1.Example
{
    /// <summary>
    /// Translates every DER element of a file and prints each message and its re-encoded bytes.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the example: FILE [OFFSET [SYSTEM_ID]].
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- FILE [OFFSET [SYSTEM_ID]]");
                // Exit code 2 marks a missing FILE argument.
                return 2;
            }

            if (args.Length > 2)
            {
                // int.Parse throws on a non-numeric SYSTEM_ID, so the run ends before the file is
                // opened.
                ComponentIdentification.Current.SystemId = int.Parse(args[2]);
            }

            var translator = new Asn1Translator(args.Length > 1 ? int.Parse(args[1]) : 0);
            using (FileStream stream = File.OpenRead(args[0]))
            {
                ICollection<Message> messages;
                // Each call reads on from the stream's current position, and an empty batch ends
                // the loop.
                while ((messages = translator.ToMessage(stream)).Count > 0)
                {
                    foreach (Message message in messages)
                    {
                        // Only events and responses add details; other messages add nothing.
                        string details = message switch
                        {
                            EventMessage eventMessage => $" event={eventMessage.EventName} eventAddress={eventMessage.EventAddress}",
                            ResponseMessage response => $" responseTo={response.ResponseToType} nak={response.NakReason}",
                            _ => string.Empty
                        };
                        Console.WriteLine($"{message.GetType().Name} source={message.SourceAddress} target={message.Address} time={message.Timestamp:u} format={message.Format} payload={message.Payload?.Length ?? 0}{details}");
                        byte[] bytes = translator.GetBytes(message);
                        // A null from GetBytes prints as "null" in place of hex.
                        Console.WriteLine("  " + (bytes == null ? "null" : Convert.ToHexString(bytes)));
                    }
                }
            }

            return 0;
        }
    }
}
