// Stand-in for the Bailian knowledge base that WOutFileToRAGLibrary uploads to: an upload lease,
// the leased upload, adding the uploaded file, and reading a stored file back.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Services
{
    internal class KnowledgeBase
    {
        private class Leased
        {
            public string workspace, category, fileName, md5, fileId, extra = Guid.NewGuid().ToString("N");
            public long size = -1;
            public byte[] bytes;
        }

        private readonly ConcurrentDictionary<string, Leased> leases = new ConcurrentDictionary<string, Leased>();
        private readonly ConcurrentDictionary<string, Leased> files = new ConcurrentDictionary<string, Leased>();

        private static Task Refuse(HttpContext c, int status, string message)
        {
            return StandInServices.WriteJson(c, new JsonObject { ["Code"] = status == 401 ? "InvalidApiKey" : "InvalidParameter", ["Message"] = message, ["RequestId"] = Guid.NewGuid().ToString(), ["Status"] = status, ["Success"] = false }, status);
        }

        /// <summary>
        /// The named string field of the body; a field that is sent must match the expected value.
        /// </summary>
        private static bool Differs(JsonObject body, string name, string expected)
        {
            string value = StandInServices.Str(body[name]);
            return value != null && value != expected;
        }

        /// <summary>
        /// POST {apiUrl}/{workspaceId}/datacenter/category/{categoryId} with
        /// {categoryId, fileName, md5, sizeInBytes, workspaceId, parser}.
        /// </summary>
        internal async Task Lease(HttpContext c)
        {
            string workspace = (string)c.Request.RouteValues["workspaceId"], category = (string)c.Request.RouteValues["categoryId"];
            JsonObject body = StandInServices.Parse(await StandInServices.ReadText(c.Request)) as JsonObject;
            Leased up = new Leased { workspace = workspace, category = category, fileName = StandInServices.Str(body?["fileName"]), md5 = StandInServices.Str(body?["md5"]) };
            string size = StandInServices.Str(body?["sizeInBytes"]);
            string fault = StandInServices.Bearer(c) == null ? "Authorization is missing"
                : string.IsNullOrEmpty(category) ? "categoryId is missing"
                : body == null ? "the body is not a JSON object"
                : string.IsNullOrEmpty(up.fileName) ? "fileName is missing"
                : Differs(body, "workspaceId", workspace) ? "workspaceId does not match the url"
                : Differs(body, "categoryId", category) ? "categoryId does not match the url"
                : up.md5 != null && !Regex.IsMatch(up.md5, "^[0-9a-fA-F]{32}$") ? "md5 is not 32 hex digits"
                : size != null && !long.TryParse(size, out up.size) ? "sizeInBytes is not a number" : null;
            if (fault != null)
            {
                await Refuse(c, StandInServices.Bearer(c) == null ? 401 : 400, fault);
                return;
            }
            string leaseId = Guid.NewGuid().ToString("N");
            leases[leaseId] = up;
            JsonObject param = new JsonObject { ["Url"] = c.Request.Scheme + "://" + c.Request.Host + "/kb/upload/" + leaseId, ["Headers"] = new JsonObject { ["X-bailian-extra"] = up.extra }, ["Method"] = "POST" };
            JsonObject data = new JsonObject { ["FileUploadLeaseId"] = leaseId, ["Param"] = param, ["Type"] = "HTTP" };
            await StandInServices.WriteJson(c, new JsonObject { ["Code"] = "Success", ["Data"] = data, ["Message"] = "", ["RequestId"] = Guid.NewGuid().ToString(), ["Status"] = 200, ["Success"] = true });
        }

        /// <summary>
        /// POST of Param.Url with the leased headers: multipart with the file in part "file", named and sized as leased.
        /// </summary>
        internal async Task Upload(HttpContext c)
        {
            if (!leases.TryGetValue((string)c.Request.RouteValues["leaseId"], out Leased up))
            {
                await Refuse(c, 404, "no such lease");
                return;
            }
            IFormFile file = c.Request.HasFormContentType ? (await c.Request.ReadFormAsync()).Files["file"] : null;
            if (file == null)
            {
                await Refuse(c, 400, "a multipart part named file is missing");
                return;
            }
            MemoryStream bytes = new MemoryStream();
            await file.CopyToAsync(bytes);
            string md5 = Convert.ToHexStringLower(MD5.HashData(bytes.ToArray()));
            string fault;
            lock (leases)
            {
                fault = c.Request.Headers["X-bailian-extra"] != up.extra ? "the leased header X-bailian-extra is missing"
                    : file.FileName != up.fileName ? "the file name is not the leased " + up.fileName
                    : up.size >= 0 && bytes.Length != up.size ? "the file has " + bytes.Length + " bytes, not the leased " + up.size
                    : up.md5 != null && !md5.Equals(up.md5, StringComparison.OrdinalIgnoreCase) ? "the file's md5 " + md5 + " is not the leased " + up.md5
                    : up.bytes != null ? "this lease has already been used" : null;
                up.bytes ??= fault == null ? bytes.ToArray() : null;
            }
            if (fault != null)
            {
                await Refuse(c, 400, fault);
                return;
            }
            await StandInServices.WriteJson(c, new JsonObject { ["Success"] = true, ["Message"] = "", ["Size"] = up.bytes.Length, ["Md5"] = md5 });
        }

        /// <summary>
        /// PUT {apiUrl}/{workspaceId}/datacenter/file with
        /// {fileUploadLeaseId, sourceType, categoryId, workspaceId, tags, parser}.
        /// </summary>
        internal async Task AddFile(HttpContext c)
        {
            string workspace = (string)c.Request.RouteValues["workspaceId"];
            JsonObject body = StandInServices.Parse(await StandInServices.ReadText(c.Request)) as JsonObject;
            string leaseId = StandInServices.Str(body?["fileUploadLeaseId"]) ?? "";
            leases.TryGetValue(leaseId, out Leased up);
            string fault;
            lock (leases)
            {
                fault = StandInServices.Bearer(c) == null ? "Authorization is missing"
                    : body == null ? "the body is not a JSON object"
                    : up == null ? "fileUploadLeaseId " + leaseId + " is not a lease"
                    : up.workspace != workspace || Differs(body, "workspaceId", workspace) ? "the lease is not of workspace " + workspace
                    : Differs(body, "categoryId", up.category) ? "the lease is not of category " + StandInServices.Str(body["categoryId"])
                    : up.bytes == null ? "the file of this lease has not been uploaded"
                    : up.fileId != null ? "the file of this lease has already been added" : null;
                if (fault == null)
                {
                    up.fileId = "file_" + Guid.NewGuid().ToString("N");
                    files[up.fileId] = up;
                }
            }
            if (fault != null)
            {
                await Refuse(c, StandInServices.Bearer(c) == null ? 401 : 400, fault);
                return;
            }
            JsonObject data = new JsonObject { ["FileId"] = up.fileId, ["Parser"] = StandInServices.Str(body["parser"]) ?? "DASHSCOPE_DOCMIND" };
            await StandInServices.WriteJson(c, new JsonObject { ["Code"] = "Success", ["Data"] = data, ["Message"] = "", ["RequestId"] = Guid.NewGuid().ToString(), ["Status"] = 200, ["Success"] = true });
        }

        /// <summary>
        /// GET {apiUrl}/{workspaceId}/datacenter/file/{fileId}: the stored bytes.
        /// </summary>
        internal async Task GetFile(HttpContext c)
        {
            // This stub answers the stored bytes themselves as application/octet-stream. Bailian's
            // file lookup at this path answers JSON describing the file, such as its name and
            // status, not its content.
            if (!files.TryGetValue((string)c.Request.RouteValues["fileId"], out Leased up) || up.workspace != (string)c.Request.RouteValues["workspaceId"])
            {
                await Refuse(c, 404, "no such file in this workspace");
                return;
            }
            c.Response.ContentType = "application/octet-stream";
            await c.Response.Body.WriteAsync(up.bytes);
        }
    }
}
