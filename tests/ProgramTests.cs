using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace GalriZa.Tests
{
    // GalriZa.exe as a user starts it, called over HTTP on port 14500.
    [Collection("GalriZa")]
    public class ProgramTests
    {
        readonly GalriZaFixture fixture;

        public ProgramTests(GalriZaFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void StartsAnswersAndRegistersToRunWithWindows()
        {
            Assert.False(fixture.Program.HasExited);
            Assert.Equal("abc", GalriZaFixture.Get("/"));
            // only this machine may connect, not the network
            IPAddress network = NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                .First(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            // Connecting on the machine's first non-loopback IPv4 address must be refused.
            using (TcpClient client = new TcpClient())
                Assert.Throws<SocketException>(() => client.Connect(network, 14500));
            // Mono's registry writes the value to its file a few seconds after it is set
            string values = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run/values.xml");
            // Waits up to 50 × 200 ms, 10 seconds, for values.xml to be written after the
            // program's start time.
            for (int i = 0; i < 50 && File.GetLastWriteTimeUtc(values) < fixture.Program.StartTime.ToUniversalTime(); i++)
                Thread.Sleep(200);
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                Assert.Equal(Path.Combine(GalriZaFixture.Dir, "GalriZa.exe"), run.GetValue("GalriZa.exe"));
        }

        [Fact]
        public void SignXmlnewSignsTheDeflatedXmlWithTheCertificateOfTheSerial()
        {
            // The test document is compressed with Form1.Zip and then hex-encoded before sending.
            string hex = Form1.ByteArrayToString(Form1.Zip("<HDon><Ten>Hóa đơn điện tử</Ten></HDon>"));
            string signed = Sign("SignXmlnew", fixture.Signer.SerialNumber, hex);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(signed);
            Assert.Equal("Hóa đơn điện tử", doc.DocumentElement["Ten"].InnerText);
            // The signature must be appended as the root's last child, and the signed text must
            // come back unchanged.
            Assert.Equal("Signature", doc.DocumentElement.LastChild.LocalName);
            Assert.Equal(Convert.ToBase64String(fixture.Signer.RawData), doc.GetElementsByTagName("X509Certificate")[0].InnerText);
            Assert.True(Verify(signed));
            // Changing the signed text must make verification fail.
            Assert.False(Verify(signed.Replace("điện tử", "giấy")));
            // An unknown serial returns an empty answer.
            Assert.Equal("", Sign("SignXmlnew", "00", hex));
            // a call without its '&' gets no answer, and the program goes on answering
            Assert.Throws<WebException>(() => GalriZaFixture.Get("/SignXmlnew?data=" + fixture.Signer.SerialNumber));
            Assert.Equal("abc", GalriZaFixture.Get("/"));
        }

        [Fact]
        public void SignContractNewFillsInTheContractAndSigns()
        {
            string xml = "<HopDong><A>SignSubject2contract</A><B>SignSubject22bencontract</B></HopDong>";
            string signed = Sign("SignContractNew", fixture.Signer.SerialNumber, Form1.ByteArrayToString(Encoding.UTF8.GetBytes(xml)));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(signed);
            // The two placeholder texts must be replaced by values starting "1.2." and "4.", and
            // the result must still verify.
            Assert.StartsWith("1.2.", doc.DocumentElement["A"].InnerText);
            Assert.StartsWith("4.", doc.DocumentElement["B"].InnerText);
            Assert.True(Verify(signed));
        }

        [Fact]
        public async Task LoadCertAnswersTheCertificatePickedInTheDialog()
        {
            // The request runs on another task because the answer only arrives after the dialog is
            // closed.
            Task<string> answer = Task.Run(() => GalriZaFixture.Get("/LoadCert"));
            // xdotool waits for the visible "Select a certificate" window and presses Return.
            // Return accepts the preselected first entry, which the assertion expects to be the
            // signer.
            GalriZaFixture.Run("xdotool", "search --sync --onlyvisible --name \"Select a certificate\" windowfocus --sync key Return");
            Assert.Equal(fixture.Signer.Thumbprint, new X509Certificate2(Convert.FromBase64String(await answer)).Thumbprint);
        }

        static string Sign(string function, string serial, string hex)
        {
            return Encoding.UTF8.GetString(Form1.StringToByteArray(GalriZaFixture.Get("/" + function + "?data=" + serial + "&" + hex)));
        }

        bool Verify(string signed)
        {
            // VerifyXmlFile reads from a file, so the signed text is written to a temporary file
            // first.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, signed);
            return Form1.VerifyXmlFile(file, (RSA)fixture.Signer.PublicKey.Key);
        }
    }
}
