/*
 * Builds a fixed 440 by 200 borderless, centred splash whose two labels read AppName and Version
 * from Settings, and pumps pending messages each time it becomes visible.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PrinoVex.UIFramework
{
    /// <summary>
    /// Borderless start-up screen with the product name and version.
    /// </summary>
    public class Splash : Form
    {
        private Label lblProduct;
        private Label lblVersion;

        public Splash()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lblProduct = new Label();
            lblVersion = new Label();

            lblProduct.Name = "lblProduct";
            lblProduct.Text = Settings.GetSettingValue("AppName");
            lblProduct.Font = new Font(FontFamily.GenericSansSerif, 16F, FontStyle.Bold);
            lblProduct.ForeColor = Color.White;
            lblProduct.TextAlign = ContentAlignment.MiddleCenter;
            lblProduct.Location = new Point(0, 60);
            lblProduct.Size = new Size(440, 40);

            lblVersion.Name = "lblVersion";
            lblVersion.Text = "Version " + Settings.GetSettingValue("Version");
            lblVersion.ForeColor = Color.White;
            lblVersion.TextAlign = ContentAlignment.MiddleCenter;
            lblVersion.Location = new Point(0, 110);
            lblVersion.Size = new Size(440, 24);

            Name = "Splash";
            Text = lblProduct.Text;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            BackColor = Color.SteelBlue;
            ClientSize = new Size(440, 200);
            Controls.Add(lblProduct);
            Controls.Add(lblVersion);
        }

        /// <summary>
        /// Paints the splash as soon as it is shown: the caller sleeps without a message loop.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value);
            // Only when the form is showing, since hiding needs no repaint.
            if (value)
            {
                Application.DoEvents();
            }
        }
    }
}
