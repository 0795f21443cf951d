/*
 * Reads single values from appsettings.json in the process's current working directory, either as
 * strings or converted to a requested type. Each call builds a new configuration from the file, so
 * edits on disk are seen on the next read, but every lookup loads and parses the file again.
 */
using Microsoft.Extensions.Configuration;
using System.IO;

namespace QuasaRio.Utility.Configuration
{
    public class ConfigurationRead
    {
        /// <summary>
        ///  /获取项目appsettings.json配置
        /// </summary>
        /// <param name="key">节点配置</param>
        /// <returns></returns>
        public static string GetAppSettings(string key)
        {
            return GetConfig<string>("appsettings.json", key);
        }

        /// <summary>
        ///  /获取项目appsettings.json配置
        /// </summary>
        /// <param name="key">节点配置</param>
        /// <returns></returns>
        public static T GetAppSettings<T>(string key)
        {
            return GetConfig<T>("appsettings.json", key);
        }

        /// <summary>
        ///  /获取appsettings.json配置
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path">文件地址</param>
        /// <param name="key">节点配置</param>
        /// <returns></returns>
        static T GetConfig<T>(string path, string key)
        {
            // The file is added as optional, so a missing file does not throw. The lookup then
            // yields default(T), such as null for a string. Nested keys use the colon-separated
            // form, e.g. "Section:Child".
            var config = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile(path, true)
            .Build();
            return config.GetValue<T>(key);
        }
    }
}
