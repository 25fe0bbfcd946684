/*
 * Streams a URL into a file on the calling thread, in 8192-byte chunks. Each chunk is added to the
 * shared loaded-size counter, and the result is reported through the thread object's callback.
 */
using System;
using System.IO;
using System.Net;
using Welrovo.Util;

/// <summary>
/// 后台线程下载
/// </summary>
public class HttpHelper
{
    /// <summary>
    /// 下载url到savePath，收到的字节计入ResAsycnManager.mAssetBundleLoadSize；thread.mCancel时停止；
    /// 结束时回调thread.mAsycnThreadCallback，失败不留下半个文件
    /// </summary>
    public void AsyDownLoad(string url, string savePath, ResAsycnThread thread)
    {
        bool success = false;
        try
        {
            using (WebResponse response = WebRequest.Create(url).GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (FileStream fs = new FileStream(savePath, FileMode.Create))
            {
                byte[] buffer = new byte[8192];
                int count;
                // mCancel is checked before every read, so a cancel takes effect within one chunk.
                while (!thread.mCancel && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fs.Write(buffer, 0, count);
                    ResAsycnManager.mAssetBundleLoadSize += count;
                }
                // A loop that ended because of a cancel counts as failure, so its partial file is
                // deleted below, just as after an exception.
                success = !thread.mCancel;
            }
        }
        catch (Exception e)
        {
            LoggerHelper.Warning("HttpHelper.AsyDownLoad failed:" + url + " " + e.Message);
        }
        if (!success)
        {
            Utils.DeleteFile(savePath);
        }
        // The callback fires on both success and failure, after any cleanup.
        if (thread.mAsycnThreadCallback != null)
        {
            thread.mAsycnThreadCallback(thread, success);
        }
    }
}
