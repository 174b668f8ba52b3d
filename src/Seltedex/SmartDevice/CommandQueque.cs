/*
 * Keeps a bounded first-in-first-out list of device commands, plus the event argument that reports
 * how one command ran. Every queue access locks the underlying Queue itself, so producers and a
 * consumer can work from different threads.
 */
using System.Collections.Generic;

namespace Seltedex.SmartDevice
{
    /// <summary>
    /// 设备命令队列：先进先出，线程安全
    /// </summary>
    public class CommandQueque
    {
        private readonly Queue<DeviceCommand> m_Commands = new Queue<DeviceCommand>();

        /// <summary>
        /// 命令入队，队列已有 maxSize 条命令时返回false
        /// </summary>
        public bool AddCommand(DeviceCommand cmd, int maxSize)
        {
            lock (m_Commands)
            {
                // The cap is checked on each call, so a maxSize of 0 or less refuses every
                // command, and lowering maxSize never drops commands already queued.
                if (m_Commands.Count >= maxSize)
                {
                    return false;
                }
                m_Commands.Enqueue(cmd);
                return true;
            }
        }

        /// <summary>
        /// 取出下一条命令，没有命令时返回null
        /// </summary>
        public DeviceCommand ReadCommand()
        {
            lock (m_Commands)
            {
                return m_Commands.Count > 0 ? m_Commands.Dequeue() : null;
            }
        }
    }

    /// <summary>
    /// 命令执行事件参数
    /// </summary>
    public class CommandEvent
    {
        public object Sender { get; private set; }
        public DeviceCommand Command { get; private set; }
        public bool Result { get; private set; }

        public CommandEvent(object sender, DeviceCommand cmd, bool result)
        {
            Sender = sender;
            Command = cmd;
            Result = result;
        }
    }
}
