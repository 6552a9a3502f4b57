/*
 * WPF control code-behind that shows a status text and a progress bar, both changeable by callers.
 */
using System.Windows.Controls;

namespace DotaTimer.Controls
{
    public partial class LoadingControl : UserControl
    {
        public LoadingControl()
        {
            InitializeComponent();
        }

        public void SetText(string text)
        {
            tblText.Text = text;
        }

        public void StopProgressBar()
        {
            // Leaving indeterminate mode ends the looping animation, so the bar shows its Value.
            pbProgress.IsIndeterminate = false;
        }
    }
}
