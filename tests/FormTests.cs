/*
 * Tests Form1's methods inside the test process, sharing one GalriZaFixture with the HTTP tests
 * through the "GalriZa" collection. Dialog-driven methods go through Answer. Answer runs the
 * blocking call on a worker thread, polls Application.OpenForms for the dialog it opens, and then
 * clicks a button on the dialog's own thread. The other tests call lookup and XML helpers directly
 * and check the values they return.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace GalriZa.Tests
{
    // Form1's own methods, called in the test process.
    [Collection("GalriZa")]
    public class FormTests
    {
        readonly GalriZaFixture fixture;

        public FormTests(GalriZaFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void LoadCertOffersUsableCertificatesAndAnswersThePickedOne()
        {
            List<string> offered = new List<string>();
            // Accepting must return the signer as Base64 of its raw data. Expired and key-less
            // certificates from the fixture must not be offered, and cancelling must return "".
            string picked = PickInLoadCert(true, offered);
            Assert.Equal(fixture.Signer.Thumbprint, new X509Certificate2(Convert.FromBase64String(picked)).Thumbprint);
            Assert.Contains("CN=GalriZa Test Signer", offered);
            Assert.DoesNotContain("CN=GalriZa Expired Test", offered);
            Assert.DoesNotContain("CN=GalriZa No Key Test", offered);
            Assert.Equal("", PickInLoadCert(false, offered));
        }

        /// <summary>
        /// Runs LoadCert, records every subject listed, selects the signer's subject and clicks OK
        /// or Cancel. offered keeps growing across calls.
        /// </summary>
        string PickInLoadCert(bool ok, List<string> offered)
        {
            string answer = null;
            Answer(() => answer = Form1.LoadCert(), dialog =>
            {
                ListBox list = dialog.Controls.OfType<ListBox>().Single();
                offered.AddRange(list.Items.Cast<string>());
                list.SelectedIndex = list.Items.IndexOf(fixture.Signer.Subject);
                ((Button)(ok ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
            });
            return answer;
        }

        // Runs open on its own thread and, once its dialog shows, presses on the dialog's thread.
        static void Answer(ThreadStart open, Action<Form> press)
        {
            Thread thread = new Thread(open);
            thread.Start();
            Form dialog = null;
            // Polls at most 100 times, 100 ms apart, which is about 10 seconds, until the dialog
            // has a handle and is visible.
            for (int i = 0; i < 100 && (dialog == null || !dialog.IsHandleCreated || !dialog.Visible); i++)
            {
                Thread.Sleep(100);
                // Any open form other than Form1 is taken to be the dialog.
                dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => !(form is Form1));
            }
            // Invoke runs press on the thread that owns the dialog, because WinForms controls must
            // only be touched from that thread.
            dialog.Invoke((Action)(() => press(dialog)));
            thread.Join();
        }

        [Fact]
        public void ExitEndsGalriZaOnlyWhenAnsweredYes()
        {
            // Exit kills the processes named GalriZa, the program's own among them; this one stands in for it
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "GalriZa");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // A copy of sleep started with 600 keeps running under the name GalriZa until
            // something ends it.
            File.Copy("/bin/sleep", file);
            // The handler is private, so it is reached by reflection with a null sender.
            MethodInfo exit = typeof(Form1).GetMethod("thoátToolStripMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            using (Process galriza = Process.Start(file, "600"))
            using (Form1 form = new Form1())
            {
                Action<string> exitAnswered = answer => Answer(() => exit.Invoke(form, new object[] { null, EventArgs.Empty }),
                    dialog => dialog.Controls.OfType<Button>().Single(button => button.Text == answer).PerformClick());
                exitAnswered("No");
                // After "No" the process must still be alive 1 s later. After "Yes" it must end
                // within 5 s.
                Assert.False(galriza.WaitForExit(1000));
                exitAnswered("Yes");
                Assert.True(galriza.WaitForExit(5000));
            }
        }

        [Fact]
        public void LookUpsReadTheShippedDataFiles()
        {
            // The trailing slash lets folder + "default.html" below form a path inside the folder.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
            Directory.CreateDirectory(folder);
            using (Form1 form = new Form1())
            {
                Assert.Equal("text/xml", form.GetMimeType("invoice.xml"));
                Assert.Equal("", form.GetMimeType("invoice.exe"));
                Assert.Equal(@"wwwroot\", form.GetLocalPath(@"\", "/"));
                Assert.Equal("", form.GetLocalPath(@"\", "/none/"));
                Assert.Equal("", form.GetTheDefaultFileName(folder));
                File.WriteAllText(folder + "default.html", "");
                Assert.Equal("default.html", form.GetTheDefaultFileName(folder));
            }
        }

        [Fact]
        public void CreateSomeXmlWritesTheExampleDocument()
        {
            string file = Path.GetTempFileName();
            Form1.CreateSomeXml(file);
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal("MyElement", doc.DocumentElement.LocalName);
            Assert.Equal("samples", doc.DocumentElement.NamespaceURI);
            Assert.Equal("Example text to be signed.", doc.DocumentElement.InnerText);
        }
    }
}
