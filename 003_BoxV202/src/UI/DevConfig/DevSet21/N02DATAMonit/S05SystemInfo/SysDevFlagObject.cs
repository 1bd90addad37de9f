/*
 * One row of the heartbeat list, holding the device name, its "SD" link register name and link
 * index, and the latest register value. Only the register value raises PropertyChanged, so a bound
 * view refreshes when it is updated.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S05SystemInfo
{
    /// <summary>
    /// 设备连接心跳对象
    /// </summary>
    class SysDevFlagObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Stores newValue and notifies only when it differs by Equals from the current value, so
        /// setting the same value again raises no event.
        /// </summary>
        private void UpdateProperty<T>(ref T properValue, T newValue, [CallerMemberName] string propertyName = "")
        {
            if (Equals(properValue, newValue)) return;
            properValue = newValue;
            OnPropertyChanged(propertyName);
        }

        public string DevName { get; set; }

        public string LinkRegist { get; set; }

        public int LinkIndex { get; set; }

        private string _flagregvalue;
        public string FlagRegValue 
        { 
            get { return _flagregvalue; }
            set { UpdateProperty(ref _flagregvalue, value); }
        }
    }
}
