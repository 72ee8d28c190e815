// Stand-in for Windows' certificate picker (X509Certificate2UI in System.Security), which Mono
// does not implement. A plain modal dialog that lists the certificates handed in by subject.
// Compiled off Windows only (see src/GalriZa.csproj); Windows keeps its own dialog.
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            X509Certificate2Collection selected = new X509Certificate2Collection();
            using (Form form = new Form())
            {
                ListBox list = new ListBox { Dock = DockStyle.Fill };
                foreach (X509Certificate2 certificate in certificates)
                    list.Items.Add(certificate.Subject);
                if (list.Items.Count > 0)
                    list.SelectedIndex = 0;
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.Controls.Add(cancel);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Text = title ?? "Select a certificate";
                form.StartPosition = FormStartPosition.CenterScreen;
                form.TopMost = true;
                if (form.ShowDialog() == DialogResult.OK && list.SelectedIndex >= 0)
                    selected.Add(certificates[list.SelectedIndex]);
            }
            return selected;
        }
    }
}
