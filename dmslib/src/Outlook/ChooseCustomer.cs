// Stand-in: picking a customer from the Outlook contacts needs the Outlook program, which can't be had here.
// There are no contacts: GetCustomer says so and returns false (no customer chosen).
using System.Windows;
using dct;
using dmslib;

namespace Outlook
{
    public class ChooseCustomer : Window
    {
        LngDictionary dictionary;

        public ChooseCustomer(MainData mainData, LngDictionary dictionary)
        {
            this.dictionary = dictionary;
        }

        public bool GetCustomer(out Customer customer)
        {
            customer = null;
            MessageBox.Show(Owner, dictionary.Translate("OutlookIsNotAvailable"), dictionary.Translate("Warning"));
            return false;
        }
    }
}
