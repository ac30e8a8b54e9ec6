/*
 * Hands each incoming message to the first registered handler that claims its type. Types in the
 * direct set skip the handlers and go straight to the response manager's PushResponse. With
 * queueing on (the default), ProcessMessage only enqueues under a lock, and the cycle engine
 * created by Start calls EngineAction repeatedly to dequeue, dispatch and send any reply through
 * the channel. With queueing off, dispatch runs on the caller's thread and the reply is returned.
 * The queueing choice cannot change once Start has run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ESFramework;
using ESBasic.Threading.Engines;
using ESBasic.Loggers;
using ESBasic.Collections;
using Protocol;
using MessageDispatch;
using Callbacks;

namespace Dispatching
{
    internal sealed class PassiveMessageDispatcher : IEngineActor, IMessageHandler, IDisposable
    {
        private AgileCycleEngine engine;
        private IChannel messageTransceiver; 
        private bool isStarted = false;
        private Queue<Message> messageQueue = new Queue<Message>();
        private object syn = new object();
        private IList<IMessageHandler> processers = new List<IMessageHandler>();
        private ResponseManager responseManager = null;
        /// <summary>
        /// Message types listed here never reach the queue or the handlers.
        /// </summary>
        private DispersiveKeyScope directTypes = new DispersiveKeyScope();
        private IAgileLogger logger = new EmptyAgileLogger();
        /// <summary>
        /// Read by Start to decide whether an engine is created; SetQueueingEnabled rejects any
        /// change after Start.
        /// </summary>
        private bool queueingEnabled = true;
        #region Cnstructors

        public PassiveMessageDispatcher()
        {
        }

        public PassiveMessageDispatcher(IEnumerable<IMessageHandler> processers, ResponseManager mgr)
        {
            this.processers = new List<IMessageHandler>(processers);
            this.responseManager = mgr;     
        }

        public void SetProcessors(IList<IMessageHandler> value)
        {
            this.processers = value;
        }

        public void SetResponseManager(ResponseManager value)
        {
            this.responseManager = value;
        }

        public DispersiveKeyScope GetDirectTypes()
        {
            return directTypes;
        }

        public void SetDirectTypes(DispersiveKeyScope value)
        {
            // Null becomes an empty set, so ProcessMessage can call Contains without a check.
            directTypes = value==null ? new DispersiveKeyScope(): value; 
        }

        public void SetLogger(IAgileLogger value)
        {
            // Null is ignored and the previous logger, an empty logger by default, stays in place.
            if (value != null)
            {
                this.logger = value; 
            }
        }

        public bool IsQueueingEnabled()
        {
            return queueingEnabled;
        }

        public void SetQueueingEnabled(bool value)
        {
            // After Start, only an actual change throws; setting the current value again is
            // allowed.
            if (isStarted&&value!=this.queueingEnabled)
            {
                throw new Exception(TextCodec.DecodeBase64Unicode("QwBhAG4AJwB0ACAAYwBoAGEAbgBnAGUAIAB0AGgAZQAgAHYAYQBsAHUAZQAgAG8AZgAgAEEAcwB5AG4ATQBlAHMAcwBhAGcAZQBRAHUAZQB1AGUARQBuAGEAYgBsAGUAZAAgAGEAZgB0AGUAcgAgAGkAbgBpAHQAaQBhAGwAaQB6AGUAZAAuAA=="));
            }

            this.queueingEnabled = value;
        }
        #endregion

        public void SetTransceiver(IChannel value)
        {
            this.messageTransceiver = value;
        }

        public void Start()
        {
            if(queueingEnabled)
            {
                this.engine = new AgileCycleEngine(this);
                // The span is set to zero; idle cycles are slowed only by the 2 ms sleep inside
                // EngineAction.
                this.engine.DetectSpanInSecs = 0;
                this.engine.Start();                
            }

            this.isStarted = true;
        }

        public void AddDirectType(int messageType)
        {
            this.directTypes.Add(messageType);
        }

        public Message ProcessMessage(Message msg)
        {
            // Tested before the queue, so direct types are handled on the receiving thread even
            // when queueing is on.
            if (this.directTypes.Contains(msg.Header.MessageType))
            {
                this.responseManager.PushResponse(msg);
                return null;
            }

            if (!queueingEnabled)
            {
                // Without queueing, the handler's reply is returned to the caller instead of being
                // sent from here.
                return this.ProcessMessageOneByOne(msg);
            }
            else
            {
                lock (this.syn)
                {
                    // Queued messages return null at once; their replies are sent later by
                    // EngineAction.
                    this.messageQueue.Enqueue(msg);
                }
                return null;
            }
        }

        private Message ProcessMessageOneByOne(Message msg)
        {
            try
            {
                // First match wins, so when several handlers claim a type, list order decides
                // which one gets it.
                foreach (IMessageHandler processer in this.processers)
                {
                    if (processer.CanProcess(msg.Header.MessageType))
                    {
                        return processer.ProcessMessage(msg);
                    }
                }

                // No handler claimed the type: an error naming the type number is logged and the
                // message is dropped.
                this.logger.Log("", string.Format(TextCodec.DecodeBase64Unicode("QwBhAG4AJwB0ACAAZgBpAG4AZAAgAE0AZQBzAHMAYQBnAGUAIABQAHIAbwBjAGUAcwBzAGUAcgAgAGYAbwByACAATQBlAHMAcwBhAGcAZQBUAHkAcABlACAAWwB7ADAAfQBdAC4A"), msg.Header.MessageType), TextCodec.DecodeBase64Unicode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4AUABhAHMAcwBpAHYAZQAuAEMAbwBuAHQAYQBpAG4AZQByAFMAdAB5AGwAZQBQAGEAcwBzAGkAdgBlAFAAcgBvAGMAZQBzAHMAZQByAC4ASABhAG4AZABsAGUATwBuAGUATQBlAHMAcwBhAGcAZQA="), ESBasic.Loggers.ErrorLevel.High);
                
                return null;
            }
            catch (Exception e)
            {
                // Handler exceptions are logged with the message text and swallowed, so one
                // failing message neither ends the engine loop nor reaches the caller.
                this.logger.Log(e,string.Format(TextCodec.DecodeBase64Unicode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4AUABhAHMAcwBpAHYAZQAuAEMAbwBuAHQAYQBpAG4AZQByAFMAdAB5AGwAZQBQAGEAcwBzAGkAdgBlAFAAcgBvAGMAZQBzAHMAZQByAC4ASABhAG4AZABsAGUATwBuAGUATQBlAHMAcwBhAGcAZQAgAC0AIAB7ADAAfQA="),msg.ToString()),ESBasic.Loggers.ErrorLevel.High);
                return null;
            }
        }

        #region IMessageHandler Members

        public bool CanProcess(int messageType)
        {
            // Accepts every type, so wherever the dispatcher is itself registered as a handler, it
            // takes all messages.
            return true;
        }

        public bool EngineAction()
        {
            // On an empty queue it sleeps 2 ms and returns true so the engine keeps cycling.
            if (this.messageQueue.Count == 0)
            {
                Thread.Sleep(2);
                return true;
            }

            Message msg = null;
            lock (this.syn)
            {
                msg = this.messageQueue.Dequeue();
            }

            // Dispatch runs outside the lock, so a slow handler does not hold up ProcessMessage
            // from enqueuing.
            Message rspMsg = this.ProcessMessageOneByOne(msg);

            if (rspMsg != null)
            {
                this.messageTransceiver.Send(rspMsg,true, ActionTypeOnChannelIsBusy.Continue);
            }
            return true;
        }
        #endregion

        public void Dispose()
        {
            // The engine is null when queueing was off or Start never ran, so there is nothing to
            // stop.
            if (this.engine != null)
            {
                this.engine.Stop();
            }
        }
    }
}
