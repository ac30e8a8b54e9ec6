/*
 * Empty sealed type that P2PChannelManager uses as the type argument when serializing a request
 * with no body.
 */
namespace App.Contracts
{
     sealed class IRequestMarker
    {
          public IRequestMarker()
          {
          }
    }
}
