using Microsoft.Win32;
using System;
using System.IO.Ports;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace Prinetro.FlashLed2.SerialCom
{
    /// <summary>
    /// One request at a time per port: the semaphore is held from the write until a reply, a
    /// timeout or a write failure releases it.
    /// </summary>
    public class SerialPortInfo
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        private SerialPort _serialPort;
        private Timer _timeout;
        private TaskCompletionSource<string> _completionSource;


        public string Name { get; set; }
        public string DeviceId { get; set; }

        public SerialPortInfo(ManagementObject property)
        {
            DeviceId = property.GetPropertyValue("DeviceID") as string ?? string.Empty;
            Name = property.GetPropertyValue("Name") as string ?? string.Empty;
        }

        protected void ConnectSerial()
        {
            // Reads the COM name that Windows stores under the device's enum key; a missing value
            // gives "" and the open then fails.
            var portName = Registry.GetValue($"HKEY_LOCAL_MACHINE\\System\\CurrentControlSet\\Enum\\{DeviceId}\\Device Parameters", "PortName", "").ToString();

            _serialPort = new SerialPort(portName);
            _serialPort.Handshake = Handshake.None;
            _serialPort.WriteTimeout = 2000;
            _serialPort.ReadTimeout = 2000;

            _serialPort.DataReceived += PortOnDataReceived;
        }

        public async Task<string> WriteAsync(string request)
        {
            await _semaphore.WaitAsync();

            // Fires once after 2 s and then waits another 2 s, so a request with no reply fails
            // after about 4 s.
            _timeout = new Timer(async _ =>
            {
                try
                {
                    await Task.Delay(2000);

                    // Only the path that completes the request releases the semaphore, so a late
                    // reply and the timeout never both release it.
                    if (!_completionSource.Task.IsCompleted)
                    {
                        _completionSource.SetException(new Exception("Request Timeout"));
                        _semaphore.Release();
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }, null, TimeSpan.FromSeconds(2), TimeSpan.Zero);

            try
            {
                _completionSource = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                // The port is opened for each request and closed when the reply comes in.
                _serialPort.Open();
                _serialPort.Write(request);
            }
            catch (Exception)
            {
                _semaphore.Release();
                throw;
            }

            return await _completionSource.Task;
        }

        private void PortOnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // The first chunk read is treated as the whole reply; data after it is lost once
                // the port closes.
                var response = _serialPort.ReadExisting();

                _serialPort.Close();

                _completionSource.SetResult(response);
            }
            catch (Exception exception)
            {
                _completionSource.SetException(exception);
            }
            finally
            {
                // Stops the pending timeout so it cannot fault a later request's completion
                // source.
                _timeout.Change(-1, -1);
                _semaphore.Release();
            }
        }
    }
}
