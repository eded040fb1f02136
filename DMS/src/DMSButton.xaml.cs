/*
 * A custom button built from a border (brButton), a text element (tbText) and a Rectangle whose
 * mouse handlers give press feedback and raise the control's own Click event. Text, brushes and
 * Size only have setters, and each one restyles brButton or tbText directly. MouseDown sets the
 * rectangle's opacity to 0.4. PreviewMouseUp swallows any release unless the opacity is still
 * exactly 0.4. MouseLeave resets the opacity, so pressing, leaving and then releasing does not
 * click.
 */
namespace DMS
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public partial class DMSButton : UserControl
    {
        public Brush ButtonBackground
        {
            set { brButton.Background = value; }
        }

        public Brush ButtonForeground
        {
            set { tbText.Foreground = value; }
        }

        public DMSButton()
        {
            InitializeComponent();
            // Subscribing an empty handler keeps Click non-null, so Rectangle_MouseUp can raise it
            // without a null check.
            Click += _DMSButton_btnClick;
        }

        public int Size
        {
            set
            {
                // Values 0, 1 and 2 select style sets 1, 2 and 3. Any other value falls back to
                // set 1, the same as 0.
                switch (value)
                {
                    case 0:
                        brButton.Style = FindResource("BorderStyle1") as Style;
                        tbText.Style = FindResource("TextBoxStyle1") as Style;
                        break;

                    case 1:
                        brButton.Style = FindResource("BorderStyle2") as Style;
                        tbText.Style = FindResource("TextBoxStyle2") as Style;
                        break;

                    case 2:
                        brButton.Style = FindResource("BorderStyle3") as Style;
                        tbText.Style = FindResource("TextBoxStyle3") as Style;
                        break;

                    default:
                        brButton.Style = FindResource("BorderStyle1") as Style;
                        tbText.Style = FindResource("TextBoxStyle1") as Style;
                        break;
                }
            }
        }

        public delegate void buttonClick(DMSButton sender);

        public event buttonClick Click;

        public void ButtonColor(int colorTheme, int color)
        {
            // A color of 1 selects the shortcut gradient. Every other value selects the regular
            // button gradient.
            switch (color)
            {
                case 1: brButton.Background = FindResource("BorderBackgroundShortcut") as LinearGradientBrush; break;
                default: brButton.Background = FindResource("BorderBackgroundButton") as LinearGradientBrush; break;
            }
        }

        public string Text
        {
            set { tbText.Text = value; }
        }

        private void Rectangle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Rectangle rct = sender as Rectangle;
            // Going back to the resting opacity means the next release is swallowed in
            // PreviewMouseUp until a new MouseDown sets 0.4 again.
            rct.Opacity = 0.01; 
            rct.IsEnabled = false;
            Click(this);
            // The wait of one second runs on a worker thread, and IsEnabled is set back through
            // Dispatcher on the UI thread. This blocks a repeat click for that second.
            System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() =>
            {
                System.Threading.Thread.Sleep(1000);
                Dispatcher.Invoke(new Action(() =>
                {
                    rct.IsEnabled = true;
                }));
            });
            task.Start();
        }

        void _DMSButton_btnClick(DMSButton sender)
        {
        }

        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rct = sender as Rectangle;
            rct.Opacity = 0.4;
        }

        private void Rectangle_MouseLeave(object sender, MouseEventArgs e)
        {
            Rectangle rct = sender as Rectangle;
            rct.Opacity = 0.01;
        }

        private void Rectangle_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Rectangle rct = sender as Rectangle;
            // Only MouseDown sets 0.4, and MouseLeave and MouseUp clear it. A release without a
            // press here, or after leaving, is marked handled and never reaches Rectangle_MouseUp.
            if (rct.Opacity != 0.4)
                e.Handled = true;
        }
    }
}
