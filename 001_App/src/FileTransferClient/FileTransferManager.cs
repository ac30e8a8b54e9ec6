/*
 * Keeps a registry of outgoing transfer projects and of the running send tasks created for them,
 * and turns task callbacks into its own public events. The setters must run before Initialize,
 * because Initialize picks the package sender from whether a P2P network was set and hands it the
 * channel and message helper stored by those setters. A project is first registered, then
 * StartTransfer builds a folder or file task for it. A completion or disruption removes the
 * project from both managers before the matching event is raised. The constructor subscribes no-op
 * handlers to every event so they can be raised without null checks.
 */
using System.Collections.Generic;
using ESPlus.FileTransceiver;
using ESBasic;
using ESBasic.Loggers;
using ESFramework;
using ESFramework.Server;
using FileTransfer.Sending;
using Serialization.Bodies;

namespace FileTransferClient
{
    /// <summary>
    /// 实现IFileTransferingEvents接口。
    /// </summary>
    internal class FileTransferManager : IFileTransferingEvents, ITransferHost
    {
        /// <summary>
        /// 获取或设置文件的缓冲区大小。默认是1M。
        /// </summary>
        public int FileReadBufferSize
        {
            // Read by StartTransfer when it builds a task, so a change only affects transfers
            // started afterwards.
            get { return fileReadBufferSize; }
            set { fileReadBufferSize = value; }
        }

        private string address = "";
        private FileTransfer.Sending.PackageSender packageSender;

        //发送者传输项目管理器
        private ESBasic.ObjectManagement.Managers.ObjectManager<string, ESPlus.FileTransceiver.TransferingProject> projectManager;

        //传输线程
        private ESBasic.ObjectManagement.Managers.ObjectManager<string, FileTransfer.Sending.ITransferTask> transferTaskManager;


        public event CbGeneric<TransferingProject> FileTransStarted
        {
            add { fileTransStarted += value; }
            remove { fileTransStarted -= value; }
        }
        private CbGeneric<TransferingProject> fileTransStarted;

        public event CbGeneric<TransferingProject> FileResumedTransStarted;

        public event CbFileSendedProgress FileTransProgress;

        public event CbGeneric<TransferingProject> FileTransCompleted;

        public event CbGeneric<TransferingProject, FileTransDisrupttedType> FileTransDisruptted;

        private IAgileLogger logger  = new EmptyAgileLogger();
        private IChannel connectionSource;
        private IP2PNetwork p2pNetwork;
        private FileMessageHelper fileMessageHelper;
        private IFileParasProvider sendingParasProvider;
        /// <summary>
        /// 1048576 bytes is 1 MiB.
        /// </summary>
        private int fileReadBufferSize = 1048576;

        /// <summary>
        /// 开始初始化发送功能。【必须】
        /// 参数address：本地节点的Address。在多本地地址情况下，指定用哪个地址传送文件。
        /// 参数filePackageMessageType：传输包的消息类型。
        /// </summary>
        public void Initialize(string address, int filePackageMessageType)
        {
            this.address = address;

            // UsesServerChannel is true when no P2P network was set, so SetP2PNetwork must be
            // called first to get the P2P sender.
            if (UsesServerChannel())
            {
                packageSender = new ServerTransferChannel(this.address, filePackageMessageType, connectionSource, fileMessageHelper);
            }
            else
            {
                // The P2P sender gets a fixed encoded value rather than the stored address.
                packageSender = new App.FileTransfer.FilePackageSender(TextCodec.DecodeBase64Unicode("XwAwAA=="), filePackageMessageType, p2pNetwork, fileMessageHelper);
            }
        }

        /// <summary>
        /// 设置文件传输的日志。
        /// </summary>
        public void SetLogger(IAgileLogger value)
        {
            logger = value;
            // A null logger is replaced with an empty one, so the logger field is non-null after
            // this call.
            if (logger == null)
            {
                logger = new ESBasic.Loggers.EmptyAgileLogger();
            }
        }

        /// <summary>
        /// 设置连接通道。
        /// </summary>
        public void SetConnectionSource(IChannel value)
        {
            connectionSource = value;
        }

        /// <summary>
        /// 设置P2P网络。
        /// </summary>
        public void SetP2PNetwork(IP2PNetwork value)
        {
            p2pNetwork = value;
        }

        /// <summary>
        /// 设置文件消息助手。
        /// </summary>
        public void SetTransferServer(FileMessageHelper value)
        {
            fileMessageHelper = value;
        }

        /// <summary>
        /// 设置发送参数的提供者。
        /// </summary>
        public void SetSendingParasProvider(IFileParasProvider value)
        {
            // Passing null restores the default factory the constructor also uses.
            sendingParasProvider = value ?? new FileTransfer.Sending.FileSendingParasFactory();
        }

        /// <summary>
        /// 检查是否经由服务器通道传输
        /// </summary>
        public bool UsesServerChannel()
        {
            return p2pNetwork == null;
        }
        
        public FileTransferManager()
        {
            projectManager = new ESBasic.ObjectManagement.Managers.ObjectManager<string, TransferingProject>();
            transferTaskManager = new ESBasic.ObjectManagement.Managers.ObjectManager<string, FileTransfer.Sending.ITransferTask>();
            sendingParasProvider = new FileTransfer.Sending.FileSendingParasFactory();

            // These no-op subscriptions keep every event non-null, which StartTransfer and the
            // task callbacks rely on when they invoke the events directly.
            this.FileTransStarted += EmptyTransStarted;
            this.FileResumedTransStarted += EmptyResumedTransStarted;
            this.FileTransProgress += EmptyTransProgress;
            this.FileTransDisruptted += EmptyTransDisruptted;
            this.FileTransCompleted += EmptyTransCompleted;
        }

        private static void EmptyTransStarted(TransferingProject project)
        { }
        private static void EmptyResumedTransStarted(TransferingProject project)
        { }
        private static void EmptyTransProgress(string projectID, ulong total, ulong transfered)
        { }
        private static void EmptyTransDisruptted(TransferingProject project, FileTransDisrupttedType type)
        { }
        private static void EmptyTransCompleted(TransferingProject project)
        { }

        #region "传输文件"
        /// <summary>
        /// 登记一个待传输的项目，对方接受后以StartTransfer开始传输。
        /// </summary>
        public void RegisterProject(TransferingProject project)
        {
            // Registration alone starts nothing; the project waits here until StartTransfer is
            // called with its ID.
            this.projectManager.Add(project.ProjectID, project);
        }

        public void StartTransfer(string projectID, ulong resumedPosition, string md5, ulong dataSize)
        {
            TransferingProject project = this.GetProject(projectID);
            // An unregistered ID is ignored: no task is created and no event is raised.
            if (null == project)
            {
                return;
            }

            SendingFileParas paras = this.sendingParasProvider.CreateSendingParas(project.AccepterID);

            int packageSize = paras.FilePackageSize;
            int span = paras.SendingSpanInMSecs;

            // Sending parameters already stored on the project take precedence over fresh ones
            // from the provider for this accepter.
            if (null != project.GetSendingFileParasInTransfering())
            {
                packageSize = project.GetSendingFileParasInTransfering().FilePackageSize;
                span = project.GetSendingFileParasInTransfering().SendingSpanInMSecs;
            }
            
            FileTransfer.Sending.ITransferTask transThread = null;
                        
            // Folders get a FolderSender, which also receives the md5 and data size; single files
            // get a ChunkedFileSender. Both start at resumedPosition.
            if (project.IsFolder)
            {
                transThread = new App.FolderTransfer.FolderSender(this.logger, this.packageSender, project.OriginPath, project.AccepterID, md5, resumedPosition, dataSize);
            }
            else
            {
                transThread = new FileTransfer.Sending.ChunkedFileSender(this.logger, this.packageSender, project.OriginPath, project.AccepterID, resumedPosition);
            }
            transThread.PackageSize = packageSize;
            transThread.SendingSpan = span;
            transThread.FileReadBufferSize = this.fileReadBufferSize;
            transThread.ProjectID = project.ProjectID;

            transThread.FileTransProgress += this.OnTaskProgress;
            transThread.FileTransCompleted += this.OnTaskCompleted;
            transThread.FileTransDisruptted += this.OnTaskDisruptted;

            // The task is stored before it starts, so DisruptTransfer and GetSendingParas can find
            // it while it runs.
            transferTaskManager.Add(transThread.ProjectID, transThread);

            // A position of 0 means a new transfer; any other value means a resumed one and raises
            // FileResumedTransStarted.
            if (resumedPosition == 0)
            {
                this.fileTransStarted(project);
            }
            else
            {
                this.FileResumedTransStarted(project);
            }
            transThread.StartAsync();
        }

        private void OnTaskProgress(string projectID, ulong total, ulong transfered)
        {
            this.FileTransProgress(projectID, total, transfered);
        }

        private void OnTaskCompleted(string projectID)
        {
            TransferingProject project = this.GetProject(projectID);
            if (null == project)
            {
                return;
            }

            // Both entries are removed before FileTransCompleted is raised, so handlers no longer
            // find the project here.
            transferTaskManager.Remove(projectID);
            projectManager.Remove(projectID);

            this.FileTransCompleted(project);
        }

        private void OnTaskDisruptted(string projectID,FileTransDisrupttedType type, string path)
        {
            TransferingProject project = this.GetProject(projectID);
            if (null == project)
            {
                return;
            }
            // The path reported by the task is stored on the project before handlers see it.
            project.SetTipPath(path);

            transferTaskManager.Remove(projectID);
            projectManager.Remove(projectID);

            this.FileTransDisruptted(project, type);
        }

        public void DisruptTransfer(string projectID, FileTransDisrupttedType type, string tipPath)
        {
            FileTransfer.Sending.ITransferTask transferingThread = this.transferTaskManager.Get(projectID);
            // For a running task, this method only asks the task to stop and removes nothing
            // itself. Removal happens in OnTaskDisruptted if the task reports the disruption.
            if (null != transferingThread)
            {
                transferingThread.Disrupt(type, tipPath);
            }
            else
            {
                // A project that was registered but never started has no task, so it is removed
                // and the event is raised here.
                TransferingProject project = this.projectManager.Get(projectID);
                if (null != project)
                {
                    this.projectManager.Remove(projectID);
                    project.SetTipPath(tipPath);

                    this.FileTransDisruptted(project, type);
                }
            }
        }

        public void DisruptDestOffline(string accepterID)
        {
            // The IDs are copied into a new list first, because DisruptTransfer removes entries
            // from projectManager during the loop.
            IList<string> ids = this.GetProjectIdsByAccepter(accepterID);
            foreach (string each in ids)
            {
                this.DisruptTransfer(each, FileTransDisrupttedType.DestOffline, null);
            }
        }

        public void DisruptChannelClosed(string accepterID)
        {
            IList<string> ids = this.GetProjectIdsByAccepter(accepterID);
            foreach (string each in ids)
            {
                this.DisruptTransfer(each, FileTransDisrupttedType.ReliableP2PChannelClosed, null);
            }
        }

        public void ClearAllBlock()
        {
            // This covers every registered project, started or not, and ends each one as
            // SelfOffline.
            IList<string> keys = this.projectManager.GetKeyList();
            foreach (string key in keys)
            {
                DisruptTransfer(key, FileTransDisrupttedType.SelfOffline, null);
            }
        }

        public TransferingProject GetProject(string projectID)
        {
            return this.projectManager.Get(projectID);
        }

        public void GetSendingParas(string projectID, out int span, out int packageSize)
        {
            // Both outputs stay 0 when no running task exists for the ID.
            span = 0;
            packageSize = 0;

            FileTransfer.Sending.ITransferTask thread = this.transferTaskManager.Get(projectID);
            if (null != thread)
            {
                span = thread.SendingSpan;
                packageSize = thread.PackageSize;
            }
        }

        /// <summary>
        /// 获取指定节点或全部节点的传输中项目ID，如果参数表示为null表示返回本地全部正在传输的项目。【保证】
        /// </summary>
        public List<string> GetProjectIdsByAccepter(string accepterID)
        {
            // Null returns the IDs of running tasks only. A specific accepter returns all of its
            // registered projects, including ones not yet started.
            if (null == accepterID)
            {
                return this.transferTaskManager.GetKeyList();
            }
            else
            {
                List<string> ids = new List<string>();
                foreach (TransferingProject project in this.projectManager.GetAll())
                {
                    if (project.AccepterID == accepterID)
                    {
                        ids.Add(project.ProjectID);
                    }
                }

                return ids;
            }
        }

        public void ResumeFolderTransfer(string projectID)
        {
            // The `as` cast leaves non-folder tasks and unknown IDs as null, and these are
            // ignored.
            App.FolderTransfer.FolderSender transThread = this.transferTaskManager.Get(projectID) as App.FolderTransfer.FolderSender;
            if (null != transThread)
            {
                transThread.Continue();
            }
        }
        #endregion
    }
}
