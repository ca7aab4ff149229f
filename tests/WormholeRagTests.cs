/*
 * Checks WOutFileToRAGLibrary against a local HTTP service at /kb. Given a file path through Out,
 * it leases an upload, uploads the bytes, adds the file and logs the resulting file ID. Uploader
 * configures each component by overwriting its fields from JSON and probes its startingEvent. A
 * separate test recomputes the request signature with HMAC-SHA1 and Base64 and compares the result
 * with GenerateSignature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Wormhole;
using Xunit;

/// <summary>A file uploaded to the knowledge-base stand-in: lease, upload, add file.</summary>
public class WormholeRagTests : ServicesTest
{

    (WOutFileToRAGLibrary, Probe) Uploader(string categoryId)
    {
        var w = Make<WOutFileToRAGLibrary>("rag");
        // FromJsonOverwrite sets only the named serialized fields (endpoint, keys, workspace and
        // category) and leaves all other fields as they are.
        JsonUtility.FromJsonOverwrite($"{{\"apiUrl\":\"{Url("/kb")}\",\"apiKey\":\"sk-1\",\"workspaceId\":\"ws1\",\"categoryId\":\"{categoryId}\",\"accessKeyId\":\"AK1\"}}", w);
        var started = Probe.On(w.startingEvent, "OnVoid");
        EngineLoop.Frame();
        return (w, started);
    }

    [Fact]
    public void FileIsLeasedUploadedAndAdded()
    {
        // Non-ASCII text makes sure the uploaded bytes come back byte for byte.
        byte[] bytes = Encoding.UTF8.GetBytes("产品介绍 v1\n");
        string path = Path.Combine(root, "intro.txt");
        File.WriteAllBytes(path, bytes);
        var (w, started) = Uploader("cat1");
        w.SendMessage("Out", path);
        // The upload runs asynchronously, so frames are run, with a limit of 10, until either the
        // file ID or an error is logged.
        Assert.True(EngineLoop.RunUntil(() => Logged("文件ID: ") || Logged("Error: "), 10));
        string fileId = logs.Single(l => l.Contains("文件ID: ")).Split("文件ID: ")[1];
        Assert.Equal(new object[] { "void" }, started.got);
        // Downloading the file by its ID from the service must return exactly the bytes written.
        Assert.Equal(bytes, new HttpClient().GetByteArrayAsync(Url("/kb/ws1/datacenter/file/" + fileId)).Result);
    }

    [Theory]
    [InlineData("none.txt", "cat1", "none.txt文件不存在", 0)]
    [InlineData("intro.txt", "", "categoryId is missing", 1)]
    public void MissingFileOrRefusedLeaseEndsTheUpload(string name, string categoryId, string line, int starts)
    {
        File.WriteAllText(Path.Combine(root, "intro.txt"), "x");
        var (w, started) = Uploader(categoryId);
        w.SendMessage("Out", Path.Combine(root, name));
        Assert.True(EngineLoop.RunUntil(() => Logged(line) && (starts == 0 || Logged("添加文件失败: Bad Request")), 10));
        Assert.Equal(starts, started.got.Count);
        // Neither case may log a file ID.
        Assert.False(Logged("文件ID"));
    }

    [Fact]
    public void SignatureIsHmacSha1OfTheStringToSign()
    {
        var headers = new Dictionary<string, string> { { "X-Acs-Version", "2015-12-15" }, { "x-acs-signature-nonce", "42" } };
        // The string to sign joins the four leading arguments (the third is empty, so its line is
        // empty), the date, each header lowercased as name:value in dictionary order, and the
        // resource path, separated by newlines.
        string signed = "POST\napplication/json\n\napplication/json\nTue, 9 Apr 2022 07:35:29 GMT\nx-acs-version:2015-12-15\nx-acs-signature-nonce:42\n/clusters/c1";
        string expected = Convert.ToBase64String(new HMACSHA1(Encoding.UTF8.GetBytes("secret")).ComputeHash(Encoding.UTF8.GetBytes(signed)));
        Assert.Equal(expected, AliyunSignatureHelper.GenerateSignature("POST", "application/json", "", "application/json", "Tue, 9 Apr 2022 07:35:29 GMT", headers, "/clusters/c1", "secret"));
    }
}
