/*
 * Sends the reader's requests to the server with RestSharp. Each method builds a POST to the given
 * URL with query parameters and a 30-second timeout, then starts it with ExecuteAsync. Note and
 * comment calls return nothing. Instead they hand the raw reply text to Util.OnWebFormAction with
 * a WebMgsType naming the finished request, and listeners take results from there. Download and
 * scan statistics only log the reply. The user and book come either from the arguments or from the
 * shared Util.UserLoginName and Util.myBook. Each call creates its own client, request and
 * semaphore, so calls share no state.
 */
using RestSharp;
using System;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
public static class RalvelorNetwork   //网上资讯
{



    #region 笔记相关

    /// <summary>
    /// Fetches notes for one reader and book. pageNo defaults to "-1", which leaves the page filter
    /// off, while "3" adds pageNo=3. A non-numeric pageNo makes int.Parse throw, and the catch then
    /// raises DownLoadNote with a null result.
    /// </summary>
    public static void GetNoteList(string url, string loginname, string goodsCode, string pageNo = "-1")//获取笔记列表
    {
        Debug.Log("=================笔记接口=================");

        var client = new RestClient(url);
        var request = new RestRequest(Method.POST);
        request.Timeout = 30 * 1000;
        string resultJsonStr = null;
        Semaphore sem = new Semaphore(1, 1);
        try
        {
            Debug.Log("loginname" + loginname);
            Debug.Log("goodsCode" + goodsCode);
            Debug.Log("pageNo" + pageNo);
            request.AddQueryParameter("loginname", loginname);
            request.AddQueryParameter("goodsCode", goodsCode);
            if (int.Parse(pageNo)>0)
            {
                request.AddQueryParameter("pageNo", pageNo);
            }
            // The semaphore is new and starts with one free slot, so WaitOne returns at once.
            sem.WaitOne();
            // The lambda runs after the method has returned. response.Content is forwarded
            // whatever the status, so listeners may get empty or error text.
            client.ExecuteAsync(request, response =>
            {
                resultJsonStr = response.Content;

                Debug.Log("GetNoteList:" + resultJsonStr);
                Util.OnWebFormAction(WebMgsType.DownLoadNote, resultJsonStr);

                sem.Release();
                sem.Close();
            });
        }
        catch (Exception e)
        {
            Util.OnWebFormAction(WebMgsType.DownLoadNote, resultJsonStr);
            Debug.Log("连接服务器出错：\r\n" + e.Message);
        }
    }

    /// <summary>
    /// Posts a note with goodsType fixed to "4". goodsName is taken from the note, but the log
    /// reads Util.myBook.name. A null Util.myBook therefore throws before the request is sent and
    /// ends in an UpLoadNote callback with null.
    /// </summary>
    public static void UpLoadNoteList(string url, CreateNote note)//上传自己的笔记
    {
        var client = new RestClient(url);
        var request = new RestRequest(Method.POST);
        request.Timeout = 30 * 1000;
        string resultJsonStr = null;
        Semaphore sem = new Semaphore(1, 1);
        try
        {
            Debug.Log("goodsName ----  " + Util.myBook.name);

            Debug.Log("goodsCode ----  " + note.goodsCode);

            Debug.Log("content ----  " + note.content);

            request.AddQueryParameter("goodsCode", note.goodsCode);
            request.AddQueryParameter("loginname", note.loginname);
            request.AddQueryParameter("goodsType", "4");
            request.AddQueryParameter("goodsName", note.goodsName);
            request.AddQueryParameter("pageNo", note.pageNo);
            request.AddQueryParameter("content", note.content);
            sem.WaitOne();
            client.ExecuteAsync(request, response =>
            {
                resultJsonStr = response.Content;
                Debug.Log("UpLoadCommentList:" + resultJsonStr);
                Util.OnWebFormAction(WebMgsType.UpLoadNote, resultJsonStr);
                sem.Release();
                sem.Close();
            });
        }
        catch (Exception e)
        {
            Util.OnWebFormAction(WebMgsType.UpLoadNote, resultJsonStr);
            Debug.Log("连接服务器出错：\r\n" + e.Message);
        }
    }

    #endregion

    #region 评论相关

    /// <summary>
    /// Fetches comments for a book. evalutePageNo works like pageNo in GetNoteList: "0" or less
    /// omits it, and non-numeric text throws and raises DownLoadComm with null.
    /// </summary>
    public static void GetCommentList(string url, string goodsCode, string evalutePageNo, string pageNumber, string pageSize)//获取评论列表
    {
        Debug.Log("=================评论接口=================");

        var client = new RestClient(url);
        var request = new RestRequest(Method.POST);
        request.Timeout = 30 * 1000;
        string resultJsonStr = null;
        Semaphore sem = new Semaphore(1, 1);
        try
        {
            Debug.Log("goodsCode" + goodsCode);
            Debug.Log("evalutePageNo" + evalutePageNo);
            request.AddQueryParameter("goodsCode", goodsCode);
            if (int.Parse(evalutePageNo)>0)
            {
                request.AddQueryParameter("evalutePageNo", evalutePageNo);

            }

            sem.WaitOne();
            client.ExecuteAsync(request, response =>
            {
                resultJsonStr = response.Content;

                Debug.Log("GetCommentList:" + resultJsonStr);
                Util.OnWebFormAction(WebMgsType.DownLoadComm, resultJsonStr);

                sem.Release();
                sem.Close();
            });
        }
        catch (Exception e)
        {
            Util.OnWebFormAction(WebMgsType.DownLoadComm, resultJsonStr);
            Debug.Log("连接服务器出错：\r\n" + e.Message);
        }
    }

    /// <summary>
    /// Posts a comment. Its evalutePage field goes out under the name evalutePageNo.
    /// </summary>
    public static void UpLoadCommentList(string url, CreateComment comment)//上传自己的评论
    {
        var client = new RestClient(url);
        var request = new RestRequest(Method.POST);
        request.Timeout = 30 * 1000;
        string resultJsonStr = null;
        Semaphore sem = new Semaphore(1, 1);
        try
        {
            Debug.Log("evalutePage " + comment.evalutePage);
            Debug.Log("goodsCode " + comment.goodsCode);
            Debug.Log("evaluteContent ===================" + comment.evaluteContent);
            request.AddQueryParameter("goodsCode", comment.goodsCode);

            request.AddQueryParameter("loginname", comment.loginname);
            request.AddQueryParameter("evaluteLevel", comment.evaluteLevel);
            request.AddQueryParameter("evaluteContent", comment.evaluteContent);
            request.AddQueryParameter("evalutePageNo", comment.evalutePage);
            // createtime is sent as whatever text its ToString produces.
            request.AddQueryParameter("createtime", comment.createtime.ToString());
            sem.WaitOne();
            client.ExecuteAsync(request, response =>
            {
                resultJsonStr = response.Content;
                Debug.Log("UpLoadCommentList:" + resultJsonStr);
                Util.OnWebFormAction(WebMgsType.UpLoadComm, resultJsonStr);
                sem.Release();
                sem.Close();
            });
        }
        catch (Exception e)
        {
            Util.OnWebFormAction(WebMgsType.UpLoadComm, resultJsonStr);
            Debug.Log("连接服务器出错：\r\n" + e.Message);
        }
    }
    #endregion
    /// <summary>
    /// Reports one AR resource download as statistics, with downloadType fixed to "2". The user and
    /// book code come from Util. The reply is only logged and raises no event.
    /// </summary>
    public static void DownLoadARResouseData(string url, string pageNo,string downloadFileSize, string idObject)
    {
        var client = new RestClient(url);
        var request = new RestRequest(Method.POST);
        request.Timeout = 30 * 1000;
        string resultJsonStr = null;
        Semaphore sem = new Semaphore(1, 1);
        try
        {
            // If Util.myBook is null, this throws, and the catch only logs it.
            request.AddQueryParameter("loginName", Util.UserLoginName);
            request.AddQueryParameter("goodsCode", Util.myBook.bookCode);
            request.AddQueryParameter("downloadType", "2");
            request.AddQueryParameter("pageNo", pageNo);
            request.AddQueryParameter("idObject", idObject);
            request.AddQueryParameter("downloadFileSize", downloadFileSize);
            

            sem.WaitOne();
            client.ExecuteAsync(request, response =>
            {
                resultJsonStr = response.Content;
                Debug.Log("DownLoadARResouseDataResult:" + resultJsonStr);
                sem.Release();
                sem.Close();
            });
        }
        catch (Exception e)
        {
            Debug.Log("连接服务器出错：\r\n" + e.Message);
        }
    }
    /// <summary>
    /// Reports a page recognition with its recognition and stay times, taking the user and book
    /// from Util. The try has only an empty finally, so an exception here, such as one from a null
    /// Util.myBook, reaches the caller.
    /// </summary>
    public static void ARScanData(string url, string pageNo, string recognitionTime, string stayTime, string idObject)
    {
        var client = new RestClient(url);
        var request = new RestRequest(Method.POST);
        request.Timeout = 30 * 1000;
        string resultJsonStr = null;
        Semaphore sem = new Semaphore(1, 1);
        try
        {
            request.AddQueryParameter("loginName", Util.UserLoginName);
            request.AddQueryParameter("goodsCode", Util.myBook.bookCode);
            request.AddQueryParameter("pageNo", pageNo);
            request.AddQueryParameter("recognitionTime", recognitionTime);
            request.AddQueryParameter("stayTime",stayTime);
            request.AddQueryParameter("idObject", idObject);
            sem.WaitOne();
            client.ExecuteAsync(request, response =>
            {
                resultJsonStr = response.Content;
                Debug.Log("ARScanDataResult:" + resultJsonStr);
                sem.Release();
                sem.Close();
            });
        }
        finally { }
    }
}

/// <summary>
/// 网络请求类型
/// </summary>
public enum WebMgsType
{
    DownLoadComm,
    UpLoadComm,
    DownLoadNote,
    UpLoadNote
}
