/*
 * An IPv4 address input: four number boxes with dots between them. IPAddress (and Text, the same
 * value) reads the four parts joined by dots and writes them from such a text; each part takes
 * only digits, at most three, and a typed '.' moves on to the next part.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02.Resource.ControlSelf
{
    public class IPBox : UserControl
    {
        private readonly TextBox[] parts = new TextBox[4];

        public IPBox()
        {
            Grid grid = new Grid();
            for (int i = 0; i < 7; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = i % 2 == 0 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
            }
            for (int i = 0; i < 4; i++)
            {
                TextBox box = new TextBox
                {
                    MaxLength = 3,
                    BorderThickness = new Thickness(0),
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                int index = i;
                box.PreviewTextInput += (s, e) => Part_PreviewTextInput(index, e);
                Grid.SetColumn(box, i * 2);
                grid.Children.Add(box);
                parts[i] = box;
                if (i < 3)
                {
                    TextBlock dot = new TextBlock { Text = ".", VerticalAlignment = VerticalAlignment.Center };
                    Grid.SetColumn(dot, i * 2 + 1);
                    grid.Children.Add(dot);
                }
            }
            Border border = new Border
            {
                BorderThickness = new Thickness(1),
                BorderBrush = System.Windows.Media.Brushes.Gray,
                Background = System.Windows.Media.Brushes.White,
                Child = grid
            };
            Content = border;
        }

        private void Part_PreviewTextInput(int index, TextCompositionEventArgs e)
        {
            if (e.Text == ".")
            {
                if (index < 3)
                {
                    parts[index + 1].Focus();
                    parts[index + 1].SelectAll();
                }
                e.Handled = true;
                return;
            }
            foreach (char c in e.Text)
            {
                if (!char.IsDigit(c))
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// The four parts joined by dots, e.g. "192.168.1.10"; setting splits the text at its dots
        /// (a null or shorter text leaves the remaining parts empty).
        /// </summary>
        public string IPAddress
        {
            get
            {
                return parts[0].Text + "." + parts[1].Text + "." + parts[2].Text + "." + parts[3].Text;
            }
            set
            {
                string[] split = (value ?? "").Split('.');
                for (int i = 0; i < 4; i++)
                {
                    parts[i].Text = i < split.Length ? split[i].Trim() : "";
                }
            }
        }

        /// <summary>
        /// The same value as IPAddress.
        /// </summary>
        public string Text
        {
            get { return IPAddress; }
            set { IPAddress = value; }
        }
    }
}
