/*
 * Carries a message's sender id, destination id, message type and message id as a serializable,
 * cloneable record. ClientType always reports DotNET and ignores assignments, and StringEncoder
 * always comes from UTF8Encoder.GetInstance.
 */
namespace Messaging;

using App.Encoding;
using Envelopes;
using ESFramework;
using System;

[Serializable]
internal class MessageInfo : MessageFormat, ICloneable, ResponseContext
{
    public MessageInfo()
    {
    }

    /// <summary>
    /// The parameters map to properties in a different order than they are listed: _destID sets
    /// DestUserID and _messageID sets MessageID.
    /// </summary>
    public MessageInfo(string _userID, int _messageType, string _destID, int _messageID)
    {
        MessageType = _messageType;
        UserID = _userID;
        messageID = _messageID;
        DestUserID = _destID;
    }
    public string UserID
    {
        get
        {
            return userID;
        }
        set
        {
            userID = value;
        }
    }

    public string DestUserID
    {
        get
        {
            return destUserID;
        }
        set
        {
            destUserID = value;
        }
    }

    public int MessageType
    {
        get
        {
            return messageType;
        }
        set
        {
            messageType = value;
        }
    }

    public int MessageID
    {
        get
        {
            return messageID;
        }
        set
        {
            messageID = value;
        }
    }

    public ClientType ClientType
    {
        get
        {
            return ClientType.DotNET;
        }
        // Assignments are discarded, so ClientType stays DotNET whatever is set.
        set
        {
        }
    }

    public ContractFormatter StringEncoder
    {
        get
        {
            return UTF8Encoder.GetInstance();
        }
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone and the original share the same string
    /// references.
    /// </summary>
    public object Clone()
    {
        return MemberwiseClone();
    }
    private string userID;
    private int messageType;
    /// <summary>
    /// With the parameterless constructor, destUserID starts as an empty string while userID stays
    /// null.
    /// </summary>
    private string destUserID = "";
    private int messageID = 0;
}
