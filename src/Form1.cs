/*
 * Runs a tray-resident form that, when loaded, registers its executable to start at logon and
 * starts a small HTTP listener on the loopback address at port 14500. Requests are routed by the
 * last path segment. LoadCert lets the user pick a certificate from the current user's personal
 * store and returns it. SignXmlnew and SignContractNew sign XML supplied as hex in the query
 * string, using the private key of the certificate whose serial number is given. Each reply goes
 * out as SendHeader followed by SendToBrowser on the same socket, labelled as JSON and allowing
 * any origin, so a browser page can call it. A second accept path, loadsocket with OnAccept, uses
 * a static socket and applies the same routing.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Security;
using Microsoft.Win32;

using System.Security.Cryptography.Xml;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32.SafeHandles;
using System.IO.Compression;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web;

namespace GalriZa
{
    public class Form1 : Form
    {
        /// <summary>
        /// Static socket used only by loadsocket and OnAccept. Because it is created once per
        /// process, it can be bound at most once, and only one of the two accept paths can hold
        /// port 14500 at a time.
        /// </summary>
        private static Socket serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);

        /// <summary>
        /// Assigned in MyWebServer and read by StartListen on another thread, so StartListen must
        /// not run before MyWebServer has started it.
        /// </summary>
        TcpListener myListener;
        private NotifyIcon notifyIcon1;
        /// <summary>
        /// Port shared by both accept paths; both bind to IPAddress.Loopback, so only connections
        /// made to the local machine reach the handlers.
        /// </summary>
        int port = 14500;
        /// <summary>
        /// Container that owns notifyIcon1; Dispose releases it, which also removes the tray icon.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Form1()
        {
            // Builds the tray icon and the form properties; Form1_Load later adds the context menu
            // to the icon created here.
            InitializeComponent();
        }


        /// <summary>
        /// Called on its own thread from Form1_Load. It starts the listener and hands the accept
        /// loop to a further thread, then returns, so that first thread ends almost at once.
        /// </summary>
        public void MyWebServer()
        {
            try
            {
                myListener = new TcpListener(IPAddress.Loopback, port);
                // Start throws if the port is already bound; the catch below only logs, and then
                // no accept thread is started, so the form keeps running with no server behind it.
                myListener.Start();
                Console.WriteLine("Web Server Running... Press ^C to Stop...");

                Thread th = new Thread(new ThreadStart(StartListen));
                // A background thread does not keep the process alive, so closing the form also
                // ends the endless accept loop.
                th.IsBackground = true;
                th.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine("An Exception Occurred while Listening :" + e.ToString());
            }
        }

        /// <summary>
        /// Accept loop: each pass blocks for one connection, reads once, parses the request line,
        /// sends at most one reply and closes the socket. A connection therefore carries a single
        /// request, even though SendHeader announces keep-alive.
        /// </summary>
        public void StartListen()
        {
            // Reused for two offsets: first the position of the protocol token, then the start of
            // the last path segment.
            int iStartPos = 0;
            String sRequest, sRequestedFile;
            String sFormattedMessage = "";

            while (true)
            {

                // Blocks this thread until a client connects; requests are handled strictly one
                // after another.
                Socket mySocket = myListener.AcceptSocket();

                Console.WriteLine("Socket Type " + mySocket.SocketType);
                if (mySocket.Connected)
                {

                    // Only what the single Receive call below returns is parsed, and at most 50028
                    // bytes; the rest of a larger request is never read.
                    Byte[] bReceive = new Byte[50028];
                    try
                    {
                        String sRec = "";
                        if ((mySocket != null) && (myListener.Server.IsBound))
                        {
                            int i = mySocket.Receive(bReceive);
                            // This decoded text serves only for the console log and the emptiness
                            // test; parsing works on sBuffer below.
                            sRec = Encoding.UTF8.GetString(bReceive).Substring(0, i);
                            if (mySocket != null)
                            {
                                if (sRec != "")
                                {
                                    Console.WriteLine(sRec);
                                    string sBuffer = Encoding.ASCII.GetString(bReceive);
                                    // The search starts at index 1 and looks for the protocol
                                    // token. For "GET /LoadCert HTTP/1.1" it finds 14, so
                                    // sHttpVersion becomes "HTTP/1.1" and sRequest becomes the
                                    // first 13 characters, "GET /LoadCert".
                                    iStartPos = sBuffer.IndexOf("HTTP", 1);
                                    string sHttpVersion = sBuffer.Substring(iStartPos, 8);
                                    sRequest = sBuffer.Substring(0, iStartPos - 1);
                                    // Backslashes become slashes, so either separator can delimit
                                    // the path.
                                    sRequest = sRequest.Replace("\\", "/");
                                    // Takes the text after the last slash anywhere in the request
                                    // target, query included. "GET /a/b/LoadCert" yields
                                    // "LoadCert", and a slash inside the query value would cut the
                                    // value short.
                                    iStartPos = sRequest.LastIndexOf("/") + 1;
                                    sRequestedFile = sRequest.Substring(iStartPos);
                                    string function = "";
                                    string param = "";
                                    // A question mark at index 0 is not > 0, so "?x" alone is
                                    // treated as a plain function name with no parameter.
                                    if (sRequestedFile.IndexOf("?") > 0)
                                    {
                                        function = sRequestedFile.Substring(0, sRequestedFile.IndexOf("?"));
                                        // Only the text after the last '=' becomes the parameter.
                                        // The signing calls then split it at the first '&' into
                                        // serial and hex. For "SignXmlnew?d=1A2B&789c" this gives
                                        // serial "1A2B" and hex "789c".
                                        int posparam = sRequestedFile.LastIndexOf("=") + 1;
                                        param = sRequestedFile.Substring(posparam);
                                    }
                                    else
                                    {
                                        function = sRequestedFile;
                                    }
                                    // Names are compared case-sensitively. The branches are not
                                    // chained with else, but a name can match at most one. Any
                                    // other name gets no reply, and the socket is simply closed.
                                    if (function == "LoadCert")
                                    {
                                        sFormattedMessage = LoadCert();
                                        // Content-Length is the character count, and the body is
                                        // ASCII-encoded later. For the base64 and hex results
                                        // these counts equal the byte count.
                                        SendHeader(sHttpVersion, "", sFormattedMessage.Length, " 200 OK", ref mySocket);
                                        SendToBrowser(sFormattedMessage, ref mySocket);
                                    }
                                    if (function == "SignXmlnew")
                                    {
                                        // If the parameter has no '&', IndexOf returns -1 and
                                        // Substring throws. The empty catch swallows this, and the
                                        // connection closes without a reply.
                                        sFormattedMessage = SignXML(param.Substring(0, param.IndexOf("&")), param.Substring(param.IndexOf("&") + 1));
                                        SendHeader(sHttpVersion, "", sFormattedMessage.Length, " 200 OK", ref mySocket);
                                        SendToBrowser(sFormattedMessage, ref mySocket);
                                    }
                                    if (function == "SignContractNew")
                                    {
                                        sFormattedMessage = SignXMLContract(param.Substring(0, param.IndexOf("&")), param.Substring(param.IndexOf("&") + 1));
                                        SendHeader(sHttpVersion, "", sFormattedMessage.Length, " 200 OK", ref mySocket);
                                        SendToBrowser(sFormattedMessage, ref mySocket);
                                    }
                                    // Matches a bare "GET / HTTP/1.1", giving a short fixed reply
                                    // that a caller can use to check that the service is running.
                                    if (function == "")
                                    {
                                        sFormattedMessage = "abc";
                                        SendHeader(sHttpVersion, "abc", sFormattedMessage.Length, " 200 OK", ref mySocket);
                                        SendToBrowser(sFormattedMessage, ref mySocket);
                                    }
                                }
                            }
                        }
                    }

                    catch (Exception excpt)
                    {

                    }
                    finally
                    {
                        // Runs on success and after the swallowed exception, so every accepted
                        // socket is closed and the loop keeps going.
                        mySocket.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Hides the form on every resize. The taskbar entry is turned off only when the window is
        /// back in the Normal state; when it is minimized or maximized the flag is left true while
        /// the window stays hidden.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            this.Hide();
            this.ShowInTaskbar = true;
            if (WindowState == FormWindowState.Normal)
            {
                this.Hide();
                this.ShowInTaskbar = false;
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            string Run_Path = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
            // Writable handle to the per-user Run key; the value written below makes Windows start
            // this executable at each logon. It is overwritten on every load.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(Run_Path, true);
            rk.SetValue("GalriZa.exe", Application.ExecutablePath);

            // The tray menu has a single Exit entry, which goes through the confirmation handler
            // instead of closing the form directly.
            notifyIcon1.ContextMenu = new ContextMenu();
            notifyIcon1.ContextMenu.MenuItems.Add(new MenuItem("Exit", new System.EventHandler(this.thoátToolStripMenuItem_Click)));
            // The form starts minimized and hidden, so the app is reachable only through the tray
            // icon and the HTTP port.
            if (WindowState == FormWindowState.Normal)
            {
                WindowState = FormWindowState.Minimized;
                this.Hide();
                this.ShowInTaskbar = false;
            }

            // Starts the server off the UI thread, because MyWebServer and the loop behind it must
            // not block form message processing.
            Thread th = new Thread(new ThreadStart(MyWebServer));
            th.Start();
        }

        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Lowercases and trims the name and removes every ".exe", then compares it with
        /// Process.ProcessName, which carries no extension. "GalriZa.exe" becomes "galriza". Only
        /// the first match is killed, and the method returns whether one was found.
        /// </summary>
        private static bool KillProcByName(string strProcname)
        {
            bool _isFounded = false;
            string _tmpName = strProcname.ToLower().Trim().Replace(@".exe", string.Empty);
            foreach (Process ps in Process.GetProcesses())
            {
                if (ps.ProcessName.ToLower() == _tmpName)
                {
                    // If the running executable itself has this name, this kills the current
                    // process, and no code after the call runs.
                    ps.Kill();
                    _isFounded = true;
                    break;
                }
            }
            return _isFounded;
        }

        /// <summary>
        /// Same search as KillProcByName, but compared against each process's main window title,
        /// lowercased, after trimming and lowercasing the argument; only the first match is killed.
        /// </summary>
        private static bool KillProcByTitle(string strTitle)
        {
            bool _isFounded = false;
            string _tmpName = strTitle.ToLower().Trim();
            foreach (Process ps in Process.GetProcesses())
            {
                if (ps.MainWindowTitle.ToLower() == _tmpName)
                {
                    ps.Kill();
                    _isFounded = true;
                    break;
                }
            }
            return _isFounded;
        }

        private void thoátToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The process is stopped only if the user answers Yes in the confirmation box.
            if (MessageBox.Show("Bạn có thật sự muốn thoát chương trình không?", "Xác Định Thông Tin", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Each call kills at most one process of that name, in this order; the third name
                // covers a process named with the ".vshost" suffix.
                Form1.KillProcByName("GalriZa.exe");
                Form1.KillProcByName("GalriZa.exe*32");
                Form1.KillProcByName("GalriZa.vshost.exe");
                // Runs only if none of the kills above ended this process.
                this.Close();
            }
        }

        /// <summary>
        /// Alternative to MyWebServer: binds the static socket, allows a queue of up to 128 pending
        /// connections, and starts the first asynchronous accept. OnAccept re-arms each later
        /// accept itself.
        /// </summary>
        public void loadsocket()
        {

            serverSocket.Bind(new IPEndPoint(IPAddress.Loopback, port));
            serverSocket.Listen(128);
            serverSocket.BeginAccept(null, 0, OnAccept, null);
        }

        /// <summary>
        /// Completes one pending accept, then handles that connection like StartListen does. In
        /// finally it closes the socket and posts the next accept. Because the next accept is
        /// posted only after the current request finishes, connections are served one at a time.
        /// </summary>
        private void OnAccept(IAsyncResult result)
        {
            Socket mySocket = null;
            byte[] bReceive = new byte[50028];
            try
            {
                string str = "";
                if ((serverSocket != null) && (serverSocket.IsBound))
                {
                    mySocket = serverSocket.EndAccept(result);
                    int i = mySocket.Receive(bReceive);
                    // As in StartListen, this text only feeds the log and the emptiness test;
                    // parsing uses the ASCII decode below.
                    str = Encoding.UTF8.GetString(bReceive).Substring(0, i);

                    if (mySocket != null)
                    {
                        if (str != "")
                        {
                            Console.WriteLine(str);

                            int iStartPos = 0;
                            String sRequestedFile;
                            String sFormattedMessage = "";


                            string sBuffer = Encoding.ASCII.GetString(bReceive);
                            iStartPos = sBuffer.IndexOf("HTTP", 1);
                            string sHttpVersion = sBuffer.Substring(iStartPos, 8);
                            String sRequest = sBuffer.Substring(0, iStartPos - 1);
                            sRequest = sRequest.Replace("\\", "/");
                            iStartPos = sRequest.LastIndexOf("/") + 1;
                            sRequestedFile = sRequest.Substring(iStartPos);
                            string function = "";
                            string param = "";
                            if (sRequestedFile.IndexOf("?") > 0)
                            {
                                function = sRequestedFile.Substring(0, sRequestedFile.IndexOf("?"));
                                int posparam = sRequestedFile.LastIndexOf("=") + 1;
                                param = sRequestedFile.Substring(posparam);
                            }
                            else
                            {
                                function = sRequestedFile;
                            }
                            if (function == "LoadCert")
                            {
                                sFormattedMessage = LoadCert();
                                SendHeader(sHttpVersion, "", sFormattedMessage.Length, " 200 OK", ref mySocket);
                                SendToBrowser(sFormattedMessage, ref mySocket);
                            }
                            if (function == "SignXmlnew")
                            {
                                sFormattedMessage = SignXML(param.Substring(0, param.IndexOf("&")), param.Substring(param.IndexOf("&") + 1));
                                SendHeader(sHttpVersion, "", sFormattedMessage.Length, " 200 OK", ref mySocket);
                                SendToBrowser(sFormattedMessage, ref mySocket);
                            }
                            if (function == "SignContractNew")
                            {
                                sFormattedMessage = SignXMLContract(param.Substring(0, param.IndexOf("&")), param.Substring(param.IndexOf("&") + 1));
                                SendHeader(sHttpVersion, "", sFormattedMessage.Length, " 200 OK", ref mySocket);
                                SendToBrowser(sFormattedMessage, ref mySocket);
                            }
                            // Unlike StartListen, this tests the whole segment. "?x" gives an
                            // empty function but a non-empty segment, so here it gets no reply.
                            if (sRequestedFile == "")
                            {
                                sFormattedMessage = "abc";
                                SendHeader(sHttpVersion, "abc", sFormattedMessage.Length, " 200 OK", ref mySocket);
                                SendToBrowser(sFormattedMessage, ref mySocket);
                            }
                        }
                    }
                }
            }

            catch (Exception excpt)
            {

            }
            finally
            {
                if (mySocket != null)
                {
                    mySocket.Close();
                }
                // Re-arms the accept only while the socket is still bound, so the chain stops once
                // the socket is closed.
                if ((serverSocket != null) && (serverSocket.IsBound))
                {
                    serverSocket.BeginAccept(null, 0, OnAccept, null);
                }
            }
        }

        /// <summary>
        /// Copies length elements of data starting at index into a new array. Array.Copy throws if
        /// index + length runs past the end of data.
        /// </summary>
        public static T[] SubArray<T>(T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Lists the current user's personal certificates that have a private key and have not
        /// expired, then shows the Windows selection dialog. It returns the chosen certificate as
        /// base64 DER text. It returns "" if the user cancels or any step throws.
        /// </summary>
        public static string LoadCert()
        {
            string cert_plaintext = "";
            try
            {
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                X509Certificate2Collection storecerts = store.Certificates;
                X509Certificate2 certificate;
                X509Certificate2Collection certificatesNotExpired = new X509Certificate2Collection();
                for (int i = 0; i < storecerts.Count; i++)
                {
                    certificate = storecerts[i];
                    // NotAfter is compared with local now, so a certificate stays in the list
                    // through its last valid moment.
                    if (certificate.HasPrivateKey && certificate.NotAfter >= DateTime.Now)
                    {
                        certificatesNotExpired.Add(certificate);
                    }
                }
                // This modal dialog opens on the listener thread, and the HTTP request waits until
                // the user closes it.
                X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(certificatesNotExpired, null, null, X509SelectionFlag.SingleSelection);
                X509Certificate2Enumerator s1enumerator = scollection.GetEnumerator();

                // SingleSelection yields at most one item. The loop sets cert_plaintext for
                // whatever comes back, and if the export throws, the string stays "".
                while (s1enumerator.MoveNext())
                {
                    X509Certificate2 x509 = s1enumerator.Current;
                    try
                    {
                        cert_plaintext = Convert.ToBase64String(x509.Export(X509ContentType.Cert));
                    }
                    catch (CryptographicException ex)
                    {
                        Console.WriteLine("Information could not be written out for this certificate.");
                    }
                }
            }
            catch (Exception e)
            {

            }
            return cert_plaintext;
        }
        /// <summary>
        /// Compresses the UTF-8 bytes as raw deflate, with no gzip or zlib header; Unzip reverses
        /// it. leaveOpen is true so that mso can still be read after gs is disposed.
        /// </summary>
        public static byte[] Zip(string str)
        {
            using (var msi = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            using (var mso = new MemoryStream())
            {
                using (var gs = new DeflateStream(mso, CompressionMode.Compress, true))
                {
                    CopyTo(msi, gs);
                }
                // Read only after the inner using has disposed gs; disposing writes the final
                // deflate block, and reading earlier could return incomplete data.
                return mso.ToArray();
            }
        }

        /// <summary>
        /// Pumps 16 KB chunks until Read returns 0. The output stream is neither flushed nor closed
        /// here; that is left to the caller.
        /// </summary>
        public static void CopyTo(Stream input, Stream output)
        {
            byte[] bytez = new byte[16384];
            int z;
            while ((z = input.Read(bytez, 0, bytez.Length)) > 0)
            {
                output.Write(bytez, 0, z);
            }
        }

        /// <summary>
        /// Inflates raw deflate data and decodes it as UTF-8. Input that is not valid deflate makes
        /// the copy throw, and SignXML's catch turns that into an empty result.
        /// </summary>
        public static string Unzip(byte[] bytes)
        {
            var msi = new MemoryStream(bytes);
            var mso = new MemoryStream();
            using (var gs = new DeflateStream(msi, CompressionMode.Decompress))
            {
                CopyTo(gs, mso);
                var bytez = mso.ToArray();
                return Encoding.UTF8.GetString(bytez);
            }
        }
        /// <summary>
        /// Walks every certificate with a private key in the current user's personal store. For
        /// each one whose SerialNumber string equals serial exactly, it hex-decodes and inflates
        /// hexfile, parses the XML and signs it. If several match, the last result wins; with no
        /// match, or on any error, it returns "".
        /// </summary>
        public static string SignXML(string serial, string hexfile)
        {
            string result = "";
            try
            {
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                X509Certificate2Collection certificates = store.Certificates;
                X509Certificate2 certificate;
                for (int i = 0; i < certificates.Count; i++)
                {
                    certificate = certificates[i];
                    if (certificate.HasPrivateKey)
                    {
                        try
                        {
                            if (certificate.SerialNumber == serial)
                            {
                                string outstr = Unzip(StringToByteArray(hexfile));
                                XmlDocument toSignDoc = new XmlDocument();
                                // With whitespace not preserved, whitespace-only text is dropped
                                // while loading, so the signature covers, and the reply returns,
                                // the trimmed form.
                                toSignDoc.PreserveWhitespace = false;
                                // A null resolver means external references in the document, such
                                // as a DTD, are not fetched while parsing.
                                toSignDoc.XmlResolver = null;
                                toSignDoc.LoadXml(outstr);
                                result = SignXmlFile(toSignDoc, "signedExample.xml", certificate);
                            }

                        }
                        catch (CryptographicException ex)
                        {
                            Console.WriteLine("Information could not be written out for this certificate.");
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
            return result;
        }

        /// <summary>
        /// Same certificate search as SignXML, but hexfile is plain UTF-8 with no compression.
        /// Before parsing, two placeholder tokens in it are replaced by fixed contract clause text,
        /// and the expanded document is what gets signed.
        /// </summary>
        public static string SignXMLContract(string serial, string hexfile)
        {
            string result = "";
            try
            {
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                X509Certificate2Collection certificates = store.Certificates;
                X509Certificate2 certificate;
                for (int i = 0; i < certificates.Count; i++)
                {
                    certificate = certificates[i];
                    if (certificate.HasPrivateKey)
                    {
                        try
                        {
                            if (certificate.SerialNumber == serial)
                            {
                                byte[] data = StringToByteArray(hexfile);
                                string outstr = Encoding.UTF8.GetString(data);
                                // The replacement is spliced in as raw text before LoadXml, so it
                                // must contain no '<' or '&'. The two tokens do not overlap, so
                                // the order of the two replacements does not change the result.
                                outstr = outstr.Replace("SignSubject2contract", @"1.2.	Bên B và Bên C đảm bảo cung cấp dịch vụ cho Bên A theo đúng quy định quy định của pháp luật.
ĐIỀU 2:	TIẾN ĐỘ CUNG CẤP
Bên B hoặc Bên C sẽ bàn giao toàn bộ tài khoản, gói dịch vụ Hóa đơn điện tử cho Bên A trong thời gian không quá 03 ngày làm việc kể từ khi hai bên ký kết hợp đồng và Bên A thanh toán đầy đủ các khoản cước phí dịch vụ mà Bên A đã chọn lựa tại Điều 1 cho Bên B hoặc Bên C
ĐIỀU 3:	ĐIỀU KHOẢN THANH TOÁN
3.1.	Bên B giao cho Bên C làm đại diện thu cước và xuất hoá đơn cho Bên A.
3.2.	Bên A thanh toán 100% cước phí dịch vụ ngay sau kí hợp đồng này và chịu mọi chi phí thanh toán phát sinh để đảm bảo rằng Bên B hoặc Bên C luôn nhận được đầy đủ số tiền cước phí sử dụng dịch vụ
3.3.	Các khoản cước phí Bên A đã thanh toán cho Bên C sẽ không được Bên C hoàn trả trong trường hợp Bên A đơn phương chấm dứt hợp đồng hoặc tạm dừng dịch vụ, ngoại trừ trường hợp Hai Bên có ký thỏa thuận khác.
ĐIỀU 4:	QUYỀN VÀ NGHĨA VỤ BÊN A
4.1.	Cung cấp các thông tin in hóa đơn một cách chính xác, trung thực; tự chịu trách nhiệm trước pháp luật nếu các hóa đơn xuất ra không hợp pháp.
4.2.	Quản lý, sử dụng dịch vụ hóa đơn điện tử ABC theo đúng quy định và hướng dẫn của Bên B hoặc Bên C, tuân thủ đúng Luật Giao dịch điện tử, Luật Hóa đơn điện tử của Chính phủ.
4.3.		Bên A tự chịu trách nhiệm bảo mật dữ liệu Hóa đơn điện tử và thực hiện cơ chế nội bộ sao lưu dữ liệu nhằm đảm bảo an toàn dữ liệu của mình.
4.4.	Bên A hoàn toàn chịu trách nhiệm trước pháp luật về số liệu ghi trên Hóa đơn điện tử và mục đích sử dụng Hóa đơn điện tử của tổ chức/doanh nghiệp mình cũng như mọi thiệt hại xảy ra do lỗi của Bên A trong quá trình sử dụng, quản lý hệ thống phát hành Hóa đơn điện tử.
4.5.		Thanh toán đầy đủ và đúng thời hạn cho Bên B hoặc Bên C
4.6.	Bên A có trách nhiệm sử dụng sản phẩm đúng mục đích, bảo mật thông tin, tài liệu mà Bên B cung cấp phục vụ triển khai dịch vụ theo Hợp đồng này, không được phép chuyển giao thông tin cho các Bên khác.
ĐIỀU 5:	QUYỀN VÀ NGHĨA VỤ BÊN B
5.1.	Đảm bảo an toàn trong suốt quá trình tạo và chuyển giao gói dịch vụ cho Bên A.
5.2.	Chịu trách nhiệm về tính chính xác của những thông tin trên hóa đơn của Bên A đúng như thông tin Bên A đã cung cấp trên Bản đăng ký sử dụng dịch vụ và trên phụ lục hợp đồng.
5.3.	Lưu trữ những thông tin liên quan đến Bên A một cách an toàn và chỉ được sử dụng thông tin này vào mục đích liên quan đến Hóa đơn điện tử, trừ trường hợp có thỏa thuận khác giữa Hai Bên hoặc hoặc pháp luật có quy định khác. 
5.4.	Bên B cam kết bảo mật và lưu trữ thông tin trên hệ thống hóa đơn điện tử cho bên A trong thời gian 10 năm, thời gian được tính theo ngày ký kết hợp đồng.
ĐIỀU 6:	QUYỀN VÀ NGHĨA VỤ BÊN C
6.1.	Bên C là đại lý của Bên B và chịu trách nhiệm thực hiện các công việc sau: 
6.1.1.	Tư vấn, giới thiệu dịch vụ hóa đơn điện tử ABC và thực hiện các thủ tục ký kết hợp đồng dịch vụ với bên A.
6.1.2.	Thu cước và xuất hóa đơn tài chính cho bên A
6.1.3.	Cài đặt và hướng dẫn sử dụng dịch vụ cho bên A
6.1.4.	Phối hợp với bên B hỗ trợ hướng dẫn sử dụng hệ thống lần đầu cho bên A và các vấn đề kỹ thuật có liên quan.
6.2.	Chịu trách nhiệm bán đúng giá theo bảng giá Bên B ban hành và không được bán giá cao hơn cho khách hàng.
6.3.	Đảm bảo an toàn bí mật tài khoản, thông tin của bên A cho đến khi bàn giao 
6.4.	Bàn giao đầy đủ và đúng hạn các hồ sơ khách hàng cho bên A theo đúng quy định. 
6.5.	Tiếp nhận các yêu cầu, khiếu nại và phối hợp với Bên B xem xét, xử lý và trả lời Bên A một cách thỏa đáng.
ĐIỀU 7:	TẠM NGƯNG DỊCH VỤ
7.1.	Dịch vụ của Bên A sẽ tạm ngưng khi xảy ra một trong các trường hợp sau: 
7.1.1.	Khi Bên A yêu cầu bằng văn bản và yêu cầu này đã được Bên B xác minh là chính xác; 
7.1.2.	Khi Bên B phát hiện ra bất cứ sai sót nào có ảnh hưởng đến quyền lợi của Bên A; 
7.1.3.	Khi có yêu cầu từ cơ quan chức năng có thẩm quyền. 
7.2.	Khi có căn cứ tạm dừng sử dụng Hóa đơn điện tử, Bên B sẽ tiến hành tạm dừng, đồng thời ngay lập tức thông báo cho Bên A và công bố trên cơ sở dữ liệu cho Bên A biết về số lượng Hóa đơn điện tử đã dùng, chưa dùng.
7.3.	Hóa đơn điện tử chưa dùng của Bên A sẽ được khôi phục lại để tiếp tục sử dụng khi các căn cứ để tạm dừng sử dụng Hóa đơn điện tử kết thúc, hoặc thời hạn tạm dừng theo yêu cầu của Bên A đã hết
ĐIỀU 8:	CHẤM DỨT VÀ THANH LÝ HỢP ĐỒNG
Hợp đồng tự chấm dứt và thanh lý trong các trường hợp sau
-	Trong vòng 20 ngày làm việc kể từ ngày nhận được thông báo bằng văn bản của Bên A về việc yêu cầu hỗ trợ khắc phục sự cố trong phạm vi hợp đồng mà Bên B chưa có biện pháp xử lý thì Bên A có quyền chấm dứt Hợp đồng, đồng thời Bên B phải hoàn trả giá trị hợp đồng mà Bên A thanh toán cho Bên B.
-	Bên B có quyền đơn phương chấm dứt Hợp đồng với Bên A trong trường hợp Bên A sử dụng sản phẩm, dịch vụ được cung cấp theo Hợp đồng không đúng mục đích, có hành vi vi phạm pháp luật của Nhà nước về sử dụng, lưu hành Hóa đơn điện tử, hoặc sau 10 ngày làm việc kể từ thời hạn thanh toán giá trị Hợp đồng mà Bên A vẫn chưa thực hiện thanh toán cho Bên B và không phải hoàn trả bất cứ khoản tiền nào cho Bên A.
-	Trường hợp Bên B chủ động chấm dứt hợp đồng, Bên B phải có văn bản gửi Bên A ít nhất 07 ngày làm việc trước ngày dừng dịch vụ và hoàn trả cho Bên A số tiền giá trị bằng với giá trị của hợp đồng.
-	Trường hợp Bên A chủ động chấm dứt hợp đồng thì Bên A phải có văn bản đề nghị gửi cho Bên B ít nhất 07 ngày làm việc trước ngày chính thức chấm dứt sử dụng dịch vụ. Bên B không có trách nhiệm hoàn trả lại cho Bên A các khoản kinh phí mà Bên A đã thanh toán cho Bên B trước ngày dừng sử dụng dịch vụ.
-	Hết thời hạn hợp đồng mà hai bên không xảy ra tranh chấp.
ĐIỀU 9:	ĐIỀU KHOẢN CHUNG
9.1.	Các bên cam kết thực hiện nghiêm túc các thoả thuận trong hợp đồng này trên tinh thần thiện chí, hợp tác. Mọi tranh chấp phát sinh từ hợp đồng này được các bên giải quyết thông qua thương lượng, hoà giải. Trong trường hợp các bên không thể thương lượng, hòa giải được thì tranh chấp sẽ được giải quyết tại toà án, nơi Bên B đặt trụ sở giao dịch chính. Phán quyết của Toà án là cuối cùng và các bên phải có nghĩa vụ thi hành. Mọi chi phí phát sinh do bên thua kiện chịu
9.2.	Mọi sửa đổi, bổ sung các điều khoản của hợp đồng này đều phải được các bên nhất trí và lập thành văn bản, và được coi là phụ lục bổ sung có giá trị pháp lý gắn liền với hợp đồng này.
9.3.	Hợp đồng này được lập thành 03 (ba) bản bằng tiếng Việt, có giá trị pháp lý như nhau, mỗi bên giữ 01 (một) bản làm căn cứ thực hiện.");

                                // Second placeholder; its text is inserted the same raw way and
                                // under the same rule about markup characters.
                                outstr = outstr.Replace("SignSubject22bencontract", @"4.	Trong trường hợp Bên A muốn thay đổi hay cài đặt thêm các phần mềm khác có tác động đến việc phát hành Hóa đơn điện tử thì phải báo cho Bên B biết và được sự thỏa thuận của cả hai bên. Bên B có trách nhiệm hỗ trợ Bên A trong việc cài đặt đảm bảo hệ thống phát hành Hóa đơn vận hành ổn định.
5.	Bên B có quyền không chịu trách nhiệm khi sự cố xảy ra, nếu Bên A không xuất trình được hợp đồng và chứng từ thanh toán hợp lệ đối với Bên B.
	Điều 5.	Trách nhiệm của bên A
1.	Cung cấp các thông tin in hóa đơn một cách chính xác, trung thực; tự chịu trách nhiệm trước pháp luật nếu các hóa đơn xuất ra không hợp pháp.
2.	Quản lý, sử dụng dịch vụ hóa đơn điện tử ABC theo đúng quy định và hướng dẫn của Bên B, tuân thủ đúng Luật Giao dịch điện tử, Luật Hóa đơn điện tử của Chính phủ.
3.	Bên A tự chịu trách nhiệm bảo mật dữ liệu Hóa đơn điện tử và thực hiện cơ chế nội bộ sao lưu dữ liệu nhằm đảm bảo an toàn dữ liệu của mình.
4.	Bên A hoàn toàn chịu trách nhiệm trước pháp luật về số liệu ghi trên Hóa đơn điện tử và mục đích sử dụng Hóa đơn điện tử của tổ chức/doanh nghiệp mình cũng như mọi thiệt hại xảy ra do lỗi của Bên A trong quá trình sử dụng, quản lý hệ thống phát hành Hóa đơn điện tử.
5.	Thanh toán đầy đủ và đúng thời hạn cho Bên B.
6.	Bên A có trách nhiệm sử dụng sản phẩm đúng mục đích, bảo mật thông tin, tài liệu mà Bên B cung cấp phục vụ triển khai dịch vụ theo Hợp đồng này, không được phép chuyển giao sản phẩm cho Bên thứ 3.
	Điều 6.	Điều khoản thanh toán
1.	Bên A có trách nhiệm thanh toán đầy đủ cho Bên B số tiền được ghi trong Phụ lục 1 của Hợp đồng này
2.	Cơ sở thực hiện thanh toán:
-	Hợp đồng ký kết là hợp đồng khung.
-	Phụ lục đính kèm là giá trị hợp đồng theo từng thời điểm Bên B cung cấp dịch vụ cho Bên A.
-	Giá trị hợp đồng được thanh toán căn cứ trên Phụ lục đính kèm.
3.	Thời hạn thanh toán: Căn cứ theo nội dung trong các phụ lục phát sinh mỗi lần mua dịch vụ.
4.	Phương thức thanh toán:
-	Hình thức thanh toán: Chuyển khoản qua ngân hàng
-	Đơn vị thụ hưởng: Công Ty Cổ Phần Hóa Đơn Điện Tử ABC
-	Số tài khoản: 1234 5678 9012 345
-	Mở tại: Ngân hàng Thương mại Cổ Phần XNK Việt Nam – CN. Tân Định Tp. HCM
5.	Các khoản tiền Bên A đã thanh toán cho Bên B sẽ không được Bên B hoàn trả trong trường hợp Bên A đơn phương chấm dứt Hợp đồng.
	Điều 7.	Trường hợp bất khả kháng
1.	Mọi trường hợp hay tình huống xảy ra một cách khách quan không thể lường trước được, vượt quá khả năng khống chế hợp lý của Bên A hoặc Bên B gây ảnh hưởng trực tiếp đến việc thực hiện hợp đồng đã ký như các sự kiện thiên nhiên gồm bão, lũ lụt, hạn hán, động đất, chiến tranh, hay các sự kiện chính trị như chiến tranh, bạo đồng, đình công, khủng hoảng kinh tế, tấn công mạng sẽ được xem là trường hợp Bất khả kháng.
2.	Trong trường hợp bất khả kháng xảy ra, các Bên có trách nhiệm thông báo cho nhau về trường hợp Bất khả kháng, hậu quả có thể xảy ra đối với hệ thống. Việc tiến hành triển khai tiếp hợp đồng trong trường hợp này sẽ theo sự thỏa thuận bằng văn bản của hai Bên.
	Điều 8.	Tạm dừng dịch vụ
1.	Dịch vụ của Bên A sẽ tạm ngưng khi xảy ra một trong các trường hợp sau:
-	Khi Bên A yêu cầu bằng văn bản tới Bên B đề nghị dừng sử dụng dịch vụ;
-	Khi Bên B phát hiện ra bất cứ sai sót nào từ phía Bên A có ảnh hưởng đến việc sử dụng, lưu hành Hóa đơn điện tử;
-	Khi có yêu cầu từ cơ quan nhà nước có thẩm quyền;
2.	Khi có căn cứ tạm dừng sử dụng Hóa đơn điện tử, Bên B sẽ tiến hành tạm dừng, đồng thời ngay lập tức thông báo cho Bên A và công bố trên cơ sở dữ liệu cho Bên A biết về số lượng Hóa đơn điện tử đã dùng, chưa dùng.
3.	Hóa đơn điện tử chưa dùng của Bên A sẽ được khôi phục lại để tiếp tục sử dụng khi các căn cứ để tạm dừng sử dụng Hóa đơn điện tử kết thúc, hoặc thời hạn tạm dừng theo yêu cầu của Bên A đã hết.
	Điều 9.	Chấm dứt và thanh lý hợp đồng
1.	Hợp đồng tự chấm dứt trong các trường hợp sau
-	Trong vòng 20 ngày làm việc kể từ ngày nhận được thông báo bằng văn bản của Bên A về việc yêu cầu hỗ trợ khắc phục sự cố trong phạm vi hợp đồng mà Bên B chưa có biện pháp xử lý thì Bên A có quyền chấm dứt Hợp đồng, đồng thời Bên B phải hoàn trả giá trị hợp đồng mà Bên A thanh toán cho Bên B.
-	Bên B có quyền đơn phương chấm dứt Hợp đồng với Bên A trong trường hợp Bên A sử dụng sản phẩm, dịch vụ được cung cấp theo Hợp đồng không đúng mục đích, có hành vi vi phạm pháp luật của Nhà nước về sử dụng, lưu hành Hóa đơn điện tử, hoặc sau 10 ngày làm việc kể từ thời hạn thanh toán giá trị Hợp đồng mà Bên A vẫn chưa thực hiện thanh toán cho Bên B và không phải hoàn trả bất cứ khoản tiền nào cho Bên A.
-	Trường hợp Bên B chủ động chấm dứt hợp đồng, Bên B phải có văn bản gửi Bên A ít nhất 07 ngày làm việc trước ngày dừng dịch vụ và hoàn trả cho Bên A số tiền giá trị bằng với giá trị của hợp đồng.
-	Trường hợp Bên A chủ động chấm dứt hợp đồng thì Bên A phải có văn bản đề nghị gửi cho Bên B ít nhất 07 ngày làm việc trước ngày chính thức chấm dứt sử dụng dịch vụ. Bên B không có trách nhiệm hoàn trả lại cho Bên A các khoản kinh phí mà Bên A đã thanh toán cho Bên A trước ngày dừng sử dụng dịch vụ.
2.	Thanh lý hợp đồng
-	Hai Bên thực hiện ký Biên bản thanh lý hợp đồng chậm nhất là 05 ngày làm việc
-	Hợp đồng được coi như là tự động thanh lý khi hết thời hạn hợp đồng mà hai bên không xảy ra tranh chấp.
Điều 10.	Điều khoản chung
1.	Hợp đồng có hiệu lực kể từ ngày ký.
2.	Hợp đồng này được lập thành 02 (hai) bản bằng tiếng Việt, có giá trị pháp lý như nhau, mỗi bên giữ 01 (một) bản làm căn cứ thực hiện
3.	Mọi sửa đổi, bổ sung các điều khoản của hợp đồng này đều phải được các bên nhất trí và lập thành văn bản, và được coi là phụ lục bổ sung có giá trị pháp lý gắn liền với hợp đồng này.
");
                                XmlDocument toSignDoc = new XmlDocument();
                                toSignDoc.PreserveWhitespace = false;
                                toSignDoc.XmlResolver = null;
                                toSignDoc.LoadXml(outstr);
                                // The same signing path as SignXML, so the reply is again the
                                // signed XML as lowercase hex.
                                result = SignXmlFile(toSignDoc, "signedExample.xml", certificate);
                            }

                        }
                        catch (CryptographicException ex)
                        {
                            Console.WriteLine("Information could not be written out for this certificate.");
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
            return result;
        }

        /// <summary>
        /// Turns each pair of hex digits into one byte, in either letter case: "0aFF" gives {0x0A,
        /// 0xFF}. An odd length makes the last Substring throw, and a non-hex pair makes
        /// Convert.ToByte throw.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Inverse of StringToByteArray, producing two lowercase digits per byte: {0x0A, 0xFF}
        /// gives "0aff". An empty array gives "".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
        /// <summary>
        /// Looks up sDirName in data\VDirs.Dat, resolved against the current directory. Each line
        /// reads "virtual;physical" and is compared case-insensitively. It returns the physical
        /// part, lowercased, of the first matching line, or "" when nothing matches or the file
        /// cannot be read.
        /// </summary>
        public string GetLocalPath(String sMyWebServerRoot, String sDirName)
        {
            StreamReader sr;
            String sLine = "";
            String sVirtualDir = "";
            String sRealDir = "";
            int iStartPos = 0;

            sDirName.Trim();
            sMyWebServerRoot = sMyWebServerRoot.ToLower();
            sDirName = sDirName.ToLower();

            try
            {
                sr = new StreamReader("data\\VDirs.Dat");
                while ((sLine = sr.ReadLine()) != null)
                {
                    sLine.Trim();

                    if (sLine.Length > 0)
                    {
                        // A non-empty line without ';' gives -1 here, and the Substring below
                        // throws. The catch logs it, and the scan stops at that line.
                        iStartPos = sLine.IndexOf(";");
                        sLine = sLine.ToLower();
                        sVirtualDir = sLine.Substring(0, iStartPos);
                        sRealDir = sLine.Substring(iStartPos + 1);

                        if (sVirtualDir == sDirName)
                        {
                            break;
                        }
                    }
                }
                sr.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("An Exception Occurred : " + e.ToString());
            }

            Console.WriteLine("Virtual Dir : " + sVirtualDir);
            Console.WriteLine("Directory   : " + sDirName);
            Console.WriteLine("Physical Dir: " + sRealDir);

            // After a full scan with no match, the variables still hold the last line read, so
            // this final comparison decides between a hit and "".
            if (sVirtualDir == sDirName)
                return sRealDir;
            else
                return "";
        }

        public void SendToBrowser(String sData, ref Socket mySocket)
        {
            // ASCII encoding turns any non-ASCII character into '?'; the replies sent through here
            // are base64, hex or plain ASCII.
            SendToBrowser(Encoding.ASCII.GetBytes(sData), ref mySocket);
        }

        /// <summary>
        /// Sends the whole buffer in one Send call if the socket still reports Connected. Failures
        /// are logged, not thrown, so the caller goes on to close the socket as usual.
        /// </summary>
        public void SendToBrowser(Byte[] bSendData, ref Socket mySocket)
        {
            int numBytes = 0;

            try
            {
                if (mySocket.Connected)
                {
                    if ((numBytes = mySocket.Send(bSendData, bSendData.Length, SocketFlags.None)) == -1)
                        Console.WriteLine("Socket Error cannot Send Packet");
                    else
                    {
                        Console.WriteLine("No. of bytes send {0}", numBytes);
                    }
                }
                else
                    Console.WriteLine("Connection Dropped....");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error Occurred : {0} ", e);
            }
        }

        /// <summary>
        /// Writes the status line and headers ahead of the body. The sMIMEHeader argument is
        /// overwritten, so every reply is labelled JSON. sStatusCode carries its own leading space,
        /// so "HTTP/1.1" and " 200 OK" become "HTTP/1.1 200 OK".
        /// </summary>
        public void SendHeader(String sHttpVersion, String sMIMEHeader, int iTotBytes, String sStatusCode, ref Socket mySocket)
        {
            String sBuffer = "";
            sMIMEHeader = "application/json; charset=utf-8";

            sBuffer = sBuffer + sHttpVersion + sStatusCode + "\r\n";
            sBuffer = sBuffer + "Content-Type: " + sMIMEHeader + "\r\n";
            // A wildcard origin lets scripts on any page read the reply in the browser.
            sBuffer += "Access-Control-Allow-Origin: *\r\n";
            sBuffer += "Connection: keep-alive \r\n";
            sBuffer += "Accept: */* \r\n";
            // The blank line ends the header block, and iTotBytes must equal the length of the
            // body sent next.
            sBuffer = sBuffer + "Content-Length: " + iTotBytes + "\r\n\r\n";

            Byte[] bSendData = Encoding.ASCII.GetBytes(sBuffer);

            SendToBrowser(bSendData, ref mySocket);

            Console.WriteLine("Total Bytes : " + iTotBytes.ToString());

        }

        /// <summary>
        /// Returns the first name listed in data\Default.Dat that exists as a file in
        /// sLocalDirectory. The two are joined with no separator, so the directory must end with
        /// one. It returns "" if none exists or the file cannot be read.
        /// </summary>
        public String GetTheDefaultFileName(String sLocalDirectory)
        {
            StreamReader sr;
            String sLine = "";
            try
            {
                sr = new StreamReader("data\\Default.Dat");
                while ((sLine = sr.ReadLine()) != null)
                    if (File.Exists(sLocalDirectory + sLine))
                    {
                        break;
                    }
                sr.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("An Exception Occurred : " + e.ToString());
            }

            // After the loop runs to the end, sLine is null, so this tests the directory path
            // alone; File.Exists is false for a directory, so the result is "".
            if (File.Exists(sLocalDirectory + sLine))
                return sLine;
            else
                return "";
        }

        /// <summary>
        /// Takes the extension from the first '.' onward, so "a.tar.gz" gives ".tar.gz". It then
        /// finds the matching "ext;type" line in data\Mime.Dat and returns the type, or "" when no
        /// line matches.
        /// </summary>
        public String GetMimeType(String sRequestedFile)
        {
            StreamReader sr;
            String sLine = "";
            String sMimeType = "";
            String sFileExt = "";
            String sMimeExt = "";
            sRequestedFile = sRequestedFile.ToLower();
            int iStartPos = sRequestedFile.IndexOf(".");
            // A name with no dot gives -1, and this Substring throws. It sits outside the try, so
            // the exception reaches the caller.
            sFileExt = sRequestedFile.Substring(iStartPos);


            try
            {
                sr = new StreamReader("data\\Mime.Dat");
                while ((sLine = sr.ReadLine()) != null)
                {
                    sLine.Trim();

                    if (sLine.Length > 0)
                    {
                        iStartPos = sLine.IndexOf(";");
                        sLine = sLine.ToLower();

                        sMimeExt = sLine.Substring(0, iStartPos);
                        sMimeType = sLine.Substring(iStartPos + 1);

                        if (sMimeExt == sFileExt)
                        {
                            break;
                        }
                    }
                }
                sr.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("An Exception Occurred : " + e.ToString());
            }

            if (sMimeExt == sFileExt)
                return sMimeType;
            else
                return "";
        }
        /// <summary>
        /// Builds an enveloped XML-DSig signature over the whole document with the certificate's
        /// private key, and appends it as the last child of the root element. It then removes any
        /// leading XML declaration and returns the document's UTF-8 bytes as lowercase hex.
        /// SignedFileName is not read.
        /// </summary>
        public static string SignXmlFile(XmlDocument doc, String SignedFileName, X509Certificate2 cert)
        {
            string result = "";
            SignedXml signedXml = new SignedXml(doc);

            // Add the key to the SignedXml document. 
            signedXml.SigningKey = cert.PrivateKey;

            // Create a reference to be signed.
            Reference reference = new Reference();
            // An empty URI refers to the whole document that contains the signature.
            reference.Uri = "";

            // Add an enveloped transformation to the reference.
            KeyInfo keyInfo = new KeyInfo();
            // Places the signer's certificate in KeyInfo so a verifier can take the public key
            // from the signed document itself.
            keyInfo.AddClause(new KeyInfoX509Data(cert));

            signedXml.KeyInfo = keyInfo;

            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            // The enveloped transform leaves the Signature element out of the digest; without it,
            // appending the signature would change the content it covers.
            reference.AddTransform(env);

            // Add the reference to the SignedXml object.
            signedXml.AddReference(reference);

            // Compute the signature.
            signedXml.ComputeSignature();

            // Get the XML representation of the signature and save
            // it to an XmlElement object.
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // Append the element to the XML document.
            doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));

            // Canonicalization leaves out the XML declaration, so removing it after signing does
            // not change the digest.
            if (doc.FirstChild is XmlDeclaration)
            {
                doc.RemoveChild(doc.FirstChild);
            }

            // Hex output keeps the reply pure ASCII, whatever characters the XML contains; the
            // caller decodes it back to UTF-8 bytes.
            byte[] data = Encoding.UTF8.GetBytes(doc.OuterXml);
            result = ByteArrayToString(data);
            return result;
        }


        // Verify the signature of an XML file against an asymmetric 
        // algorithm and return the result. 
        public static Boolean VerifyXmlFile(String Name, RSA Key)
        {

            // Create a new XML document.
            XmlDocument xmlDocument = new XmlDocument();
            // Stops Load from fetching external resources named in the file; verification takes
            // the first element named Signature, and if none exists the cast is null and LoadXml
            // throws.
            xmlDocument.XmlResolver = null;

            // Load the passed XML file using its name. 
            xmlDocument.Load(Name);

            // Create a new SignedXml object and pass it 
            // the XML document class.
            SignedXml signedXml = new SignedXml(xmlDocument);

            // Find the "Signature" node and create a new 
            // XmlNodeList object.
            XmlNodeList nodeList = xmlDocument.GetElementsByTagName("Signature");

            // Load the signature node.
            signedXml.LoadXml((XmlElement)nodeList[0]);

            // Check the signature and return the result.
            return signedXml.CheckSignature(Key);
        }
        /// <summary>
        /// Returns a fixed string.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static string test()
        {
            return "test";
        }

        /// <summary>
        /// Create example data to sign.
        /// </summary>
        public static void CreateSomeXml(string FileName)
        {
            // Create a new XML document.
            XmlDocument xmlDocument = new XmlDocument();

            // Create a new XmlNode object.
            XmlNode node = xmlDocument.CreateNode(XmlNodeType.Element, "", "MyElement", "samples");

            // Add some text to the node.
            node.InnerText = "Example text to be signed.";

            // Append the node to the document.
            xmlDocument.AppendChild(node);

            // UTF-8 without a byte-order mark; the document has no declaration node, so the file
            // starts directly with the element.
            XmlTextWriter xmltw = new XmlTextWriter(FileName, new UTF8Encoding(false));
            xmlDocument.WriteTo(xmltw);
            xmltw.Close();
            if (System.IO.Directory.Exists(FileName))
            {
                System.IO.Directory.Delete(FileName);
            }
        }
        /// <summary>
        /// Disposes the designer container only on explicit disposal; the container owns
        /// notifyIcon1, so its tray icon is released with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            notifyIcon1 = new NotifyIcon(components);
            SuspendLayout();
            //
            // notifyIcon1
            //
            notifyIcon1.Icon = (Icon)resources.GetObject("notifyIcon1.Icon");
            notifyIcon1.Text = "GarvaZo";
            notifyIcon1.Visible = true;
            notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            //
            // Form1
            //
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(282, 253);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "Form1";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "GalriZa";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            ResumeLayout(false);
        }

        #endregion
    }
}
