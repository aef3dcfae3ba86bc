/*
 * Describes the data exchanged with the reader's web service. Static addresses cover fetching and
 * uploading book comments and notes and saving AR download and scan records. Reply classes carry a
 * status code, a message and a payload. Request classes carry new comments and notes. Any JSON
 * mapping of these classes goes by their public field names, so renaming a field changes the key
 * it reads or writes.
 */
using System.Collections.Generic;
using UnityEngine;

public static class WebInterface
{
    /// <summary>
    /// Shared static slots for the last comment and note replies; they are null until something
    /// assigns them.
    /// </summary>
    public static GetCommentJson CommentJson;
    public static GetNoteJson NoteJson;
    //interface Url
    public static string GetCommentUrl = "http://reader.example/clientInterface/tbARGoodsClientController/getARGoodsImallCreditList.do";//获取书本评论列表
    public static string UpLoadCommentUrl = "http://reader.example/clientInterface/tbARGoodsClientController/saveARGoodsImallCredit.do";//上传书本的评论数据
    public static string GetNoteUrl = "http://reader.example/clientInterface/tbNoteRecordController/getNoteRecord.do";//获取记录列表笔记
    public static string UpLoadNoteUrl = "http://reader.example/clientInterface/tbNoteRecordController/saveNoteRecord.do";//上传笔记信息
    // Syncdata
    public static string ARResouceDownLoadDataUrl = "http://reader.example/clientInterface/tbArRecordController/saveArDownloadRecord.do";//增强现实下载资源记录保存
    public static string ARScanDataUrl = "http://reader.example/clientInterface/tbArRecordController/saveArReadRecord.do";//增强现实扫描阅读记录保存
   
}
public class GetCommentJson
{
    public int status;
    public string msg;
    public GetCommentData data;
}
public class GetCommentData
{
    public List<CommentPage> allEvalute;
    public List<CommentPage> currentPageEvalute;
}
public class CommentPage
{
    public string arGoodsUuid;
    public string buyerLoginname;
    public CommentTime createTime;
    public string evaluteContent;
    public string evaluteLevel;
    public string evalutePageNo;
    public string goodsCode;
    public string id;
    public string userIcon;

}
public class GetNoteJson
{
    public int status;
    public string msg;
    /// <summary>
    /// Unlike the comment reply, the note reply's data field holds the list of notes directly
    /// rather than a wrapper object such as GetNoteData.
    /// </summary>
    public List<NotePage> data;
}
public class GetNoteData
{
    public List<NotePage> dataList;
}
public class NotePage
{
    public string content;
    public CommentTime createTime;
    public string goodsCode;
    public string goodsName;
    public string goodsType;
    public string goodsUuid;
    public string id;
    public string isShare;
    public string loginname;
    public string pageNo;
}
/// <summary>
/// A time split into separate string parts plus a long time value; nothing in this class keeps the
/// parts and the long in agreement.
/// </summary>
public class CommentTime
{
    public string date;
    public string day;
    public string hours;
    public string minutes;
    public string month;
    public string seconds;
    public long time;
    public string timezoneOffset;
    public string year;
}
public class CreateComment
{
    public string goodsCode;
    public string loginname;
    public string evaluteLevel;
    public string evaluteContent;
    public string evalutePage;
    /// <summary>
    /// The upload sends createtime as a single long and spells the key in lower case, while the
    /// replies return createTime as a CommentTime object.
    /// </summary>
    public long createtime;
}
public class CreateNote
{
    public string goodsCode;
    public string goodsUuid;
    public string loginname;
    public string goodsType;
    public string goodsName;
    public string pageNo;
    public string content;
    public long createtime;
}
public class WebMsg
{
    public int status;
    public string msg;
}
