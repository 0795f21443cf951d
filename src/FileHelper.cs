/*
 * Reads a byte range of a local file in 10,240-byte chunks and hands each chunk, with its absolute
 * file offset, to a static upload delegate shared by all instances. The constructor fixes the
 * start offset, length and path. UploadFile fits a thread-pool callback, and when it finishes it
 * sets a ManualResetEvent passed as its state so that a waiting caller can continue.
 */
using System;
using System.IO;
using System.Threading;

namespace QuasaRio.Utility
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public class FileHelper
    {
        private int nStartPos;
        private int nTotalBytes;
        private string strFileName;
        /// <summary>
        /// Must be assigned before UploadFile runs; a false return from it ends the upload.
        /// </summary>
        public static UploadFileData UploadHandle;

        /// <summary>
        /// 文件操作
        /// </summary>
        /// <param name="StartPos"></param>
        /// <param name="TotalBytes"></param>
        /// <param name="FileName"></param>
        public FileHelper(int StartPos, int TotalBytes, string FileName)
        {
            nStartPos = StartPos;
            nTotalBytes = TotalBytes;
            strFileName = FileName;
        }

        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="stateinfo"></param>
        public void UploadFile(object stateinfo)
        {
            FileStream fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                string strFname = Path.GetFileName(strFileName);
                byte[] words = new byte[0x2800];
                fs.Position = nStartPos;
                int nTotalSize = 0;
                string path = string.Empty;
                do
                {
                    int nBytes = 0x2800;
                    // Caps the last chunk to the bytes still owed: with TotalBytes 25000 the reads
                    // ask for 10240, 10240, then 4520, at offsets StartPos, StartPos+10240 and
                    // StartPos+20480.
                    if ((nTotalSize + 0x2800) > nTotalBytes)
                    {
                        nBytes = nTotalBytes - nTotalSize;
                    }
                    nBytes = fs.Read(words, 0, nBytes);
                    if (nBytes == 0x2800)
                    {
                        if (!UploadHandle(strFname, nTotalSize + nStartPos, words, out path))
                        {
                            break;
                        }
                    }
                    else if (nBytes > 0)
                    {
                        // A short read is copied into an exact-size buffer so the delegate never
                        // sees leftover bytes from an earlier chunk.
                        byte[] buf = new byte[nBytes];
                        Array.Copy(words, 0, buf, 0, nBytes);
                        if (!UploadHandle(strFname, nTotalSize + nStartPos, buf, out path))
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                    nTotalSize += nBytes;
                }
                while (nTotalSize < nTotalBytes);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
            }
            // Reached only when no exception escapes, so a waiter is not signalled if reading or
            // the delegate throws.
            ManualResetEvent mre = stateinfo as ManualResetEvent;
            if (mre != null)
            {
                mre.Set();
            }
        }
    }
}
