/*
 * A dialog that shows a preset amount and merchant option, lets the user edit them, and reads both
 * back through properties after OK closes it with a true DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace privoto
{
    /// <summary>
    /// Interaction logic for MutableDualTransactionWindow.xaml
    /// </summary>
    public partial class MutableDualTransactionWindow : Window
    {
        public MutableDualTransactionWindow()      // Default constructor
            : this(0, "")
        {
        }

        public MutableDualTransactionWindow(long amount, string merchantOption)
        {
            InitializeComponent();

            amountTextBox.Text = amount.ToString();
            merchantOptionTextBox.Text = merchantOption;
        }

        public long amount
        {
            get
            {
                string text = amountTextBox.Text;
                // An empty box reads as zero; any other non-numeric text makes long.Parse throw.
                if (text == "") return 0;

                return long.Parse(text);
            }
        }

        public string merchantOption
        {
            get
            {
                return merchantOptionTextBox.Text;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // This runs after the first render so focus and selection land on a visible box, and
            // typing then replaces the whole option.
            merchantOptionTextBox.SelectAll();
            merchantOptionTextBox.Focus();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
