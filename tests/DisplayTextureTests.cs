/*
 * Provides a base class, MediaTest, with shared media helpers, and tests displays that put
 * textures on renderers, UI images and raw images. Other tests load textures from urls or folders,
 * or write a PNG file. Test textures are 2x1 PNGs whose first pixel's red value is an id, so Id
 * can read back which picture landed on which target. Serve starts an HttpListener on a free
 * loopback port that answers with files under the temp root. Dispose closes that listener before
 * the base cleanup.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Wormhole;
using Xunit;

/// <summary>A temp root for the player's folders, small PNGs told apart by their red value, and an http server of the files under the root.</summary>
public abstract class MediaTest : SceneTest
{
    /// <summary>
    /// Null until Serve runs; Dispose closes it only if set.
    /// </summary>
    HttpListener http;

    public override void Dispose()
    {
        // Closing the listener makes the pending GetContextAsync throw, which ends the serving
        // loop through its empty catch.
        http?.Close();
        base.Dispose();
    }

    /// <summary>A 2x1 texture whose first pixel has red value id.</summary>
    protected static Texture2D Tex(byte id)
    {
        // The second pixel is fixed with alpha 128, so a round trip must keep the alpha as well as
        // the id.
        var t = new Texture2D(2, 1);
        t.SetPixels32(new[] { new Color32(id, 0, 0, 255), new Color32(9, 8, 7, 128) });
        t.Apply();
        return t;
    }

    /// <summary>
    /// Returns -1 when there is no texture; otherwise reads the red value of pixel 0, e.g. Tex(7)
    /// gives 7.
    /// </summary>
    protected static int Id(Texture t) => t == null ? -1 : ((Texture2D)t).GetPixels32()[0].r;

    /// <summary>
    /// Creates the parent folders first and overwrites any file there. It returns the full path so
    /// tests can hand local paths to displays.
    /// </summary>
    protected string Put(string path, byte[] bytes)
    {
        string full = Path.Combine(root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllBytes(full, bytes);
        return full;
    }

    protected string Png(string path, byte id) => Put(path, Tex(id).EncodeToPNG());

    /// <summary>Serves the files under the root on 127.0.0.1; gives the base url.</summary>
    protected string Serve()
    {
        // Port 0 lets the system choose a free port; the listener is stopped right after so the
        // HttpListener can take that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        http = new HttpListener();
        http.Prefixes.Add(url);
        http.Start();
        // Handles requests one at a time on a background task. The request path, minus its leading
        // slash, is joined to the root, so /web/a.png reads web/a.png under it, and a missing file
        // gets status 404.
        Task.Run(async () =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext c = await http.GetContextAsync();
                    string file = Path.Combine(root, c.Request.Url.AbsolutePath.TrimStart('/'));
                    if (File.Exists(file)) await c.Response.OutputStream.WriteAsync(File.ReadAllBytes(file));
                    else c.Response.StatusCode = 404;
                    c.Response.Close();
                }
            }
            catch (Exception) { }
        });
        return url;
    }

    protected static Renderer Rend(string name = "r", Transform parent = null)
    {
        // A fresh Standard material leaves the main texture null, which the named-slot check below
        // relies on.
        var r = Make<MeshRenderer>(name, parent);
        r.sharedMaterial = new Material(Shader.Find("Standard"));
        return r;
    }
}

public class DisplayTextureTests : MediaTest
{
    [Fact]
    public void TextureShowsOnRendererImageAndRawImageAndResetPutsWhiteBack()
    {
        // Texture2D.whiteTexture is what Reset is expected to put back on every target.
        Texture2D tex = Tex(7), white = Texture2D.whiteTexture;
        var main = Make<DispTextureToRenderer>();
        main.target = Rend("a");
        var named = Make<DispTextureToRenderer>();
        named.target = Rend("b");
        // With targetTextureName set, the texture goes to that material slot and the main texture
        // stays null.
        named.targetTextureName = "_DetailTex";
        var image = Make<DispTextureToUIImage>();
        image.target = Make<Image>();
        var raw = Make<DispTextureToUIRawImage>();
        raw.target = Make<RawImage>();
        DisplayBase[] all = { main, named, image, raw };
        // The UIImage display wraps the texture in a sprite the size of the texture, 2 by 1.
        foreach (DisplayBase d in all) d.SendMessage("Show", tex);
        Assert.Same(tex, main.target.material.mainTexture);
        Assert.Same(tex, named.target.material.GetTexture("_DetailTex"));
        Assert.Null(named.target.material.mainTexture);
        Assert.Same(tex, image.target.sprite.texture);
        Assert.Equal((2f, 1f), (image.target.sprite.rect.width, image.target.sprite.rect.height));
        Assert.Same(tex, raw.target.texture);
        foreach (DisplayBase d in all) d.SendMessage("Reset");
        Assert.Same(white, main.target.material.mainTexture);
        Assert.Same(white, named.target.material.GetTexture("_DetailTex"));
        Assert.Same(white, image.target.sprite.texture);
        Assert.Same(white, raw.target.texture);
    }

    [Fact]
    public void UrlsAreAddedInFrontOrReplaceAndUnusedRenderersGetAPlaceholder()
    {
        string url = Serve();
        Png("web/a.png", 1);
        Png("web/b.png", 2);
        string local = Png("c.png", 3);
        var d = Make<DispTextureUrlsToRenderers>();
        d.targetRenderers = new[] { Rend("0"), Rend("1"), Rend("2") };
        // Renderer 0 starts with texture 5; nullTextures holds id 9, used as the placeholder.
        d.targetRenderers[0].material.mainTexture = Tex(5);
        d.nullTextures = new[] { Tex(9) };
        // The path is queued before start; the display loads it on its own and raises endedEvent
        // when done.
        d.targetTexturePaths.Add(url + "web/a.png");
        Probe ended = Probe.On(d.endedEvent, "OnVoid");
        int[] Ids() => d.targetRenderers.Select(r => Id(r.material.mainTexture)).ToArray();

        // After the first load the ids are 1, 5, 9: the loaded picture takes renderer 0, the 5
        // that was there moves to renderer 1, and renderer 2 gets the placeholder.
        Assert.True(EngineLoop.RunUntil(() => ended.got.Count == 1, 5));
        Assert.Equal(new[] { 1, 5, 9 }, Ids());
        // Reset runs the list again; renderers without a loaded picture get the placeholder,
        // giving 1, 9, 9.
        d.SendMessage("Reset");
        Assert.True(EngineLoop.RunUntil(() => ended.got.Count == 2, 5));
        Assert.Equal(new[] { 1, 9, 9 }, Ids());
        // A '|'-separated list goes in front of the existing paths. The paths become b, local c,
        // a, and the ids 2, 3, 1.
        d.SendMessage("Show", url + "web/b.png|" + local);
        Assert.True(EngineLoop.RunUntil(() => ended.got.Count == 3, 5));
        Assert.Equal(new[] { 2, 3, 1 }, Ids());
        Assert.Equal(new[] { url + "web/b.png", local, url + "web/a.png" }, d.targetTexturePaths);

        // With newTextureWillAdd false the new list replaces the paths, here split by a line end.
        // The failing none.png leaves renderer 0 at 2, the local file shows 3 and renderer 2 gets
        // 9.
        d.newTextureWillAdd = false;
        // Keeps the earlier textures to check after a frame: the old textures on renderers 1 and 2
        // compare equal to null once destroyed, while renderer 0's and the placeholder remain.
        Texture[] shown = d.targetRenderers.Select(r => r.material.mainTexture).ToArray();
        d.SendMessage("Show", url + "web/none.png\n" + local);
        Assert.True(EngineLoop.RunUntil(() => ended.got.Count == 4, 5));
        Assert.Equal(new[] { 2, 3, 9 }, Ids());
        EngineLoop.Frame();
        Assert.True(shown[0] != null && shown[1] == null && shown[2] == null && d.nullTextures[0] != null);
        // The logged message includes the failing path.
        Assert.True(Logged("web/none.png)加载出错"));
    }

    [Fact]
    public void FolderPicturesFillTheRenderersAndPlaceholdersTheRest()
    {
        Png("Assets/StreamingAssets/pics/old.png", 1);
        // The sleep gives the two files different write times, so FromLatestToEarly orders new (2)
        // before old (1).
        System.Threading.Thread.Sleep(20);
        Png("Assets/StreamingAssets/pics/new.png", 2);
        var d = Make<DispTexturesDirectoryToRenderers>();
        d.outDirType = DirType.StreamingAssets;
        d.middlePath = "pics";
        d.fileFilterType = FileFilterSortType.FromLatestToEarly;
        d.target = new[] { Rend("0"), Rend("1"), Rend("2") };
        d.nullTextures = new[] { Tex(9) };
        EngineLoop.Frame();
        // Three renderers and two pictures, so the last renderer gets placeholder 9.
        d.SendMessage("Show");
        Assert.True(EngineLoop.RunUntil(() => d.target.All(r => r.material.mainTexture != null), 5));
        Assert.Equal(new[] { 2, 1, 9 }, d.target.Select(r => Id(r.material.mainTexture)));
    }

    /// <summary>Four pictures made oldest first (ids 0..3) in the folder of a WormholeSrc, shown on three renderers.</summary>
    [Theory]
    [InlineData(FileFilterSortType.FromLatestToEarly, "321", "")]
    [InlineData(FileFilterSortType.FromEarliestToLate, "012", "")]
    [InlineData(FileFilterSortType.RandomAfterLatest1, "3", "012")]
    [InlineData(FileFilterSortType.RandomAfterLatest2, "32", "01")]
    [InlineData(FileFilterSortType.RandomAfterLatest3, "321", "")]
    [InlineData(FileFilterSortType.RandomAfterEarliest1, "0", "123")]
    [InlineData(FileFilterSortType.RandomAfterEarliest2, "01", "23")]
    [InlineData(FileFilterSortType.RandomAfterEarliest3, "012", "")]
    public void FolderPicturesAreChosenByTheSortType(FileFilterSortType sort, string first, string rest)
    {
        for (byte i = 0; i < 4; i++)
        {
            // p2 has an upper-case .JPG extension and note.txt is not a picture; the rows still
            // expect id 2 and only ids 0 to 3, so the JPG counts and the text file is skipped.
            Png("proj/pics/p" + i + (i == 2 ? ".JPG" : ".png"), i);
            System.Threading.Thread.Sleep(20);
        }
        Put("proj/pics/note.txt", new byte[1]);
        var src = Make<WormholeSrc>();
        src.mainDirPath = Path.Combine(root, "proj");
        // No files exist under StreamingAssets, so the pictures are found through the WormholeSrc
        // parent's proj folder.
        var d = Make<DispTexturesDirectoryToRenderers>("d", src.transform);
        d.outDirType = DirType.StreamingAssets;
        d.middlePath = "pics";
        d.fileFilterType = sort;
        d.showAtStart = true;
        d.target = new[] { Rend("0"), Rend("1"), Rend("2") };
        Assert.True(EngineLoop.RunUntil(() => d.target.All(r => r.material.mainTexture != null), 5));
        // The ids are joined into a string. The sorted head must equal first, and the remaining
        // picks must come from rest with no repeats. For example, RandomAfterLatest1 gives 3, then
        // two different ids from 0, 1 and 2.
        string shown = string.Concat(d.target.Select(r => Id(r.material.mainTexture)));
        Assert.StartsWith(first, shown);
        string picked = shown.Substring(first.Length);
        Assert.All(picked, c => Assert.Contains(c, rest));
        Assert.Equal(picked.Length, picked.Distinct().Count());
    }

    [Fact]
    public void PngFileDecodesBackToTheSamePixels()
    {
        var w = Make<WOutTextureToPngFile>();
        // The file is read back from Persistent/WormholeOut under the root; SuffixType.None keeps
        // the name shot.png.
        w.outDirType = DirType.AppPersistantPath;
        w.fileNameWithoutExtName = "shot";
        w.suffixType = SuffixType.None;
        EngineLoop.Frame();
        Texture2D tex = Tex(200);
        w.SendMessage("Out", tex);
        var back = new Texture2D(1, 1);
        Assert.True(back.LoadImage(File.ReadAllBytes(Path.Combine(root, "Persistent", "WormholeOut", "shot.png"))));
        Assert.Equal((2, 1), (back.width, back.height));
        // The comparison includes the second pixel with alpha 128, so the PNG must keep every
        // channel exactly.
        Assert.Equal(tex.GetPixels32(), back.GetPixels32());
    }
}
