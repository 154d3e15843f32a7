/*
 * Sends a connection-info string to a named-pipe server on the local machine with a fixed line
 * exchange. It writes a command, expects a ready reply, writes the payload, then expects a receipt
 * reply. A wrong reply, a timeout or any exception gives false instead of throwing.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using log4net;

namespace WebPortal.Helpers
{
    public class Pipe
    {
        private static readonly string PipeName = "AdvancedSecurityPipe";
        private static readonly ILog log = LogManager.GetLogger(nameof(Pipe));

        internal static bool SendConnectionInfo(string connectionInfo)
        {
            try
            {
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(PipeName))
                {
                    log.Debug("Connecting to pipe server...");
                    // Waits up to 5000 ms for the server. If it does not answer in time, the
                    // TimeoutException is caught below.
                    pipeClient.Connect(5000);
                    log.Debug("Connected to pipe server, sending connection info...");
                    // Both streams use UTF-16. leaveOpen keeps the pipe open when the reader and
                    // writer are disposed, since the outer using owns it. AutoFlush sends each
                    // line before ReadLine blocks for the answer.
                    using (StreamWriter writer = new StreamWriter(pipeClient, Encoding.Unicode, 1024, true) { AutoFlush = true })
                    using (StreamReader reader = new StreamReader(pipeClient, Encoding.Unicode, detectEncodingFromByteOrderMarks: true, 1024, leaveOpen: true))
                    {
                        writer.WriteLine("sendconnectioninfo");
                        // If the server closes the pipe, ReadLine returns null. Equals then
                        // throws, and the general handler returns false.
                        var res = reader.ReadLine();
                        if (!res.Equals("waitingforconnectioninfo"))
                            return false;

                        writer.WriteLine(connectionInfo);
                        res = reader.ReadLine();
                        if (!res.Equals("connectioninforeceived"))
                            return false;
                        writer.Flush();
                        log.Debug("Connection info sent successfully");
                        return true;
                    }
                }
            }
            catch (TimeoutException)
            {
                log.Error("Failed to connect to pipe server: Connection timed out");
                return false;
            }
            catch (IOException ex)
            {
                log.Error("IO error occurred while sending connection info: " + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while sending connection info: " + ex.Message);
                return false;
            }
        }
    }
}
