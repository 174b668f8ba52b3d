/*
 * Base class that lets derived types raise INotifyPropertyChanged events either inline or on the
 * thread pool. NotifyPropertyChang packs the sender and property name into a private NotifyArgs.
 * It then either invokes PropertyChanged directly or queues NotifyChanged, which unpacks that
 * argument and invokes the handlers later on a worker thread.
 */
using System;
using System.Threading;
using System.ComponentModel;

namespace Seltedex.SmartDevice
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性值改变通知
        /// </summary>
        /// <param name="info">属性名</param>
        /// <param name="async">是否异步</param>
        protected void NotifyPropertyChang(string info, bool async=true)
        {
            // With no subscribers, no argument is built and nothing is queued.
            if (this.PropertyChanged != null)
            {
                NotifyArgs Param = new NotifyArgs(this, info);
                // Handler exceptions are caught here on the synchronous path and inside
                // NotifyChanged on the queued path, so they never reach the property setter.
                try
                {
                    if (async)
                    {
                        ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyChanged), Param);
                    }
                    else
                    {
                        PropertyChangedEventArgs args = new PropertyChangedEventArgs(Param.PropertyName);
                        this.PropertyChanged.Invoke(Param.Sender, args);
                        args = null;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 属性值改变通知
        /// </summary>
        protected void NotifyChanged(object Param)
        {
            try
            {
                // Checked again because subscribers may have detached between queuing and the
                // moment the worker thread runs.
                if (this.PropertyChanged != null)
                {
                    NotifyArgs arg = (NotifyArgs)Param;
                    PropertyChangedEventArgs args = new PropertyChangedEventArgs(arg.PropertyName);
                    this.PropertyChanged.Invoke(arg.Sender, args);
                    args = null;
                }
            }
            catch (Exception ex)
            {
                var str = ex.Message;
                return;
            } 
        }

        class NotifyArgs : EventArgs
        {
            public object Sender;
            public string PropertyName;
            public NotifyArgs(object sender, string name)
            {
                this.Sender = sender;
                this.PropertyName = name;
            }
        }
    }
}
