/*
 * Builds the single window: a WebBrowser filling the form shows an HTML page and reaches the host
 * through a ScriptBridge set as its scripting object. The page comes from an embedded resource
 * when present, otherwise from a file beside the executable, and is loaded when the form's Load
 * event fires.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace JarvisGoldSaaS
{
    public class MainForm : Form
    {
        private WebBrowser _browser;

        public MainForm()
        {
            this.Text = "자비스 골드 AI 스나이퍼 SaaS v10.0 (BYOK)";
            this.Width = 470;
            this.Height = 840;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(10, 13, 20);
            this.FormBorderStyle = FormBorderStyle.Sizable;
            
            // 커스텀 앱 아이콘 설정
            try {
                // A missing resource yields null and leaves the default icon; any other failure is
                // swallowed by the empty catch.
                using (Stream iconStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("app.ico")) {
                    if (iconStream != null) {
                        this.Icon = new Icon(iconStream);
                    }
                }
            } catch { }
            
            _browser = new WebBrowser();
            _browser.Dock = DockStyle.Fill;
            _browser.IsWebBrowserContextMenuEnabled = false;
            _browser.WebBrowserShortcutsEnabled = true;
            _browser.ScriptErrorsSuppressed = true;
            // Page script calls the bridge's public methods through this object, and passing the
            // form in gives the bridge its owner.
            _browser.ObjectForScripting = new ScriptBridge(this);
            
            this.Controls.Add(_browser);
            this.Load += new EventHandler(MainForm_Load);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                using (Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("gold_widget_saas.html"))
                {
                    if (s != null)
                    {
                        using (StreamReader sr = new StreamReader(s, Encoding.UTF8))
                        {
                            _browser.DocumentText = sr.ReadToEnd();
                        }
                        // The embedded copy wins; this return skips the file fallback below.
                        return;
                    }
                }
            }
            catch { }

            string htmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gold_widget_saas.html");
            // If neither source exists, the browser stays empty and no message is shown.
            if (File.Exists(htmlPath))
            {
                _browser.Navigate(htmlPath);
            }
        }
    }
}
