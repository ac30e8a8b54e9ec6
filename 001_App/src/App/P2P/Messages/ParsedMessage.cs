/*
 * Message that keeps a header, a text payload and the endpoint it came from. Its length counts
 * characters of the text, while ToStream encodes the text with the header's StringEncoder, so the
 * two sizes can differ. Clone makes a shallow copy, so a clone shares the header and the endpoint
 * object, and SetText on a clone does not affect the original. ToString fills a format string with
 * the header's MessageType, UserID and DestUserID.
 */
using System;
using Envelopes;
using System.Net;

namespace App.P2P.Messages
{
    [Serializable]
     class ParsedMessage : Protocol.Message
    {
          string text;
          MessageFormat header;
          IPEndPoint sourceAddress;

          public ParsedMessage(MessageFormat msgHeader, string msg, IPEndPoint source)
        {
            this.header = msgHeader;
            this.text = msg;
            this.sourceAddress = source;
        }

          public string GetText()
          {
              return this.text;
          }

          public void SetText(string text)
          {
              this.text = text;
          }

          public ResponseContext Header
        {
            get { return header; }
        }

          public IPEndPoint SourceAddress
        {
            get { return sourceAddress; }
        }

          public int GetLength()
        {
            // This is a character count. For example, a three-character text with one non-ASCII
            // character gives 3, but 5 bytes from ToStream if StringEncoder is UTF-8.
            return this.text.Length;
        }

          public byte[] ToStream()
        {
            return header.StringEncoder.GetBytes(this.text);
        }

          public object Clone()
        {
            return this.MemberwiseClone();
        }

          public override string ToString()
        {
            return string.Format(TextCodec.DecodeBase64Unicode("TQBlAHMAcwBhAGcAZQBUAHkAcABlADoAewAwAH0ALABVAHMAZQByAEkARAA6AHsAMQB9ACwARABlAHMAdABVAHMAZQByAEkARAA6AHsAMgB9AA=="), this.header.MessageType, this.header.UserID, this.header.DestUserID);
        }
    }
}
