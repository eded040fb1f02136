// Stand-in: sending the report files by e-mail needs the Outlook program, which can't be had here.
// The mail is not sent: ShowWindow says so and returns false.
using System.Collections.Generic;
using System.Windows;
using dct;
using dmslib;

namespace Outlook
{
    public class SendEmail : Window
    {
        LngDictionary dictionary;

        public SendEmail(LngDictionary dictionary, MainData mainData, bool quick)
        {
            this.dictionary = dictionary;
        }

        public bool ShowWindow(Customer customer, string subject, List<string> files)
        {
            MessageBox.Show(Owner, dictionary.Translate("OutlookIsNotAvailable"), dictionary.Translate("Warning"));
            return false;
        }
    }
}
