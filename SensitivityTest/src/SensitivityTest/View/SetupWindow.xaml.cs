/*
 * A setup dialog that reports success and closes itself as soon as it has loaded. It also holds a
 * comparer that orders objects by the integer written after the first four characters of their
 * string form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SensitivityTest.View
    
{
    /// <summary>    
    /// Interaction logic for SetupWindow.xaml    
    /// </summary>    
    public partial class SetupWindow : Window
    {


        public SetupWindow()
        {
            InitializeComponent();
        }

        private void setupWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, this makes that call return true.
            DialogResult = true;
            Close();
        }

        private sealed class NumericTextComparer : IComparer
        {

            int IComparer.Compare(Object x, Object y)
            {
                int a = 0, b = 0;

                try
                {
                    // For example, "Item12" becomes "12" and then 12. If either parse fails, the
                    // exception is swallowed, and any value not yet parsed compares as 0.
                    a = int.Parse(x.ToString().Remove(0, 4));
                    b = int.Parse(y.ToString().Remove(0, 4));
                }
                catch (Exception)
                {
                }

                if (a < b)
                {
                    return -1;
                }
                if (a > b)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }

            }

        }
    }
}
