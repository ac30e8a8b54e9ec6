/*
 * Supplies file-sending parameters built from one package size, which starts at 2048 and can be
 * changed through the constructor or SetPackageSize before parameters are created.
 */
using System;
using ESPlus.FileTransceiver;

namespace FileTransfer.Sending
{
    class FileSendingParasFactory : IFileParasProvider
    {
        /// <summary>
        /// Default used by the parameterless constructor; no range check is applied anywhere, so
        /// any size passes through unchanged.
        /// </summary>
        private Int32 m_PackageSize = 2048; 
        
        #region
        public  FileSendingParasFactory()
        { 
        }

        public FileSendingParasFactory(Int32 packageSize)
        {
            this.m_PackageSize = packageSize;
        }
        #endregion


        #region Public Method ***************************************
        public Int32 GetPackageSize()
        {
            return this.m_PackageSize;
        }

        public void SetPackageSize(Int32 packageSize)
        {
            this.m_PackageSize = packageSize;
        }

        public SendingFileParas CreateSendingParas(String remotUser)
        {
            return new SendingFileParas(this.m_PackageSize, 0);   
        }
        #endregion 

    }
}
