using BasePublicLib.Comm;
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S40FreeMonitor.xaml 的交互逻辑
    /// </summary>
    public partial class S40FreeMonitor : Page
    {
        public static S40FreeMonitor WinSelf;

        public bool IsMonit = false;        //是否监控
        public bool IsStart = false;

        public FMObject SelectFreeObj;
        public int FMCbxIndex = 0; //当前选中编号，继续后面设置
        public Int64 FMNbxAddr = 0;   //当前选中的开始地址编号
        public Int64 FMNbxNum = 1;

        public S40FreeMonitor()
        {
            InitializeComponent();
            try
            {
                if (WinSelf != null)
                    WinSelf.datagridFreeMonit.ItemsSource = null;
            }
            catch (Exception ee)
            {
                MsgHint.Show(ee.Message);
            }
            WinSelf = this;
            datagridFreeMonit.ItemsSource = FreeMonitDoc.Init.FMObjList;
            LanguangeHint();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                IsMonit = true;
                Thread worker = new Thread(new ThreadStart(ReadDevData));
                worker.IsBackground = true;
                worker.Start();
                IsStart = true;
                btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
                btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));

                if (FreeMonitDoc.Init.IsRead == false)
                    FreeMonitDoc.Init.DocLoadAboxObj(AboxInfo.Init.DeviceID);
            }
            catch
            {
            }
        }


        /// <summary>
        /// 当页面不是显示状态时关闭相关功能
        /// 监控视图不可见时，触发关闭监控动作
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsVisible)
            {
                PageClosing();
            }
        }

        /// <summary>
        /// 当选静态监控页面关闭时
        /// </summary>
        public void PageClosing()
        {
            try
            {
                IsMonit = false;
            }
            catch
            {
            }
        }

        private void ReadDevData()
        {
            while (IsMonit)
            {
                if (IsStart)
                {
                    try
                    {
                        FreeMonitDoc.Init.RefrushMonitOrder();
                        foreach (FMOrder item in FreeMonitDoc.Init.FMOrderList)
                        {
                            XNetType devnettype = XNetType.M; bool IsReg = false;
                            switch (item.ObjType)
                            {
                                case "M":
                                    devnettype = XNetType.M;
                                    break;
                                case "D":
                                    devnettype = XNetType.D;
                                    IsReg = true;
                                    break;
                                case "SD":
                                    devnettype = XNetType.SD;
                                    IsReg = true;
                                    break;
                            }
                            if (GlbObj.Init.IsRemote)
                                Thread.Sleep(900);
                            else Thread.Sleep(100);
                            if (IsReg) DevComm.Init.ReadRegs(devnettype, item.StartAddr, item.ReadValue);
                            else DevComm.Init.ReadCoils(devnettype, item.StartAddr, item.ReadValue);
                        }
                        FreeMonitDoc.Init.RefrushMonitObjValue();
                    }
                    catch
                    {
                        DevComm.Init.RefreshComHandle(false);
                    }
                }
            }
        }

        private void LanguangeHint()
        {
            if (MLanguage.IsChinese) { }
            else
            {
                btnMonit.Content = "Monit";
                btnAdd.Content = "Add";
                btnModify.Content = "modify";
                btnDelete.Content = "Delete";
                btnDelAll.Content = "Del All";
                btnUp.Content = "Up";
                btnDown.Content = "Down";
                btnTop.Content = "Top";
                btnBottom.Content = "Bottom";
                btnWrite.Content = "Write";
                btnSave.Content = "Save";
                GObjName.Header = "Monit Object";
                GObjValue.Header = MLanguage.Switch("监控值", "Monit Value");
                GShowScale.Header = "NumFormat";
                GObjType.Header = "Obj Type";
                GObjReMark.Header = "Remarks";
            }
        }

        private void BtnMonit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsStart)
                {
                    btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                    btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));
                    IsStart = false;
                }
                else
                {
                    btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
                    btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    IsStart = true;
                }
            }
            catch { }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddFreeMonit addobj = new AddFreeMonit();
                addobj.ShowDialog();
                FreeMonitDoc.Init.AboxObjSaveDoc(AboxInfo.Init.DeviceID);
            }
            catch { }
        }

        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (datagridFreeMonit.SelectedCells.Count > 0)
                {
                    var cellinfo = datagridFreeMonit.SelectedCells[0];
                    FMObject mvObj = cellinfo.Item as FMObject;
                    ModifyFMObj ed = new ModifyFMObj(mvObj);
                    ed.ShowDialog();
                    FreeMonitDoc.Init.AboxObjSaveDoc(AboxInfo.Init.DeviceID);
                }
            }
            catch { }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (datagridFreeMonit.SelectedCells.Count > 0)
                {
                    List<FMObject> delList = new List<FMObject>();
                    foreach (var item in datagridFreeMonit.SelectedCells)
                    {
                        FMObject mvObj = item.Item as FMObject;
                        delList.Add(mvObj);
                    }
                    foreach (var delitem in delList)
                    {
                        try { FreeMonitDoc.Init.FMObjList.Remove(delitem); }
                        catch { }
                    }
                    FreeMonitDoc.Init.AboxObjSaveDoc(AboxInfo.Init.DeviceID);
                }
            }
            catch (Exception ee) { MsgHint.Show(ee.Message); }
        }

        private void BtnDelAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FreeMonitDoc.Init.FMObjList.Clear();
                FreeMonitDoc.Init.AboxObjSaveDoc(AboxInfo.Init.DeviceID);
            }
            catch { }
        }

        private void BtnUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (datagridFreeMonit.SelectedCells.Count > 0)
                {
                    var cellinfo = datagridFreeMonit.SelectedCells[0];
                    FMObject mvObj = cellinfo.Item as FMObject;
                    int index = FreeMonitDoc.Init.FMObjList.IndexOf(mvObj);
                    if (index > 0)
                    {
                        FreeMonitDoc.Init.FMObjList.Move(index, index - 1);
                    }
                }
            }
            catch { }
        }

        private void BtnDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (datagridFreeMonit.SelectedCells.Count > 0)
                {
                    var cellinfo = datagridFreeMonit.SelectedCells[0];
                    FMObject mvObj = cellinfo.Item as FMObject;
                    int index = FreeMonitDoc.Init.FMObjList.IndexOf(mvObj);
                    int maxindex = FreeMonitDoc.Init.FMObjList.Count - 1;
                    if (maxindex > 0 && index < maxindex)
                    {
                        FreeMonitDoc.Init.FMObjList.Move(index, index + 1);
                    }
                }
            }
            catch { }
        }

        private void BtnTop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (datagridFreeMonit.SelectedCells.Count > 0)
                {
                    var cellinfo = datagridFreeMonit.SelectedCells[0];
                    FMObject mvObj = cellinfo.Item as FMObject;
                    int index = FreeMonitDoc.Init.FMObjList.IndexOf(mvObj);
                    if (index > 0)
                    {
                        FreeMonitDoc.Init.FMObjList.Move(index, 0);
                    }
                }
            }
            catch { }
        }

        private void BtnBottom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (datagridFreeMonit.SelectedCells.Count > 0)
                {
                    var cellinfo = datagridFreeMonit.SelectedCells[0];
                    FMObject mvObj = cellinfo.Item as FMObject;
                    int index = FreeMonitDoc.Init.FMObjList.IndexOf(mvObj);
                    int maxindex = FreeMonitDoc.Init.FMObjList.Count - 1;
                    if (maxindex > 0 && index < maxindex)
                    {
                        FreeMonitDoc.Init.FMObjList.Move(index, maxindex);
                    }
                }
            }
            catch { }
        }

        private void Page_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!datagridFreeMonit.IsFocused)
                {
                    if (datagridFreeMonit.SelectedItem != null)
                    {
                        datagridFreeMonit.SelectedValue = null;
                    }
                }
                if (!datagridFreeMonit.IsFocused)
                {
                    if (datagridFreeMonit.SelectedItem != null)
                    {
                        datagridFreeMonit.SelectedValue = null;
                    }
                }
            }
            catch { }
        }

        private void BtnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cellinfo = datagridFreeMonit.SelectedCells[0];
                SelectFreeObj = cellinfo.Item as FMObject;
                if (SelectFreeObj.ObjNameType == "SD")
                {
                    MsgHint.Show(MLanguage.Switch("SD是特殊寄存器，禁止修改该对象的值", "SD is a special register. Do not modify the value of this object."));
                    return;
                }
                if (SelectFreeObj.ObjNameType == "M")
                {
                    WriteCoil wcoil = new WriteCoil(SelectFreeObj);
                    wcoil.ShowDialog();
                }
                else
                {
                    WriteReg wreg = new WriteReg(SelectFreeObj);
                    wreg.ShowDialog();
                }
            }
            catch { }
        }

        private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                try
                {
                    string str = datagridFreeMonit.CurrentCell.Column.Header.ToString();
                    if (str == MLanguage.Switch("监控值", "Monit Value"))
                    {
                        var cellinfo = datagridFreeMonit.SelectedCells[0];
                        SelectFreeObj = cellinfo.Item as FMObject;
                        if (SelectFreeObj.ObjNameType == "SD")
                        {
                            return;
                        }
                        if (SelectFreeObj.ObjNameType == "M")
                        {
                            WriteCoil wcoil = new WriteCoil(SelectFreeObj);
                            wcoil.ShowDialog();
                        }
                        else
                        {
                            WriteReg wreg = new WriteReg(SelectFreeObj);
                            wreg.ShowDialog();
                        }
                    }
                    else
                    {
                        if (datagridFreeMonit.SelectedCells.Count > 0)
                        {
                            var cellinfo = datagridFreeMonit.SelectedCells[0];
                            FMObject mvObj = cellinfo.Item as FMObject;
                            ModifyFMObj ed = new ModifyFMObj(mvObj);
                            ed.ShowDialog();
                            FreeMonitDoc.Init.AboxObjSaveDoc(AboxInfo.Init.DeviceID);
                        }
                    }
                }
                catch { }
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FreeMonitDoc.Init.AboxObjSaveDoc(AboxInfo.Init.DeviceID);
                MsgHint.Show(MLanguage.Switch("保存成功", "Succeed"), 1000);
            }
            catch(Exception ee) { MsgHint.Show(ee.Message); }
        }
    }
}
