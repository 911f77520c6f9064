using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace FenraVia
{
    /// <summary>
    /// Waiting screen: shows FPrincipal.texte_splash while that text is not empty and closes
    /// itself once it is empty.
    /// </summary>
    public class Splash : Form
    {
        private Label L_texte = new Label();

        public Splash()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.ClientSize = new Size(400, 120);
            this.BackColor = Color.White;
            L_texte.Dock = DockStyle.Fill;
            L_texte.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(L_texte);
        }
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The loop runs here, so the Thread.Abort that FPrincipal calls on this thread once the
            // text is empty ends up here, and the window closes as it does without it. The window's
            // own work runs in a finally block, which an abort does not cut short.
            try
            {
                while (FPrincipal.texte_splash != "")
                {
                    try
                    {
                    }
                    finally
                    {
                        L_texte.Text = FPrincipal.texte_splash;
                        Application.DoEvents();
                    }
                    Thread.Sleep(50);
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            finally
            {
                this.Close();
            }
        }
    }
}
