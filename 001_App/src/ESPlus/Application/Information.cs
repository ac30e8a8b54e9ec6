/*
 * Read-only record of one custom information as delivered to the application: sender, addressee,
 * application-defined type and raw bytes. It is built directly by the receiver, or by
 * BinaryDataBlob once a blob is whole.
 */
namespace ESPlus.Application
{
    /// <summary>
    /// 收到的一条自定义信息.
    /// </summary>
    public class Information
    {
        public Information(string fromUserID, string toUserID, int informationType, byte[] content)
        {
            this.FromUserID = fromUserID;
            this.ToUserID = toUserID;
            this.InformationType = informationType;
            this.Content = content;
        }

        public string FromUserID { get; private set; }

        public string ToUserID { get; private set; }

        public int InformationType { get; private set; }

        public byte[] Content { get; private set; }
    }
}
