// Replacement for the reader web service: the six .do endpoints that WebInterface names (notes,
// comments, download and read records) with the data kept in memory, and GET /ftp/<path> serving
// the files of the --files folder as the download server would. Each request is logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace ReaderServer
{
    public static class Server
    {
        public static void Main(string[] args) { Build(args).Run(); }

        static object Reply(int status, string msg, object data = null)
        {
            return data == null ? (object)new { status, msg } : new { status, msg, data };
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            string files = Path.GetFullPath(app.Configuration["files"] ?? "files");
            Console.WriteLine("files: " + files);
            var notes = new List<Dictionary<string, object>>();
            var comments = new List<Dictionary<string, object>>();
            var records = new List<Dictionary<string, string>>();
            long ids = 0;

            app.Use(async (context, next) =>
            {
                Console.WriteLine("{0} {1}{2}", context.Request.Method, context.Request.Path, context.Request.QueryString);
                await next();
            });

            // Stores the request's values when none of the required ones is missing; else names it.
            Func<HttpRequest, string[], Dictionary<string, object>> take = (request, required) =>
            {
                var missing = required.FirstOrDefault(k => string.IsNullOrEmpty(request.Query[k]));
                if (missing != null) throw new ArgumentException(missing);
                var item = request.Query.ToDictionary(q => q.Key, q => (object)q.Value.ToString());
                item["id"] = (++ids).ToString();
                return item;
            };
            Func<Func<IResult>, IResult> guard = action =>
            {
                try { return action(); }
                catch (ArgumentException e) { return Results.Json(Reply(0, "缺少参数：" + e.Message)); }
            };
            Func<string, bool> Given = v => !string.IsNullOrEmpty(v);

            const string notePath = "/clientInterface/tbNoteRecordController/";
            app.MapPost(notePath + "getNoteRecord.do", (HttpRequest r) =>
            {
                string user = r.Query["loginname"], book = r.Query["goodsCode"], page = r.Query["pageNo"];
                lock (notes)
                {
                    var list = notes.Where(n => (string)n["loginname"] == user && (string)n["goodsCode"] == book && (!Given(page) || (string)n["pageNo"] == page))
                        .OrderByDescending(n => ((Dictionary<string, long>)n["createTime"])["time"]).ToList();
                    return Results.Json(Reply(1, "查询成功", list));
                }
            });
            app.MapPost(notePath + "saveNoteRecord.do", (HttpRequest r) => guard(() =>
            {
                var note = take(r, new[] { "goodsCode", "loginname", "goodsType", "goodsName", "pageNo", "content" });
                note["createTime"] = new Dictionary<string, long> { { "time", DateTimeOffset.Now.ToUnixTimeMilliseconds() } };
                lock (notes) notes.Add(note);
                return Results.Json(Reply(1, "保存成功"));
            }));

            const string goodsPath = "/clientInterface/tbARGoodsClientController/";
            app.MapPost(goodsPath + "getARGoodsImallCreditList.do", (HttpRequest r) =>
            {
                string book = r.Query["goodsCode"], page = r.Query["evalutePageNo"];
                lock (comments)
                {
                    var list = comments.Where(c => (string)c["goodsCode"] == book && (!Given(page) || (string)c["evalutePageNo"] == page))
                        .OrderByDescending(c => ((Dictionary<string, long>)c["createTime"])["time"]).ToList();
                    return Results.Json(Reply(1, "查询成功", new { allEvalute = Given(page) ? null : list, currentPageEvalute = Given(page) ? list : null }));
                }
            });
            app.MapPost(goodsPath + "saveARGoodsImallCredit.do", (HttpRequest r) => guard(() =>
            {
                var comment = take(r, new[] { "goodsCode", "loginname", "evaluteLevel", "evaluteContent", "evalutePageNo", "createtime" });
                long time;
                if (!long.TryParse((string)comment["createtime"], out time)) throw new ArgumentException("createtime");
                comment.Remove("createtime");
                comment["buyerLoginname"] = comment["loginname"];
                comment["createTime"] = new Dictionary<string, long> { { "time", time } };
                lock (comments) comments.Add(comment);
                return Results.Json(Reply(1, "评论成功"));
            }));

            const string recordPath = "/clientInterface/tbArRecordController/";
            foreach (var name in new[] { "saveArDownloadRecord.do", "saveArReadRecord.do" })
                app.MapPost(recordPath + name, (HttpRequest r) =>
                {
                    var record = r.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
                    record["record"] = name;
                    lock (records) records.Add(record);
                    return Results.Json(Reply(1, "记录成功"));
                });

            app.MapGet("/ftp/{**path}", (string path) =>
            {
                string file = Path.GetFullPath(Path.Combine(files, path ?? ""));
                if (!file.StartsWith(files) || !File.Exists(file)) return Results.NotFound();
                return Results.File(file, "application/octet-stream");
            });
            return app;
        }
    }
}
