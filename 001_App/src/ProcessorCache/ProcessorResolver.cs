/*
 * Finds the message handler for an action ID by asking each registered handler, in list order,
 * whether it can process the ID. It remembers the first match in a sorted map, so later lookups
 * for that ID skip the scan. IDs with no handler are not stored, so they are rescanned on every
 * call.
 */
using System.Collections.Generic;
using ESBasic.Collections;
using MessageDispatch;

namespace ProcessorCache
{
    internal sealed class ProcessorResolver : IMessageSink
    {
        /// <summary>
        /// ActionID与其处理器的映射
        /// </summary>
        private readonly SortedArray<int, IMessageHandler> actionID_Processer_Map = new SortedArray<int, IMessageHandler>();
        /// <summary>
        /// Guards only additions to the map; lookups read it without taking this lock.
        /// </summary>
        private readonly object lockObj = new object();

        private IList<IMessageHandler> processers = new List<IMessageHandler>();
        
        public ProcessorResolver()
        {
        }

        /// <summary>
        /// 以一个处理器初始化
        /// </summary>
        /// <param name="singleProcesser"></param>
        public ProcessorResolver(IMessageHandler singleProcesser)
        {
            this.processers = new List<IMessageHandler>();
            this.processers.Add(singleProcesser);
        }

        public ProcessorResolver(IEnumerable<IMessageHandler> processers)
        {
            this.processers = new List<IMessageHandler>(processers);
        }

        public void SetProcessors(IList<IMessageHandler> processers)
        {
            // The list is used as given; IDs already in the map keep their earlier handler.
            this.processers = processers;
        }

        /// <summary>
        /// 获取可以处理指定ActionID的处理器
        /// </summary>
        /// <param name="actionID">ActionID</param>
        /// <returns>可以处理则返回对应的处理器，否则返回null</returns>
        public IMessageHandler GetProcessor(int actionID)
        {
            if (this.actionID_Processer_Map.ContainsKey(actionID))
            {
                return this.actionID_Processer_Map[actionID];
            }

            IMessageHandler toReturn = null;
            foreach (IMessageHandler item in this.processers)
            {
                // Order matters: if two handlers accept the same ID, the one earlier in the list
                // wins.
                if (item.CanProcess(actionID))
                {
                    toReturn = item;
                    break;
                }
            }

            if (toReturn != null)
            {
                lock (this.lockObj)
                {
                    // Rechecked under the lock because another caller may have stored this ID
                    // after the unlocked check.
                    if (!this.actionID_Processer_Map.ContainsKey(actionID))
                    {
                        this.actionID_Processer_Map.Add(actionID, toReturn);
                    }
                }
            }

            return toReturn;
        }
    }
}
