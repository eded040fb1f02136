/*
 * Shows one module's licence status as a row. For the handled statuses, the subDate, valDate and
 * expDate values are displayed and coloured black, orange or red according to how close they are.
 * For any other status, the three date labels are collapsed and the status name is shown in red
 * instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using dmslib;
using static DMSL.LicenseLibrary;

namespace DMS
{
    /// <summary>
    /// Interaction logic for ucLicenseField.xaml
    /// </summary>
    public partial class ucLicenseField : UserControl
    {
        public ucLicenseField()
        {
            InitializeComponent();
        }

        #region Public

        /// <summary>
        /// warningDays sets the orange window: with 30, a date 10 days away is orange, one 40 days
        /// away is black and one already passed is red.
        /// </summary>
        public void ShowInfo(dmslib.Checker.Statuses statuses, int warningDays)
        {
            lblName.Content = statuses.moduleName;

            // Dates are shown for Ok with valid set, and also for lengthError and idError; any
            // other status, or Ok with valid false, takes the comment branch.
            if ( statuses.status == Statuses.lengthError ||
                 statuses.status == Statuses.idError ||
                 (statuses.status == Statuses.Ok && statuses.valid))
            {

                // A default DateTime means the date is absent, so it shows "-" and its colour is
                // left unchanged.
                if (statuses.subDate != new DateTime())
                {
                    // Years beyond 2100 are shown as ∞, but they are still coloured by the
                    // comparisons below.
                    if (statuses.subDate.Year > 2100)
                        lblMaintDateTime.Content = @"∞";
                    else
                        lblMaintDateTime.Content = statuses.subDate.ToLocalTime().ToShortDateString();
                    // Dates are compared against UtcNow and converted with ToLocalTime only for
                    // display, so they are treated as UTC.
                    if (DateTime.UtcNow > statuses.subDate)
                        SetLabelError(lblMaintDateTime);
                    else if (DateTime.UtcNow.AddDays(warningDays) > statuses.subDate)
                        SetLabelWarning(lblMaintDateTime);
                    else
                        SetLabelOK(lblMaintDateTime);
                }
                else
                    lblMaintDateTime.Content = "-";

                if (statuses.valDate != new DateTime())
                {
                    if (statuses.valDate.Year > 2100)
                        lblValidityTime.Content = @"∞";
                    else
                        lblValidityTime.Content = statuses.valDate.ToLocalTime().ToShortDateString();
                    if (DateTime.UtcNow > statuses.valDate)
                        SetLabelError(lblValidityTime);
                    else if (DateTime.UtcNow.AddDays(warningDays) > statuses.valDate)
                        SetLabelWarning(lblValidityTime);
                    else
                        SetLabelOK(lblValidityTime);
                }
                else
                    lblValidityTime.Content = "-";

                // Unlike the two dates above, the expiration date has no ∞ case and always shows
                // the date itself.
                if (statuses.expDate != new DateTime())
                {
                    lblExpirationTime.Content = statuses.expDate.ToLocalTime().ToShortDateString();
                    if (DateTime.UtcNow > statuses.expDate)
                        SetLabelError(lblExpirationTime);
                    else if (DateTime.UtcNow.AddDays(warningDays) > statuses.expDate)
                        SetLabelWarning(lblExpirationTime);
                    else
                        SetLabelOK(lblExpirationTime);
                }
                else
                    lblExpirationTime.Content = "-";
            }
            else
            {
                lblMaintDateTime.Visibility = Visibility.Collapsed;
                lblValidityTime.Visibility = Visibility.Collapsed;
                lblExpirationTime.Visibility = Visibility.Collapsed;
                lblComment.Visibility = Visibility.Visible;
                // The message is the name of the status enum value.
                lblComment.Content = statuses.status.ToString();
                SetLabelError(lblComment);
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Error style is red bold, warning is orange bold, and OK is black with normal weight,
        /// which also clears any earlier bold.
        /// </summary>
        private void SetLabelError(Label label)
        {
            label.Foreground = Brushes.Red;
            label.FontWeight = FontWeights.Bold;
        }

        private void SetLabelWarning(Label label)
        {
            label.Foreground = Brushes.Orange;
            label.FontWeight = FontWeights.Bold;
        }

        private void SetLabelOK(Label label)
        {
            label.Foreground = Brushes.Black;
            label.FontWeight = FontWeights.Normal;
        }

        #endregion
    }
}
