/*
 * Buffers every response from the rest of the pipeline. When the response is JSON, it writes a C#
 * class generated from that JSON into a ModelFile folder beside the assembly, then passes the
 * bytes on to the client. A request to /dowclass, in any casing, stops the pipeline and returns
 * those generated files packed into ModelFile.zip. Invoke swaps Response.Body for a MemoryStream,
 * runs the next middleware and copies the buffer back to the original stream. The original body is
 * always restored in finally. Errors while generating a class are swallowed, so the client still
 * receives its response.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Writers;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using QuasaRio.Utility.Helpers;
using QuasaRio.Utility.JWTFormat;

namespace QuasaRio.Utility.Filters
{
    /// <summary>
    /// 自动应答到实体类型
    /// </summary>
    public class JosnToModelMiddleware
    {
        readonly RequestDelegate next;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_next"></param>
        public JosnToModelMiddleware(RequestDelegate _next)
        {
            next = _next;
        }

        /// <summary>
        /// 中间件处理程序
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task Invoke(HttpContext context)
        {



            // Request.Path excludes the query string, so only the exact path /dowclass matches,
            // compared after lower-casing.
            if (context.Request.Path.ToString().ToLower() == "/dowclass")
            {
                // GetFile rebuilds the zip on every call, so the download always reflects the
                // files currently in ModelFile.
                await context.Response.SendFileAsync(GetFile());
                return;
            }


            var originalBodyStream = context.Response.Body;

            var responseBody = new MemoryStream();
            // Later middleware now write into memory, so the full body can be read here after they
            // finish.
            context.Response.Body = responseBody;
            // Records whether copying to the client has begun, so the catch block never sends the
            // buffered body a second time.
            var copied = false;
            //调用后面的中间件，出错时先还原应答流，外层的异常处理才能写出应答
            try
            {
                await next(context);
            }
            catch (Exception)
            {
                context.Response.Body = originalBodyStream;
                throw;
            }
            try
            {
                //只记录Json格式同时没有报错的结果
                if (context.Response.ContentType != null && context.Response.ContentType.Contains("application/json"))
                {
                    // The trailing separator lets the folder name be appended by plain string
                    // concatenation.
                    string Dir = Path.GetDirectoryName(this.GetType().Assembly.Location) + Path.DirectorySeparatorChar;
                    if (!Directory.Exists(Dir + "ModelFile"))
                    {
                        Directory.CreateDirectory(Dir + "ModelFile");
                    }

                    // Later middleware leave the position at the end of what they wrote, so it
                    // must be reset before reading.
                    context.Response.Body.Seek(0, SeekOrigin.Begin);
                    // GetResponse does not dispose its StreamReader, so the buffer stays open for
                    // the copy that follows.
                    string responseBodyContent = await GetResponse(context.Response);
                    // Reading moved the position to the end again; without this second reset the
                    // client would receive an empty body.
                    context.Response.Body.Seek(0, SeekOrigin.Begin);
                    // Set before the copy, so a copy that fails part way is not restarted by the
                    // catch block.
                    copied = true;
                    await responseBody.CopyToAsync(originalBodyStream);

                    string ClassName = AppDomain.CurrentDomain.FriendlyName;
                    string Name = context.Request.Path.ToString();
                    var Names = Name.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                    if (Names.Length > 1)
                    {
                        // For example "/api/User/GetList" splits into api, User, GetList and
                        // becomes "User_GetList.cs", so the class is named User_GetList. A
                        // single-segment path such as "/Login" keeps its name, and the file is
                        // written as "Login" without an extension.
                        Name = Names[Names.Length - 2] + "_" + Names[Names.Length - 1] + ".cs";
                    }
                    // The namespace is the application domain's friendly name followed by
                    // ".ViewModel".
                    var fileContent = JsonToModel.JsonToClassContent(Path.GetFileNameWithoutExtension(Name), ClassName + ".ViewModel", responseBodyContent);
                    // Overwrites the file each time, so the latest response shape for a route
                    // wins.
                    File.WriteAllText(Path.Combine(Dir + "ModelFile", Path.GetFileName(Name)), fileContent);
                }
                else
                {
                    context.Response.Body.Seek(0, SeekOrigin.Begin);
                    await responseBody.CopyToAsync(originalBodyStream);
                }
            }
            catch (Exception)
            {
                //生成实体前出错时，仍把缓存的应答写给客户端
                if (!copied)
                {
                    // Uses the buffer directly, because Response.Body may not point to it if the
                    // failure happened later.
                    responseBody.Seek(0, SeekOrigin.Begin);
                    await responseBody.CopyToAsync(originalBodyStream);
                }
            }
            finally
            {
                context.Response.Body = originalBodyStream;
            }

        }

        /// <summary>
        /// 获取自动模型转换生成的类
        /// </summary>
        /// <returns></returns>
        private string GetFile()
        {
            string Dir = Path.GetDirectoryName(this.GetType().Assembly.Location) + Path.DirectorySeparatorChar;
            if (!Directory.Exists(Dir + "ModelFile"))
            {
                Directory.CreateDirectory(Dir + "ModelFile");
            }

            // FileMode.Create replaces any earlier zip at this path.
            string ZipName = Dir + "ModelFile.zip";
            string[] FileNames = Directory.GetFiles(Dir + "ModelFile");
            using (var cmp = new FileStream(ZipName, FileMode.Create, FileAccess.ReadWrite))
            {
                using (var writer = WriterFactory.Open(cmp, ArchiveType.Zip, CompressionType.Deflate))
                {
                    foreach (var item in FileNames)
                    {
                        // Entries use bare file names, so the zip holds a flat list of the
                        // generated classes.
                        writer.Write(Path.GetFileName(item), item);
                    }

                }
            }
            return ZipName;
        }

        private async Task<string> GetResponse(HttpResponse response)
        {
            var text = await new StreamReader(response.Body).ReadToEndAsync();
            return text;
        }

    }


}
