/*
 * Holds the observable rows for the data-monitoring view. ObjectInfo carries one monitored value
 * and DevFlagInfo carries one device's link-status flag. Each raises change notification only for
 * its value field, so a bound grid refreshes when that value is rewritten. DGridDevFlagInfo builds
 * the flag rows from whichever device list the active software version uses, and exposes a shared
 * instance that is created on first access.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Resource.ControlSelf;
using NPOI.OpenXmlFormats;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// Only ObjRegValue raises PropertyChanged; the other properties are plain auto-properties, so
    /// a binding does not see changes to them after the first read.
    /// </summary>
    public class ObjectInfo : INotifyPropertyChanged
    {

        public string ObjName { get; set; }
        public string ObjRegist { get; set; }
        public string ObjRemark { get; set; }
        private string _objregvalue;
        public string ObjRegValue { get => _objregvalue; set => UpdateProperty(ref _objregvalue, value); }
        public string ObjTipNote { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }

        /// <summary>
        /// object.Equals handles null on either side and skips the event when the value is
        /// unchanged, so rewriting the same reading does not refresh the grid; CallerMemberName
        /// supplies the property's own name.
        /// </summary>
        private void UpdateProperty<T>(ref T properValue, T newValue, [CallerMemberName] string propertyName = "")
        {
            if (object.Equals(properValue, newValue))
            {
                return;
            }
            properValue = newValue;
            OnPropertyChanged(propertyName);
        }
    }

    public class DGridDevFlagInfo
    {
        private static DGridDevFlagInfo flagInit;
        /// <summary>
        /// Created lazily on first read, and its constructor fills the list at once from the
        /// configuration loaded at that moment; later changes need an explicit RefushFlagList call.
        /// </summary>
        public static DGridDevFlagInfo FlagInit
        {
            get
            {
                if (flagInit == null)
                    flagInit = new DGridDevFlagInfo();
                return flagInit;
            }
        }
        public DGridDevFlagInfo()
        {
            DevFlagList = new ObservableCollection<DevFlagInfo>();
            RefushFlagList();
        }
      
        /// <summary>
        /// The two version conditions exclude each other (SoftVersion1 of 1 versus 2 or above
        /// 1000), so at most one list is read; any other version leaves the collection empty after
        /// the Clear.
        /// </summary>
        public void RefushFlagList()
        {
            DevFlagList.Clear();
            if(GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
            {
                foreach (var o in OldTopicDoc.Init.DeviceList)
                {
                    // The register label is "SD" followed by the device's flag offset, so an
                    // offset of 5 gives "SD5".
                    DevFlagInfo finfo = new DevFlagInfo { DevName = o.DeviceName, LinkRegist = "SD" + o.LinkFlagSDOffset };
                    try
                    {
                        // A flag index that Convert cannot turn into a uint throws, and that
                        // device is then left out entirely; for example, -1 raises an overflow.
                        finfo.LinkIndex = Convert.ToUInt32(o.LinkFlagInt);
                        DevFlagList.Add(finfo);
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            if(GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
            {
                foreach (var m in MqttDoc.Init.DeviceList)
                {
                    DevFlagInfo finfo = new DevFlagInfo { DevName = m.DeviceName, LinkRegist = "SD" + m.LinkFlag };
                    try
                    {
                        finfo.LinkIndex = Convert.ToUInt32(m.LinkFlagInt);
                        DevFlagList.Add(finfo);
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            
            
        }
        public ObservableCollection<DevFlagInfo> DevFlagList { get; set; }
    }
        
    public class DevFlagInfo :INotifyPropertyChanged
    {
        public string DevName { get; set; }
        public string LinkRegist { get; set; }
        public uint LinkIndex { get; set; }
        private string _flagregvalue;
        /// <summary>
        /// Only this property notifies, so flag rows can be refreshed in place by assigning new
        /// values.
        /// </summary>
        public string FlagRegValue { get => _flagregvalue; set => UpdateProperty(ref _flagregvalue, value); }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }

        private void UpdateProperty <T>(ref T properValue, T newValue, [CallerMemberName] string propertyName = "")
        {
            if (object.Equals(properValue, newValue))
            {
                return;
            }
            properValue = newValue;
            OnPropertyChanged(propertyName);
        }
    }
}
