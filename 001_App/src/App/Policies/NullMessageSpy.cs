/*
 * Message filter that passes everything: the outgoing and incoming checks both always return true.
 */
namespace App.Policies
{
     sealed class NullMessageSpy : IMessageSpy
    {

          public NullMessageSpy()
        {
            
        }

		public bool AllowOutgoing(Protocol.Message message)
        {
			return true;
        }

		public bool AllowIncoming(Protocol.Message message)
        {
			return true;
        }

    }
}
