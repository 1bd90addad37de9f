/*
 * Base for bindable models: it implements INotifyPropertyChanged and exposes a protected
 * OnPropertyChanged delegate that derived setters call with a property name. The constructor that
 * runs decides how the event is delivered.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace BoxV2_02.Resource.Style.TreeViewStyle
{
    public abstract class ModelBase : INotifyPropertyChanged
    {
        private SynchronizationContext context;//线程上下文

        protected Action<string> OnPropertyChanged;

        #region 【构造方法】
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="context">UI线程上下文。通过给该参数赋值SynchronizationContext.Current获取</param>
        public ModelBase(SynchronizationContext _context)
        {
            this.context = _context;

            OnPropertyChanged = (string propertyName) =>
            {
                var handler = PropertyChanged;

                if (handler != null)
                {
                    // Posts asynchronously to the stored context, so handlers run later on that
                    // context's thread even when the setter ran on a worker thread; the handler
                    // list is captured at call time.
                    context.Post(
                           t => handler(this, new PropertyChangedEventArgs((string)t)),
                           propertyName);
                }
            };
        }

        public ModelBase()
        {
            OnPropertyChanged = (string propertyName) =>
            {
                var handler = PropertyChanged;

                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            };
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;



    }
}
