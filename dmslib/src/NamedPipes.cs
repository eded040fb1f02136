/*
 * Listen starts background threads that serve the named pipe. Each thread creates one server
 * instance, waits for a client, reads until the client closes, and stores the text in Messages
 * before raising PipeMessage. Send connects as a client, writes the UTF-8 bytes and closes, and
 * the close is what ends the reader's ReadToEnd on the other side. Messages and the received
 * counter are shared by all threads and changed only under a lock on Messages. The wait methods
 * compare the counter with a snapshot, so only messages that arrive after the snapshot can match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace dmslib
{
    // Messages between DMS and its child programs: one text per connection, UTF-8, local pipes only.
    public class NamedPipes
    {
        public delegate void NamedPipeMessage(string message);
        public delegate void LogMessage(string message);
        public event NamedPipeMessage PipeMessage;
        public event LogMessage logMessage;

        public struct MessageType
        {
            public string text;
            public DateTime time;
        }

        const int MaxKeptMessages = 100;
        /// <summary>
        /// Holds at most the last MaxKeptMessages texts, oldest first. Code outside should lock on
        /// it as this class does.
        /// </summary>
        public List<MessageType> Messages = new List<MessageType>();
        long received; // messages received so far

        // Serves the pipe on background threads; PipeMessage is raised on those threads.
        public void Listen(string pipeName, int maxNumberOfServerInstances)
        {
            // At least one thread is started. The same count is also passed as the pipe's instance
            // limit.
            for (int i = 0; i < Math.Max(1, maxNumberOfServerInstances); i++)
                new Thread(() => Serve(pipeName, maxNumberOfServerInstances)) { IsBackground = true }.Start();
        }

        void Serve(string pipeName, int maxNumberOfServerInstances)
        {
            while (true)
            {
                NamedPipeServerStream server;
                try
                {
                    // A failure to create the instance is logged and ends this thread for good.
                    // Errors later in the loop are only logged, and the loop goes on with a new
                    // instance.
                    server = new NamedPipeServerStream(pipeName, PipeDirection.In, maxNumberOfServerInstances, PipeTransmissionMode.Byte);
                }
                catch (Exception ex)
                {
                    Log("NamedPipes: cannot listen on '" + pipeName + "': " + ex.Message);
                    return;
                }
                try
                {
                    using (server)
                    {
                        server.WaitForConnection();
                        string message;
                        using (StreamReader reader = new StreamReader(server, Encoding.UTF8))
                            message = reader.ReadToEnd();
                        lock (Messages)
                        {
                            Messages.Add(new MessageType { text = message, time = DateTime.Now });
                            received++;
                            // The oldest entry is dropped past the limit while received keeps
                            // counting; WaitForMessage depends on that difference.
                            if (Messages.Count > MaxKeptMessages) Messages.RemoveAt(0);
                        }
                        // Raised outside the lock, on the pipe thread, so handlers that touch the
                        // UI must pass the work to the UI thread.
                        PipeMessage?.Invoke(message);
                    }
                }
                catch (Exception ex)
                {
                    Log("NamedPipes: '" + pipeName + "': " + ex.Message);
                }
            }
        }

        public void Send(string message, string pipeName, int timeoutMs)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    // Connect throws on timeout. That error and any write error are logged here,
                    // not passed to the caller.
                    client.Connect(timeoutMs);
                    byte[] bytes = Encoding.UTF8.GetBytes(message);
                    client.Write(bytes, 0, bytes.Length);
                    client.Flush();
                }
            }
            catch (Exception ex)
            {
                Log("NamedPipes: send to '" + pipeName + "' failed: " + ex.Message);
            }
        }

        // Sends and waits for a reply that starts with 'expected' on this object's listening pipe.
        public bool SendAndWaitForMessage(string pipeName, string message, int timeout, string expected, int waitTimeout)
        {
            long since;
            // The counter is taken before sending, so a reply that comes back before the wait
            // starts still counts as new.
            lock (Messages) { Messages.Clear(); since = received; }
            Send(message, pipeName, timeout);
            return WaitForMessage(expected, waitTimeout, since);
        }

        // True when a message received after the wait began starts with 'message'; older messages are dropped so it is Messages[0].
        public bool WaitForMessage(string message, int timeout)
        {
            long since;
            lock (Messages) since = received;
            return WaitForMessage(message, timeout, since);
        }

        bool WaitForMessage(string message, int timeout, long since)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            do
            {
                lock (Messages)
                {
                    // The messages received after 'since' are the last (received - since) of the list.
                    int first = (int)Math.Max(0, Messages.Count - (received - since));
                    int i = Messages.FindIndex(first, m => m.text != null && m.text.StartsWith(message));
                    if (i >= 0)
                    {
                        // Only the entries before the match are removed, so the matching message
                        // stays, now at index 0.
                        Messages.RemoveRange(0, i);
                        return true;
                    }
                }
                // Polls every 10 ms. Because this is a do-while, a timeout of 0 or less still
                // checks once.
                Thread.Sleep(10);
            } while (DateTime.Now < end);
            return false;
        }

        void Log(string text)
        {
            logMessage?.Invoke(text);
        }
    }
}
