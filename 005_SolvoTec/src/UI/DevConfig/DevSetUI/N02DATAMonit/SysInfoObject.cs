/*
 * Holds one labelled controller parameter for display. Only ObjRegValue raises PropertyChanged, so
 * a bound view updates when that value changes, while changes to ObjName, ObjRegist, ObjRemark and
 * ObjTipNote are never announced to bindings.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;


namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    //用于控制器信息标注
    class SysInfoObject : INotifyPropertyChanged// 对象类
    {
        private string _objregvalue;
        //控制器参数名称
        public string ObjName { get; set; }
        //控制器标注寄存器
        public string ObjRegist { get; set; }
        //控制器备注
        public string ObjRemark { get; set; }
        //控制器寄存器参数
        public string ObjRegValue
        {
            get { return _objregvalue; }
            set { this.UpdateProperty<string>(ref _objregvalue, value); }
        }
        //提示备注
        public string ObjTipNote { get; set; }




        //属性改变事件
        public event PropertyChangedEventHandler PropertyChanged;//声明一个事件

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the handler to a local means the null check and the call use the same
            // delegate, even if a subscriber detaches in between.
            PropertyChangedEventHandler temp = PropertyChanged;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void UpdateProperty<T>(ref T properValue, T newValue,[CallerMemberName] string propertyName = "")
        {
            // Equal values return early, so assigning the same string twice raises no event;
            // object.Equals also counts two nulls as equal.
            if (Equals(properValue, newValue))
            {
                return;
            }
            properValue = newValue;
            OnPropertyChanged(propertyName);
        }

     }

}
