/*
 * Shows the shared FreeMonitDoc object list in a grid, polls the device for its values on a
 * background thread, and lets the user edit, reorder, delete, save and write entries. Page_Loaded
 * sets IsMonit and IsStart and starts ReadDevData, which reconnects FreeMonitXNet when needed,
 * rebuilds the read order, reads every entry and then refreshes the object values. The Monit
 * button toggles IsStart to pause or resume, and hiding the page clears IsMonit to end the thread.
 * Edits act directly on FMObjList; add, modify and delete save it for the current device at once,
 * while moves wait for Save. Writing opens a coil or register dialog that uses the polling
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// S04FreeMonitor.xaml 的交互逻辑
    /// </summary>
    public partial class S04FreeMonitor : Page
    {
        /// <summary>
        /// Static handle to the newest page; the constructor uses its previous value to unbind the
        /// older grid from the shared list.
        /// </summary>
        public static S04FreeMonitor WinSelf;

        /// <summary>
        /// IsMonit keeps the worker loop alive, and IsStart decides whether a pass reads the device
        /// or just sleeps 100 ms. Both are plain fields written on the UI thread and read on the
        /// worker thread.
        /// </summary>
        public bool IsMonit = false;
        public bool IsStart = false;

        public int FMCbxIndex = 0;
        public Int64 FMNbxAddr = 0;
        public Int64 FMNbxNum = 1;

        /// <summary>
        /// Object last picked for a write, set by the write button and by a double-click on the
        /// value column.
        /// </summary>
        public Business.ConfigDoc.FMObject SelectFreeObj;

        /// <summary>
        /// Serves both polling and, when handed to the write dialogs, writing. The worker thread
        /// replaces it with a new instance on each reconnect, so a dialog keeps whichever instance
        /// existed when it opened.
        /// </summary>
        public XNetClient.XNet FreeMonitXNet = new XNetClient.XNet();

        private readonly object readLock = new object();
        private volatile Thread readThread;

        /// <summary>
        /// Runs when the page becomes invisible. Clearing IsMonit lets ReadDevData leave its loop
        /// after the current pass. Closing the link here can make a read still under way throw, and
        /// that pass then counts as a failure. Exceptions from closing are discarded.
        /// </summary>
        public void PageClosing()
        {
            try
            {
                this.IsMonit = false;
                this.FreeMonitXNet.CloseXNet();
            }
            catch
            {
            }
        }

        private void ReadDevDataExclusive()
        {
            lock (this.readLock)
            {
                this.ReadDevData();
            }
        }

        private void ReadDevData()
        {
            // Starting at 5 makes the first active pass connect. Each failed pass adds one, and a
            // reconnect happens only while ErrNum is above 1. After a good connect (0), one failed
            // pass gives 1 and no reconnect; a second gives 2, and the next pass reconnects.
            int ErrNum = 5;

            while (this.IsMonit && this.readThread == Thread.CurrentThread)
            {
                if (this.IsStart)
                {
                    if (ErrNum > 1)
                    {
                        try
                        {
                            try
                            {
                                this.FreeMonitXNet.CloseXNet();
                            }
                            catch
                            {
                            }
                            this.FreeMonitXNet = new XNetClient.XNet();
                            // Remote mode first builds a link from the device ID and password and
                            // then selects port 0xF0; local mode selects 0x81. Both then look up
                            // the device by its ID.
                            if (Business.GlbObj.Init.IsRemote)
                            {
                                this.FreeMonitXNet.ButldRemoteLink(Business.GlbObj.Init.DeviceID, Business.GlbObj.Init.DevPassWord, 20000);
                                this.FreeMonitXNet.SetComPort(0xF0);
                                this.FreeMonitXNet.FindDevice(0xF0, Business.GlbObj.Init.DeviceID);
                            }
                            else
                            {
                                this.FreeMonitXNet.SetComPort(0x81);
                                this.FreeMonitXNet.FindDevice(0x81, Business.GlbObj.Init.DeviceID);
                            }

                            // Cleared only when every connect step succeeds; if one throws, ErrNum
                            // stays above 1 and the next pass tries again.
                            ErrNum = 0;
                        }
                        catch
                        {
                        }
                    }

                    // The read order is rebuilt on every pass, so adds, deletes and moves made on
                    // the UI thread show up in the next sweep.
                    try
                    {
                        ////生成读取顺序队列
                        Business.ConfigDoc.FreeMonitDoc.Init.RefrushMonitOrder();

                        ////执行读取操作
                        foreach (Business.ConfigDoc.FMOrder fm in Business.ConfigDoc.FreeMonitDoc.Init.FMOrderList)
                        {
                            // With these defaults, an ObjType other than M, D or SD leaves IsRegs
                            // false, so that entry is read as M coils.
                            XNetClient.XNetRegs readreg = XNetClient.XNetRegs.R;
                            XNetClient.XNetCoils readcoil = XNetClient.XNetCoils.M;
                            bool IsRegs = false;
                            switch (fm.ObjType)
                            {
                                case "M":
                                    readcoil = XNetClient.XNetCoils.M;
                                    break;
                                // D objects are read from the library's R register area.
                                case "D":
                                    readreg = XNetClient.XNetRegs.R;
                                    IsRegs = true;
                                    break;
                                case "SD":
                                    readreg = XNetClient.XNetRegs.SD;
                                    IsRegs = true;
                                    break;
                            }


                            // An 800 ms pause comes before every read, so a sweep over three order
                            // entries takes at least 2.4 seconds before values are refreshed.
                            Thread.Sleep(800);

                            // Each read gets the entry's StartAddr cast to uint and its ReadValue;
                            // the remote forms also take the device ID.
                            if (Business.GlbObj.Init.IsRemote)
                            {
                                if (IsRegs)
                                {
                                    this.FreeMonitXNet.ReadRegs_Remote(Business.GlbObj.Init.DeviceID, readreg, (uint)fm.StartAddr, fm.ReadValue);
                                }
                                else
                                {
                                    this.FreeMonitXNet.ReadCoils_Remote(Business.GlbObj.Init.DeviceID, readcoil, (uint)fm.StartAddr, fm.ReadValue);
                                }
                            }
                            else
                            {
                                if (IsRegs)
                                {
                                    this.FreeMonitXNet.ReadRegs(readreg, (uint)fm.StartAddr, fm.ReadValue);
                                }
                                else
                                {
                                    this.FreeMonitXNet.ReadCoils(readcoil, (uint)fm.StartAddr, fm.ReadValue);
                                }
                            }

                        }

                        ////执行监控值刷新工作
                        Business.ConfigDoc.FreeMonitDoc.Init.RefrushMonitObjValue();

                    }
                    catch
                    {
                        // Any failure in building the order, in a read or in the value refresh
                        // abandons the rest of the pass, so nothing is refreshed for it, and adds
                        // one toward a reconnect.
                        ErrNum++;
                    }
                }
                else
                {
                    // While paused, the loop checks the flags again every 100 ms.
                    Thread.Sleep(100);
                }
            }

            // Once IsMonit is cleared, the thread closes the last link it created. PageClosing may
            // already have closed it, and any exception is ignored.
            try
            {
                this.FreeMonitXNet.CloseXNet();
            }
            catch
            {

            }

        }

        /// <summary>
        /// 页面语言
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
            }
            else
            {
                this.btnMonit.Content     = "Monit";
                this.btnAdd.Content       = "Add";
                this.btnModify.Content    = "modify";
                this.btnDelete.Content    = "Delete";
                this.btnDelAll.Content    = "Del All";
                this.btnUp.Content        = "Up";
                this.btnDown.Content      = "Down";
                this.btnTop.Content       = "Top";
                this.btnBottom.Content    = "Bottom";
                this.btnWrite.Content     = "Write";
                this.btnSave.Content      = "Save";
                this.GObjName.Header      = "Monit Object";
                // The value column header is set through MLanguage.Switch, the same call
                // DataGridRow_MouseLeftButtonDown uses to recognise that column, so the two
                // strings must stay identical.
                this.GObjValue.Header     = MLanguage.Switch("监控值", "Monit Value");
                this.GShowScale.Header    = "NumFormat";
                this.GObjType.Header      = "Obj Type";
                this.GObjReMark.Header    = "Remarks";
            }
        }
        public S04FreeMonitor()
        {
            InitializeComponent();

            try
            {
                // Unbinds an earlier instance's grid so that only this page's grid shows the
                // shared FMObjList.
                if (WinSelf != null) { WinSelf.datagridFreeMonit.ItemsSource = null; }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }


            WinSelf = this;

            // The grid shows FMObjList itself, not a copy; the delete and move handlers act on
            // that same list.
            this.datagridFreeMonit.ItemsSource = Business.ConfigDoc.FreeMonitDoc.Init.FMObjList;

            this.LanguangeHint();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsMonit must be true before the thread starts, or ReadDevData would exit at
                // once. Until IsStart is set just after, the thread only sleeps. Every Loaded
                // event starts another thread.
                this.IsMonit = true;
                ThreadStart readthread = new ThreadStart(this.ReadDevDataExclusive);
                Thread readmonitDataClass = new Thread(readthread);
                readmonitDataClass.IsBackground = true;
                this.readThread = readmonitDataClass;
                readmonitDataClass.Start();
                this.IsStart = true;
                this.btnMonit.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#248DFA"));
                this.btnMonit.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF"));

                // The device's saved list is loaded only while FreeMonitDoc.Init.IsRead is false,
                // so a list already in memory is kept as it is.
                if (!Business.ConfigDoc.FreeMonitDoc.Init.IsRead)
                {
                    try
                    {
                        Business.ConfigDoc.FreeMonitDoc.Init.DocLoadAboxObj(Business.GlbObj.Init.DeviceID);
                    }
                    catch (Exception ex)
                    {
                        MsgHint.Show(ex.Message);
                    }
                }
            }
            catch
            {
            }

        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the page ends polling, and nothing here restarts it; the thread is started
            // only in Page_Loaded.
            if (this.IsVisible==false)
            {
                this.PageClosing();
            }
        }

        /// <summary>
        /// Toggles IsStart and the button colors. The worker checks IsStart only at the top of its
        /// loop, so a sweep already under way finishes first.
        /// </summary>
        private void BtnMonit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.IsStart)
                {
                    this.btnMonit.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#EFEFEF"));
                    this.btnMonit.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF000000"));
                    this.IsStart = false;
                }
                else
                {
                    this.btnMonit.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#248DFA"));
                    this.btnMonit.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF"));
                    this.IsStart = true;
                }
            }
            catch
            {
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddFreeMonit AFM = new AddFreeMonit();
                AFM.ShowDialog();
                // Saves after the dialog closes, whether or not anything was added.
                Business.ConfigDoc.FreeMonitDoc.Init.AboxObjSaveDoc(Business.GlbObj.Init.DeviceID);
            }
            catch 
            { 
            }
        }

        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the row of the first selected cell is edited, even when several rows are
                // selected.
                if (this.datagridFreeMonit.SelectedCells.Count > 0)
                {
                    DataGridCellInfo dgci = this.datagridFreeMonit.SelectedCells[0];
                    Business.ConfigDoc.FMObject fmobj = dgci.Item as Business.ConfigDoc.FMObject;

                    ModifyFMObj mfmo = new ModifyFMObj(fmobj);
                    mfmo.ShowDialog();
                    Business.ConfigDoc.FreeMonitDoc.Init.AboxObjSaveDoc(Business.GlbObj.Init.DeviceID);
                }
            }
            catch
            {

            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.datagridFreeMonit.SelectedCells.Count > 0)
                {
                    // The selected rows are copied out before removal, so SelectedCells is not
                    // enumerated while the removals change it. Under the grid's default full-row
                    // selection, each row appears once per column. Two selected rows give ten
                    // cells, so each object is listed five times, and the later Remove calls find
                    // nothing.
                    List<Business.ConfigDoc.FMObject> listselected = new List<Business.ConfigDoc.FMObject>();

                    foreach (DataGridCellInfo dgci in this.datagridFreeMonit.SelectedCells)
                    {
                        Business.ConfigDoc.FMObject fmobj = dgci.Item as Business.ConfigDoc.FMObject;
                        listselected.Add(fmobj);
                    }

                    foreach (Business.ConfigDoc.FMObject fmobj in listselected)
                    {
                        try
                        {
                            Business.ConfigDoc.FreeMonitDoc.Init.FMObjList.Remove(fmobj);
                        }
                        catch
                        {
                        }
                    }

                    Business.ConfigDoc.FreeMonitDoc.Init.AboxObjSaveDoc(Business.GlbObj.Init.DeviceID);
                }
            }
            catch(Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnDelAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Business.ConfigDoc.FreeMonitDoc.Init.FMObjList.Clear();
                // Saves the now-empty list for the device straight away.
                Business.ConfigDoc.FreeMonitDoc.Init.AboxObjSaveDoc(Business.GlbObj.Init.DeviceID);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves change only the in-memory order; it is saved by Save or by the next add, modify or
        /// delete.
        /// </summary>
        private void BtnUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.datagridFreeMonit.SelectedCells.Count>0)
                {
                    DataGridCellInfo dgci = this.datagridFreeMonit.SelectedCells[0];
                    Business.ConfigDoc.FMObject fmobj = dgci.Item as Business.ConfigDoc.FMObject;
                    int index = Business.ConfigDoc.FreeMonitDoc.Init.FMObjList.IndexOf(fmobj);
                    // IndexOf returns -1 for an item not in the list, and the index > 0 test also
                    // keeps the first row in place.
                    if (index > 0)
                    {
                        Business.ConfigDoc.FreeMonitDoc.Init.FMObjList.Move(index, index - 1);
                    }
                }
            }
            catch
            {
            }
        }

        private void BtnDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.datagridFreeMonit.SelectedCells.Count > 0)
                {
                    DataGridCellInfo dgci = this.datagridFreeMonit.SelectedCells[0];
                    Business.ConfigDoc.FMObject fmobj = dgci.Item as Business.ConfigDoc.FMObject;
                    int index = Business.ConfigDoc.FreeMonitDoc.Init.FMObjList.IndexOf(fmobj);
                    // num is the last index, so with one item it is 0 and nothing moves. With four
                    // items, a row at index 1 moves to 2, while a row at index 3 stays.
                    int num = Business.ConfigDoc.FreeMonitDoc.Init.FMObjList.Count - 1;
                    if (num > 0)
                    {
                        if (index < num)
                        {
                            Business.ConfigDoc.FreeMonitDoc.Init.FMObjList.Move(index, index + 1);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void BtnTop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.datagridFreeMonit.SelectedCells.Count > 0)
                {
                    DataGridCellInfo dgci = this.datagridFreeMonit.SelectedCells[0];
                    Business.ConfigDoc.FMObject fmobj = dgci.Item as Business.ConfigDoc.FMObject;
                    int index = Business.ConfigDoc.FreeMonitDoc.Init.FMObjList.IndexOf(fmobj);

                    if (index > 0)
                    {
                        // Moves the row to index 0, shifting every row above it down by one.
                        Business.ConfigDoc.FreeMonitDoc.Init.FMObjList.Move(index, 0);
                    }
                }
            }
            catch
            {
            }
        }

        private void BtnBottom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.datagridFreeMonit.SelectedCells.Count > 0)
                {
                    DataGridCellInfo dgci = this.datagridFreeMonit.SelectedCells[0];
                    Business.ConfigDoc.FMObject fmobj = dgci.Item as Business.ConfigDoc.FMObject;
                    int index = Business.ConfigDoc.FreeMonitDoc.Init.FMObjList.IndexOf(fmobj);
                    int num = Business.ConfigDoc.FreeMonitDoc.Init.FMObjList.Count - 1;
                    if (num > 0)
                    {
                        if (index < num)
                        {
                            // Moves the row to the last index; with four items, a row at index 1
                            // goes to 3.
                            Business.ConfigDoc.FreeMonitDoc.Init.FMObjList.Move(index, num);
                        }
                    }

                }
            }
            catch
            {
            }

        }

        private void Page_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // A click on the page while the grid lacks focus sets SelectedValue to null if a
                // row is selected.
                if (this.datagridFreeMonit.IsFocused == false)
                {
                    if (this.datagridFreeMonit.SelectedItem != null)
                    {
                        this.datagridFreeMonit.SelectedValue = null;
                    }
                }
            }
            catch
            {
            }
        }

        private void BtnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected, SelectedCells[0] throws and the catch returns without any
                // message.
                DataGridCellInfo dgci = this.datagridFreeMonit.SelectedCells[0];
                this.SelectFreeObj = dgci.Item as Business.ConfigDoc.FMObject;

                // SD objects are refused with a hint before any dialog opens.
                if (this.SelectFreeObj.ObjNameType == "SD")
                {
                    MsgHint.Show(MLanguage.Switch("SD是特殊寄存器，禁止修改该对象的值", "SD is a special register. Do not modify the value of this object."));
                    return;
                }
                
                // M objects open the coil dialog, and every other type, D included, opens the
                // register dialog. Both receive the current FreeMonitXNet, so writes use the
                // polling connection.
                if (this.SelectFreeObj.ObjNameType == "M")
                {
                    WriteCoil wc = new WriteCoil(this.SelectFreeObj, this.FreeMonitXNet);
                    wc.ShowDialog();
                }
                else
                {
                    WriteReg wr = new WriteReg(this.SelectFreeObj, this.FreeMonitXNet);
                    wr.ShowDialog();
                }
            }
            catch
            {
            }
        }

        private void DataGridRow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only double-clicks act. The clicked column is recognised by comparing its header
            // with the MLanguage.Switch result that LanguangeHint puts on GObjValue; in Chinese
            // this relies on the XAML header being the same text.
            if (e.ClickCount>1)
            {
                try
                {
                    string objtype = this.datagridFreeMonit.CurrentCell.Column.Header.ToString();
                    if (objtype == MLanguage.Switch("监控值", "Monit Value"))
                    {
                        DataGridCellInfo dgci = this.datagridFreeMonit.SelectedCells[0];
                        this.SelectFreeObj = dgci.Item as Business.ConfigDoc.FMObject;
                        // Unlike the write button, this path skips SD objects without a hint.
                        if (this.SelectFreeObj.ObjNameType == "SD")
                        {
                            return;
                        }

                        if (this.SelectFreeObj.ObjNameType == "M")
                        {
                            WriteCoil wc = new WriteCoil(this.SelectFreeObj, this.FreeMonitXNet);
                            wc.ShowDialog();
                        }
                        else
                        {
                            WriteReg wr = new WriteReg(this.SelectFreeObj, this.FreeMonitXNet);
                            wr.ShowDialog();
                            
                        }
                    }
                    else
                    {
                        // A double-click on any other column opens the modify dialog for the first
                        // selected row and then saves, as BtnModify_Click does.
                        if (this.datagridFreeMonit.SelectedCells.Count>0)
                        {
                            DataGridCellInfo dgci = this.datagridFreeMonit.SelectedCells[0];
                            Business.ConfigDoc.FMObject fmobj = dgci.Item as Business.ConfigDoc.FMObject;

                            ModifyFMObj mfmo = new ModifyFMObj(fmobj);
                            mfmo.ShowDialog();
                            Business.ConfigDoc.FreeMonitDoc.Init.AboxObjSaveDoc(Business.GlbObj.Init.DeviceID);
                        }
                    }
                }
                catch
                {
                    
                }
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saves the list in its current order, moves included; on failure the exception
                // message is shown instead of the success hint.
                Business.ConfigDoc.FreeMonitDoc.Init.AboxObjSaveDoc(Business.GlbObj.Init.DeviceID);
                MsgHint.Show(MLanguage.Switch("保存成功", "Succeed"), 1000);
            }
            catch(Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
