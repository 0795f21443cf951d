/*
 * Integration tests for the middleware. Each test builds an app through TestApp.ClientAsync and
 * places the middleware ahead of the shared Fail endpoint. It then checks the HTTP status, body
 * and logged output. Fail picks its behaviour from the request path, so one endpoint produces
 * business exceptions, wrapped exceptions, plain error statuses, success and form-read failures.
 * MessageFormatterClient hands MessageFormatterMiddle the LogWriter type and registers one
 * LogWriter instance as a singleton, and tests read what was logged from that instance.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using QuasaRio.Utility.Filters;
using QuasaRio.Utility.Helpers;
using QuasaRio.Utility.Middleware;
using Xunit;

namespace QuasaRio.Utility.Tests
{
    public class MiddlewareTests
    {
        /// <summary>
        /// /inner wraps a 403 BusinessException inside a plain one, /missing fails without
        /// throwing, and /read parses the body as a form.
        /// </summary>
        static readonly RequestDelegate Fail = ctx => ctx.Request.Path.Value switch
        {
            "/business" => throw new BusinessException("bad", new { code = 1 }, 409),
            "/inner" => throw new Exception("outer", new BusinessException("inner", 403)),
            "/missing" => WriteStatus(ctx, 404, "not here"),
            "/ok" => ctx.Response.WriteAsync("fine"),
            "/read" => ctx.Request.ReadFormAsync(),
            _ => throw new InvalidOperationException("boom")
        };

        static Task WriteStatus(HttpContext ctx, int status, string text)
        {
            ctx.Response.StatusCode = status;
            return ctx.Response.WriteAsync(text);
        }

        static StringContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");

        [Fact]
        public async Task UseExceptionFormatter_WritesStatusAndErrData_AndLogs()
        {
            var logs = new TestLogs();
            var client = await TestApp.ClientAsync(app => { app.UseExceptionFormatter(); app.Run(Fail); }, logs: logs);

            var business = await client.GetAsync("/business");
            Assert.Equal(HttpStatusCode.Conflict, business.StatusCode);
            // errData carries the exception's data, msg its message, and the HTTP status comes
            // from the exception.
            Assert.Equal("{\"errData\":{\"code\":1},\"msg\":\"bad\"}", await business.Content.ReadAsStringAsync());

            // The status of the inner BusinessException is used even though the thrown exception
            // is a plain one wrapping it.
            Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/inner")).StatusCode);

            var other = await client.PostAsync("/other", Json("{\"a\":1}"));
            Assert.Equal(HttpStatusCode.InternalServerError, other.StatusCode);
            // Other exceptions give 500 with empty errData and their own message.
            Assert.Equal("{\"errData\":{},\"msg\":\"boom\"}", await other.Content.ReadAsStringAsync());
            // The logged error includes the request body, so the body must still be readable when
            // the error is logged.
            Assert.Contains(logs.Errors, e => e.Exception is InvalidOperationException && e.Message.Contains("\"Body\":\"{\\\"a\\\":1}\""));
        }

        [Fact]
        public async Task UserException_WritesResultJson_AndLogsWithoutCredentials()
        {
            var logs = new TestLogs();
            var client = await TestApp.ClientAsync(app => { app.UserException(); app.Run(Fail); }, logs: logs);
            // Sent with every request so the log check can show the credential is masked.
            client.DefaultRequestHeaders.Add("Authorization", "Bearer secret");

            var business = await client.GetAsync("/business");
            Assert.Equal("{\"status\":409,\"msg\":\"bad\",\"data\":{\"errData\":{\"code\":1},\"msg\":\"bad\"}}", await business.Content.ReadAsStringAsync());

            var other = await client.PostAsync("/other?x=1", Json("{\"a\":1}"));
            // Other exceptions give status 0 with a fixed failure message and empty data, so the
            // exception text never reaches the client.
            Assert.Equal("{\"status\":0,\"msg\":\"操作失败\",\"data\":{}}", await other.Content.ReadAsStringAsync());
            var log = logs.Errors.Last().Message;
            // The log records headers with Authorization masked, the query as an object and the
            // raw body.
            Assert.Contains("\"Authorization\":\"***\"", log);
            Assert.Contains("\"query\":{\"x\":\"1\"}", log);
            Assert.Contains("\"bodyData\":\"{\\\"a\\\":1}\"", log);
            Assert.DoesNotContain("secret", log);

            // A multipart content type on a body that is not multipart makes the endpoint's form
            // read throw.
            var malformed = new StringContent("x");
            malformed.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("multipart/form-data");
            var unreadable = await client.PostAsync("/read", malformed);
            Assert.Equal("{\"status\":0,\"msg\":\"操作失败\",\"data\":{}}", await unreadable.Content.ReadAsStringAsync());
            // The log is still written, with form recorded as null.
            Assert.Contains("\"form\":null", logs.Errors.Last().Message);
        }

        public class LogWriter
        {
            /// <summary>
            /// Each entry keeps the path, status, response text and exception the middleware passed
            /// in.
            /// </summary>
            public List<(string Path, int Status, string Content, Exception Error)> Calls { get; } = new();

            public void WriteLogs(HttpRequest request, int status, string content, Exception error) => Calls.Add((request.Path, status, content, error));
        }

        static async Task<(HttpClient, LogWriter)> MessageFormatterClient(bool intercept)
        {
            var writer = new LogWriter();
            var client = await TestApp.ClientAsync(app =>
            {
                // The writer is named by type; registering the test's instance as a singleton
                // makes that instance receive the calls.
                app.UseMiddleware<MessageFormatterMiddle>(typeof(LogWriter), new MessageFormatterOptions { InterceptException = intercept });
                // Echoes two form fields and the raw body, showing JSON turned into form keys
                // while the body stays readable from its start.
                app.Map("/form", form => form.Run(async ctx =>
                {
                    var raw = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                    await ctx.Response.WriteAsync($"{ctx.Request.Form["a[b]"]},{ctx.Request.Form["c[1]"]},{raw}");
                }));
                app.Run(Fail);
            }, s => s.AddSingleton(writer));
            return (client, writer);
        }

        [Fact]
        public async Task MessageFormatterMiddle_ReadsJsonAsForm_AndRewritesErrors()
        {
            var (client, writer) = await MessageFormatterClient(false);

            var form = await client.PostAsync("/form", Json("{\"a\":{\"b\":1},\"c\":[2,3]}"));
            // Nested key b becomes a[b], the array element at index 1 becomes c[1] with value 3,
            // and the raw body is still the original JSON.
            Assert.Equal("1,3,{\"a\":{\"b\":1},\"c\":[2,3]}", await form.Content.ReadAsStringAsync());

            var missing = await client.GetAsync("/missing");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            // A non-success status without an exception is rewritten into the envelope, with the
            // endpoint's text as msg and null data.
            Assert.Equal("{\"status\":404,\"msg\":\"not here\",\"data\":null}", await missing.Content.ReadAsStringAsync());

            var business = await client.GetAsync("/business");
            Assert.Equal(HttpStatusCode.Conflict, business.StatusCode);
            Assert.Equal("{\"status\":409,\"msg\":\"bad\",\"data\":{\"errData\":{\"code\":1},\"msg\":\"bad\"}}", await business.Content.ReadAsStringAsync());

            var other = await client.GetAsync("/other");
            Assert.Equal(HttpStatusCode.InternalServerError, other.StatusCode);
            // Unhandled exceptions keep HTTP 500 and get status 4 in the envelope, with the
            // exception message.
            Assert.Equal("{\"status\":4,\"msg\":\"boom\",\"data\":null}", await other.Content.ReadAsStringAsync());

            await client.GetAsync("/ok");
            // /ok adds no entry, so the writer is called only for failures, in request order.
            Assert.Equal(new[] { "/missing", "/business", "/other" }, writer.Calls.Select(c => c.Path));
            Assert.Equal((404, "not here"), (writer.Calls[0].Status, writer.Calls[0].Content));
            // For thrown exceptions the writer receives the exception object itself.
            Assert.IsType<InvalidOperationException>(writer.Calls[2].Error);
        }

        [Fact]
        public async Task MessageFormatterMiddle_InterceptException_AnswersOk()
        {
            var (client, writer) = await MessageFormatterClient(true);

            var business = await client.GetAsync("/business");
            // With InterceptException the HTTP status becomes 200 and the real status moves into
            // the body.
            Assert.Equal(HttpStatusCode.OK, business.StatusCode);
            Assert.Contains("\"status\":409", await business.Content.ReadAsStringAsync());

            var missing = await client.GetAsync("/missing");
            Assert.Equal(HttpStatusCode.OK, missing.StatusCode);
            Assert.Contains("\"status\":404", await missing.Content.ReadAsStringAsync());
            // The writer still receives the original 404.
            Assert.Equal(404, writer.Calls.Last().Status);
        }

        [Fact]
        public async Task UseParameterFormatter_TurnsJsonBodyIntoForm()
        {
            var client = await TestApp.ClientAsync(app =>
            {
                app.UseParameterFormatter();
                app.Run(ctx => ctx.Response.WriteAsync(string.Join("&", ctx.Request.Form.Select(f => f.Key + "=" + f.Value))));
            });

            var response = await client.PostAsync("/", Json("{\"a\":{\"b\":1,\"d\":[true]},\"c\":[2,{\"e\":\"x\"}],\"f\":[[7]]}"));

            // Nested objects become bracketed keys, array items take their index, nested arrays
            // stack indices, booleans are written as True, and key order follows the JSON.
            Assert.Equal("a[b]=1&a[d][0]=True&c[0]=2&c[1][e]=x&f[0][0]=7", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task UseAgencyForwardedHeaders_SetsSchemeAndRemoteIp()
        {
            RequestDelegate show = ctx => ctx.Response.WriteAsync($"{ctx.Request.Scheme},{ctx.Request.IsHttps},{ctx.Connection.RemoteIpAddress}");
            var byDefault = await TestApp.ClientAsync(app => { app.UseAgencyForwardedHeaders(); app.Run(show); });
            var named = await TestApp.ClientAsync(app =>
            {
                app.UseAgencyForwardedHeaders(o => { o.SchemeHeaderName.Add("X-Scheme-Origin"); o.RemoteIpAddressHeaderName.Add("X-Real-IP"); });
                app.Run(show);
            });

            var request = new HttpRequestMessage(HttpMethod.Get, "/");
            request.Headers.Add("X-Forwarded-Proto", "HTTPS");
            request.Headers.Add("X-Forwarded-For", "127.0.0.5, 127.0.0.6");
            // By default the scheme comes from X-Forwarded-Proto, lower-cased so IsHttps is true,
            // and the address is the first entry of X-Forwarded-For.
            Assert.Equal("https,True,127.0.0.5", await (await byDefault.SendAsync(request)).Content.ReadAsStringAsync());

            request = new HttpRequestMessage(HttpMethod.Get, "/");
            request.Headers.Add("X-Forwarded-Proto", "https");
            // Added header names take priority over the defaults: X-Scheme-Origin's http beats
            // X-Forwarded-Proto's https.
            request.Headers.Add("X-Scheme-Origin", "http");
            request.Headers.Add("X-Real-IP", "127.0.0.7");
            Assert.Equal("http,False,127.0.0.7", await (await named.SendAsync(request)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task UseJsonToModel_WritesClassFiles_AndZipsThem()
        {
            // Generated files land beside the library assembly; leftovers from earlier runs are
            // removed so the zip holds only this test's entries.
            var dir = Path.GetDirectoryName(typeof(JsonToModel).Assembly.Location);
            if (Directory.Exists(Path.Combine(dir, "ModelFile"))) Directory.Delete(Path.Combine(dir, "ModelFile"), true);
            File.Delete(Path.Combine(dir, "ModelFile.zip"));
            var data = "{\"Id\":5,\"Name\":\"x\",\"A\":1,\"B\":2,\"C\":3,\"D\":4,\"E\":5,\"F\":6,\"G\":7}";
            var client = await TestApp.ClientAsync(app =>
            {
                app.UseJsonToModel();
                app.Run(ctx => { ctx.Response.ContentType = "application/json"; return ctx.Response.WriteAsync("{\"status\":1,\"data\":" + data + "}"); });
            });

            // A file occupying the ModelFile path blocks the folder, yet the response must pass
            // through unchanged.
            File.WriteAllText(Path.Combine(dir, "ModelFile"), "");
            Assert.Equal("{\"status\":1,\"data\":" + data + "}", await client.GetStringAsync("/api/Shop/Goods"));
            File.Delete(Path.Combine(dir, "ModelFile"));
            Assert.Equal("{\"status\":1,\"data\":" + data + "}", await client.GetStringAsync("/api/Shop/Goods"));
            // The same JSON under /ping adds an entry named ping, without the .cs extension.
            await client.GetStringAsync("/ping");
            using (var zip = new ZipArchive(await client.GetStreamAsync("/dowclass")))
            {
                // The entry name joins the path segments after api with an underscore; ordinal
                // order puts upper-case names first.
                Assert.Equal(new[] { "Shop_Goods.cs", "ping" }, zip.Entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
                var content = new StreamReader(zip.GetEntry("Shop_Goods.cs").Open()).ReadToEnd();
                Assert.Contains("public class Shop_Goods\r\n", content);
                Assert.Contains("public int G { get; set; }", content);
            }

            // The endpoint's lambda captures data, so the next response carries one property and
            // the class file is rewritten, not merged.
            data = "{\"Id\":5}";
            await client.GetStringAsync("/api/Shop/Goods");
            using var shorter = new ZipArchive(await client.GetStreamAsync("/dowclass"));
            var oneProperty = new StreamReader(shorter.GetEntry("Shop_Goods.cs").Open()).ReadToEnd();
            Assert.Contains("public int Id { get; set; }", oneProperty);
            Assert.DoesNotContain("Name", oneProperty);

            var failing = await TestApp.ClientAsync(app => { app.UseExceptionFormatter(); app.UseJsonToModel(); app.Run(Fail); });
            // UseJsonToModel lets exceptions through, so the outer formatter's output is the same
            // as without it.
            Assert.Equal("{\"errData\":{\"code\":1},\"msg\":\"bad\"}", await (await failing.GetAsync("/business")).Content.ReadAsStringAsync());
        }
    }
}
