/*
 * A drop-down list whose items carry check boxes, so several items can be chosen; ChekedItems holds
 * the checked ones, and each change raises SelectionChanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace BoxUser.Resource.ControlSelf
{
    public class MultiComboBox : ComboBox
    {
        /// <summary>
        /// 下拉项
        /// </summary>
        public class MultiCbxBaseData : INotifyPropertyChanged
        {
            private bool _ischeck;
            public int ID { get; set; }
            public string ViewName { get; set; }
            public bool IsCheck
            {
                get { return _ischeck; }
                set
                {
                    _ischeck = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCheck"));
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// 选中项
        /// </summary>
        public ObservableCollection<MultiCbxBaseData> ChekedItems { get; } = new ObservableCollection<MultiCbxBaseData>();

        public MultiComboBox()
        {
            FrameworkElementFactory check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(ContentControl.ContentProperty, new Binding("ViewName"));
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsCheck") { Mode = BindingMode.TwoWay });
            check.AddHandler(ToggleButton.ClickEvent, new RoutedEventHandler(Check_Click));
            ItemTemplate = new DataTemplate { VisualTree = check };
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            RefreshChecked();
        }

        private void Check_Click(object sender, RoutedEventArgs e)
        {
            RefreshChecked();
        }

        private void RefreshChecked()
        {
            ChekedItems.Clear();
            if (ItemsSource != null)
            {
                foreach (object item in ItemsSource)
                {
                    MultiCbxBaseData data = item as MultiCbxBaseData;
                    if (data != null && data.IsCheck) ChekedItems.Add(data);
                }
            }
            RaiseEvent(new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new object[0], new object[0]));
        }
    }
}
