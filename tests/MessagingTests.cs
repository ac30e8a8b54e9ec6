/*
 * Checks message framing and dispatch without a network. A StreamContractFormatter turns a
 * contract object into a Message whose bytes hold a header followed by a body. The tests read
 * those bytes back, check that message IDs are unique across threads, and check that a reply
 * envelope swaps sender and receiver. A MessageDispatcher gets two echo handlers through a
 * ProcessorResolver and a MessageFilter. The tests show that a request reaches the matching
 * handler, that a type no handler accepts yields null, and that a refusing spy blocks traffic and
 * raises MessageForbidden.
 */
using System;
using System.Collections.Generic;
using App.MessageFiltering;
using App.Policies;
using Basic.Controllers;
using Envelopes;
using MessageDispatch;
using MessageHeaders;
using Messages;
using Messages.Dispatch;
using ProcessorCache;
using Protocol;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The fields cover the value kinds the formatter must round-trip: string, int, list, byte
    /// array, enum, DateTime and a nested object of the same type.
    /// </summary>
    public class RequestContract
    {
        public string Text;
        public int Number;
        public List<string> Names;
        public byte[] Data;
        public DayOfWeek Day;
        public DateTime Time;
        public RequestContract Inner;
    }

    public class MessagingTests
    {
        private readonly StreamContractFormatter formatter = new StreamContractFormatter();

        [Fact]
        public void FormatterMessageReadBackFromBytes()
        {
            // Non-ASCII text, a negative number, a null list element and a nested object test the
            // cases that most often break serialization.
            RequestContract body = new RequestContract { Text = "你好", Number = -7, Names = new List<string> { "a", null, "c" }, Data = new byte[] { 1, 2, 3 }, Day = DayOfWeek.Friday, Time = new DateTime(2020, 5, 6, 7, 8, 9), Inner = new RequestContract { Text = "in" } };
            Message message = this.formatter.Serialize("alice", 1234, body, "bob", 99);

            byte[] bytes = message.ToStream();
            MessageHeader header = MessageHeader.FromStream(bytes, 0);
            // The header's own length fields must account for every byte of the stream.
            Assert.Equal(bytes.Length, header.HeaderLength + header.MessageBodyLength);
            Assert.Equal("alice", header.UserID);
            Assert.Equal("bob", header.DestUserID);
            Assert.Equal(1234, header.MessageType);
            Assert.Equal(99, header.MessageID);

            // The packet is given the body's offset, which is the header length, so the body is
            // read from the bytes that follow the header.
            RequestContract read = this.formatter.DeserializeBody<RequestContract>(new ContractPacket(header, bytes, header.HeaderLength, null));
            Assert.Equal(body.Text, read.Text);
            Assert.Equal(body.Number, read.Number);
            Assert.Equal(body.Names, read.Names);
            Assert.Equal(body.Data, read.Data);
            Assert.Equal(body.Day, read.Day);
            Assert.Equal(body.Time, read.Time);
            Assert.Equal("in", read.Inner.Text);
            // The inner object left its own Inner unset, so the null must come back as null and
            // not as an empty object.
            Assert.Null(read.Inner.Inner);
        }

        [Fact]
        public void BodilessMessageHasNoBodyAndFreshIds()
        {
            Message first = this.formatter.Serialize("alice", 5);
            Message second = this.formatter.Serialize("alice", 5);
            // A message serialized without a body is exactly one header long, and reading its body
            // gives null.
            Assert.Equal(MessageHeader.HeaderSize, first.ToStream().Length);
            Assert.Null(this.formatter.DeserializeBody<RequestContract>(first));
            Assert.NotEqual(first.Header.MessageID, second.Header.MessageID);

            // Ids taken at once on two threads stay distinct.
            HashSet<int>[] taken = { new HashSet<int>(), new HashSet<int>() };
            // The barrier releases both threads together, so the two loops overlap and compete for
            // IDs.
            System.Threading.Barrier together = new System.Threading.Barrier(2);
            Action<int> take = i =>
            {
                together.SignalAndWait();
                for (int n = 0; n < 200000; n++)
                {
                    taken[i].Add(this.formatter.Serialize("alice", 5).Header.MessageID);
                }
            };
            System.Threading.Tasks.Task.WaitAll(System.Threading.Tasks.Task.Run(() => take(0)), System.Threading.Tasks.Task.Run(() => take(1)));
            taken[0].UnionWith(taken[1]);
            // 2 × 200000 = 400000 IDs. The union only keeps that count if no ID was handed out
            // twice.
            Assert.Equal(400000, taken[0].Count);
        }

        [Fact]
        public void ReplyHeaderSwapsSenderAndReceiver()
        {
            Message request = this.formatter.Serialize("alice", 7, new RequestContract(), "bob", 41);
            // The cloned envelope swaps UserID and DestUserID and keeps the MessageID. The
            // request's own header is left unchanged, as the following assertion checks.
            ResponseContext reply = this.formatter.CloneEnvelope(request.Header);
            Assert.Equal("bob", reply.UserID);
            Assert.Equal("alice", reply.DestUserID);
            Assert.Equal(41, reply.MessageID);
            Assert.Equal("alice", request.Header.UserID);
        }

        /// <summary>
        /// Accepts one message type and replies with a fixed prefix followed by the request's text.
        /// </summary>
        private sealed class EchoHandler(StreamContractFormatter formatter, int type, string reply) : IMessageHandler
        {
            public bool CanProcess(int messageType)
            {
                return messageType == type;
            }

            public Message ProcessMessage(Message msg)
            {
                RequestContract request = formatter.DeserializeBody<RequestContract>(msg);
                // The reply is built on the cloned envelope, so it goes back to the sender and
                // keeps the request's message ID.
                return formatter.Serialize(formatter.CloneEnvelope(msg.Header), new RequestContract { Text = reply + request.Text });
            }
        }

        private sealed class RefusingSpy(bool outgoing, bool incoming) : IMessageSpy
        {
            /// <summary>
            /// The constructor values decide the answer alone, whatever the message is.
            /// </summary>
            public bool AllowOutgoing(Message message) => outgoing;

            public bool AllowIncoming(Message message) => incoming;
        }

        private MessageDispatcher CreateDispatcher(MessageFilter filter)
        {
            // Type 1 replies with "one:" and type 2 with "two:". Any other type has no handler.
            IMessageHandler[] handlers = { new EchoHandler(this.formatter, 1, "one:"), new EchoHandler(this.formatter, 2, "two:") };
            MessageProcessor processor = new MessageProcessor { MessageSink = new ProcessorResolver(handlers) };
            return new MessageDispatcher(processor, filter);
        }

        [Fact]
        public void RequestReachesPickedHandlerAndReplyComesBack()
        {
            MessageDispatcher dispatcher = this.CreateDispatcher(new MessageFilter());
            Message request = this.formatter.Serialize("alice", 2, new RequestContract { Text = "hi" }, TestClient.ServerID, 17);

            Message reply = dispatcher.Process(request);

            Assert.Equal("two:hi", this.formatter.DeserializeBody<RequestContract>(reply).Text);
            Assert.Equal(TestClient.ServerID, reply.Header.UserID);
            Assert.Equal("alice", reply.Header.DestUserID);
            Assert.Equal(17, reply.Header.MessageID);
            // Neither handler accepts type 3, so the dispatcher returns null.
            Assert.Null(dispatcher.Process(this.formatter.Serialize("alice", 3, new RequestContract(), TestClient.ServerID)));
        }

        [Fact]
        public void RefusingSpyRaisesMessageForbidden()
        {
            List<Message> forbidden = new List<Message>();
            // With incoming traffic refused, the request is stopped before any handler runs and is
            // itself reported as forbidden.
            MessageFilter filter = new MessageFilter { InnerMessageSpy = new RefusingSpy(true, false) };
            filter.MessageForbidden += forbidden.Add;
            MessageDispatcher dispatcher = this.CreateDispatcher(filter);
            Message request = this.formatter.Serialize("alice", 1, new RequestContract { Text = "x" }, TestClient.ServerID);

            Assert.Null(dispatcher.Process(request));
            Assert.Equal(new[] { request }, forbidden);

            // Now incoming is allowed but outgoing is refused. The handler's reply is blocked, and
            // because it is addressed back to alice it is the second forbidden message.
            filter.InnerMessageSpy = new RefusingSpy(false, true);
            Assert.Null(dispatcher.Process(request));
            Assert.Equal(2, forbidden.Count);
            Assert.Equal("alice", forbidden[1].Header.DestUserID);
        }
    }
}
