/*
 * Wraps one license of a licensing service for display and editing as a ListView row. The original
 * expiry is read live from the service as days remaining, and the edited expiry is held in
 * newExpiry. Both use int.MinValue for not licensed and int.MaxValue for never expires. Setting
 * NewExpiry or NewExpiryDate refreshes the row's text and colour, and HasChanged reports whether
 * the two day counts differ.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brilato.Licensing;
using TubeContracts.Enums.Extensions;

namespace TS_Factory_Settings
{
    class SingleLicense
    {
        #region Public Properties
        /// <summary>
        /// Captured once when the class is first used. NewExpiryDate converts to and from day
        /// counts relative to this date, while OrigExpiry counts from the current date on every
        /// read.
        /// </summary>
        public static readonly DateTime BASE_DATE = DateTime.Now.Date;
        private static readonly string MessageLincenseNeverExpires = "Never expires";
        private static readonly string MessageLincenseSoManyDaysLeft = "{0} days left";
        private static readonly string MessageLincenseExpired = "Expired";
        private static readonly string MessageLincenseNotExists = "Not licensed";

        public ILicenseCreation Orig { get => m_Owner; }
        public Licenses License { get => m_License; }
        public ListViewItem ListViewItem { get; private set; }
        public bool HasChanged { get => OrigExpiry != NewExpiry; }

        /// <summary>
        /// Days from today to the license's validity date, so 0 or fewer means expired. No owner,
        /// or a validity at or below DateTime.MinValue.Date, gives int.MinValue; a validity at or
        /// above DateTime.MaxValue.Date gives int.MaxValue.
        /// </summary>
        public int OrigExpiry
        {
            get
            {
                if (m_Owner == null)
                    return int.MinValue;
                var license = m_Owner.GetLicense(m_License);
                if (license.Validity <= DateTime.MinValue.Date)
                    return int.MinValue;
                else if (license.Validity >= DateTime.MaxValue.Date)
                    return int.MaxValue;
                else
                    return (license.Validity - DateTime.Now.Date).Days;
            }
        }
        public DateTime OrigExpiryDate 
        {
            get 
            {
                return GetExpiryDate(OrigExpiry);
            }
        }
        int newExpiry = int.MinValue;
        public int NewExpiry
        {
            get { return newExpiry; }
            set 
            { 
                newExpiry = value;
                UpdateListViewItem();
            }
        }
        public DateTime NewExpiryDate 
        {
            get
            { 
                return GetExpiryDate(NewExpiry); 
            }
            // Dates round to the nearest whole day from BASE_DATE: a value 10 days and 13 hours
            // later gives Math.Round(10.54) = 11. Only exactly DateTime.MinValue means not
            // licensed. Setting the date already shown returns without updating the row.
            set
            {
                if (value == NewExpiryDate)
                    return;
                if (value == DateTime.MinValue)
                    NewExpiry = int.MinValue;
                else if (value >= DateTime.MaxValue.Date)
                    NewExpiry = int.MaxValue;
                else
                    NewExpiry = (int)Math.Round((value - BASE_DATE).TotalDays);
            }
        }
        #endregion
        #region Constructors and overrided Standards
        /// <summary>
        /// The row must exist before NewExpiry is set, because its setter writes to the sub-items.
        /// m_License and m_Owner are assigned before that setter runs, since OrigExpiry and the row
        /// text read them. The edited value starts equal to the original, so HasChanged starts
        /// false.
        /// </summary>
        public SingleLicense(ILicenseCreation service, Licenses lic)
        {
            CreateListViewItem();
            m_License = lic;
            m_Owner = service;
            NewExpiry = OrigExpiry;
            UpdateListViewItem();
        }
        public override string ToString()
        {
            return m_License.GetDescription();
        }
        #endregion
        #region ListViewItem
        /// <summary>
        /// Adds two sub-items after the item's own first one, giving index 1 for the original
        /// expiry and index 2 for the new one; Tag lets list handlers get back to this object.
        /// </summary>
        private void CreateListViewItem()
        {
            ListViewItem = new ListViewItem();
            ListViewItem.SubItems.Add(new ListViewItem.ListViewSubItem());
            ListViewItem.SubItems.Add(new ListViewItem.ListViewSubItem());
            ListViewItem.Tag = this;
        }
        private void UpdateListViewItem()
        {
            var oValue = GetTextAndColor(OrigExpiry);
            var nValue = GetTextAndColor(NewExpiry);
            ListViewItem.Text = m_License.GetDescription();
            // The row colour follows the edited value, not the original.
            ListViewItem.ForeColor = nValue.Color;
            ListViewItem.SubItems[1].Text = oValue.Text;
            ListViewItem.SubItems[2].Text = nValue.Text;
        }
        private (string Text, Color Color) GetTextAndColor(int expiry)
        {
            return (GetText(expiry), GetColor(expiry));
        }
        private string GetText(int expiry)
        {
            string text;
            if (expiry == int.MinValue)
                text = MessageLincenseNotExists;
            else if (expiry == int.MaxValue)
                text = MessageLincenseNeverExpires;
            else if (expiry > 0)
                text = String.Format(MessageLincenseSoManyDaysLeft, expiry);
            else
                text = MessageLincenseExpired;
            return text;
        }
        /// <summary>
        /// Grey for not licensed, dark red for 0 days or fewer, dark orange for 1 to 29 days, and
        /// black for 30 days or more and for never expires.
        /// </summary>
        private Color GetColor(int expiry)
        {
            Color color = Color.Black;
            if (expiry == int.MinValue)
                color = Color.Gray;
            else if (expiry == int.MaxValue)
                color = Color.Black;
            else if (expiry <= 0)
                color = Color.DarkRed;
            else if (expiry < 30)
                color = Color.DarkOrange;

            return color;
        }
        #endregion

        #region Privates
        private Licenses m_License;
        private ILicenseCreation m_Owner;
        /// <summary>
        /// Inverse of the NewExpiryDate setter: the sentinels map back to DateTime.MinValue or
        /// DateTime.MaxValue, and any other count maps to that many days after BASE_DATE.
        /// </summary>
        private static DateTime GetExpiryDate(int expiry)
        {
            if (expiry == int.MinValue)
                return DateTime.MinValue;
            else if (expiry == int.MaxValue)
                return DateTime.MaxValue;
            return BASE_DATE.AddDays(expiry);
        }
        #endregion
    }
}
