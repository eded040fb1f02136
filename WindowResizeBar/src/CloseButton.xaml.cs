using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;

namespace WindowResizeBar
{
    /// <summary>
    /// Interakční logika pro CloseButton.xaml
    /// </summary>
    public partial class CloseButton : UserControl
    {
        Window windowOwner = null;

        /// <summary>
        /// Set while a fade thread is running, so repeated MouseLeave events start only one fade at
        /// a time.
        /// </summary>
        bool hidingButton = false;

        /// <summary>
        /// Konstruktor třídy a inicializace komponent kontrolní prvky
        /// 
        /// Constructor && components control
        /// </summary>
        public CloseButton()
        {
            InitializeComponent();

            // Opacity stays just above zero rather than 0, and the button is never collapsed, so
            // it keeps receiving mouse moves and can reappear.
            btnCLose.Opacity = 0.001; // button almost invisible until the mouse moves over it
        }

        public bool AnimationEnabled { get; set; }

        /// <summary>
        /// co se stane po nacteni kontrolniho prvku
        /// 
        /// user control initialisation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Null when the control is not hosted in a Window; the click handler then does
            // nothing.
            windowOwner = Window.GetWindow(this);
            AnimationEnabled = true; 
        }

        /// <summary>
        /// co se stane v pri kliknuti na tlacitko
        /// 
        /// button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCLose_Click(object sender, RoutedEventArgs e)
        {
            if (windowOwner != null) 
                windowOwner.Close();
        }

        /// <summary>
        /// co se stane kdyz mys opusti tlacitko
        /// 
        /// mouse leaves the button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCLose_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            HideCloseButton(AnimationEnabled);
        }

        /// <summary>
        /// co se stane pri pohybu mysi nad tlacitkem
        /// 
        /// mouse moves over the button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCLose_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            btnCLose.Opacity = 1;
        }

        public void ShowCloseButton()
        {
            // A disabled control never becomes visible; it stays at the near-invisible opacity.
            if (IsEnabled)
                btnCLose.Opacity = 1;
            else
                btnCLose.Opacity = 0.001;
        }

        public void HideCloseButton(bool animation)
        {
            // Without animation, or when disabled, the button hides at once on the calling thread.
            if (!animation || !IsEnabled)
                btnCLose.Opacity = 0.001;
            else
            if (!hidingButton)
            {
                hidingButton = true;
                // The fade runs on a background thread, so every opacity change must go through
                // the button's Dispatcher; IsBackground lets the process exit mid-fade.
                Thread th = new Thread(() =>
                {
                    // The animation will start after slow down interval
                    Thread.Sleep(1000); // 1 sec

                    // Ten steps of 0.9 times the current opacity, 20 ms apart: starting from 1 the
                    // last step gives about 0.35 before the final set to 0.001.
                    int pocetKroku = 10;
                    
                    while (pocetKroku > 0)
                    {
                        btnCLose.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Multiplies whatever opacity the UI thread holds, so a MouseMove that
                            // resets it to 1 mid-fade restarts the decay from 1.
                            btnCLose.Opacity = btnCLose.Opacity * 0.90;
                        }));
                        Thread.Sleep(20); // 20 msec
                        pocetKroku--;
                    }
                    
                    // Ends at the same near-invisible value used elsewhere, not 0, so hit testing
                    // still works.
                    btnCLose.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        btnCLose.Opacity = 0.001;
                    }));
                    
                    // Cleared from the worker thread after the last update is only queued, so a
                    // new fade can start before the queued updates have run.
                    hidingButton = false;
                });
                th.IsBackground = true;
                th.Start();
            }

        }
    }
}
