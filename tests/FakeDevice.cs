using System.IO.Ports;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Prinetro.FlashLed2.SerialCom;
using Xunit;

namespace Prinetro.FlashLed2.Tests;

/// <summary>
/// A device on a pseudo terminal (Linux): the code under test opens the terminal's slave side as its
/// serial port, through a link that <see cref="Plug"/> makes, and each request written there gets the
/// answer the test gives for it (after its delay; null: no answer).
/// </summary>
public sealed class FakeDevice : IDisposable
{
    [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
    [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
    [DllImport("libc")] private static extern int close(int fd);

    private const int ReadWriteNoControllingTerminal = 2 | 0x100;

    private readonly FileStream _master;
    private readonly int _slave;
    private readonly string _slaveName;
    private readonly Func<string, (int Delay, string? Reply)> _answer;

    public string PortName { get; } = Path.Combine(Directory.CreateTempSubdirectory().FullName, "ttyACM0");
    public List<string> Requests { get; } = new();

    public FakeDevice(Func<string, (int Delay, string? Reply)> answer)
    {
        _answer = answer;
        var master = posix_openpt(ReadWriteNoControllingTerminal);
        if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            throw new IOException("No pseudo terminal: " + Marshal.GetLastPInvokeError());
        _slaveName = Marshal.PtrToStringAnsi(ptsname(master))!;
        // Held open so that the terminal stays up while the port is closed between requests.
        _slave = open(_slaveName, ReadWriteNoControllingTerminal);
        _master = new FileStream(new SafeFileHandle(master, true), FileAccess.ReadWrite, 1);
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Plug() => File.CreateSymbolicLink(PortName, _slaveName);

    /// <summary>A FlashledInfo on this port, as SerialPortInfo.ConnectSerial sets it up once it has the port's name.</summary>
    public FlashledInfo Connect()
    {
        var info = (FlashledInfo)RuntimeHelpers.GetUninitializedObject(typeof(FlashledInfo));
        info.DeviceId = "USB\\VID_0483&PID_5740\\SN1";
        var port = new SerialPort(PortName) { Handshake = Handshake.None, WriteTimeout = 2000, ReadTimeout = 2000 };
        port.DataReceived += (SerialDataReceivedEventHandler)Delegate.CreateDelegate(typeof(SerialDataReceivedEventHandler), info, "PortOnDataReceived");
        typeof(SerialPortInfo).GetField("_semaphore", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(info, new SemaphoreSlim(1));
        typeof(SerialPortInfo).GetField("_serialPort", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(info, port);
        return info;
    }

    private void Serve()
    {
        var buffer = new byte[4096];
        int read;
        // The read fails once the test has closed the terminal.
        while ((read = TryRead(buffer)) > 0)
        {
            var request = Encoding.ASCII.GetString(buffer, 0, read);
            lock (Requests)
                Requests.Add(request);
            var (delay, reply) = _answer(request);
            if (reply != null)
                Task.Delay(delay).ContinueWith(_ =>
                {
                    lock (_master)
                    {
                        _master.Write(Encoding.ASCII.GetBytes(reply));
                        _master.Flush();
                    }
                });
        }
    }

    private int TryRead(byte[] buffer)
    {
        try
        {
            return _master.Read(buffer);
        }
        catch (IOException)
        {
            return 0;
        }
    }

    public void Dispose()
    {
        close(_slave);
        File.Delete(PortName);
    }
}

/// <summary>A test with a <see cref="FakeDevice"/>, which needs a Linux pseudo terminal.</summary>
public sealed class FakeDeviceFactAttribute : FactAttribute
{
    public FakeDeviceFactAttribute()
    {
        if (!OperatingSystem.IsLinux())
            Skip = "needs a Linux pseudo terminal";
    }
}
