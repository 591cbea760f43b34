using System;
using System.Web;
using System.Security;
using System.Web.Configuration;

using LANDETRO.Journaling.DAL;
using LANDETRO.Journaling.Settings;

namespace LANDETRO.Journaling.ASPNET.UserControls {
    public class NumericPager : System.Web.UI.UserControl
    {
        public delegate void PageChangeHandler(object sender, int iNewPage);

        protected System.Web.UI.WebControls.Repeater rpButtons;
        protected System.Web.UI.WebControls.LinkButton butNav;
        protected System.Collections.ArrayList m_arrButtons = null;

        // Information to keep
        protected int m_iMaxNumbers = 10;
        protected int m_iTotal = 0;
        protected int m_iCurrent = -1;


        #region Code Behind initialization

        /// <summary>
        /// Automatically generated Web Matrix WebUserControl initialization method.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {

            //
            // Required method for Code Behind support, automatically called by base class.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// The Control load handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.rpButtons.ItemCommand += new System.Web.UI.WebControls.RepeaterCommandEventHandler(this.rpButtons_ItemCommand);
            this.Load += new System.EventHandler(this.Page_Load);
        }


        #endregion

        /// <summary>
        /// Handles page load event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Load(object sender, System.EventArgs e)
        {
        }


        /// <summary>
        /// Databind control and fill
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();

            Fill();

            // Bind information
            rpButtons.DataSource = m_arrButtons;
            rpButtons.DataBind();
        }

        // Event handler for PageChanged that needs to be sent to another control.
        public event PageChangeHandler PageChanged;

        // How many total pages are available
        public int PageCount
        {
            get { return m_iTotal; }
            set { m_iTotal = value; }
        }

        // How many buttons to show at a time
        public int MaxPagesDisplay
        {
            get { return m_iMaxNumbers; }
            set { m_iMaxNumbers = value; }
        }

        // Current page
        public int CurrentPage
        {
            get { return m_iCurrent; }
            set { m_iCurrent = value; }
        }


        private void Fill()
        {
            // Anything from before?
            if (m_arrButtons != null)
                m_arrButtons.Clear();

            // Initialize Array of buttons
            if (m_iTotal == 0)
                return;  // Nothing to show!

            // Built on every bind from PageCount, CurrentPage and MaxPagesDisplay; all three must
            // be set before DataBind.
            m_arrButtons = new System.Collections.ArrayList(m_iTotal);

            // Pages are shown in blocks of MaxPagesDisplay; with 10 per block, page index 23 falls
            // in block 2, covering indexes 20 to 29.
            int iLast = m_iCurrent / m_iMaxNumbers;
            // Index of the last block; 25 pages with 10 per block gives block 2.
            int iMaxLast = (m_iTotal - 1) / m_iMaxNumbers;

            // First bit of display
            if (m_iCurrent > 0)
            {
                m_arrButtons.Add(new PagerButton("<", (m_iCurrent - 1).ToString(), false));
            }

            if (iLast > 0)
            {
                // Add the first
                m_arrButtons.Add(new PagerButton("1", "0", false));
                // The leading ellipsis jumps to the last page of the previous block; in block 2
                // that is index 19.
                m_arrButtons.Add(new PagerButton("...", (iLast * m_iMaxNumbers - 1).ToString(), false));
            }

            // Middle of the array, mark current as selected
            for (int i = iLast * m_iMaxNumbers; i < (iLast + 1) * m_iMaxNumbers && i < m_iTotal; i++)
            {
                // Labels are one-based while arguments stay zero-based page indexes.
                m_arrButtons.Add(new PagerButton((i + 1).ToString(), i.ToString(), i == m_iCurrent));
            }

            // Last few buttons
            if (iLast < iMaxLast)
            {
                // The trailing ellipsis jumps to the first page of the next block; from block 0
                // that is index 10.
                m_arrButtons.Add(new PagerButton("...", ((iLast + 1) * m_iMaxNumbers).ToString(), false));
                m_arrButtons.Add(new PagerButton(m_iTotal.ToString(), (m_iTotal - 1).ToString(), false));
            }

            if (m_iCurrent < m_iTotal - 1)
            {
                m_arrButtons.Add(new PagerButton(">", (m_iCurrent + 1).ToString(), false));
            }
        }

        // Used to notify other page we have given the user a chance
        // to see that we've changed pages
        private void OnPageChanged(int iPage)
        {
            if (PageChanged != null)
                PageChanged(this, iPage);
        }

        private void rpButtons_ItemCommand(object source, System.Web.UI.WebControls.RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "Navigate")
            {
                // The argument is a page index taken from the button's Arg, never its display
                // text.
                CurrentPage = int.Parse(e.CommandArgument.ToString());
                OnPageChanged(CurrentPage);
            }
        }
    }

    internal class PagerButton
    {
        private string m_strText;
        private string m_strArg;
        private bool m_isSelected;

        public PagerButton(string strText, string strArg, bool isSelected)
        {
            m_strText = strText;
            m_strArg = strArg;
            m_isSelected = isSelected;
        }

        public string Text
        {
            get { return m_strText; }
        }

        public string Arg
        {
            get { return m_strArg; }
        }

        public bool Selected
        {
            get { return m_isSelected; }
        }
    }
}
