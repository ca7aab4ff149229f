/*
 * Runs the data catchers against the test HTTP backend that ServicesTest starts. Put stores a JSON
 * reply under a path and query. A catcher polls every 0.1 s with the player's base params plus its
 * own, and the tests check what the drivers' probes got, what was logged and the text of the tips
 * window. The constructor points WebRequestUtility.hostUrl at the backend's /data route and builds
 * the player, its space and the tips window that every test needs. Failure cases swap the host for
 * a missing route or a local folder so the error path runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using SpacePlayer;
using TFFrame.Networking;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// DataCatcher and the WeChat users catcher poll the stand-in data backend, with the player's base
/// params, and hand what they get to their drivers, or a tip when it fails.
/// </summary>
public class SpacePlayerDataTests : ServicesTest
{
    readonly string url;
    readonly SpacePlayerManager player;

    public SpacePlayerDataTests()
    {
        url = Url("");
        WebRequestUtility.hostUrl = url + "/data";
        player = Make<SpacePlayerManager>();
        // The empty-valued param is expected to be left out: the stored queries and the error text
        // below hold only machineCode and the catcher's own params.
        player.webRequestBaseParams = new[] { new RequestParamKeyValue { key = "machineCode", value = "M1" }, new RequestParamKeyValue { key = "empty", value = "" } };
        player.space = Make<BaseSpace>();
        // The users catcher is expected to take this as its orgID when it uses its defaults.
        player.space.machineCode = "ORG.1";
        var win = Make<TipsWinManager>();
        win.tipsWin = new GameObject("win");
        win.tipsWin.SetActive(false);
        win.tipsText = Make<Text>("tips", win.tipsWin.transform);
    }

    void Put(string path, string json)
    {
        using var client = new HttpClient();
        // EnsureSuccessStatusCode makes a rejected store fail the test at once instead of as a
        // later timeout.
        client.PutAsync(url + "/data" + path, new StringContent(json)).Result.EnsureSuccessStatusCode();
    }

    static T Catcher<T>(string fields, params DatumDriverUnit[] units) where T : DataCatcher
    {
        var c = Make<T>();
        // The fields come from the JSON text; frequent and the units are set afterwards, so they
        // win over anything in it.
        JsonUtility.FromJsonOverwrite(fields, c);
        c.frequent = 0.1f;
        c.datumDriverUnits = units;
        return c;
    }

    static (BaseDatumDriver, Probe) Driver<T>() where T : BaseDatumDriver
    {
        var d = Make<T>();
        return (d, Probe.On(d.drivingEvent, "OnString"));
    }

    [Theory]
    [InlineData(WebRequestUtility.MethodType.POST)]
    [InlineData(WebRequestUtility.MethodType.GET)]
    public void CatcherDrivesItsDriversByNodeIdOrTheWholeResult(WebRequestUtility.MethodType method)
    {
        Put("/user/count?machineCode=M1&floor=3", "{\"count\":7,\"names\":[\"甲\",\"乙\"]}");
        var (count, countProbe) = Driver<BaseDatumDriver>();
        var (names, namesProbe) = Driver<BaseDatumDriver>();
        var (multi, multiProbe) = Driver<CommonMultiDriveScriptBase>();
        var (plain, plainProbe) = Driver<BaseDatumDriver>();
        // count gives the number as text and names gives the raw JSON array. The empty ID hands
        // the whole reply to the multi driver, while the plain driver listed beside it gets
        // nothing. The absent ID drives nothing and only logs a message.
        Catcher<DataCatcher>("{\"requestUrl\":\"/user/count\",\"methodType\":" + (int)method + ",\"webRequestParams\":[{\"key\":\"floor\",\"value\":\"3\"}]}",
            new DatumDriverUnit { dataNodeID = "count", drivers = new[] { count } },
            new DatumDriverUnit { dataNodeID = "names", drivers = new[] { names } },
            new DatumDriverUnit { dataNodeID = "absent", drivers = new[] { plain } },
            new DatumDriverUnit { dataNodeID = "", drivers = new[] { multi, plain } });
        // The collected logs become the failure message if no reply arrives in time.
        Assert.True(EngineLoop.RunUntil(() => multiProbe.got.Count > 0, 10), string.Join("\n", logs));
        Assert.Equal("7", countProbe.got[0]);
        Assert.Equal("[\"甲\",\"乙\"]", namesProbe.got[0]);
        Assert.Equal("{\"count\":7,\"names\":[\"甲\",\"乙\"]}", multiProbe.got[0]);
        Assert.Empty(plainProbe.got);
        Assert.True(Logged("不包含ID为【absent】"));
    }

    /// <summary>
    /// In the first case, the backend has no entry for floor 4, and its message is shown with the
    /// params sent. In the second, a route that does not exist yields the status line. The last two
    /// cases read the local file r: "{code:1}" gives the empty-result tip, and "&lt;html&gt;" is
    /// shown as it is.
    /// </summary>
    [Theory]
    [InlineData("/data", null, "/user/count", "抓取数据出错。no data for /user/count with {\"machineCode\":\"M1\",\"floor\":\"4\"}")]
    [InlineData("/none", null, "/user/count", "抓取数据出错。HTTP/1.1 404 Not Found")]
    [InlineData(null, "{code:1}", "/r", "抓取数据出错:结果为空")]
    [InlineData(null, "<html>", "/r", "抓取数据出错。<html>")]
    public void FailuresReachTheTips(string host, string reply, string requestUrl, string tip)
    {
        Put("/user/count?floor=3", "{\"count\":7}");
        // A file as the host answers a POST with its own text.
        string dir = System.IO.Directory.CreateTempSubdirectory("reply").FullName;
        System.IO.File.WriteAllText(dir + "/r", reply);
        // A null host points the catcher at the temp folder that holds the file r.
        WebRequestUtility.hostUrl = host == null ? dir : url + host;
        var (count, probe) = Driver<BaseDatumDriver>();
        Catcher<DataCatcher>("{\"requestUrl\":\"" + requestUrl + "\",\"methodType\":1,\"webRequestParams\":[{\"key\":\"floor\",\"value\":\"4\"}]}",
            new DatumDriverUnit { dataNodeID = "count", drivers = new[] { count } });
        Assert.True(EngineLoop.RunUntil(() => TipsWinManager.Instance.tipsWin.activeSelf, 10));
        System.IO.Directory.Delete(dir, true);
        Assert.Equal(tip, TipsWinManager.Instance.tipsText.text);
        Assert.Empty(probe.got);
    }

    /// <summary>
    /// An empty host, an empty request URL or a frequency of 0 must each stop all polling: within
    /// half a second nothing is driven and no tip is shown.
    /// </summary>
    [Theory]
    [InlineData("", "/user/count", 0.1f)]
    [InlineData("/data", "", 0.1f)]
    [InlineData("/data", "/user/count", 0f)]
    public void WithoutAHostUrlARequestUrlOrAFrequencyItNeverAsks(string host, string requestUrl, float frequent)
    {
        Put("/user/count", "{\"count\":7}");
        WebRequestUtility.hostUrl = host == "" ? "" : url + host;
        var (count, probe) = Driver<BaseDatumDriver>();
        Catcher<DataCatcher>("{\"requestUrl\":\"" + requestUrl + "\"}", new DatumDriverUnit { dataNodeID = "count", drivers = new[] { count } }).frequent = frequent;
        EngineLoop.Run(0.5f);
        Assert.Empty(probe.got);
        Assert.False(TipsWinManager.Instance.tipsWin.activeSelf);
    }

    /// <summary>
    /// With defaults, the query is expected to come from the player's space (type getSPAction,
    /// orgID ORG.1, orderID UpdateUser) instead of the catcher's own type and orgID params.
    /// </summary>
    [Theory]
    [InlineData(true, "type=getSPAction&orgID=ORG.1&orderID=UpdateUser")]
    [InlineData(false, "type=list&orgID=O2")]
    public void WeChatCatcherHandsTheUsersOfItsOrgToTheList(bool useDefault, string query)
    {
        Put("/wechat?" + query, "{\"data\":[{\"userOpenID\":\"o1\",\"avatarUrl\":\"http://a/1.png\",\"nickName\":\"甲\",\"clickCount\":2,\"lastTime\":\"2024-05-01 10:30:00\"},{\"userOpenID\":\"o2\",\"nickName\":\"乙\",\"clickCount\":5}]}");
        var c = Catcher<WeChatActiveUsersListCatcher>("{\"requestUrl\":\"/wechat\",\"methodType\":1,\"webRequestParams\":[{\"key\":\"type\",\"value\":\"list\"},{\"key\":\"orgID\",\"value\":\"O2\"}]}");
        c.useDefaultForImageSpace = useDefault;
        var got = new List<string>();
        // Each user becomes one string; the second user has no avatar and no lastTime, so an empty
        // URL and DateTime's default value appear in its string.
        c.usersListUIAction = users => got.AddRange(users.Select(u => u.userOpenID + u.nickName + u.clickCount + u.avatarUrl + u.lastTime.ToString("s")));
        Assert.True(EngineLoop.RunUntil(() => got.Count > 0, 10), string.Join("\n", logs));
        Assert.Equal(new[] { "o1甲2http://a/1.png2024-05-01T10:30:00", "o2乙50001-01-01T00:00:00" }, got);
    }
}
