/*
 * Checks WebCameraDataPort and the two camera components against the engine's WebCamTexture. The
 * port is opened on a chosen device, mirrored or not, and each frame is copied into resultTex2D. A
 * snapshot component hands over one frame and closes the port, while a stream hands over every
 * frame until EndTransData. Only one port owns the camera: WebCameraDataPort.Instance points to
 * the newest one.
 */
using System;
using System.Linq;
using UnityEditor.Events;
using UnityEngine;
using Wormhole;
using Xunit;

public class WebCameraTests : SceneTest
{
    static Probe Texture(UnityEngine.Events.UnityEvent e, string name)
    {
        Probe p = Make<Probe>(name);
        UnityEventTools.AddObjectPersistentListener<UnityEngine.Object>(e, p.OnObject, null);
        return p;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PortGivesTheFrameMirroredOrAsIs(bool mirror)
    {
        var port = Make<WebCameraDataPort>();
        port.InitializePort(0, mirror);
        Assert.Equal(WebCamTexture.devices.Select(d => d.name), port.cameraDeviceNames);
        Assert.Equal(WebCamTexture.devices[0].name, port.DeviceName);
        port.OpenPort(true);
        EngineLoop.Frame();
        Assert.True(port.IsOpen);
        Color[] frame = port.webCamTexture.GetPixels();
        int w = port.webCamTexture.width;
        // For row-major index k, k - k % w is the row start, and the column is either kept or
        // mirrored to w - 1 - k % w. For example, with w = 4 and k = 5 the row starts at 4, so the
        // mirrored pixel is taken from index 6.
        Color32[] expected = frame.Select((c, k) => (Color32)frame[k - k % w + (mirror ? w - 1 - k % w : k % w)]).ToArray();
        Assert.Equal(expected, port.resultTex2D.GetPixels32());
        port.ClosePort();
        Assert.False(port.IsOpen);
        // Closing the port releases the result texture and forgets the device name.
        Assert.Null(port.resultTex2D);
        Assert.Null(port.DeviceName);
        string[] names = WebCamTexture.deviceNames;
        WebCamTexture.deviceNames = new[] { names[0], "Second Camera" };
        // The device list is swapped only while the port opens index 1, and is restored in finally
        // so later tests see the real list.
        try { port.InitializePort(1, mirror); port.OpenPort(true); }
        finally { WebCamTexture.deviceNames = names; }
        Assert.Equal("Second Camera", port.webCamTexture.deviceName);
    }

    [Fact]
    public void ANewPortStopsTheEarlierOnesCamera()
    {
        var earlier = Make<WebCameraDataPort>();
        earlier.InitializePort();
        earlier.OpenPort();
        Assert.True(earlier.IsOpen);
        // Making a second port replaces the static Instance and stops the earlier port's camera.
        Assert.Same(Make<WebCameraDataPort>(), WebCameraDataPort.Instance);
        Assert.False(earlier.IsOpen);
    }

    [Fact]
    public void SnapshotDrivesOneMirroredFrameAndCloses()
    {
        var cam = Make<WmhCameraToTexture>();
        Probe probe = Texture(cam.drivingEventByFirstDatum, "probe");
        EngineLoop.Frame();
        cam.SendMessage("StartTransData");
        Assert.True(EngineLoop.RunUntil(() => probe.got.Count > 0 && !WebCameraDataPort.Instance.IsOpen, 3));
        EngineLoop.Run(0.2f);
        var shot = (Texture2D)Assert.Single(probe.got);
        Assert.Equal((64, 48), (shot.width, shot.height));
        // The 64 by 48 frame's first pixel is expected to have full red.
        Assert.Equal(255, shot.GetPixels32()[0].r);
    }

    [Fact]
    public void StreamDrivesFirstEveryFrameAndLast()
    {
        var cam = Make<WmhCameraToTextureStream>();
        Probe first = Texture(cam.drivingEventByFirstDatum, "first");
        Probe all = Texture(cam.drivingEventAllways, "all");
        Probe last = Texture(cam.drivingEventByLastDatum, "last");
        EngineLoop.Frame();
        cam.SendMessage("StartTransData");
        Assert.True(EngineLoop.RunUntil(() => all.got.Count >= 3, 3));
        cam.SendMessage("EndTransData");
        // The count is taken right after EndTransData; running another 0.1 s must not add frames.
        // The first and last events get the same texture object once each.
        int count = all.got.Count;
        EngineLoop.Run(0.1f);
        Assert.Equal(count, all.got.Count);
        Assert.Same(Assert.Single(first.got), Assert.Single(last.got));
        Assert.Equal(255, ((Texture2D)last.got[0]).GetPixels32()[0].r);
        Assert.False(WebCameraDataPort.Instance.IsOpen);
    }
}
