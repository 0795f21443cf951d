using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;


namespace QuasaRio.Utility
{
    /// <summary>
    /// 返回结果
    /// </summary>
    /// <param name="FileName">文件名</param>
    /// <param name="StartPos">开始位置</param>
    /// <param name="bData">原始数据</param>
    /// <param name="msg">消息</param>
    public delegate bool UploadFileData(string FileName, int StartPos, Byte[] bData, out string msg);
}
