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

        public SerialPortInfo(ManagementObject device)
        {
            DeviceId = device.GetPropertyValue("DeviceID") as string ?? string.Empty;
            Name = device.GetPropertyValue("Name") as string ?? string.Empty;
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

            // The timeout holds this request's own completion source, so it never completes a later
            // request.
            var completionSource = _completionSource = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Fires once after 2 s and then waits another 2 s, so a request with no reply fails
            // after about 4 s.
            _timeout = new Timer(async _ =>
            {
                try
                {
                    await Task.Delay(2000);

                    // Only the path that completes the request closes the port and releases the
                    // semaphore, so a late reply and the timeout never both release it.
                    if (completionSource.TrySetException(new Exception("Request Timeout")))
                    {
                        _serialPort.Close();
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
                // The port is opened for each request and closed by whatever completes it: the reply,
                // the timeout or a failure here.
                _serialPort.Open();
                _serialPort.Write(request);
            }
            catch (Exception)
            {
                if (completionSource.TrySetCanceled())
                {
                    _serialPort.Close();
                    _semaphore.Release();
                }
                throw;
            }

            return await completionSource.Task;
        }

        private void PortOnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var completed = false;
            try
            {
                // The first chunk read is treated as the whole reply; data after it is lost once
                // the port closes.
                var response = _serialPort.ReadExisting();

                _serialPort.Close();

                completed = _completionSource.TrySetResult(response);
            }
            catch (Exception exception)
            {
                completed = _completionSource.TrySetException(exception);
            }
            finally
            {
                // Only a reply that completes the request stops its timeout and releases the
                // semaphore; one that comes after the timeout changes nothing.
                if (completed)
                {
                    _timeout.Change(-1, -1);
                    _semaphore.Release();
                }
            }
        }
    }
}
