/*
 * xUnit tests for the CynoRex interop classes: configuration XML per instance, capture event order
 * and state rules, collection removal, overlay buffer access, device copies, and the utilities'
 * tracing and license check. Set and Get call SetConfigXml and GetConfigXml by name through
 * reflection, so one loop can drive several unrelated classes held as object. Events builds the
 * capture's event provider the same way the example program does, and tests that bind handlers
 * remove them before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CynoRex;
using Xunit;

public class InteropTests
{
    static void Set(object target, string xml) => target.GetType().GetMethod("SetConfigXml").Invoke(target, new object[] { xml });

    static string Get(object target)
    {
        // Reflection writes out parameters back into the argument array, so args[0] holds the XML
        // after Invoke.
        var args = new object[1];
        target.GetType().GetMethod("GetConfigXml").Invoke(target, args);
        return (string)args[0];
    }

    // What .NET Framework does on += of a COM event: create the provider that ComEventInterface names.
    static _IVideoCaptureEvents_Event Events(VideoCapture capture)
    {
        var named = (ComEventInterfaceAttribute)typeof(_IVideoCaptureEvents_Event).GetCustomAttributes(typeof(ComEventInterfaceAttribute), false)[0];
        return (_IVideoCaptureEvents_Event)Activator.CreateInstance(named.EventProvider, capture);
    }

    [Fact]
    public void EachConfigurableClassKeepsItsOwnXml()
    {
        Func<object>[] makers = { () => new IPCamera(), () => new MotionZone(), () => new OutputVideoFile(), () => new VideoCapture(), () => new VideoDevice(), () => new VideoFile() };
        foreach (var make in makers)
        {
            object first = make(), second = make();
            // A fresh instance reports an empty string, not null, before any XML is set.
            Assert.Equal("", Get(first));
            // The non-ASCII character checks that the string comes back unchanged.
            Set(first, "<a>é</a>");
            // Setting a second instance of the same class confirms instances don't share stored
            // XML.
            Set(second, "<b/>");
            Assert.Equal("<a>é</a>", Get(first));
            Assert.Equal("<b/>", Get(second));
        }
    }

    [Fact]
    public void HandlersSeeTheCaptureStartAndStopUntilRemoved()
    {
        var capture = new VideoCapture();
        capture.SetConfigXml("<device/>");
        var events = Events(capture);
        var seen = new List<string>();
        _IVideoCaptureEvents_StateChangedEventHandler state = (sender, s) => seen.Add(s.ToString());
        _IVideoCaptureEvents_FrameReceivedEventHandler frame = (sender, f) => seen.Add(f == null ? "no frame" : "frame");
        events.StateChanged += state;
        events.FrameReceived += frame;
        capture.StartCapture();
        // The second start while already started raises nothing, so the expected list has only one
        // Starting and one Started.
        capture.StartCapture();
        capture.StopCapture();
        events.StateChanged -= state;
        events.FrameReceived -= frame;
        // With the handlers removed, this start adds nothing to the list.
        capture.StartCapture();
        Assert.Equal(new[] { "VCS_Starting", "VCS_Started", "frame", "VCS_Stopping", "VCS_Stopped" }, seen);
    }

    [Fact]
    public void StartingWithoutConfigRaisesErrorAndStaysStopped()
    {
        var capture = new VideoCapture();
        var events = Events(capture);
        var seen = new List<string>();
        _IVideoCaptureEvents_StateChangedEventHandler state = (sender, s) => seen.Add(s.ToString());
        _IVideoCaptureEvents_ErrorEventHandler error = (sender, code) => seen.Add("error " + code);
        events.StateChanged += state;
        events.Error += error;
        // Without SetConfigXml the start raises only Error, with no state change before or after
        // it.
        capture.StartCapture();
        // Removed before the test ends: when the test's AppDomain unloads, Mono frees a sink that is still advised.
        events.StateChanged -= state;
        events.Error -= error;
        Assert.Equal(new[] { "error 1001" }, seen);
        // The failed start leaves the capture stopped, so asking for a frame still throws.
        Assert.Throws<COMException>(() => { FrameImage frame; capture.GetCurrentFrame(out frame); });
    }

    [Fact]
    public void CurrentFrameOnlyWhileStartedAndSharedBufferNeedsAName()
    {
        var capture = new VideoCapture();
        capture.SetConfigXml("<device/>");
        FrameImage frame;
        // Before StartCapture there is no current frame, so the call throws COMException.
        Assert.Throws<COMException>(() => capture.GetCurrentFrame(out frame));
        capture.StartCapture();
        capture.GetCurrentFrame(out frame);
        Assert.NotNull(frame);
        capture.ShareImageBuffer("frames");
        // An empty buffer name is rejected with ArgumentException, unlike the COMException for
        // state errors.
        Assert.Throws<ArgumentException>(() => capture.ShareImageBuffer(""));
    }

    [Fact]
    public void CollectionKeepsItsItemsInOrder()
    {
        var collection = new OverlayCollection();
        ImageOverlay first = new ImageOverlay(), second = new ImageOverlay(), third = new ImageOverlay();
        collection.Add(first);
        collection.Add(second);
        collection.Add(third);
        // Trace: [first, second, third] becomes [second, third] here, then [second] after removing
        // third, so removing first fails.
        collection.RemoveAt(0);
        collection.Remove(third);
        Assert.Throws<ArgumentException>(() => collection.Remove(first));
        collection.RemoveAt(0);
        // The collection is empty here, so index 0 is out of range and throws.
        Assert.Throws<ArgumentException>(() => collection.RemoveAt(0));
        collection.Add(first);
        collection.Clear();
        // Clear removed first, so removing it again fails like any missing item.
        Assert.Throws<ArgumentException>(() => collection.Remove(first));
    }

    [Fact]
    public void OverlayBufferIsWrittenThroughItsAddress()
    {
        var overlay = new ImageOverlay();
        long address;
        // Before AllocImageBuffer there is no buffer address to return.
        Assert.Throws<COMException>(() => overlay.GetImageBuffer(out address));
        overlay.AllocImageBuffer(3, 2, PixelFormatEnum.PIXFMT_YUV420);
        overlay.GetImageBuffer(out address);
        Marshal.WriteByte(new IntPtr(address), 8, 0x7F);
        overlay.SetImageBufferUpdated();
        // The byte written at offset 8 reads back unchanged after SetImageBufferUpdated.
        Assert.Equal(0x7F, Marshal.ReadByte(new IntPtr(address), 8));
        // PIXFMT_NONE is refused as an argument even though the same size was accepted above.
        Assert.Throws<ArgumentException>(() => overlay.AllocImageBuffer(3, 2, PixelFormatEnum.PIXFMT_NONE));
    }

    [Fact]
    public void DeviceCopyIsSeparate()
    {
        var device = new VideoDevice();
        device.SetConfigXml("<device id=\"1\"/>");
        VideoDevice copy;
        string xml;
        device.MakeCopy(out copy);
        copy.GetConfigXml(out xml);
        Assert.Equal("<device id=\"1\"/>", xml);
        // Changing the copy must leave the original's XML as it was.
        copy.SetConfigXml("<device id=\"2\"/>");
        device.GetConfigXml(out xml);
        Assert.Equal("<device id=\"1\"/>", xml);
    }

    [Fact]
    public void UtilsTraceCallsAndRefuseEveryLicenseKey()
    {
        var utils = new VideoCaptureUtils();
        var exception = Assert.Throws<COMException>(() => utils.SetDeveloperLicenseKey("any key"));
        // The refusal carries this HRESULT in ErrorCode, whatever key is passed.
        Assert.Equal(unchecked((int)0x80040112), exception.ErrorCode);
        var trace = Path.GetTempFileName();
        utils.SetTraceFile(trace);
        new VideoDisplayControl().UpdateOverlays();
        // A call on a different class after SetTraceFile is written to the file as Class.Method
        // text.
        Assert.Contains("VideoDisplayControl.UpdateOverlays", File.ReadAllText(trace));
    }
}
