/*
 * A private constructor builds the window; the static ShowWindow overloads create it, show it
 * modally and return the choice.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace dmslib
{
    // Message box with one button per choice.
    public partial class MyMessageBox : Window
    {
        /// <summary>
        /// Stays -1 unless a button is clicked, which is the result when the window is closed
        /// another way.
        /// </summary>
        int result = -1;

        MyMessageBox(Window owner, string text, string caption, List<string> choices)
        {
            InitializeComponent();
            // The owner is set only when it is visible, because WPF refuses an Owner that has not
            // been shown. Without an owner the box is centred on the screen.
            if (owner != null && owner.IsVisible) Owner = owner;
            else WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Title = caption;
            tbText.Text = text;
            for (int i = 0; i < choices.Count; i++)
            {
                // Each button's handler captures its own copy of the index, not the shared loop
                // variable.
                int index = i;
                Button button = new Button { Content = choices[i], MinWidth = 75, Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(8, 2, 8, 2) };
                button.Click += (s, e) => { result = index; Close(); };
                spButtons.Children.Add(button);
            }
        }

        // Yes / No → true when Yes.
        public static bool ShowWindow(Window owner, string text, string caption)
        {
            // The button labels are these literal strings; "Yes" has index 0.
            return ShowWindow(owner, text, caption, new List<string> { "Yes", "No" }) == 0;
        }

        // Index of the chosen entry; -1 when the window is closed without a choice.
        public static int ShowWindow(Window owner, string text, string caption, List<string> choices)
        {
            MyMessageBox box = new MyMessageBox(owner, text, caption, choices);
            box.ShowDialog();
            return box.result;
        }
    }
}
