using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Starts slapd from stubs/ldap, the stand-in for Active Directory: the LDIF loaded into a
/// temporary folder, served on a free port of 127.0.0.1 only, and stopped by its process id.
/// </summary>
public class LdapFixture : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "pelsarix-ldap-" + Guid.NewGuid().ToString("N"));
    readonly Process slapd;

    public LdapFixture()
    {
        string stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ldap");
        string data = Path.Combine(folder, "data");
        Directory.CreateDirectory(data);
        string config = Path.Combine(folder, "slapd.conf");
        File.WriteAllText(config, File.ReadAllText(Path.Combine(stubs, "slapd.conf")).Replace("%STUBS%", stubs).Replace("%DATA%", data));

        using (Process slapadd = Process.Start("/usr/sbin/slapadd", string.Format("-f \"{0}\" -l \"{1}\"", config, Path.Combine(stubs, "directory.ldif"))))
        {
            slapadd.WaitForExit();
            if (slapadd.ExitCode != 0) throw new InvalidOperationException("slapadd failed");
        }

        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = "127.0.0.1:" + port;

        slapd = Process.Start(new ProcessStartInfo("/usr/sbin/slapd", string.Format("-f \"{0}\" -h ldap://{1}/ -d 0", config, Server))
        {
            UseShellExecute = false,
            RedirectStandardError = true
        });
        slapd.BeginErrorReadLine();
        for (int i = 0; ; i++)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) break;
            }
            catch (SocketException)
            {
                if (i == 100) throw;
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>The stand-in's host and port, as a rule's LdapServer gives it.</summary>
    public string Server { get; private set; }

    public void Dispose()
    {
        slapd.Kill();
        slapd.WaitForExit();
        Directory.Delete(folder, true);
    }
}
