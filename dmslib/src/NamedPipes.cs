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
        public List<MessageType> Messages = new List<MessageType>();

        // Serves the pipe on background threads; PipeMessage is raised on those threads.
        public void Listen(string pipeName, int maxNumberOfServerInstances)
        {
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
                            if (Messages.Count > MaxKeptMessages) Messages.RemoveAt(0);
                        }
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
            lock (Messages) Messages.Clear();
            Send(message, pipeName, timeout);
            return WaitForMessage(expected, waitTimeout);
        }

        // True when a received message starts with 'message'; older messages are dropped so it is Messages[0].
        public bool WaitForMessage(string message, int timeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            do
            {
                lock (Messages)
                {
                    int i = Messages.FindIndex(m => m.text != null && m.text.StartsWith(message));
                    if (i >= 0)
                    {
                        Messages.RemoveRange(0, i);
                        return true;
                    }
                }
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
