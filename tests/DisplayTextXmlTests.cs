/*
 * Tests that drive text-file and XML displays with SendMessage, then poll the engine loop until
 * the targets change. Helpers write UTF-8 text under the temp root. They can also give a display a
 * WormholeSrc parent whose main folder lies under that root. They build XMLItemTemplate entries
 * that bind an XML child name to a target component. The XML tests send one ShowContent string and
 * wait for the asynchronous loads before checking every target. Hide and Show then toggle the
 * targets, and a probe shows the content is not sent again.
 */
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Wormhole;
using Xunit;
using Show = Wormhole.ExtendSrcShowType;

/// <summary>Text files and XML shown on components, with files under the player's folders or a WormholeSrc's folder.</summary>
public class DisplayTextXmlTests : MediaTest
{
    /// <summary>
    /// Encodes the text as UTF-8 and writes it under the temp root through Put, returning the full
    /// path.
    /// </summary>
    string Txt(string path, string text) => Put(path, Encoding.UTF8.GetBytes(text));

    /// <summary>
    /// A null name gives no WormholeSrc at all, and an empty string gives a WormholeSrc with an
    /// empty main folder. Any other name gives a folder under the root. The theories use the first
    /// two cases to show that both fall back to Assets/StreamingAssets.
    /// </summary>
    Transform Src(string mainDir)
    {
        if (mainDir == null) return null;
        var src = Make<WormholeSrc>();
        src.mainDirPath = mainDir == "" ? "" : Path.Combine(root, mainDir);
        return src.transform;
    }

    /// <summary>
    /// Builds one template item whose dir defaults to WormholeProject; pass sets
    /// continueTransXmlNode, which the XML test sets on the TransformOrder item whose object has a
    /// WmhXmlContentToXmlNode child.
    /// </summary>
    static XMLItemTemplate Item(Show type, string path, Component target, DirType dir = DirType.WormholeProject, bool pass = false)
        => new XMLItemTemplate { xmlNodeTargetSrcShowType = type, targetXmlPath = path, targetViewerTransform = target.transform, targetDirType = dir, continueTransXmlNode = pass };

    /// <summary>
    /// Adds a further component to the object that already holds c, so a Probe object can also
    /// carry a WmhXmlNodeToGameObjectOrder and text objects can get a MeshRenderer.
    /// </summary>
    static T With<T>(Component c) where T : Component => c.gameObject.AddComponent<T>();

    /// <summary>The lines a\nb\nc from a TextAsset (folder null) or from t/lines.txt in folder (ending in a line end), on two Texts and two TextMeshes.</summary>
    [Theory]
    [InlineData(null, DirType.AppPersistantPath, null, false, "b|c")]
    [InlineData(null, DirType.AppPersistantPath, "Persistent", true, "a|b")]
    [InlineData("proj", DirType.WormholeProject, "proj", false, "b|c")]
    [InlineData("", DirType.WormholeProject, "Assets/StreamingAssets", true, "a|b")]
    [InlineData(null, DirType.WormholeProject, "Assets/StreamingAssets", true, "a|b")]
    public void TextFileLinesFillTheTextsFromTheHeadOrTheTail(string srcMain, DirType dir, string folder, bool head, string expected)
    {
        // The file ends in a line end; the tail row with a file (proj, not head) still expects b
        // and c, so that trailing line end does not count as an empty last line.
        if (folder != null) Txt(Path.Combine(folder, "t/lines.txt"), "a\nb\nc\n");
        // Rows with folder null write no file, and the TextAsset set below is the source instead.
        var d = Make<DispTxtFileToTextComponents>("d", Src(srcMain));
        if (folder == null) d.txtAsset = new TextAsset("a\nb\nc");
        d.dirType = dir;
        d.pathInDir = "t/lines.txt";
        d.headIsPriority = head;
        // startAtBeginning makes the display load on its own once started, with no ShowFile
        // message.
        d.startAtBeginning = true;
        d.targetUITexts = new[] { Make<Text>("t0"), Make<Text>("t1") };
        d.targetTextMeshs = new[] { Make<TextMesh>("m0"), Make<TextMesh>("m1") };
        // RunUntil gives up and returns false if the second Text is still empty within the limit
        // of 5, since the read is asynchronous.
        Assert.True(EngineLoop.RunUntil(() => d.targetUITexts[1].text != "", 5));
        // Head priority takes a and b for the two slots; otherwise the last two lines b and c.
        // Both Text and TextMesh targets get the same values in slot order.
        Assert.Equal(expected.Split('|'), d.targetUITexts.Select(t => t.text));
        Assert.Equal(expected.Split('|'), d.targetTextMeshs.Select(t => t.text));
    }

    [Fact]
    public void ShowFileLoadsTheNamedFileAndAMissingFileKeepsTheText()
    {
        // The theory rows pair AppPersistantPath with the Persistent folder under the root, so
        // this file is found through the display's dirType.
        Txt("Persistent/t/more.txt", "x\ny\nz");
        var d = Make<DispTxtFileToTextComponents>();
        d.dirType = DirType.AppPersistantPath;
        d.targetTMPTexts = new TMP_Text[] { Make<TextMeshPro>("t0") };
        // Runs one frame so the component has started before ShowFile arrives.
        EngineLoop.Frame();
        // ShowFile takes a path relative to the dirType folder; with a single TMP target only the
        // first line x is shown.
        d.SendMessage("ShowFile", "t/more.txt");
        Assert.True(EngineLoop.RunUntil(() => d.targetTMPTexts[0].text == "x", 5));
        // A missing file logs the message checked below and leaves x on the target.
        d.SendMessage("ShowFile", "t/none.txt");
        Assert.True(EngineLoop.RunUntil(() => Logged("加载出错"), 5));
        Assert.Equal("x", d.targetTMPTexts[0].text);
    }

    [Fact]
    public void XmlItemsFillFixedComponentsHideAndShowAgain()
    {
        // The local server lets the UIImage item load its picture from an absolute http url.
        string url = Serve();
        // Red ids 1, 2 and 3 go to the Renderer (WormholeProject), UIImage (Absolute url) and
        // RawImage (AppPersistantPath) items, in that order.
        Png("proj/a.png", 1);
        Png("web/b.png", 2);
        Png("Persistent/c.png", 3);
        // The body node holds @t/body.txt, so the TMP target shows this file's contents instead of
        // the literal text.
        Txt("proj/t/body.txt", "From file");
        // Writes a PCM WAV: a 16-byte fmt chunk of format 1, one channel, 8000 Hz, 16000 bytes per
        // second, block align 2 and 16 bits, then 32000 data bytes. That makes 16000 samples
        // repeating 0, 16384, 0, -16384, two seconds of sound.
        var wav = new MemoryStream();
        using (var w = new BinaryWriter(wav))
        {
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(44); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(32000); w.Write(new short[16000].Select((_, i) => (short)(i % 4 == 1 ? 16384 : i % 4 == 3 ? -16384 : 0)).SelectMany(System.BitConverter.GetBytes).ToArray());
        }
        Put("proj/s.wav", wav.ToArray());

        Renderer rend = Rend("rend");
        Image img = Make<Image>("img");
        RawImage raw = Make<RawImage>("raw");
        Text title = Make<Text>("title");
        TMP_Text body = Make<TextMeshPro>("body"), ui = Make<TextMeshProUGUI>("ui");
        TextMesh mesh = Make<TextMesh>("mesh");
        VideoPlayer video = Make<VideoPlayer>("video");
        // The screen renderer is a child of the video object; Hide is expected to disable it as
        // well as stop the video.
        Renderer screen = Rend("screen", video.transform);
        AudioSource audio = Make<AudioSource>("audio");
        // order receives the TransformOrder item's text "turn"; fwd is its child with
        // targetXmlPath text(), and its out event is expected to give "turn" too.
        Probe order = Make<Probe>("order");
        var fwd = Make<WmhXmlContentToXmlNode>("fwd", order.transform);
        fwd.targetXmlPath = "text()";
        Probe forwarded = Probe.On(fwd.drivingEventByOut, "OnString");
        // cmd carries both a Probe and a WmhXmlNodeToGameObjectOrder; the <cmd> node's child
        // <OnString>go</OnString> is expected to reach the Probe as "go".
        Probe cmd = Make<Probe>("cmd");
        With<WmhXmlNodeToGameObjectOrder>(cmd);
        // The DispXMLNode item hands the <sub> node to this second display, whose own item fills
        // the line Text with Nested.
        var nested = Make<DispXmlTemplateItemToStaticComponents>("nested");
        nested.xmlTemplateItems = new[] { Item(Show.UIText, "line", Make<Text>("line")) };
        // TextMeshPro and TextMesh targets are checked through a MeshRenderer's enabled flag in
        // the Hide and Show asserts.
        foreach (Component c in new Component[] { body, mesh }) With<MeshRenderer>(c);

        // The WormholeSrc parent with folder proj makes WormholeProject items resolve relative
        // paths such as a.png and s.wav inside proj.
        var d = Make<DispXmlTemplateItemToStaticComponents>("d", Src("proj"));
        d.xmlTemplateItems = new[]
        {
            Item(Show.Renderer, "pic", rend), Item(Show.UIImage, "spr", img, DirType.Absolute),
            Item(Show.UIRawImage, "raw", raw, DirType.AppPersistantPath), Item(Show.UIText, "title", title),
            Item(Show.TMPText, "body", body), Item(Show.TextMesh, "mesh", mesh), Item(Show.Video, "video", video),
            Item(Show.Audio, "audio", audio), Item(Show.TransformOrder, "OnString", order, pass: true),
            Item(Show.WmhXMLNode, "cmd", cmd), Item(Show.DispXMLNode, "sub", nested), Item(Show.TMPText, "ui", ui),
        };
        EngineLoop.Frame();
        // One document holds a child per item. Only the texture, sprite, raw texture, file-backed
        // text and audio clip load asynchronously, so the wait below covers just those.
        d.SendMessage("ShowContent", "<item><pic>a.png</pic><spr>" + url + "web/b.png</spr><raw>c.png</raw><title>Hello</title>"
            + "<body>@t/body.txt</body><mesh>Mesh</mesh><video>v.mp4</video><audio>s.wav</audio><OnString>turn</OnString>"
            + "<cmd><OnString>go</OnString></cmd><sub><line>Nested</line></sub><ui>UI</ui></item>");
        Assert.True(EngineLoop.RunUntil(() => rend.material.mainTexture != null && img.sprite != null && raw.texture != null
            && body.text != "" && audio.clip != null, 5));

        Assert.Equal(new[] { 1, 2, 3 }, new[] { Id(rend.material.mainTexture), Id(img.sprite.texture), Id(raw.texture) });
        Assert.Equal(new[] { "Hello", "From file", "Mesh", "Nested", "UI" }, new[] { title.text, body.text, mesh.text, nested.xmlTemplateItems[0].targetViewerTransform.GetComponent<Text>().text, ui.text });
        // The video is only given a path: url is the project folder joined with v.mp4.
        Assert.Equal((Path.Combine(root, "proj", "v.mp4"), true), (video.url, video.isPlaying));
        // 16000 samples at 8000 Hz match the WAV written above.
        Assert.Equal((16000, 8000, true), (audio.clip.samples, audio.clip.frequency, audio.isPlaying));
        Assert.Equal(new object[] { "turn" }, order.got);
        Assert.Equal(new object[] { "turn" }, forwarded.got);
        Assert.Equal(new object[] { "go" }, cmd.got);

        // Hide disables every visual target, stops video and audio, and turns off the child screen
        // renderer.
        d.SendMessage("Hide");
        Assert.False(rend.enabled || img.enabled || raw.enabled || title.enabled || body.GetComponent<Renderer>().enabled
            || mesh.GetComponent<Renderer>().enabled || video.isPlaying || screen.enabled || audio.isPlaying || ui.enabled);
        // Show turns everything back on and restarts playback; order.got still holds one entry, so
        // Show does not send the TransformOrder text again.
        d.SendMessage("Show");
        Assert.True(rend.enabled && img.enabled && raw.enabled && title.enabled && body.GetComponent<Renderer>().enabled
            && mesh.GetComponent<Renderer>().enabled && video.isPlaying && screen.enabled && audio.isPlaying && ui.enabled);
        Assert.Single(order.got);
    }

    [Fact]
    public void XmlAssetBundleOfOtherXmlReplacesTheCopy()
    {
        // holder receives the bundle copies. one and two are registered as each bundle's cube
        // asset, and only two has a child named second.
        Transform holder = Make<Transform>("holder"), one = Make<Transform>("one"), two = Make<Transform>("two");
        Make<Transform>("second", two);
        foreach (Transform t in new[] { one, two })
        {
            // A one-byte file makes the bundle path exist; AssetBundle.Register maps the bundle
            // name to its assets.
            Put("proj/" + t.name + ".bundle", new byte[1]);
            AssetBundle.Register(t.name + ".bundle", new() { ["cube"] = t.gameObject });
        }
        var d = Make<DispXmlTemplateItemToStaticComponents>("d", Src("proj"));
        d.xmlTemplateItems = new[] { Item(Show.AssetBundle, "b", holder) };
        d.SendMessage("ShowContent", "<r><b>one.bundle</b></r>");
        // Loading one.bundle puts exactly one child under holder.
        Assert.True(EngineLoop.RunUntil(() => holder.childCount == 1, 5));
        d.SendMessage("ShowContent", "<r><b>two.bundle</b></r>");
        // Waits for a copy of two with its child second, then runs one more frame so the destroyed
        // earlier copy is gone before counting.
        Assert.True(EngineLoop.RunUntil(() => holder.Cast<Transform>().Any(c => c.Find("second") != null), 5));
        EngineLoop.Frame();
        Assert.Equal(1, holder.childCount);
        // The copy sits under a child named AssetBundle.
        Assert.NotNull(holder.Find("AssetBundle/second"));
    }

    /// <summary>"@n.txt" resolves against the WormholeSrc's folder for WormholeProject, else by the DirType.</summary>
    [Theory]
    [InlineData("proj", DirType.WormholeProject, "proj")]
    [InlineData("", DirType.WormholeProject, "Assets/StreamingAssets")]
    [InlineData(null, DirType.WormholeProject, "Assets/StreamingAssets")]
    [InlineData("proj", DirType.AppPersistantPath, "Persistent")]
    public void XmlTextFileIsFoundByTheItemsDirType(string srcMain, DirType dir, string folder)
    {
        // Each file holds its own folder name, so the shown text tells which folder was read.
        Txt(Path.Combine(folder, "n.txt"), folder);
        var d = Make<DispXmlTemplateItemToStaticComponents>("d", Src(srcMain));
        Text text = Make<Text>();
        d.xmlTemplateItems = new[] { Item(Show.UIText, "n", text, dir) };
        // The leading @ makes the node's text a file path to load rather than text to show.
        d.SendMessage("ShowContent", "<r><n>@n.txt</n></r>");
        Assert.True(EngineLoop.RunUntil(() => text.text != "", 5));
        Assert.Equal(folder, text.text);
    }

    [Fact]
    public void XmlNodesSpawnPrefabCopiesAndOtherXmlReplacesThem()
    {
        Png("proj/a.png", 1);
        Png("proj/b.png", 2);
        Txt("proj/t/two.txt", "Two");
        Transform wall = Make<Transform>("wall"), list = Make<Transform>("list");
        // The prefabs are inactive; the display makes copies under wall or list for each node
        // whose name matches.
        Renderer pic = Rend("picPrefab");
        Text line = Make<Text>("linePrefab");
        // The forwarder sits under the line prefab; the probe is expected to record each <line>
        // node as whole XML, one entry per line copy.
        Probe forwarded = Probe.On(Make<WmhXmlContentToXmlNode>("fwd", line.transform).drivingEventByOut, "OnString");
        pic.gameObject.SetActive(false);
        line.gameObject.SetActive(false);
        var d = Make<DispXmlTemplateItemToDynamicComponents>("d", Src("proj"));
        // Only pic and line have entries, so the <other> node produces no copy.
        d.xmlNodePrefabList = new[]
        {
            new XMLNodePrefab { nodeName = "pic", xmlNodeTargetSrcShowType = Show.Renderer, targetDirType = DirType.WormholeProject, typePrefab = pic.transform, prefabsParent = wall },
            new XMLNodePrefab { nodeName = "line", xmlNodeTargetSrcShowType = Show.UIText, targetDirType = DirType.WormholeProject, typePrefab = line.transform, prefabsParent = list, continueTransXmlNode = true },
        };
        // Ids of textures on wall's renderers and texts under list, in child order;
        // GetComponentsInChildren skips inactive objects by default, which the Hide check relies
        // on.
        int[] Pics() => wall.GetComponentsInChildren<Renderer>().Select(r => Id(r.material.mainTexture)).ToArray();
        string[] Lines() => list.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        EngineLoop.Frame();

        // Expects one picture (id 1) and lines One and Two, the second read from t/two.txt through
        // the @ prefix.
        d.SendMessage("ShowContent", "<list><pic>a.png</pic><line>One</line><other>x</other><line>@t/two.txt</line></list>");
        Assert.True(EngineLoop.RunUntil(() => Pics().SequenceEqual(new[] { 1 }) && Lines().SequenceEqual(new[] { "One", "Two" }), 5));
        Assert.Equal(new object[] { "<line>One</line>", "<line>@t/two.txt</line>" }, forwarded.got);

        // New content replaces all earlier copies: two pictures in document order (2 then 1) and
        // no lines, since this XML has none.
        d.SendMessage("ShowContent", "<list><pic>b.png</pic><pic>a.png</pic></list>");
        Assert.True(EngineLoop.RunUntil(() => Pics().SequenceEqual(new[] { 2, 1 }) && Lines().Length == 0, 5));

        // Hide leaves no active renderer under wall; Show brings back the same two in the same
        // order.
        d.SendMessage("Hide");
        Assert.Empty(Pics());
        d.SendMessage("Show");
        Assert.Equal(new[] { 2, 1 }, Pics());
    }
}
