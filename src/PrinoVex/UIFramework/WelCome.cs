/*
 * Builds a white home page with a title and three link lines at fixed heights, and keeps the lines
 * in step with six string properties. Every property setter stores its value and calls
 * UpdateLines, which redraws all three lines through UpdateLine, so the properties may be set in
 * any order. Link clicks reach the two events through RaiseLink, each with a new LinkEventArgs.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PrinoVex.UIFramework
{
    /// <summary>
    /// Home page: a title and up to three lines, each a link with a description under it. A line
    /// whose link is null shows its text as the link; a line with neither is hidden.
    /// </summary>
    public class WelCome : UserControl
    {
        public delegate void SendEventHandler(object sender, LinkEventArgs e);

        /// <summary>
        /// Raised by the first link (and the fifth).
        /// </summary>
        public event SendEventHandler SendProductLinkEvent;

        /// <summary>
        /// Raised by the second link, the help line.
        /// </summary>
        public event SendEventHandler SendHelpLinkEvent;

        private string m_firstLink;
        private string m_firstLinkText;
        private string m_secondLink;
        private string m_secondLinkText;
        private string m_fifthLink;
        private string m_fifthLinkText;

        private Label lblTitle;
        private LinkLabel lnkFirst;
        private Label lblFirst;
        private LinkLabel lnkSecond;
        private Label lblSecond;
        private LinkLabel lnkFifth;
        private Label lblFifth;

        public WelCome()
        {
            // UpdateLines must follow InitializeComponent because it writes to the controls
            // created there; with every property still null, it hides all three lines.
            InitializeComponent();
            UpdateLines();
        }

        public string FirstLink
        {
            get { return m_firstLink; }
            set { m_firstLink = value; UpdateLines(); }
        }

        public string FirstLinkText
        {
            get { return m_firstLinkText; }
            set { m_firstLinkText = value; UpdateLines(); }
        }

        public string SecondLink
        {
            get { return m_secondLink; }
            set { m_secondLink = value; UpdateLines(); }
        }

        public string SecondLinkText
        {
            get { return m_secondLinkText; }
            set { m_secondLinkText = value; UpdateLines(); }
        }

        public string FifthLink
        {
            get { return m_fifthLink; }
            set { m_fifthLink = value; UpdateLines(); }
        }

        public string FifthLinkText
        {
            get { return m_fifthLinkText; }
            set { m_fifthLinkText = value; UpdateLines(); }
        }

        private void InitializeComponent()
        {
            lblTitle = new Label();
            lnkFirst = new LinkLabel();
            lblFirst = new Label();
            lnkSecond = new LinkLabel();
            lblSecond = new Label();
            lnkFifth = new LinkLabel();
            lblFifth = new Label();

            string product = Settings.GetSettingValue("AppName");
            lblTitle.Name = "lblTitle";
            lblTitle.Text = product.Length > 0 ? product : "Welcome";
            lblTitle.Font = new Font(FontFamily.GenericSansSerif, 16F, FontStyle.Bold);
            lblTitle.Location = new Point(30, 25);
            lblTitle.AutoSize = true;

            InitializeLine(lnkFirst, "lnkFirst", lblFirst, "lblFirst", 90);
            InitializeLine(lnkSecond, "lnkSecond", lblSecond, "lblSecond", 150);
            InitializeLine(lnkFifth, "lnkFifth", lblFifth, "lblFifth", 210);
            lnkFirst.LinkClicked += delegate { RaiseLink(SendProductLinkEvent); };
            lnkSecond.LinkClicked += delegate { RaiseLink(SendHelpLinkEvent); };
            lnkFifth.LinkClicked += delegate { RaiseLink(SendProductLinkEvent); };

            Name = "WelCome";
            BackColor = Color.White;
            Size = new Size(600, 300);
            Controls.AddRange(new Control[] { lblTitle, lnkFirst, lblFirst, lnkSecond, lblSecond, lnkFifth, lblFifth });
        }

        private static void InitializeLine(LinkLabel link, string linkName, Label text, string textName, int top)
        {
            link.Name = linkName;
            link.Font = new Font(FontFamily.GenericSansSerif, 11F, FontStyle.Bold);
            link.Location = new Point(50, top);
            link.AutoSize = true;
            text.Name = textName;
            text.Location = new Point(50, top + 26);
            text.AutoSize = true;
        }

        /// <summary>
        /// Puts the property values into the three lines.
        /// </summary>
        private void UpdateLines()
        {
            UpdateLine(lnkFirst, lblFirst, m_firstLink, m_firstLinkText);
            UpdateLine(lnkSecond, lblSecond, m_secondLink, m_secondLinkText);
            UpdateLine(lnkFifth, lblFifth, m_fifthLink, m_fifthLinkText);
        }

        private static void UpdateLine(LinkLabel link, Label text, string linkValue, string textValue)
        {
            bool hasLink = !string.IsNullOrEmpty(linkValue);
            bool hasText = !string.IsNullOrEmpty(textValue);
            // An empty string counts as missing. With link "Buy" and text "Full version", the link
            // reads Buy and the description shows; with only the text, the link shows the text and
            // the description is emptied and hidden.
            link.Text = hasLink ? linkValue : (textValue ?? "");
            link.Visible = hasLink || hasText;
            text.Text = hasLink ? (textValue ?? "") : "";
            text.Visible = hasLink && hasText;
        }

        private void RaiseLink(SendEventHandler handler)
        {
            if (handler != null)
            {
                handler(this, new LinkEventArgs());
            }
        }
    }
}
