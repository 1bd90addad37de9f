/*
 * Represents one edge-computing function: its name, modify time, author, remark, code body and
 * trigger list. Its serial number is not stored. It is computed each time from its position in the
 * shared list it was created with.
 */
using System;
using System.Collections.ObjectModel;


namespace SolvoTec.Business.ConfigDoc
{
    public class EdgeFunction
    {
        private string _serialno;
        public ObservableCollection<EdgeFunction> ParentList;

        /// <summary>
        /// 此边缘计算函数的索引序列号，从0开始
        /// </summary>
        public int SerialNo
        {
            get
            {
                // Returns -1 when there is no list or the function has not been added yet.
                // Otherwise it is the current index, so removing an earlier function renumbers the
                // later ones.
                if (ParentList == null)
                    return -1;

                return ParentList.IndexOf(this);
            }
        }

        #region 函数名称
        private string _funcname;
        public string FuncName
        {
            get
            {
                return _funcname;
            }
            set
            {
                _funcname = value;
            }
        }
        #endregion 函数名称

        #region 修改时间信息
        public DateTime ModifyTime;
        #endregion 修改时间信息

        /// <summary>
        /// 使用次数
        /// </summary>
        public int UsingNum 
        {
            get 
            {
                // The use count is simply the number of triggers attached.
                return Triggers.Count;
            }
        }

        #region 关联信息
        /// <summary>
        /// 作者
        /// </summary>
        public string Author
        { get; set; }

        /// <summary>
        /// 备注说明
        /// </summary>
        private string _remake;
        public string Remake 
        {
            get 
            {
                return _remake;
            }
            set 
            {
                _remake = value;
            }
        }

        /// <summary>
        /// 函数体内容
        /// </summary>
        public string Content { get; set; }
        #endregion 关联信息

        #region 触发器列表
        public ObservableCollection<TriggerMode> Triggers = new ObservableCollection<TriggerMode>();
        #endregion 触发器列表        

        public EdgeFunction(ObservableCollection<EdgeFunction> parentlist)
        {
            // The constructor does not add the function to parentlist. The caller must do that, as
            // ParseEdgeDataJsonV1 does.
            ParentList = parentlist;
            FuncName = "";
            ModifyTime = DateTime.Now;
            Author = "";
            Remake = "";
            Content = "";
        
        }

        /// <summary>
        /// 将指定函数对象的数据复制到本对象中
        /// </summary>
        /// <param name="func"></param>
        public void CopyFunction(EdgeFunction func) 
        {
            if (func == null)
            {
                throw new Exception("函数信息不能拷贝空值！");
            }

            // ParentList is shared by reference. Triggers is copied into a new collection holding
            // the same trigger items, so each function edits its own trigger collection.
            ParentList = func.ParentList;
            FuncName = func.FuncName;
            ModifyTime = func.ModifyTime;
            Author = func.Author;
            Remake = func.Remake;
            Content = func.Content;
            Triggers = new ObservableCollection<TriggerMode>(func.Triggers);
        }
    }
}
