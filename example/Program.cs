/*
 * Sends the trace to the path given as the first argument, then runs each SDK class once: a device
 * copy, a capture with event handlers bound, an overlay filled through its raw buffer address, a
 * motion zone collection and an output file. Configuration goes in through SetConfigXml and comes
 * back out through GetConfigXml's out parameter.
 */
using System;
using System.Runtime.InteropServices;
using CynoRex;

// Drives the SDK the way a program does; prints each event and each value it reads back.
class Program
{
    static void Main(string[] args)
    {
        string xml;
        // args[0] must be present; with no argument this throws IndexOutOfRangeException before
        // any trace file is set.
        new VideoCaptureUtils().SetTraceFile(args[0]);

        var device = new VideoDevice();
        device.SetConfigXml("<device name=\"Camera 1\"/>");
        VideoDevice copy;
        device.MakeCopy(out copy);
        copy.GetConfigXml(out xml);
        Console.WriteLine("device copy: " + xml);

        var capture = new VideoCapture();
        capture.SetConfigXml("<capture device=\"Camera 1\"/>");
        // On .NET Framework, += on a capture's event creates the provider that ComEventInterface names.
        // Mono does not, so the program creates that provider itself and binds its handlers there.
        var named = (ComEventInterfaceAttribute)typeof(_IVideoCaptureEvents_Event).GetCustomAttributes(typeof(ComEventInterfaceAttribute), false)[0];
        // The provider is built after the capture is configured and before StartCapture, so the
        // handlers bound below receive the state changes and the frame raised during that call.
        var events = (_IVideoCaptureEvents_Event)Activator.CreateInstance(named.EventProvider, capture);
        events.StateChanged += (sender, state) => Console.WriteLine("StateChanged: " + state);
        events.FrameReceived += (sender, frame) => Console.WriteLine("FrameReceived: " + (frame != null ? "a frame" : "none"));
        events.Error += (sender, code) => Console.WriteLine("Error: " + code);
        capture.StartCapture();
        FrameImage current;
        capture.GetCurrentFrame(out current);
        Console.WriteLine("current frame: " + (current != null ? "a frame" : "none"));
        capture.ShareImageBuffer("camera1-frames");

        var overlay = new ImageOverlay();
        // 64 by 16 pixels at 4 bytes each for BGRA gives a buffer of 4096 bytes.
        overlay.AllocImageBuffer(64, 16, PixelFormatEnum.PIXFMT_BGRA);
        long buffer;
        overlay.GetImageBuffer(out buffer);
        // The loop writes the same 32-bit value 1024 times, once per 4-byte pixel, straight into
        // native memory at the returned address.
        for (int offset = 0; offset < 64 * 16 * 4; offset += 4)
            Marshal.WriteInt32(new IntPtr(buffer + offset), unchecked((int)0x800000FF));
        // Called after all writes, so the overlay is told only once the whole buffer holds the new
        // pixels.
        overlay.SetImageBufferUpdated();
        Console.WriteLine("overlay's first pixel: 0x" + Marshal.ReadInt32(new IntPtr(buffer)).ToString("X8"));
        var overlays = new OverlayCollection();
        overlays.Add(overlay);
        capture.UpdateOverlays();

        MotionZone door = new MotionZone(), window = new MotionZone();
        door.SetConfigXml("<zone name=\"door\" x=\"0\" y=\"0\" width=\"100\" height=\"200\"/>");
        window.SetConfigXml("<zone name=\"window\" x=\"300\" y=\"50\" width=\"150\" height=\"100\"/>");
        var zones = new MotionZoneCollection();
        zones.Add(door);
        zones.Add(window);
        // After this removal only the window zone remains in the collection.
        zones.Remove(door);

        var output = new OutputVideoFile();
        output.SetConfigXml("<output file=\"camera1.mp4\"/>");
        output.GetConfigXml(out xml);
        Console.WriteLine("output file: " + xml);
        capture.StopCapture();
    }
}
