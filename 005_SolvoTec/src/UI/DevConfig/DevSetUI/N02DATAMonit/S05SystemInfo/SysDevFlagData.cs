/*
 * Builds one row for every device in the current topic settings, pairing the device name with its
 * link-flag register and numeric flag index, for display in a list. One shared SysDevFlagData
 * holds the rows in an observable collection, and RefushFlagList empties and refills it in place
 * so bound views see the change. Each row's FlagRegValue is the only field that raises change
 * notification, so it can be updated later while the row is shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SolvoTec.Business.ConfigDoc;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit.S05SystemInfo
{
    class SysDevFlagData
    {
        private static SysDevFlagData _init;
        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public static SysDevFlagData Init {
            get
            {
                if (_init == null) _init = new SysDevFlagData();
                return _init;

            }
        }
        public SysDevFlagData()
        {
            DevFlagList = new ObservableCollection<SysDevFlagObject>();
            // The list is filled once at construction, so later changes to the devices need
            // another RefushFlagList call.
            RefushFlagList();
        }


        public void RefushFlagList()
        {
            DevFlagList.Clear();
            List<ComDevice> TempAllDevList = AboxInfo.Init.TopicParam.GetTotalDevice();
            foreach (ComDevice device in TempAllDevList)
            {
                // The register name is "SD" followed by the device's LinkFlag, so a LinkFlag of 12
                // gives "SD12".
                SysDevFlagObject Temp = new SysDevFlagObject()
                {
                    DevName = device.DeviceName,
                    LinkRegist = "SD" + device.LinkFlag
                };
                // Add comes after the conversion inside the try, so a device whose LinkFlagInt
                // can't be converted to int is left out of the list and no error is raised.
                try
                {
                    Temp.LinkIndex = Convert.ToInt32(device.LinkFlagInt);
                    DevFlagList.Add(Temp);
                }
                catch { }
            }

        }
        public ObservableCollection<SysDevFlagObject> DevFlagList { get; set; }


    }

    class SysDevFlagObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// 给属性赋值时会调用的方法
        /// </summary>
        /// <typeparam name="T">属性类型</typeparam>
        /// <param name="properValue">属性的变量</param>
        /// <param name="newValue">属性值</param>
        /// <param name="propertyName">属性名称</param>
        private void UpdateProperty<T>(ref T properValue, T newValue, [CallerMemberName] string propertyName = "")
        {
            // Setting an equal value, null included, changes nothing and raises no event.
            if (object.Equals(properValue, newValue))
            {
                return;
            }
            //set new value
            properValue = newValue;
            //notify ui the proper changed
            this.OnPropertyChanged(propertyName);
        }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DevName { get; set; }
        /// <summary>
        /// 设备连接寄存器
        /// </summary>
        public string LinkRegist { get; set; }
        /// <summary>
        /// 通讯标识号
        /// </summary>
        public int LinkIndex { get; set; }


        private string _flagregvalue;
        /// <summary>
        /// 监视时读取到的通讯寄存器，用来查看标识号是否被其他的借口占用
        /// </summary>
        public string FlagRegValue {
            get { return _flagregvalue; }
            set { UpdateProperty(ref _flagregvalue, value); }
         }
    }
}
