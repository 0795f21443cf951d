/*
 * Sends one byte range of a file, chunk by chunk, to the shared UploadHandle callback, so several
 * instances can each send a different range of the same file. Each chunk goes out with its
 * absolute file offset, and a false return from the callback ends the range early. When the range
 * ends, a ManualResetEvent passed as the thread state is set, so a waiting caller can tell this
 * part has finished.
 */
using System;
using System.IO;
using System.Threading;

namespace QuasaRio.Utility
{
    public class FileThread
    {
        /// <summary>
        /// 开始
        /// </summary>
        private int nStartPos;
        /// <summary>
        /// 总共
        /// </summary>
        private int nTotalBytes;
        /// <summary>
        /// 文件名
        /// </summary>
        private string strFileName;
        /// <summary>
        /// Static, so one callback serves every instance and must be assigned before any UploadFile
        /// call runs. It receives the bare file name, the absolute offset and the bytes, and hands
        /// back a path through its out parameter.
        /// </summary>
        public static UploadFileData UploadHandle;

        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="StartPos">开始节点</param>
        /// <param name="TotalBytes">开始点到结尾</param>
        /// <param name="FileName">文件名</param>
        public FileThread(int StartPos, int TotalBytes, string FileName)
        {
            this.nStartPos = StartPos;
            this.nTotalBytes = TotalBytes;
            this.strFileName = FileName;
        }
        /// <summary>
        /// 线程方法
        /// </summary>
        /// <param name="stateinfo">线程完成状态</param>
        public void UploadFile(object stateinfo)
        {
            int nBytes;
            using (FileStream stream = new FileStream(this.strFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                string fileName = Path.GetFileName(this.strFileName);
                byte[] buffer = new byte[0x2800];
                stream.Position = this.nStartPos;
                int readBytes = 0;
                string file_path = string.Empty;
                do
                {
                    nBytes = 0x2800;
                    // Caps each read at the bytes left in the range: with nTotalBytes 25000, the
                    // reads ask for 10240, 10240, then 4520.
                    if (readBytes + 0x2800 > this.nTotalBytes)
                    {
                        nBytes = this.nTotalBytes - readBytes;
                    }
                    nBytes = stream.Read(buffer, 0, nBytes);
                    if (nBytes == 0x2800)
                    {
                        if (!UploadHandle(fileName, readBytes + this.nStartPos, buffer, out file_path))
                        {
                            break;
                        }
                    }
                    else if (nBytes > 0)
                    {
                        // A short read is copied into an exactly sized array, so the callback
                        // never sees leftover bytes from the previous chunk.
                        byte[] lastbuffer = new byte[nBytes];
                        Array.Copy(buffer, 0, lastbuffer, 0, nBytes);
                        if (!UploadHandle(fileName, readBytes + this.nStartPos, lastbuffer, out file_path))
                        {
                            break;
                        }
                    }
                    else
                    {
                        //文件比 nTotalBytes 短，读到末尾即结束
                        break;
                    }
                    readBytes += nBytes;
                }
                while (readBytes < this.nTotalBytes);
            }
            // Matches the WaitCallback signature. If an exception escapes the block above, this
            // Set is not reached.
            ManualResetEvent lastOne = stateinfo as ManualResetEvent;
            if (lastOne != null)
            {
                lastOne.Set();
            }
        }
    }
}
