/*
 * Runs file transfer on a client, as both sender and receiver. BeginSendFile registers a project
 * with the FileTransferManager and sends a request. The receiving client stores the request
 * message as an offer and raises FileRequestReceived; the application then calls Accept or Refuse.
 * Accept builds a FileReceiver or FolderReceiver, keyed by project, that consumes FilePackage
 * messages, while the sender starts on an accepted response. Initialize must run before any send,
 * with MessageHelper already set, since it supplies the user ID and hands the helper to the
 * manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESBasic;
using ESBasic.Loggers;
using ESFramework;
using ESPlus.FileTransceiver;
using FileItems;
using FileTransfer.Receiving;
using FileTransferClient;
using Protocol;

namespace ESPlus.Application.FileTransfering.Passive
{
    /// <summary>
    /// Raised for each incoming request; projectID is the key that Accept or Refuse expects.
    /// </summary>
    public delegate void CbFileRequestReceived(string projectID, string senderID, string projectName, ulong totalSize, bool isFolder);

    /// <summary>
    /// 收发文件与文件夹：发送者请求，接收者接受或拒绝，接受后发送者开始传输；双方都得到进度、完成与中断的通知.
    /// </summary>
    public interface IFileOutter
    {
        event CbFileRequestReceived FileRequestReceived;

        event CbFileSendedProgress FileTransProgress;

        event CbGeneric<string> FileTransCompleted;

        event CbFileTransDisruptted FileTransDisruptted;

        /// <summary>
        /// 请求把文件或文件夹发给accepterID，返回项目ID.
        /// </summary>
        string BeginSendFile(string accepterID, string path);

        /// <summary>
        /// 接受：文件存为savePath，已有未完成的临时文件（savePath加".tmp"）时从其末尾续传；
        /// 文件夹存在以'\'结尾的savePath之下.
        /// </summary>
        void Accept(string projectID, string savePath);

        /// <summary>
        /// Tells the sender no, and the sender's project is then disrupted as DestRejected.
        /// </summary>
        void Refuse(string projectID);
    }

    /// <summary>
    /// 客户端的文件控制器：发送端经FileTransferManager发送登记的项目，接收端以FileReceiver或FolderReceiver接收.
    /// </summary>
    internal class ClientFileController : FileControllerBase, IFileOutter
    {
        /// <summary>
        /// Suffix for partial files. A single file is written to savePath plus this suffix until it
        /// is complete, and folder receivers are given the same suffix.
        /// </summary>
        private const string TempFileExtendName = ".tmp";
        /// <summary>
        /// Logger handed to every receiver; here it is an EmptyAgileLogger.
        /// </summary>
        private readonly IAgileLogger logger = new EmptyAgileLogger();
        private readonly FileTransferManager transferManager = new FileTransferManager();
        /// <summary>
        /// Incoming request messages by project ID, held until the application answers them.
        /// </summary>
        private readonly Dictionary<string, Message> offers = new Dictionary<string, Message>();
        /// <summary>
        /// Active receivers by project ID. Entries leave when their transfer completes or is
        /// disrupted.
        /// </summary>
        private readonly Dictionary<string, IFileTransferItem> items = new Dictionary<string, IFileTransferItem>();
        private readonly IChannel channel;
        /// <summary>
        /// Set by Initialize and used as the sender ID on every outgoing notice.
        /// </summary>
        private string currentUserID;

        public ClientFileController(IChannel channel)
        {
            this.channel = channel;
            this.transferManager.SetConnectionSource(channel);
            // The manager's events are re-raised as this controller's events, so the application
            // sees sending and receiving through the same three events.
            this.transferManager.FileTransProgress += (projectID, total, transfered) => this.FileTransProgress?.Invoke(projectID, total, transfered);
            this.transferManager.FileTransCompleted += project => this.FileTransCompleted?.Invoke(project.ProjectID);
            // For a disruption on the sending side, the project's TipPath is passed as the third
            // argument.
            this.transferManager.FileTransDisruptted += (project, type) => this.FileTransDisruptted?.Invoke(project.ProjectID, type, project.TipPath);
        }

        public event CbFileRequestReceived FileRequestReceived;

        public event CbFileSendedProgress FileTransProgress;

        public event CbGeneric<string> FileTransCompleted;

        public event CbFileTransDisruptted FileTransDisruptted;

        internal FileTransferManager TransferManager
        {
            get { return this.transferManager; }
        }

        public void Initialize(string userID)
        {
            this.currentUserID = userID;
            // MessageHelper must already be set, since it is handed to the manager here.
            this.transferManager.SetTransferServer(this.MessageHelper);
            this.transferManager.Initialize(userID, this.MessageTypeRoom.FilePackage);
        }

        protected override void SendMessage(Message msg)
        {
            this.channel.SendMessage(msg, false, ActionTypeOnChannelIsBusy.Continue);
        }

        public string BeginSendFile(string accepterID, string path)
        {
            // An existing directory is sent as a folder; anything else is treated as a single
            // file, and FileInfo.Length throws FileNotFoundException if that file does not exist.
            bool isFolder = Directory.Exists(path);
            // For a folder the total covers every file in every subdirectory, so files of 100 and
            // 250 bytes give 350.
            ulong totalSize = isFolder ? (ulong)Directory.GetFiles(path, "*", SearchOption.AllDirectories).Sum(file => new FileInfo(file).Length) : (ulong)new FileInfo(path).Length;
            // Format "N" gives 32 hex digits without hyphens.
            string projectID = Guid.NewGuid().ToString("N");
            this.transferManager.RegisterProject(new TransferingProject(projectID, accepterID, path, isFolder, totalSize));
            // Only the last name in the path is sent, so the receiver sees no directories above
            // it.
            this.Notify(this.currentUserID, this.MessageTypeRoom.FileTransRequest, new FileTransRequestContract(projectID, Path.GetFileName(path), totalSize, isFolder), accepterID);
            return projectID;
        }

        public void Accept(string projectID, string savePath)
        {
            // Takes the offer out first, so a second Accept or Refuse for the same project finds
            // nothing.
            Message offer = this.TakeOffer(projectID);
            FileTransRequestContract request = this.MessageHelper.DeserializeBody<FileTransRequestContract>(offer);
            IFileTransferItem item;
            ulong resumedPosition = 0;
            if (request.IsFolder)
            {
                item = new FolderReceiver(this.logger, projectID, savePath, request.TotalSize, TempFileExtendName);
            }
            else
            {
                string tempFilePath = savePath + TempFileExtendName;
                // Resumes from the length of an existing temp file. If 4096 bytes remain from an
                // earlier attempt, that position is sent back and the sender starts there; folders
                // always start at zero.
                resumedPosition = File.Exists(tempFilePath) ? (ulong)new FileInfo(tempFilePath).Length : 0;
                item = new FileReceiver(this.logger, projectID, tempFilePath, savePath, request.TotalSize, resumedPosition);
            }
            item.FileTransProgress += (id, total, received) => this.FileTransProgress?.Invoke(id, total, received);
            // Completion and disruption drop the item before telling the application, so later
            // packages for that project find no receiver and are ignored.
            item.FileTransCompleted += id => { this.RemoveItem(id); this.FileTransCompleted?.Invoke(id); };
            item.FileTransDisruptted += (id, type, info) => { this.RemoveItem(id); this.FileTransDisruptted?.Invoke(id, type, info); };
            // Registered before the acceptance is sent, so packages that arrive right after the
            // reply find their receiver.
            lock (this.items)
            {
                this.items[projectID] = item;
            }
            // Answers the original requester, taken from the stored offer's header.
            this.Notify(this.currentUserID, this.MessageTypeRoom.FileTransRespond, new FileTransRespondContract(projectID, true, resumedPosition), offer.Header.UserID);
        }

        public void Refuse(string projectID)
        {
            Message offer = this.TakeOffer(projectID);
            this.Notify(this.currentUserID, this.MessageTypeRoom.FileTransRespond, new FileTransRespondContract(projectID, false, 0), offer.Header.UserID);
        }

        private Message TakeOffer(string projectID)
        {
            lock (this.offers)
            {
                // The indexer throws KeyNotFoundException when there is no offer for the project,
                // including one already answered.
                Message offer = this.offers[projectID];
                this.offers.Remove(projectID);
                return offer;
            }
        }

        private void RemoveItem(string projectID)
        {
            lock (this.items)
            {
                this.items.Remove(projectID);
            }
        }

        private IFileTransferItem GetItem(string projectID)
        {
            lock (this.items)
            {
                IFileTransferItem item;
                this.items.TryGetValue(projectID, out item);
                return item;
            }
        }

        /// <summary>
        /// Unlike the base, nothing is forwarded and no reply is returned. Each type is acted on
        /// locally, in the sender or receiver role it concerns.
        /// </summary>
        public override Message ProcessMessage(Message msg)
        {
            int messageType = msg.Header.MessageType;
            if (messageType == this.MessageTypeRoom.FileTransRequest)
            {
                FileTransRequestContract request = this.MessageHelper.DeserializeBody<FileTransRequestContract>(msg);
                lock (this.offers)
                {
                    // Requests are only stored here, because the application decides later through
                    // Accept or Refuse.
                    this.offers[request.ProjectID] = msg;
                }
                this.FileRequestReceived?.Invoke(request.ProjectID, msg.Header.UserID, request.ProjectName, request.TotalSize, request.IsFolder);
            }
            else if (messageType == this.MessageTypeRoom.FileTransRespond)
            {
                FileTransRespondContract respond = this.MessageHelper.DeserializeBody<FileTransRespondContract>(msg);
                // Looked up first because a start needs the project's total size; an accepted
                // response for an unknown project is ignored.
                TransferingProject project = this.transferManager.GetProject(respond.ProjectID);
                if (!respond.Accepted)
                {
                    this.transferManager.DisruptTransfer(respond.ProjectID, FileTransDisrupttedType.DestRejected, null);
                }
                else if (project != null)
                {
                    // Sending starts from the receiver's ResumedPosition.
                    this.transferManager.StartTransfer(respond.ProjectID, respond.ResumedPosition, null, project.TotalSize);
                }
            }
            else if (messageType == this.MessageTypeRoom.FilePackage)
            {
                FilePackage package = this.MessageHelper.DeserializeBody<FilePackage>(msg);
                IFileTransferItem item = this.GetItem(package.ProjectID);
                // Packages for projects with no active receiver, such as finished or disrupted
                // ones, are dropped.
                if (item != null)
                {
                    item.HandlePackage(package);
                    if (package.PackageType == PackageType.FoldTransferingNextFile)
                    {
                        // After each file of a folder, this asks the sender to go on; the sender
                        // handles that in ResumeFolderTransfer.
                        this.Notify(this.currentUserID, this.MessageTypeRoom.FileTransContinue, new FileTransRespondContract(package.ProjectID, true, 0), msg.Header.UserID);
                    }
                }
            }
            else if (messageType == this.MessageTypeRoom.FileTransContinue)
            {
                this.transferManager.ResumeFolderTransfer(this.MessageHelper.DeserializeBody<FileTransRespondContract>(msg).ProjectID);
            }
            else if (messageType == this.MessageTypeRoom.FileTransDisruptted)
            {
                FileTransDisrupttedContract disruption = this.MessageHelper.DeserializeBody<FileTransDisrupttedContract>(msg);
                // A disruption notice may concern either role, so both the sending manager and any
                // receiver for the project are told.
                this.transferManager.DisruptTransfer(disruption.ProjectID, disruption.DisrupttedType, null);
                this.GetItem(disruption.ProjectID)?.HandleDisruption(disruption.DisrupttedType, false, null);
            }
            return null;
        }

        /// <summary>
        /// 本端下线：中断所有发送与接收.
        /// </summary>
        public void ClearAll()
        {
            // Sending projects are cleared through the manager. Receivers are copied under the
            // lock and then each is disrupted as SelfOffline outside it.
            this.transferManager.ClearAllBlock();
            List<IFileTransferItem> receiving;
            lock (this.items)
            {
                receiving = this.items.Values.ToList();
            }
            receiving.ForEach(item => item.HandleDisruption(FileTransDisrupttedType.SelfOffline, false, null));
        }
    }
}
