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
            Assert.Equal("", Get(first));
            Set(first, "<a>é</a>");
            Set(second, "<b/>");
            Assert.Equal("<a>é</a>", Get(first));
            Assert.Equal("<b/>", Get(second));
        }
    }
}
